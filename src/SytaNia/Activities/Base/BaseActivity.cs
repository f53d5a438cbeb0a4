/*
 * Locks every activity built on this class to landscape or portrait when it is created, using a
 * stored preference; resume and pause only call the base class.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using SytaNia.Utils;

namespace SytaNia.Activities.Base
{
    public class BaseActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CheckPhoneOrientation();
        }

        /// <summary>
        /// Because it is public, it can apply the setting again after creation.
        /// </summary>
        public void CheckPhoneOrientation()
        {
            // A missing "LandscapeModeOn" key reads as false, so portrait is the default.
            var isLandscape = PreferenceUtils.GetBool(this, "LandscapeModeOn", false);

            if (isLandscape)
            {
                RequestedOrientation = ScreenOrientation.Landscape;

            }
            else
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }
    }
}
