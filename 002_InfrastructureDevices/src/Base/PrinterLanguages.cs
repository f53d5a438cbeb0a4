namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterLanguages
    {
        None = 0,
        Ank,
        Chinese,
        Taiwan,
        Korean,
        Thai,
        SouthAsia,
    }
}
