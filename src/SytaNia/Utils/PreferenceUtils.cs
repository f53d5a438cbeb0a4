/*
 * Reads and writes the app's default shared preferences through one-line getters and setters. Each
 * of them fetches the preferences again, and each setter applies its one key on its own. GetUrl
 * builds the POS page address from those values.
 */
using Android.Content;
using Android.Preferences;

namespace SytaNia.Utils
{
    public static class PreferenceUtils
    {
        private static ISharedPreferences Preferences(Context context) => PreferenceManager.GetDefaultSharedPreferences(context);

        public static bool GetBool(Context context, string key, bool defaultValue) => Preferences(context).GetBoolean(key, defaultValue);
        public static void SetBool(Context context, string key, bool value) => Preferences(context).Edit().PutBoolean(key, value).Apply();
        public static int GetInt(Context context, string key, int defaultValue) => Preferences(context).GetInt(key, defaultValue);
        public static void SetInt(Context context, string key, int value) => Preferences(context).Edit().PutInt(key, value).Apply();
        public static string GetString(Context context, string key, string defaultValue) => Preferences(context).GetString(key, defaultValue);
        public static void SetString(Context context, string key, string value) => Preferences(context).Edit().PutString(key, value).Apply();

        // The POS page: the URL as entered, or the one built from the simplified-URL settings.
        public static string GetUrl(Context context)
        {
            if (!GetBool(context, "SimplifiedUrlBool", false))
            {
                return GetString(context, "NavPOSUrl", "https://posserver.example/pos/tablet.aspx");
            }

            var url = (GetBool(context, "UsesSSL", false) ? "https://" : "http://") + GetString(context, "ComputerName", "posserver.example");
            var port = GetString(context, "Port", "8080");
            // A Port stored as an empty string leaves out the colon and the port.
            if (!string.IsNullOrEmpty(port))
            {
                url += ":" + port;
            }
            url += "/" + GetString(context, "WebService", "Bc130") + "/tablet.aspx?page=" + GetString(context, "Page", "99008880");

            var company = GetString(context, "Company", "");
            if (!string.IsNullOrEmpty(company))
            {
                // Company and tenant are escaped, so "My Co" becomes "My%20Co"; an empty value
                // adds no parameter.
                url += "&company=" + System.Uri.EscapeDataString(company);
            }
            var tenant = GetString(context, "Tenanat", "");
            if (!string.IsNullOrEmpty(tenant))
            {
                url += "&tenant=" + System.Uri.EscapeDataString(tenant);
            }
            return url;
        }
    }
}
