/*
 * Maps printer driver kinds to the fixed numbers 0 to 8. Each extra name aliases one of those
 * numbers, so None, NONE and NavPrint are all 0, and EPSON equals EpsonEposNetwork (7). Because of
 * these aliases, converting a value back to a name may not give the name that was originally used.
 */
namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterTypes
    {
        NavPrint = 0,
        None = NavPrint,
        NONE = NavPrint,
        BixilonSPP = 1,
        BixAndroid2035Bt = BixilonSPP,
        BIXOLON = BixilonSPP,
        ZQ110 = 2,
        Demo = 3,
        Screen = Demo,
        ANDROID = Demo,
        PedPrint = 4,
        PEDPrinter = PedPrint,
        PAXA35 = PedPrint,
        ZebraLinkOS = 5,
        LinkOS = ZebraLinkOS,
        ZQ220 = ZebraLinkOS,
        EpsonEposBluetooth = 6,
        EpsonEposNetwork = 7,
        EpsonEposInternet = EpsonEposNetwork,
        EPSON = EpsonEposNetwork,
        STAR = 8,
    }
}
