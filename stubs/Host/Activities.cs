// Stand-in for Android's activity manager: the back stack, starting and finishing activities after the
// current callback, intents resolved to the app's activities (by class, or ACTION_VIEW by the scheme an
// [IntentFilter] registers) or recorded as sent out to other apps, results and permissions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidHost
{
    public class SentIntent
    {
        internal SentIntent(Intent intent, int requestCode, object target)
        {
            Intent = intent;
            RequestCode = requestCode;
            Target = target;
        }

        public Intent Intent { get; }
        public int RequestCode { get; }
        internal object Target { get; }
        public override string ToString() => Intent.ToString();
    }

    public static partial class Host
    {
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly List<Type> activityTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null).ToList();

        public static IReadOnlyList<Activity> Activities => stack;
        public static Activity Top => stack.LastOrDefault();
        public static List<SentIntent> SentIntents { get; } = new List<SentIntent>();
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        // The launcher entry whose icon is the app's icon (the others are further launcher entries).
        public static Type LauncherActivity =>
            activityTypes.Where(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)
                .OrderBy(t => t.GetCustomAttribute<ActivityAttribute>().Icon == Manifest.Icon ? 0 : 1).First();

        // Starts a launcher entry, as tapping its icon does: the app's launcher activity, or the one named.
        public static Activity Start(string activityName = null)
        {
            var type = activityName == null ? LauncherActivity : activityTypes.Single(t => t.Name == activityName);
            Main.Run(() => Launch(type, new Intent(Intent.ActionMain).SetClass(null, type)));
            Idle();
            return Top;
        }

        // Waits until the main thread has had nothing to do for a while.
        public static void Idle(int quietMillis = 150) => Main.WaitIdle(quietMillis);

        internal static void StartActivity(Context from, Intent intent, int requestCode, object resultTarget) =>
            Main.Post(() => Dispatch(intent, requestCode, resultTarget));

        // Starts an intent as another app would send it to this device (e.g. a payment app answering).
        public static void Deliver(Intent intent)
        {
            Main.Post(() => Dispatch(intent, -1, null));
            Idle();
        }

        private static void Dispatch(Intent intent, int requestCode, object resultTarget)
        {
            var type = intent.Component;
            if (type == null && intent.Action == Intent.ActionView && intent.Data != null)
            {
                type = activityTypes.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                    .Any(f => f.Actions.Contains(Intent.ActionView) && f.DataScheme == intent.Data.Scheme));
            }
            if (type == null)
            {
                lock (SentIntents) SentIntents.Add(new SentIntent(intent, requestCode, resultTarget));
                return;
            }

            var existing = stack.LastOrDefault(a => a.GetType() == type);
            if (existing != null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                foreach (var above in stack.Skip(stack.IndexOf(existing) + 1).Reverse().ToList()) Destroy(above);
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    if (existing.Resumed) existing.PerformPause();
                    existing.PerformNewIntent(intent);
                    existing.PerformResume();
                    return;
                }
                Destroy(existing);
            }
            Launch(type, intent);
        }

        private static void Launch(Type type, Intent intent)
        {
            var previous = Top;
            if (previous != null && previous.Resumed) previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            stack.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                // Finished in OnCreate: destroyed at once, without being started.
                Destroy(activity);
                if (Top != null && !Top.Resumed) Top.PerformResume();
                return;
            }
            activity.PerformStart();
            activity.PerformResume();
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Main.Post(() =>
            {
                if (!stack.Contains(activity)) return;
                bool wasTop = Top == activity;
                Destroy(activity);
                if (wasTop && Top != null && !Top.Resumed) Top.PerformResume();
            });
        }

        private static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            if (activity.Resumed) activity.PerformPause();
            activity.PerformStop();
            stack.Remove(activity);
            lock (Dialogs) Dialogs.RemoveAll(d => d.Context == activity);
            activity.PerformDestroy();
        }

        // Permissions are granted when asked for; the answer reaches the fragment after the current callback.
        internal static void RequestPermissions(AndroidX.Fragment.App.Fragment fragment, string[] permissions, int requestCode)
        {
            GrantedPermissions.UnionWith(permissions);
            Main.Post(() => fragment.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        // Another app answers an intent that was started for a result.
        public static void Reply(SentIntent sent, Result result, Intent data)
        {
            Main.Post(() =>
            {
                if (sent.Target is AndroidX.Fragment.App.Fragment fragment) fragment.OnActivityResult(sent.RequestCode, (int)result, data);
                else if (sent.Target is Activity activity) activity.PerformActivityResult(sent.RequestCode, result, data);
            });
            Idle();
        }
    }
}
