using Infrastructure.Devices.Printer.Base;

namespace SytaNia
{
    // What the app keeps while it runs: the printer in use and the payment service the POS screen connected.
    public static class AppData
    {
        /// <summary>
        /// Static, so one printer and payment service are shared by every screen for the life of
        /// the process.
        /// </summary>
        public static PrinterBase Printer { get; set; }
        public static PaymentService PaymentService { get; set; }
    }
}
