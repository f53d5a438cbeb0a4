namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterConnectionTypes
    {
        None = 0,
        Bluetooth,
        Network,
        Font
    }
}
