// Stand-in for Android.Views: a view tree inflated from the app's res/layout files (ids and texts from its
// resources), clicks, keys, the window, and options menus from res/menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using AndroidHost;

namespace Android.Views
{
    /// <summary>
    /// Builds view trees from layout XML by matching each tag's last name segment to a View type
    /// here, with ids and texts from the host resources, and fills menus from menu XML.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum Keycode { Back = 4, VolumeUp = 24, VolumeDown = 25, Enter = 66 }

    [Flags]
    public enum GravityFlags { Right = 5, Center = 17 }

    [Flags]
    public enum SoftInput { AdjustPan = 0x20 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum SystemUiFlags { HideNavigation = 0x2, Fullscreen = 0x4, ImmersiveSticky = 0x1000 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        private IOnClickListener clickListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public float Elevation { get; set; }
        public int BackgroundResource { get; private set; }
        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;
        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        public virtual bool PerformClick()
        {
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return clickListener != null || Click != null;
        }

        /// <summary>
        /// Returns true in every case here, whereas Android returns false when the view cannot take
        /// focus, such as when it is not focusable or not shown.
        /// </summary>
        public bool RequestFocus()
        {
            (Activity() as Android.App.Activity)?.Focus(this);
            return true;
        }

        internal Context Activity() => Context is Android.App.Activity ? Context : null;

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => Find(id) as T;
        internal virtual View Find(int id) => Id == id ? this : null;
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        // Sets the attributes a layout file gives.
        internal virtual void Inflated(XElement element) { }

        // What the screen shows of this view (null shows nothing of it, its children still show).
        internal virtual string Describe() => null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];
        internal override IEnumerable<View> Children => children;

        /// <summary>
        /// No check here that the child is unattached; Android throws IllegalStateException when
        /// the child already has a parent.
        /// </summary>
        public virtual void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View child)
        {
            children.Remove(child);
            child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        internal override View Find(int id) => Id == id ? this : children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class Window : Java.Lang.Object
    {
        public ViewGroup DecorView { get; } = new ViewGroup(null);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly Dictionary<string, Type> viewTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsNested)
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        private readonly Context context;
        private LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// Always returns the inflated view here; Android returns root instead when root is given
        /// and attachToRoot is true.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Host.Resources.Xml("Layout", resource));
            if (attachToRoot) root.AddView(view);
            return view;
        }

        private View Create(XElement element)
        {
            var name = element.Name.LocalName;
            // A tag with no matching View type throws KeyNotFoundException here, where Android
            // throws InflateException.
            var type = viewTypes[name.Substring(name.LastIndexOf('.') + 1)];
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(android + "id");
            if (id != null) view.Id = Host.Resources.Id("Id", id.Substring(id.IndexOf('/') + 1));
            var visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null) view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            view.Inflated(element);
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        internal static string Attribute(XElement element, string name) => Host.Resources.Text((string)element.Attribute(android + name));
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
    }

    public interface IMenu
    {
        IMenuItem Add(int titleRes);
        IMenuItem Add(string title);
        IMenuItem FindItem(int id);
        int Size();
        IMenuItem GetItem(int index);
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Context context;
        private string title;

        public MenuItem(Context context, int id, string title)
        {
            this.context = context;
            ItemId = id;
            this.title = title;
        }

        public int ItemId { get; }
        public string TitleFormatted => title;
        public IMenuItem SetTitle(string title) { this.title = title; return this; }
        public IMenuItem SetTitle(int titleRes) => SetTitle(context.GetString(titleRes));

        // As on Android, a menu item reads as its title.
        public override string ToString() => title;
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        private readonly Context context;
        private readonly List<IMenuItem> items = new List<IMenuItem>();

        public Menu(Context context) { this.context = context; }

        internal IMenuItem Add(int id, string title)
        {
            var item = new MenuItem(context, id, title);
            items.Add(item);
            return item;
        }

        public IMenuItem Add(int titleRes) => Add(0, context.GetString(titleRes));
        public IMenuItem Add(string title) => Add(0, title);
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public int Size() => items.Count;
        public IMenuItem GetItem(int index) => items[index];
    }

    public class MenuInflater : Java.Lang.Object
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in Host.Resources.Xml("Menu", menuRes).Elements("item"))
            {
                // An item with no android:id fails here on the null id, while Android gives such
                // an item the id 0.
                var id = (string)item.Attribute(android + "id");
                ((Menu)menu).Add(Host.Resources.Id("Id", id.Substring(id.IndexOf('/') + 1)), Host.Resources.Text((string)item.Attribute(android + "title")));
            }
        }
    }
}
