// Stand-in for the Plugin.Settings package (Xamarin settings plugin): values kept in the host's default shared preferences.
using Android.App;
using Android.Content;
using Android.Preferences;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static Abstractions.ISettings Current { get; } = new Settings();

        private class Settings : Abstractions.ISettings
        {
            private static ISharedPreferences Preferences => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            /// <summary>
            /// The fileName argument is ignored here, unlike Plugin.Settings, which keeps values in
            /// a named preferences file when one is given.
            /// </summary>
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Preferences.GetString(key, defaultValue);

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                Preferences.Edit().PutString(key, value).Apply();
                return true;
            }
        }
    }
}
