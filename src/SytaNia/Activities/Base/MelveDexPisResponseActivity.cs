/*
 * Passes view intents that use the custom scheme declared below on to WebViewActivity, then
 * finishes itself.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace SytaNia.Activities.Base
{
    [Activity(Label = "")]
    [IntentFilter(new[] { Intent.ActionView },
                  Categories = new[] { Intent.CategoryDefault },
                  DataScheme = "DordaVia.AppShell.MelveDexPisResponseActivity")]
    public class MelveDexPisResponseActivity : WebViewActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The copy keeps the incoming URI and extras.
            var newIntent = new Intent(Intent);
            newIntent.SetClass(this, typeof(WebViewActivity));

            // Together with ClearTop, SingleTop reuses a WebViewActivity already in the task,
            // clears the activities above it and delivers the intent to that instance.
            newIntent.AddFlags(ActivityFlags.SingleTop);
            newIntent.AddFlags(ActivityFlags.ClearTop);

            this.StartActivity(newIntent);
            Finish();
        }
    }
}
