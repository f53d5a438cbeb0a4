using System;
using System.IO;
using AndroidHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SytaNia.Tests
{
    // Every test starts on a fresh device: no app data, no paired devices, no screens.
    public abstract class HostTest
    {
        protected HostTest()
        {
            Host.Reset(Path.Combine(Path.GetTempPath(), "sytania-tests"));
        }
    }
}
