// Stand-in for Google.Android.Material: tabs (titles from the pager they sit in) and text input layouts with errors.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Google.Android.Material.Tabs
{
    public class TabLayout : global::Android.Views.ViewGroup
    {
        public const int ModeScrollable = 0;
        public const int GravityCenter = 1;

        private AndroidX.ViewPager.Widget.ViewPager pager;

        public TabLayout(Context context) : base(context) { }

        public int TabMode { get; set; }
        public int TabGravity { get; set; }
        /// <summary>
        /// Colors passed here are dropped in this stub, unlike Material's TabLayout, which applies
        /// them to the tab titles.
        /// </summary>
        public void SetTabTextColors(Color normalColor, Color selectedColor) { }

        internal void Link(AndroidX.ViewPager.Widget.ViewPager pager) => this.pager = pager;

        internal IEnumerable<string> Titles => pager == null ? Enumerable.Empty<string>()
            : Enumerable.Range(0, pager.Adapter.Count).Select(i => pager.Adapter.GetPageTitleFormatted(i)?.ToString());

        internal void Select(string title) => pager.CurrentItem = Titles.ToList().IndexOf(title);

        internal override string Describe() =>
            "tabs: " + string.Join(" ", Titles.Select((t, i) => i == pager.CurrentItem ? "[" + t + "]" : t));
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }

        public string Error { get; set; }
        public bool ErrorEnabled { get; set; }

        internal override string Describe() => ErrorEnabled && !string.IsNullOrEmpty(Error) ? "! " + Error : null;
    }
}
