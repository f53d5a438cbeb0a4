using System;
using System.IO;
using System.Reflection;
using AndroidHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SytaNia.Tests
{
    // Every test starts on a fresh device: no app data, no paired devices, no screens.
    public abstract class HostTest
    {
        protected HostTest()
        {
            // Reset also wipes the temp folder that holds the app's files.
            Host.Reset(Path.Combine(Path.GetTempPath(), "sytania-tests"));
            // A new process: the app's statics start empty.
            AppData.Printer = null;
            AppData.PaymentService = null;
            // GetPaymentService keeps its instance in this private static; clearing it makes each
            // test build a new one.
            typeof(PaymentService).GetField("paymentService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
