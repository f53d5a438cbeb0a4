namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterTypes
    {
        NavPrint = 0,
        BixilonSPP = 1,
        ZQ110 = 2,
        Demo = 3,
        PedPrint = 4,
        ZebraLinkOS = 5,
        EpsonEposBluetooth = 6,
        EpsonEposNetwork = 7,
    }
}
