/*
 * Lists printer character-set languages. The upper-case names alias earlier members, for example
 * ENGLISH equals Ank. Thai, SouthAsia, JAPANESE and MULTI_LINGUAL each have their own value.
 */
namespace Infrastructure.Devices.Printer.Base
{
    public enum PrinterLanguages
    {
        None = 0,
        NONE = None,
        Ank,
        ENGLISH = Ank,
        Chinese,
        CHINESE_SIMPLIFIED = Chinese,
        Taiwan,
        CHINESE_TRADITIONAL = Taiwan,
        Korean,
        KOREAN = Korean,
        Thai,
        SouthAsia,
        JAPANESE,
        MULTI_LINGUAL,
    }
}
