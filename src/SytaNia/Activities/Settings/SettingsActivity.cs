/*
 * A launcher activity that hosts the settings screen. On creation it marks settings as opened,
 * makes sure the log table exists and adds a SettingsFragment under a fixed tag. Back presses are
 * handed to that fragment's GoBack when it is found, and otherwise the activity finishes.
 */
using Android.App;
using SytaNia.Activities.Base;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Content.PM;
using SytaNia.Utils;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;

namespace SytaNia.Activities.Settings
{
    /// <summary>
    /// Screen size and orientation changes are declared as handled, so rotating the device does not
    /// recreate the activity.
    /// </summary>
    [Activity(
        Label = "@string/app_settings_name",
        MainLauncher = true,
        TaskAffinity = "AppShell.Activities.SettingsActivity",
        Icon = "@drawable/ic_settings_launcher",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SettingsActivity : BaseActivity
    {
        private const string SettingsFragmentTag = "SettingsFragmentTag";

        protected override void OnCreate(Bundle bundle)
        {
            PreferenceUtils.SetBool(this, "SettingsOpened", true);

            base.OnCreate(bundle);

            // The table is created only if absent, so this is harmless on every launch.
            DB.CreateTables("", "CREATE TABLE IF NOT EXISTS LOGTABLE(\r\n                                                ID\tinteger PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n\t                                            LOGLEVEL\tsmallint NOT NULL,\r\n\t                                            LOGTYPE\tsmallint NOT NULL,\r\n\t                                            MESSAGE\tnvarchar(2000) NULL COLLATE NOCASE,\r\n\t                                            STACKTRACE\tnvarchar(2000) NULL COLLATE NOCASE,\r\n\t                                            CREATEDATE\tdatetime NOT NULL DEFAULT (datetime('now', 'localtime')));");
            SetContentView(Resource.Layout.activity_settings);

            // With a saved bundle, the fragment manager restores the fragment itself; adding it
            // again would stack a second copy.
            if (bundle == null)
            {
                FragmentTransaction fragmentTransaction = this.SupportFragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.container, new SettingsFragment(), SettingsFragmentTag);
                fragmentTransaction.Commit();
            }

            if (SupportActionBar != null)
                SupportActionBar.Elevation = 0;
        }

        public override void OnBackPressed()
        {
            var fragment = SupportFragmentManager.FindFragmentByTag(SettingsFragmentTag);

            if (fragment is SettingsFragment settingsFragment)
            {
                settingsFragment.GoBack();
            }
            else
            {
                Finish();
            }
        }
    }
    
}
