// Stand-in for Android.App: the application, activities with their lifecycle (run by the host on the main thread),
// options menus, and dialogs the host can read and answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    /// <summary>
    /// Here these properties are only data; in Xamarin the build reads these attributes to write
    /// the app's manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string TaskAffinity { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context => Host.App;
    }

    public class Activity : Context
    {
        private View content;
        private View focus;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; internal set; }
        public override Context ApplicationContext => Application.Context;
        public View CurrentFocus => focus != null && IsInContent(focus) ? focus : null;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        internal bool Resumed { get; private set; }
        internal View Content => content;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResId)
        {
            content = LayoutInflater.Inflate(layoutResId, null);
            Window.DecorView.AddView(content);
        }

        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Host.Main.IsCurrentThread) action();
            else Host.Main.Post(action);
        }

        public void Finish() => Host.Finish(this);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode, this);
        /// <summary>
        /// Does nothing in this stub, while Android rebuilds the options menu on this call. Here
        /// BuildOptionsMenu builds a fresh menu each time it is called.
        /// </summary>
        public void InvalidateOptionsMenu() { }

        internal void Focus(View view) => focus = view;

        private bool IsInContent(View view)
        {
            for (var v = view; v != null; v = v.Parent)
                if (v == content) return true;
            return false;
        }

        // The options menu as the action bar would show it now: the activity's items, then its fragments'.
        internal IMenu BuildOptionsMenu()
        {
            var menu = new Menu(this);
            OnCreateOptionsMenu(menu);
            Fragments?.CreateOptionsMenu(menu, MenuInflater);
            return menu;
        }

        internal void SelectOptionsItem(IMenuItem item)
        {
            if (!OnOptionsItemSelected(item)) Fragments?.OptionsItemSelected(item);
        }

        // The fragments this activity hosts (AppCompatActivity's support fragment manager).
        internal virtual AndroidX.Fragment.App.FragmentManager Fragments => null;

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformResume()
        {
            Resumed = true;
            OnResume();
            Fragments?.DispatchResume();
        }

        internal void PerformPause()
        {
            Fragments?.DispatchPause();
            Resumed = false;
            OnPause();
        }

        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; set; } = true;
        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;

        public void SetCancelable(bool cancelable) => Cancelable = cancelable;

        public void Show()
        {
            IsShowing = true;
            Host.ShowDialog(this);
        }

        public void Hide()
        {
            IsShowing = false;
            Host.HideDialog(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual string Title => null;
        public virtual string Message => null;
        public virtual IEnumerable<string> Buttons => Enumerable.Empty<string>();
        internal virtual void Press(string button) { }
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;

        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private string title;
        private string message;

        protected AlertDialog(Context context) : base(context) { }

        public void SetTitle(string title) => this.title = title;
        public void SetMessage(string message) => this.message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => buttons[whichButton] = (text, handler);

        public override string Title => title;
        public override string Message => message;
        public override IEnumerable<string> Buttons => buttons.Values.Select(b => b.Text);

        internal override void Press(string button)
        {
            var entry = buttons.First(b => b.Value.Text == button);
            entry.Value.Handler?.Invoke(this, new DialogClickEventArgs(entry.Key));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                this.context = context;
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNeutral, text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(context.GetString(textId), handler);
            /// <summary>
            /// Returns the builder's single dialog, so calling this twice gives the same instance;
            /// Android's Builder makes a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}
