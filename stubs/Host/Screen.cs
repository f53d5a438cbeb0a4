// Stand-in for the device's screen and the user's fingers: what the top activity shows (views, tabs, menu,
// dialogs, popups, toasts) and the user's actions on it, each run on the main thread and then left to settle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Tabs;

namespace AndroidHost
{
    public static partial class Host
    {
        public static List<string> Toasts { get; } = new List<string>();
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static List<PopupMenu> Popups { get; } = new List<PopupMenu>();
        public static List<string> Scripts { get; } = new List<string>();
        public static string Clipboard => ClipboardManager.Instance.PrimaryClip?.Text;

        private static void ResetRecords()
        {
            lock (Toasts) Toasts.Clear();
            lock (Dialogs) Dialogs.Clear();
            lock (Popups) Popups.Clear();
            lock (Scripts) Scripts.Clear();
            lock (SentIntents) SentIntents.Clear();
            GrantedPermissions.Clear();
            ClipboardManager.Instance.PrimaryClip = null;
            CookieManager.Instance.RemoveAllCookies(null);
        }

        /// <summary>
        /// A toast stays recorded until the next reset, whereas on Android it disappears after its
        /// duration.
        /// </summary>
        internal static void ShowToast(string text) { lock (Toasts) Toasts.Add(text); }
        internal static void ShowDialog(Dialog dialog) { lock (Dialogs) if (!Dialogs.Contains(dialog)) Dialogs.Add(dialog); }
        internal static void HideDialog(Dialog dialog) { lock (Dialogs) Dialogs.Remove(dialog); }
        internal static void ShowPopup(PopupMenu popup) { lock (Popups) Popups.Add(popup); }
        internal static void DismissPopup(PopupMenu popup) { lock (Popups) Popups.Remove(popup); }
        internal static void RecordScript(string script) { lock (Scripts) Scripts.Add(script); }

        public static Dialog TopDialog { get { lock (Dialogs) return Dialogs.LastOrDefault(); } }

        // The top activity's screen as text.
        public static string Screen()
        {
            return Main.Run(() =>
            {
                var top = Top;
                if (top == null) return "(home screen: the app is closed)\n";
                var text = new StringBuilder();
                text.AppendLine("== " + top.GetType().Name + (top.RequestedOrientation == Android.Content.PM.ScreenOrientation.Landscape ? " (landscape)" : "") + " ==");
                var menu = top.BuildOptionsMenu();
                if (menu.Size() > 0) text.AppendLine("menu: " + string.Join(" | ", Enumerable.Range(0, menu.Size()).Select(i => menu.GetItem(i).TitleFormatted)));
                if (top.Content != null) Describe(top.Content, text, 0);
                foreach (var dialog in Dialogs.ToList())
                    text.AppendLine("dialog: " + (dialog.Title == null ? "" : dialog.Title + " - ") + dialog.Message + string.Concat(dialog.Buttons.Select(b => " <" + b + ">")));
                foreach (var popup in Popups.ToList()) text.AppendLine("popup: " + string.Join(" | ", popup.Items));
                return text.ToString();
            });
        }

        private static void Describe(View view, StringBuilder text, int depth)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var line = view.Describe();
            if (line != null)
            {
                var id = view.Id != 0 ? Resources.Name("Id", view.Id) : null;
                text.Append(' ', depth * 2).AppendLine((id != null ? "#" + id + " " : "") + line);
                depth++;
            }
            foreach (var child in view.Children.ToList()) Describe(child, text, depth);
        }

        private static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            foreach (var child in view.Children.ToList())
                foreach (var v in Visible(child)) yield return v;
        }

        // A view on screen by its id name, or by its text (a button, a check box, a tab, a row's text).
        private static View Find(string target)
        {
            var views = Visible(Top?.Content).ToList();
            return views.FirstOrDefault(v => v.Id != 0 && Resources.Name("Id", v.Id) == target)
                ?? views.FirstOrDefault(v => v is TextView t && t.Text == target)
                ?? views.FirstOrDefault(v => v is TabLayout tabs && tabs.Titles.Contains(target))
                ?? throw new InvalidOperationException("Nothing on screen is " + target);
        }

        private static void Act(Action action)
        {
            Main.Run(action);
            Idle();
        }

        // Dialogs are modal: while one shows, the screen under it takes no touches.
        private static void Touch(Action action) => Act(() =>
        {
            if (TopDialog != null) throw new InvalidOperationException("A dialog covers the screen: " + TopDialog.Message);
            action();
        });

        // Waits until the condition holds (work the app does in the background has no end the host can see).
        public static bool WaitFor(Func<bool> condition, int timeoutMillis = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (!Main.Run(condition))
            {
                if (DateTime.UtcNow > end) return false;
                System.Threading.Thread.Sleep(20);
            }
            Idle();
            return true;
        }

        public static void Click(string target) => Touch(() =>
        {
            var view = Find(target);
            if (view is TabLayout tabs) { tabs.Select(target); return; }
            for (var v = view; v != null && !v.PerformClick(); v = v.Parent) { }
        });

        public static void Type(string target, string text) => Touch(() =>
        {
            var field = (EditText)Find(target);
            field.RequestFocus();
            // The text replaces the field's content in one assignment, without the key events or
            // insertion at the cursor that typing on a device produces.
            field.Text = text;
        });

        public static void Select(string target, string item) => Touch(() =>
        {
            var spinner = (Spinner)Find(target);
            var index = spinner.Items.ToList().IndexOf(item);
            spinner.SetSelection(index >= 0 ? index : int.Parse(item));
        });

        public static void Back() => Act(() =>
        {
            var popup = Popups.LastOrDefault();
            var dialog = TopDialog;
            if (popup != null) popup.Dismiss();
            else if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); }
            else Top?.OnBackPressed();
        });

        public static void Menu(string title) => Touch(() =>
        {
            var menu = Top.BuildOptionsMenu();
            var item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem).FirstOrDefault(i => i.TitleFormatted == title || Resources.Name("Id", i.ItemId) == title)
                ?? throw new InvalidOperationException("No menu item " + title);
            Top.SelectOptionsItem(item);
        });

        // Presses a button of the top dialog, or chooses an item of the open popup menu.
        public static void Answer(string button) => Act(() =>
        {
            var popup = Popups.LastOrDefault();
            if (popup != null) popup.Choose(button);
            else (TopDialog ?? throw new InvalidOperationException("No dialog is showing")).Press(button);
        });

        /// <summary>
        /// Only a key-down is sent, straight to the top activity's OnKeyDown; Android offers the
        /// event to the focused view first and follows it with a key-up.
        /// </summary>
        public static void Key(Keycode code) => Act(() => Top.OnKeyDown(code, new KeyEvent(KeyEventActions.Down, code)));

        public static void Broadcast(string action, IDictionary<string, string> extras)
        {
            var intent = new Intent(action);
            foreach (var extra in extras) intent.PutExtra(extra.Key, extra.Value);
            SendBroadcast(intent);
            Idle();
        }

        // The page's script calls window.SytaNia.<method>(args) on the top activity's web view.
        public static Task<string> CallAsync(string method, params string[] args)
        {
            var webView = Main.Run(() => Visible(Top?.Content).OfType<WebView>().First());
            return webView.CallInterface("SytaNia", method, args);
        }

        public static string Call(string method, params string[] args)
        {
            var call = CallAsync(method, args);
            if (!call.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException(method + " did not return");
            Idle();
            return call.Result;
        }
    }
}
