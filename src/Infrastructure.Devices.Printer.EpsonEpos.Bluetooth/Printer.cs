/*
 * Connects an Epson ePOS printer over Bluetooth by prefixing the given address with "BT:" and
 * reporting success or failure as a completed Task result instead of throwing.
 */
using Android.Content;
using Infrastructure.Devices.Printer.Base;
using System;
using System.Threading.Tasks;

namespace Infrastructure.Devices.Printer.EpsonEpos.Bluetooth
{
    public class Printer : EposPrinter
    {
        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.BLUETOOTH;

        public Printer(Context context, PrinterModels printerModel, PrinterLanguages printerLanguage) : base(context, printerModel, printerLanguage)
        {
        }

        public override Task<bool> Connect(string connectionString)
        {
            try
            {
                printer.Connect("BT:" + connectionString, -2);
                // Runs only after the device connect above returns without throwing.
                base.Connect(connectionString);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // An exception from either connect call ends here as false.
                return Task.FromResult(false);
            }
        }
    }
}
