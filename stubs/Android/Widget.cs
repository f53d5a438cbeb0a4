// Stand-in for Android.Widget and Android.Text: text fields with watchers, buttons, check boxes, radio groups,
// spinners that report their selection after the current callback (as Android's layout pass does), toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace Android.Text
{
    /// <summary>
    /// Imitates text fields, buttons, check and radio buttons, spinners and toasts over the view
    /// tree; spinners tell their listener of a selection through a post to the host's main queue.
    /// </summary>
    public interface IEditable : Java.Lang.ICharSequence { }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    [Flags]
    public enum InputTypes { ClassText = 0x1, TextVariationPassword = 0x80 }

    public class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }

    internal class Editable : Java.Lang.Object, IEditable
    {
        private readonly string text;
        public Editable(string text) { this.text = text; }
        public override string ToString() => text;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        /// <summary>
        /// Both overloads ignore the duration, which Android uses to decide how long the toast
        /// stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Host.ShowToast(text);
    }

    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        internal override string Describe() => "(progress)";
    }

    public class ImageView : View { public ImageView(Context context) : base(context) { } }
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        internal override string Describe() => "[image button]";
    }

    public class TextView : View
    {
        private readonly List<Android.Text.ITextWatcher> watchers = new List<Android.Text.ITextWatcher>();
        private string text = "";

        public TextView(Context context) : base(context) { }

        public string Hint { get; set; }
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public string Text
        {
            get => text;
            set
            {
                var old = text;
                var next = new Java.Lang.String(value ?? "");
                foreach (var w in watchers.ToList()) w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, (value ?? "").Length);
                text = value ?? "";
                foreach (var w in watchers.ToList()) w.OnTextChanged(next, 0, old.Length, text.Length);
                foreach (var w in watchers.ToList()) w.AfterTextChanged(new Android.Text.Editable(text));
            }
        }

        public void AddTextChangedListener(Android.Text.ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(Android.Text.ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>
        /// All four drawables are dropped in this stub; Android draws them beside the text.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Android.Graphics.Drawables.Drawable start, Android.Graphics.Drawables.Drawable top,
            Android.Graphics.Drawables.Drawable end, Android.Graphics.Drawables.Drawable bottom) { }

        internal override void Inflated(XElement element)
        {
            text = LayoutInflater.Attribute(element, "text") ?? "";
            Hint = LayoutInflater.Attribute(element, "hint");
        }

        internal override string Describe()
        {
            var shown = InputType.HasFlag(Android.Text.InputTypes.TextVariationPassword) ? new string('*', Text.Length) : Text;
            return Hint != null ? Hint + ": " + shown : shown;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        internal override string Describe() => "[" + base.Describe() + "]";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        internal override string Describe() => "<" + Text + ">";
    }

    public class CompoundButton : Button
    {
        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        private IOnCheckedChangeListener listener;
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                listener?.OnCheckedChanged(this, value);
                OnCheckedChanged();
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => this.listener = listener;
        internal virtual void OnCheckedChanged() { }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        internal override void Inflated(XElement element)
        {
            base.Inflated(element);
            isChecked = LayoutInflater.Attribute(element, "checked") == "true";
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + Text;
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        /// <summary>
        /// Unlike Android, this skips base.PerformClick, so click listeners and the Click event
        /// never run for a radio button, and it reports true even when nothing handles the click.
        /// </summary>
        public override bool PerformClick()
        {
            if (!Checked) Checked = true;
            return true;
        }

        internal override void OnCheckedChanged()
        {
            if (Checked) (Parent as RadioGroup)?.Checked(this);
        }

        internal override string Describe() => (Checked ? "(o) " : "( ) ") + Text;
    }

    public class RadioGroup : LinearLayout
    {
        public new interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(RadioGroup group, int checkedId);
        }

        private IOnCheckedChangeListener listener;

        public RadioGroup(Context context) : base(context) { }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => this.listener = listener;

        internal void Checked(RadioButton button)
        {
            foreach (var other in Children.OfType<RadioButton>().Where(b => b != button)) other.Checked = false;
            listener?.OnCheckedChanged(this, button.Id);
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        protected AdapterView(Context context) : base(context) { }

        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public int SelectedItemPosition { get; protected set; } = -1;
    }

    public class Spinner : AdapterView
    {
        private ArrayAdapter adapter;
        private int notified = -1;

        public Spinner(Context context) : base(context) { }

        public ArrayAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                adapter.Changed += DataChanged;
                DataChanged();
            }
        }

        public new IOnItemSelectedListener OnItemSelectedListener
        {
            get => base.OnItemSelectedListener;
            set { base.OnItemSelectedListener = value; Host.Main.Post(CheckSelection); }
        }

        // Android moves the selection now and tells the listener at the next layout pass.
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            Host.Main.Post(CheckSelection);
        }

        // Without animation the layout happens at once: the listener hears of it now, if it is set.
        public void SetSelection(int position, bool animate)
        {
            SelectedItemPosition = position;
            CheckSelection();
        }

        private void DataChanged()
        {
            if (adapter.Count == 0) SelectedItemPosition = -1;
            else if (SelectedItemPosition < 0 || SelectedItemPosition >= adapter.Count) SelectedItemPosition = 0;
            Host.Main.Post(CheckSelection);
        }

        private void CheckSelection()
        {
            if (SelectedItemPosition == notified) return;
            notified = SelectedItemPosition;
            // The listener gets the spinner itself as the view, where Android passes the selected
            // row's view.
            if (SelectedItemPosition < 0) base.OnItemSelectedListener?.OnNothingSelected(this);
            else base.OnItemSelectedListener?.OnItemSelected(this, this, SelectedItemPosition, SelectedItemPosition);
        }

        internal IEnumerable<string> Items => Enumerable.Range(0, adapter?.Count ?? 0).Select(i => adapter.GetItem(i)?.ToString());

        internal override string Describe() =>
            "{" + string.Join(" | ", Items.Select((item, i) => i == SelectedItemPosition ? "*" + item + "*" : item)) + "}";
    }

    public class ArrayAdapter : Java.Lang.Object
    {
        private readonly List<object> items = new List<object>();

        /// <summary>
        /// The resource ids given to this adapter, here and in SetDropDownViewResource, are
        /// ignored; Android inflates its rows and drop-down rows from them.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) { foreach (var o in objects) items.Add(o); }

        internal event Action Changed;
        public int Count => items.Count;
        public object GetItem(int position) => items[position];
        public void SetDropDownViewResource(int resource) { }
        public void Add(object item) { items.Add(item); NotifyDataSetChanged(); }
        public void AddAll(ICollection collection) { foreach (var o in collection) items.Add(o); NotifyDataSetChanged(); }
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.ToList()) { }
    }
}
