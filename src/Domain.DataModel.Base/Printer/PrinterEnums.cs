/*
 * Enums for the printer settings of a PrintLine (font type, font size, barcode symbology) and of a
 * payment terminal's ReceiptLine (text size, weight). Several names are aliases that share one
 * number.
 */
namespace LSRetail.Omni.Domain.DataModel.Base.Printer
{
    public enum FontType
    {
        Normal,
        Bold,
        Reverse,
        Bitmap,
        FontA,
        /// <summary>
        /// An alias takes its target's number, and the next plain member counts on from there. So
        /// FontA and CharacterA are 4, FontB and CharacterB are 5, and OCRFont and Courier are 6.
        /// </summary>
        CharacterA = FontA,
        FontB,
        CharacterB = FontB,
        OCRFont,
        Courier = OCRFont
    }

    public enum FontSize
    {
        Normal,
        Small,
        Large,
        Big = Large,
        DoubleSize = Large,
        /// <summary>
        /// Bold follows the DoubleSize alias (2), so its value is 3.
        /// </summary>
        Bold
    }

    public enum BarcodeSystem
    {
        Code128,
        CODE128 = Code128,
        Code128_2,
        Code128_3,
        Code39,
        CODE39 = Code39,
        Code39Normal = Code39,
        Code39Full,
        Code93,
        Code11,
        Code25,
        Itf,
        I2of5 = Itf,
        Ean13,
        EAN13 = Ean13,
        Ean8,
        EAN8 = Ean8,
        UpcA,
        UpcE,
        Codabar,
        Pdf417,
        PDF417 = Pdf417,
        QrCode,
        QR = QrCode,
        Script
    }

    public enum TextSize
    {
        /// <summary>
        /// Small is 0 here but 1 in FontSize, so casting one size enum to the other by number
        /// changes the meaning.
        /// </summary>
        Small,
        Normal,
        Big,
        ExtraBig
    }

    public enum TextWeight
    {
        Normal,
        Bold
    }
}
