// Stand-in for AndroidX.Fragment and AndroidX.ViewPager: fragments with their lifecycle and options menus,
// transactions committed after the current callback, and a pager that shows one page at a time with the
// pages beside it kept ready (as a FragmentStatePagerAdapter does), linked to a TabLayout placed inside it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidHost;

namespace AndroidX.Fragment.App
{
    /// <summary>
    /// Imitates fragments and their managers, with transaction commits and pager page creation
    /// posted to the host's main queue, and a pager that keeps the pages beside the current one.
    /// </summary>
    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this, null));
        internal override FragmentManager Fragments => fragments;
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager childFragments;

        public FragmentActivity Activity { get; private set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsResumed { get; private set; }
        public string Tag { get; private set; }
        public View View { get; private set; }
        public FragmentManager ChildFragmentManager => childFragments ?? (childFragments = new FragmentManager(Activity, this));
        internal bool MenuVisible { get; private set; } = true;
        internal ViewGroup Container { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void SetMenuVisibility(bool menuVisible) => MenuVisible = menuVisible;
        public string GetString(int resId) => Activity.GetString(resId);
        public void StartActivity(Intent intent) => Host.StartActivity(Activity, intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(Activity, intent, requestCode, this);
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode);

        internal void Add(FragmentActivity activity, ViewGroup container, string tag)
        {
            Activity = activity;
            Container = container;
            Tag = tag;
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(activity), container, null);
            if (View != null) container?.AddView(View);
        }

        internal void Remove()
        {
            if (IsResumed) PerformPause();
            OnDestroy();
            if (View != null) Container?.RemoveView(View);
            Activity = null;
        }

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
            childFragments?.DispatchResume();
        }

        internal void PerformPause()
        {
            childFragments?.DispatchPause();
            IsResumed = false;
            OnPause();
        }

        internal void CreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (!MenuVisible) return;
            if (HasOptionsMenu) OnCreateOptionsMenu(menu, inflater);
            childFragments?.CreateOptionsMenu(menu, inflater);
        }

        internal bool OptionsItemSelected(IMenuItem item) =>
            MenuVisible && ((HasOptionsMenu && OnOptionsItemSelected(item)) || (childFragments?.OptionsItemSelected(item) ?? false));
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly Fragment parent;
        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => fragments.FirstOrDefault(f => f.Tag == tag);

        private bool HostResumed => parent?.IsResumed ?? activity.Resumed;

        internal void Add(Fragment fragment, ViewGroup container, string tag)
        {
            fragments.Add(fragment);
            fragment.Add(activity, container, tag);
            if (HostResumed) fragment.PerformResume();
        }

        internal void Remove(Fragment fragment)
        {
            fragments.Remove(fragment);
            fragment.Remove();
        }

        internal void Replace(int containerViewId, Fragment fragment, string tag)
        {
            // When no view has containerViewId, the container is null here and the fragment is
            // added with no view placed; Android throws IllegalArgumentException instead.
            var container = (ViewGroup)(parent != null ? parent.View.FindViewById(containerViewId) : activity.FindViewById(containerViewId));
            foreach (var old in fragments.Where(f => f.Container == container).ToList()) Remove(old);
            Add(fragment, container, tag);
        }

        internal void DispatchResume() { foreach (var f in fragments.ToList()) f.PerformResume(); }
        internal void DispatchPause() { foreach (var f in fragments.ToList()) f.PerformPause(); }
        internal void CreateOptionsMenu(IMenu menu, MenuInflater inflater) { foreach (var f in fragments.ToList()) f.CreateOptionsMenu(menu, inflater); }
        internal bool OptionsItemSelected(IMenuItem item) => fragments.ToList().Any(f => f.OptionsItemSelected(item));
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.Replace(containerViewId, fragment, tag));
            return this;
        }

        // As on Android, a commit runs after the current callback.
        public int Commit()
        {
            Host.Main.Post(() => operations.ForEach(o => o()));
            // Returns 0 in this stub; Android returns the back stack entry id, or a negative
            // number when the transaction was not added to the back stack.
            return 0;
        }
    }

    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager manager;
        private readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract Fragment GetItem(int position);

        internal override void Show(AndroidX.ViewPager.Widget.ViewPager pager, int current)
        {
            for (int i = 0; i < Count; i++)
            {
                // Keeps one page on each side of the current one, as ViewPager does by default,
                // but a removed page's state is not saved, so the fragment GetItem returns later
                // starts with no saved state, where Android hands it the state saved when the page
                // was destroyed.
                bool keep = Math.Abs(i - current) <= 1;
                if (keep && !pages.ContainsKey(i))
                {
                    var fragment = GetItem(i);
                    fragment.SetMenuVisibility(false);
                    manager.Add(fragment, pager, null);
                    pages[i] = fragment;
                }
                else if (!keep && pages.TryGetValue(i, out var gone))
                {
                    manager.Remove(gone);
                    pages.Remove(i);
                }
            }
            foreach (var page in pages) page.Value.SetMenuVisibility(page.Key == current);
        }

        internal override View PageView(int position) => pages.TryGetValue(position, out var f) ? f.View : null;
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        internal abstract void Show(ViewPager pager, int current);
        internal abstract View PageView(int position);
    }

    public class ViewPager : Android.Views.ViewGroup
    {
        private PagerAdapter adapter;
        private int currentItem;

        public ViewPager(Context context) : base(context) { }

        // Pages are made at the next layout pass.
        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                Host.Main.Post(Populate);
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set
            {
                // No clamping here; Android's ViewPager turns a value below 0 into 0 and one past
                // the last page into the last page.
                currentItem = value;
                Populate();
            }
        }

        private void Populate()
        {
            adapter.Show(this, currentItem);
            foreach (var tabs in base.Children.OfType<Google.Android.Material.Tabs.TabLayout>()) tabs.Link(this);
        }

        // On screen: the decor views (tabs) and the current page.
        internal override IEnumerable<View> Children =>
            base.Children.Where(c => c is Google.Android.Material.Tabs.TabLayout || c == adapter?.PageView(currentItem));
    }
}
