using System.Collections.Generic;
using System.Linq;

namespace LSRetail.Omni.Domain.DataModel.Base.Printer
{
    public enum PrintLineType
    {
        Text,
        Barcode,
        Image,
        LineFeed,
        EmptyLine
    }

    public class PrintLine
    {
        public PrintLineType LineType { get; set; }
        public string Text { get; set; }
        public FontType FontType { get; set; }
        public FontSize FontSize { get; set; }
        public BarcodeSystem BarcodeType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BarcodePosition { get; set; }
        public string Base64Image { get; set; }

        // The web POS's print buffer as receipts: one receipt per buffer index, lines in buffer order;
        // a host id keeps only the lines for that host.
        public static List<List<PrintLine>> ConvertNavToBaseReceipt(List<NavPrintBuffer> printBuffer, string hostId)
        {
            return printBuffer
                .Where(x => string.IsNullOrEmpty(hostId) || x.HostID == hostId)
                .GroupBy(x => x.BufferIndex)
                .Select(receipt => receipt.OrderBy(x => x.LineNo).Cast<PrintLine>().ToList())
                .ToList();
        }
    }

    // One line of the web POS's print buffer: the line, the receipt it belongs to and its place there.
    public class NavPrintBuffer : PrintLine
    {
        public int BufferIndex { get; set; }
        public int LineNo { get; set; }
        public string HostID { get; set; }
    }

    // Printer fonts the page sets, each "font name;height;width".
    public class PrinterConfig
    {
        public string PrinterBold { get; set; }
        public string PrinterNormal { get; set; }
        public string PrinterHigh { get; set; }
    }

    // A text line for a payment terminal's printer.
    public class ReceiptLine
    {
        public string Line { get; set; }
        public TextSize TextSize { get; set; }
        public TextWeight TextWeight { get; set; }
    }
}
