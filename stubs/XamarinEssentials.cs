// Stand-in for the Xamarin.Essentials package: the device and app the host stands for.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => "Android host stand-in";
        public static string Manufacturer => "SytaNia";
        public static string VersionString => System.Environment.OSVersion.VersionString;
    }

    public static class AppInfo
    {
        public static string PackageName => AndroidHost.Host.Manifest.Package;
    }
}
