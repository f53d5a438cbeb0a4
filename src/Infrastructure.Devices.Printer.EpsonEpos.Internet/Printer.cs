/*
 * Connects an Epson ePOS printer over Ethernet by prefixing the address with "TCP:" before the
 * base connect step, reporting the outcome as an already-completed task.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Infrastructure.Devices.Printer.Base;

namespace Infrastructure.Devices.Printer.EpsonEpos.Internet
{
    public class Printer : EposPrinter
    {
        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Ethernet;

        public Printer(Context context, PrinterModels printerModel, PrinterLanguages printerLanguage)
            : base(context, printerModel, printerLanguage)
        {

        }

        public override Task<bool> Connect(string connectionString)
        {
            try
            {
                // This runs before base.Connect, so the base step happens only if this call didn't
                // throw.
                printer.Connect("TCP:" + connectionString, -2);
                base.Connect(connectionString);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // An exception from either connect call is swallowed and reported as false.
                return Task.FromResult(false);
            }
        }
    }
}
