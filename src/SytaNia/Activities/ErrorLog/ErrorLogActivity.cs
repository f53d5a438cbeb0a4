/*
 * Shows two pages of error logs in a swipeable, scrollable tab strip, with the tab bar colored
 * from app color resources. OnCreate inflates the layout and attaches a pager adapter. The adapter
 * builds one ErrorLogFragment per page. It passes each page's LogType to the fragment through the
 * fragment's arguments bundle and gives each tab a matching title.
 */
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Android.OS;
using Android.Graphics;
using SytaNia.Activities.Base;
using AndroidX.Core.Content;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using Android.App;
using Android.Content.PM;

namespace SytaNia.Activities.ErrorLog
{
    /// <summary>
    /// Because orientation and screen size changes are handled here, rotation does not recreate the
    /// activity, so the pager and tab setup in OnCreate does not rerun for those changes.
    /// </summary>
    [Activity(Label = "Error Log", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]

    public class ErrorLogActivity : BaseActivity
    {
        private ViewPager viewpager;
        private TabLayout tabLayout;
        private LogPagerAdapter adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.error_log);
            viewpager = FindViewById<ViewPager>(Resource.Id.viewpager);
            // The support fragment manager owns the page fragments that the state adapter creates
            // and restores.
            adapter = new LogPagerAdapter(SupportFragmentManager, this);
            viewpager.Adapter = adapter;
            tabLayout = FindViewById<TabLayout>(Resource.Id.tablayout);
            tabLayout.SetBackgroundResource(Resource.Color.app_primary_color);
            tabLayout.SetTabTextColors(new Color(ContextCompat.GetColor(this, Resource.Color.app_secondary_color))
              , new Color(ContextCompat.GetColor(this, Resource.Color.app_primary_light_variant_color)));
            tabLayout.TabMode = TabLayout.ModeScrollable;
            tabLayout.TabGravity = TabLayout.GravityCenter;
            // Zero elevation removes the action bar shadow; the step is skipped when the theme
            // provides no support action bar.
            if (SupportActionBar != null)
            {
                SupportActionBar.Elevation = 0;
            }
        }

        private class LogPagerAdapter : FragmentStatePagerAdapter
        {
            private readonly Context context;

            public LogPagerAdapter(AndroidX.Fragment.App.FragmentManager fm, Context context) : base(fm)
            {
                this.context = context;
            }

            /// <summary>
            /// Position 1 maps to MelveDex and every other position to AppShell. A new fragment is
            /// built on each call, and the type is stored as an int under the "LogType" key, which
            /// ErrorLogFragment reads back in OnCreateView.
            /// </summary>
            public override AndroidX.Fragment.App.Fragment GetItem(int position)
            {
                LogType logType = LogType.AppShell;
                if (position == 1)
                    logType = LogType.MelveDex;

                var fragment = new ErrorLogFragment
                {
                    Arguments = new Bundle()
                };
                fragment.Arguments.PutInt("LogType", (int)logType);
                return fragment;

            }

            /// <summary>
            /// Uses the same split as GetItem: position 0 gets the AppShell title and any other
            /// position gets the MelveDex title.
            /// </summary>
            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                if (position == 0)
                    return new Java.Lang.String(context.GetString(Resource.String.log_title_appshell));
                else
                    return new Java.Lang.String(context.GetString(Resource.String.log_title_melvedex));

            }

            /// <summary>
            /// Fixes the pager at two pages, so positions are only 0 and 1.
            /// </summary>
            public override int Count => 2;
        }
    }
}
