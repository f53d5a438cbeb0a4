using AndroidHost;
using Xunit;

namespace SytaNia.Tests
{
    public class SmokeTest : HostTest
    {
        [Fact]
        public void HostReadsTheManifestAndResources()
        {
            Assert.Equal("com.melrivik.AppShell", Host.Manifest.Package);
            Assert.Equal("SytaNia", Host.Resources.Text("@string/app_name"));
        }
    }
}
