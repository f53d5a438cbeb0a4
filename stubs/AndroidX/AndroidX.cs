// Stand-in for AndroidX.AppCompat, AndroidX.Core and AndroidX.RecyclerView: the app-compat activity with its
// action bar, popup menus the host can answer, colours and permissions, FileProvider URIs for the authorities
// the manifest declares, and a RecyclerView whose rows are bound from its adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using AndroidHost;

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Imitates the app-compat activity, popup menus, colours, permissions, FileProvider and a
    /// RecyclerView that binds every row.
    /// </summary>
    public class ActionBar : Java.Lang.Object
    {
        public float Elevation { get; set; }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class PopupMenu : Java.Lang.Object
    {
        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        private IOnMenuItemClickListener listener;

        public PopupMenu(Context context, View anchor, int gravity) { Menu = new Android.Views.Menu(context); }

        public IMenu Menu { get; }
        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => this.listener = listener;
        public void Show() => Host.ShowPopup(this);
        public void Dismiss() => Host.DismissPopup(this);

        internal IEnumerable<string> Items => Enumerable.Range(0, Menu.Size()).Select(i => Menu.GetItem(i).TitleFormatted);

        internal void Choose(string title)
        {
            Dismiss();
            listener?.OnMenuItemClick(Enumerable.Range(0, Menu.Size()).Select(Menu.GetItem).First(i => i.TitleFormatted == title));
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        /// <summary>
        /// Returns a new blank Drawable whatever the resource id, unlike Android, which loads the
        /// drawable the id names.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int resId) => new Android.Graphics.Drawables.Drawable();
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => Host.Resources.Color(id);
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Host.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Host.Manifest.ProviderAuthorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            return Host.ContentUri(authority, file.Path);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Always false in this stub; Android returns true once the user has denied the permission
        /// but not barred further requests.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;

        public RecyclerView(Context context) : base(context) { }

        public bool HasFixedSize { get; set; }
        public void SetLayoutManager(LayoutManager layout) { }
        public void AddItemDecoration(ItemDecoration decor) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            adapter.Attached = this;
            Bind();
        }

        /// <summary>
        /// Binds a new holder for every item with view type 0; RecyclerView makes holders only for
        /// visible rows, reuses them and asks the adapter for view types.
        /// </summary>
        internal void Bind()
        {
            RemoveAllViews();
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Attached { get; set; }
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => Attached?.Bind();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class ItemDecoration : Java.Lang.Object { }
        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
