/*
 * Lists printer connection kinds. Aliases share a value, so Ethernet, ETHERNET and Internet all
 * equal Network, and PED and Altapay equal Font.
 */
namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterConnectionTypes
    {
        None = 0,
        Bluetooth,
        BLUETOOTH = Bluetooth,
        Network,
        Ethernet = Network,
        ETHERNET = Network,
        Internet = Network,
        Font,
        PED = Font,
        Altapay = Font
    }
}
