// Stand-in for Android's small namespaces the app names: Android.Manifest, Android.Provider, Android.Resource.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // Android's own resources.
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
