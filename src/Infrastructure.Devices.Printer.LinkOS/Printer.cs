/*
 * Drives a Zebra Link-OS printer over Bluetooth by building ZPL command strings and writing them
 * as UTF-8 bytes to a Zebra SDK connection. Connect, or the first text, barcode or receipt print,
 * finds a paired device and opens the connection. On opening it switches the printer to ZPL,
 * checks that it is ready and caches the printable width in dots. Barcode centring, bitmap scaling
 * and font choice all depend on that width. Text, barcode and line-feed output each become a
 * separate ^XA…^XZ format, while bitmaps go through the SDK's image printing. The device,
 * connection and width fields are shared state, reused across calls until Connect receives a
 * different address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Zebra.Sdk.Printer;
using Infrastructure.Devices.Printer.Base;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Zebra.Sdk.Comm;
using Infrastructure.Devices.Printer.Base.Utils;
using Zebra.Sdk.Graphics;
using Android.Graphics;

namespace Infrastructure.Devices.Printer.LinkOS
{
    public class Printer : PrinterBase
    {
        /// <summary>
        /// ^XA opens a ZPL format and ^POI rotates the output 180 degrees; most formats built here
        /// start with this and close with End.
        /// </summary>
        private const string Start = "^XA^POI";
        private const string End = "^XZ";
        private const string FieldSeparator = "^FS";
        private const string FieldData = "^FD";

        /// <summary>
        /// Printable width in dots, 0 until CheckPrinterResolution fills it once; after that it is
        /// reused for the lifetime of this object.
        /// </summary>
        private int printerPrintWidth;
        private readonly int paperSizeInMillimeters;
        private Connection connection;
        private BluetoothDevice device;

        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Bluetooth;
        public override bool UsesPrinterWidth => true;
        public string BluetoothAddressSelected { get; set; }

        public Printer(int paperSizeInMillimeters)
        {
            this.paperSizeInMillimeters = paperSizeInMillimeters;
            // An empty address makes ConnectToBluetooth choose a paired device by its name instead
            // of its address.
            BluetoothAddressSelected = string.Empty;
        }

        public override Task<bool> Connect(string connectionString)
        {
            // A changed address closes the old link and drops the cached device and connection, so
            // OpenPrinterConnection finds the new printer; the same address reuses them and only
            // reopens the link if it is closed.
            if (BluetoothAddressSelected != connectionString)
            {
                ClosePrinterConnection();
                device = null;
                connection = null;
            }
            BluetoothAddressSelected = connectionString;
            // Failures while finding the device, opening it or running the language, status and
            // resolution checks come back as false, not as an exception.
            try
            {
                OpenPrinterConnection();
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        public override Task<bool> Disconnect()
        {
            ClosePrinterConnection();
            return Task.FromResult(true);
        }

        public override Task<bool> IsConnected()
        {
            // Reports false before any connection object exists; otherwise it returns the SDK's
            // current connected flag.
            if (connection == null)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(connection.Connected);
        }

        public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
        {
            return Task.FromResult(true);
        }

        public override async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            try
            {
                // Readies the connection before the receipt is handed to base.PrintReceipt.
                if (device == null || connection == null)
                {
                    OpenPrinterConnection();
                }
                if (!connection.Connected)
                {
                    connection.Open();
                }

                return await base.PrintReceipt(receipt, allowDisconnect, printerConfig);
            }
            finally
            {
                // With allowDisconnect the link is closed after the receipt, even when printing
                // threw; passing false leaves it open for later calls.
                if (allowDisconnect && connection != null && connection.Connected)
                {
                    connection.Close();
                }
            }
        }

        public override async Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            // Builds the ZPL for the text and sends it through Print(string); note that
            // GetNormalText takes size before type.
            return await Print(GetNormalText(printerConfig, text, fontSize, fontType));
        }

        public override Task<bool> Print(string text)
        {
            // Writes raw ZPL with no status check afterwards and leaves the connection open;
            // errors from opening or writing reach the caller.
            try
            {
                // When either field is null the device is found again; OpenPrinterConnection runs
                // the language, status and resolution checks only when it opens the link itself.
                if (device == null || connection == null)
                {
                    OpenPrinterConnection();
                }
                // A cached connection closed by Disconnect or PrintReceipt is reopened here
                // without repeating those checks.
                if (!connection.Connected)
                {
                    connection.Open();
                }
                connection.Write(GetBytes(text));
            }
            catch (Exception)
            {
                throw;
            }
            return Task.FromResult(true);

        }

        public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
        {

            try
            {
                if (device == null || connection == null)
                {
                    OpenPrinterConnection();
                }

                if (!connection.Connected)
                {
                    connection.Open();
                }

                string barcode = GetBarcode(data, barcodeSystem, width, height);
                connection.Write(GetBytes(barcode));
                // Blocks until the printer has taken in the barcode format, so a printer that
                // stops being ready shows up as an exception here.
                PostPrintCheckStatus(connection);
            }
            catch (Exception e)
            {
                throw e;
            }
            return Task.FromResult(true);
        }

        public override Task<bool> PrintBitmap(Bitmap bitmap)
        {
            // Wider images are scaled down to the printable width with the same aspect ratio; for
            // example, 800x400 on 576 dots becomes 576x288. The long cast stops Height*width from
            // overflowing int before the division.
            if (bitmap.Width > printerPrintWidth)
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, printerPrintWidth, (int)((long)bitmap.Height * printerPrintWidth / bitmap.Width), false);
            }

            // Uses the existing connection as it is, because nothing in this method opens or
            // creates it.
            CheckPrinterLanguage(connection);
            PreCheckPrinterStatus(connection);
            // Sends an otherwise empty format whose ^LL sets the label length to the image height
            // before the image itself is printed.
            connection.Write(GetBytes(Start + string.Format("^LL{0}^FO0,0", bitmap.Height) + End));
            var printer = ZebraPrinterFactory.GetInstance(connection);
            // The x offset centres narrower images: a 400-dot image on 576 dots starts at
            // (576-400)/2 = 88. The final false is the SDK's insideFormat flag, so the image is
            // sent as its own format.
            printer.PrintImage(ZebraImageFactory.GetImage(bitmap), (printerPrintWidth - bitmap.Width) / 2, 0, bitmap.Width, bitmap.Height, false);
            return Task.FromResult(true);
        }

        public override Task<bool> PrintLineFeed()
        {
            return Print(LineFeed());
        }
        private void CheckPrinterResolution()
        {
            // Queries only while the width is still 0, so the first successful call fixes it.
            if (printerPrintWidth != 0)
            {
                return;
            }
            if (!connection.Connected)
            {
                connection.Open();
            }
            // Sends ~HI and waits up to 500 ms for the first bytes and 100 ms between later bytes.
            // The third comma-separated field is read as dots per millimetre: 8 dots/mm on 72 mm
            // paper gives 576, the threshold GetNormalText uses for larger fonts. A reply with
            // fewer than three fields, or a non-numeric third field, throws.
            var res = connection.SendAndWaitForResponse(GetBytes("~HI"), 500, 100, null);
            var s = System.Text.Encoding.UTF8.GetString(res, 0, res.Length);
            var fields = s.Split(',');
            int dotsPerMillimeter = Convert.ToInt32(fields[2]);
            printerPrintWidth = dotsPerMillimeter * paperSizeInMillimeters;
        }

        private void CheckPrinterLanguage(Connection connection)
        {
            if (!connection.Connected)
            {
                connection.Open();
            }

            // The printer counts as already in ZPL only when the reply lists zpl and not
            // line_print; any other reply leads to an SGD setvar and a fresh read-back.
            var languages = connection.SendAndWaitForResponse(GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            string s = System.Text.Encoding.UTF8.GetString(languages, 0, languages.Length);
            if (!s.Contains("line_print") && s.Contains("zpl"))
            {
                return;
            }

            connection.Write(GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
            var languagesAfterSet = connection.SendAndWaitForResponse(GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            s =  System.Text.Encoding.UTF8.GetString(languagesAfterSet, 0, languagesAfterSet.Length);
            // Throws if zpl is still missing after the set, so callers never write ZPL to a
            // printer that did not accept it.
            if (!s.Contains("zpl"))
            {
                var errorMessage = "Printer language not set. Not a ZPL printer.";
                throw new ApplicationException(errorMessage);
            }
        }

        private void PreCheckPrinterStatus(Connection connection)
        {
            var printer = ZebraPrinterFactory.GetInstance(connection);
            PrinterStatus printerStatus = printer.GetCurrentStatus();
            // Throws ApplicationException carrying the SDK's status text whenever the printer
            // reports that it is not ready.
            if (!printerStatus.isReadyToPrint)
            {
                var errorMessage = "Unable to print. Printer is " + printerStatus.ToString();
                throw new ApplicationException(errorMessage);
            }
        }

        private void PostPrintCheckStatus(Connection connection)
        {
            var printer = ZebraPrinterFactory.GetInstance(connection);
            var printerStatus = printer.GetCurrentStatus();
            // Polls with no delay while formats remain in the receive buffer and the printer stays
            // ready; the loop ends when the buffer drains or readiness is lost, and only the
            // second case throws.
            while (printerStatus.numberOfFormatsInReceiveBuffer > 0 && printerStatus.isReadyToPrint)
            {
                printerStatus = printer.GetCurrentStatus();
            }
            if (!printerStatus.isReadyToPrint)
            {
                var errorMessage = "Error during print. Printer status: " + printerStatus.ToString();
                throw new ApplicationException(errorMessage);
            }
        }

        private byte[] GetBytes(string str)
        {
            // UTF-8 bytes match the ^CI28 that GetNormalText puts in its normal-type text formats.
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        private void ConnectToBluetooth(string bluetoothAddress)
        {
            // Both adapter checks throw a plain Exception, which Connect turns into false.
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                throw new Exception("No Bluetooth adapter found.");
            }

            if (!adapter.IsEnabled)
            {
                throw new Exception("Bluetooth adapter is not enabled.");
            }

            // Only bonded devices are searched, so the printer must already be paired in Android.
            // Without an address, the first device whose name contains the fixed substring is
            // taken; otherwise Address must match exactly. A miss throws BluetoothException.
            if (string.IsNullOrEmpty(bluetoothAddress))
            {
                device = adapter.BondedDevices.FirstOrDefault(x => x.Name != null && x.Name.Contains("XXRAJ"));
                if (device == null)
                {
                    throw new BluetoothException("Named device not found.");
                }
            }
            else
            {
                device = adapter.BondedDevices.FirstOrDefault(x => x.Address == bluetoothAddress);
                if (device == null)
                {
                    throw new BluetoothException("Bluetooth name not found. Starts with: " + bluetoothAddress);
                }
            }
        }

        private void OpenPrinterConnection()
        {
            try
            {
                // Order matters: the device must be known before a BluetoothConnection can be
                // built from its address, and the checks need an open link. An already open
                // connection therefore skips all three checks.
                if (device == null)
                {
                    ConnectToBluetooth(BluetoothAddressSelected);
                }
                if (connection == null)
                {
                    connection = new BluetoothConnection(device.Address);
                }
                if (!connection.Connected)
                {
                    connection.Open();
                    CheckPrinterLanguage(connection);
                    PreCheckPrinterStatus(connection);
                    CheckPrinterResolution();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ClosePrinterConnection()
        {
            // Only closes the link; device and connection stay cached, so the next print reopens
            // the same printer.
            if (connection != null && connection.Connected)
            {
                connection.Close();
            }
        }

        private string QRCode(string text)
        {

            // A 300-dot label with a magnification-10 QR code at 70,10; unlike the other formats
            // it carries no ^POI.
            return "^XA^LL300^FO70,10^BQ,2,10^FDQA," + text + "^FS^XZ";
        }

        private string GetBarcode(string text, BarcodeSystem barcodeSystem, int width, int height)
        {
            // The result has the shape Start + ^FO + ^BY + ^LL + barcode field + End. Systems
            // without a case keep an empty length and empty data, giving a format with no barcode
            // field.
            var fieldOrigin = "^FO0,10";
            var labelLength = string.Empty;
            var barcodedata = string.Empty;
            var barcodeWidth = 0;
            switch (barcodeSystem)
            {
                case BarcodeSystem.Code39:
                    barcodedata += string.Format("^B3N,N,{0},Y,N", height);
                    barcodedata += FieldData + text + FieldSeparator;
                    // Estimates 13 modules per character plus 26, times the module width: 10
                    // characters at width 2 gives 312 dots, placed at (576-312)/2 = 132.
                    barcodeWidth = (text.Length * 13 + 26) * width;
                    labelLength = string.Format("^LL{0}", height + 40);
                    // A barcode that is too wide gets a smaller, floored module width. For
                    // example, 30 characters at width 2 is 832 > 576, so width = floor(576/832*2)
                    // = 1, the barcode becomes 416 dots and it is placed at 80.
                    if (barcodeWidth > printerPrintWidth)
                    {
                        width = (int)Math.Floor((((double)printerPrintWidth / barcodeWidth) * width));
                        barcodeWidth = (text.Length * 13 + 26) * width;
                    }
                    fieldOrigin = string.Format("^FO{0},10", ((printerPrintWidth - barcodeWidth) / 2));
                    break;
                case BarcodeSystem.Code128:
                    barcodedata += string.Format("^BCN,{0},Y,N,N", height);
                    barcodedata += FieldData + text + FieldSeparator;
                    // more testing showed that Link-OS xml code with more symbols takes more space, so added 11 * text.Length to account for the added symbols
                    barcodeWidth = (text.Length * 11 + 22 + 11) * width;
                    labelLength = string.Format("^LL{0}", height + 40);
                    if (barcodeWidth > printerPrintWidth)
                    {
                        width = (int)Math.Floor((((double)printerPrintWidth / barcodeWidth) * width));
                        barcodeWidth = (text.Length * 11 + 22 + 11) * width;
                    }
                    fieldOrigin = string.Format("^FO{0},10", ((printerPrintWidth - barcodeWidth) / 2));
                    break;
                case BarcodeSystem.Code11:
                case BarcodeSystem.Code25:
                case BarcodeSystem.I2of5:
                case BarcodeSystem.Script:
                case BarcodeSystem.EAN8:
                case BarcodeSystem.EAN13:
                    break;
                default:
                    break;
            }
            // ^BY uses the possibly reduced module width with a wide-to-narrow bar ratio of 2.
            var moduleWidth = string.Format("^BY{0},2", width);

            return Start + fieldOrigin + moduleWidth + labelLength + barcodedata + End;
        }

        private string GetNormalText(PrinterConfig printerConfig, string text, FontSize fontSize, FontType fontType)
        {

            string encoding = "^CI28";
            string labelLength = "^LL30";
            string fieldOrigin = "^FO1,10";
            string boldFieldOrigin = "^FO2,11";


            // Null or empty text becomes a space, so the ^FD field always holds data.
            if (String.IsNullOrEmpty(text))
            {
                text = " ";
            }

            // A configured font is used only when its string splits on ';' into exactly three
            // parts. Part 0 is bound to font Z by ^CW in a separate format, and parts 1 and 2
            // become the ^AZN height and width. Any other count falls through to the built-in
            // fonts.
            if (printerConfig != null)
            {
                // fontType Bold is checked before the size, so bold text ignores fontSize in this
                // branch.
                if (fontType == FontType.Bold)
                {
                    string[] fontConfig = FontFromConfig(printerConfig.PrinterBold);
                    if (fontConfig.Length == 3)
                    {
                        // Prints the text twice, with the second copy one dot right and down
                        // (^FO2,11 after ^FO1,10), to thicken the strokes.
                        return "^XA^POI" + @"^CW" + "Z," + fontConfig[0]
                            + @"^FS^XZ" + Start + encoding + labelLength + fieldOrigin
                        + @"^AZN," + fontConfig[1] + "," + fontConfig[2]
                            + @"^FD" + text + @"^FS" + boldFieldOrigin + @"^AZN," + fontConfig[1] + "," + fontConfig[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
                else if (fontSize == FontSize.Normal)
                {
                    string[] fontConfig = FontFromConfig(printerConfig.PrinterNormal);
                    if (fontConfig.Length == 3)
                    {
                        return "^XA^POI" + @"^CW" + "Z," + fontConfig[0]
                          + @"^FS^XZ" + Start + encoding + labelLength + fieldOrigin
                        + @"^AZN," + fontConfig[1] + "," + fontConfig[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
                else if (fontSize == FontSize.Large)
                {
                    string[] fontConfig = FontFromConfig(printerConfig.PrinterHigh);
                    if (fontConfig.Length == 3)
                    {
                        // Large text gets a 40-dot label instead of 30.
                        labelLength = "^LL40";
                        return "^XA^POI" + @"^CW" + "Z," + fontConfig[0] + @"^FS"
                             + encoding + labelLength + fieldOrigin + @"^AZN," + fontConfig[1] + "," + fontConfig[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
            }
            var font = string.Empty;
            // A printable width of 576 dots or more selects bigger built-in font sizes; a size
            // matching none of these branches leaves font empty, so no font command is sent.
            if (printerPrintWidth >= 576)
            {
                if (fontSize == FontSize.Bold)
                {
                    font = @"^AAN,2,2";
                    labelLength = "^LL30";
                }
                else if (fontSize == FontSize.Normal)
                {
                    font = @"^AAN,15,12";
                    labelLength = "^LL30";
                }
                else if (fontSize == FontSize.Large)
                {
                    font = @"^AAN,0,20";
                    labelLength = "^LL40";
                }
            }
            else
            {
                if (fontSize == FontSize.Bold)
                {
                    font = @"^AAN,10,6";
                    labelLength = "^LL30";
                }
                else if (fontSize == FontSize.Normal)
                {
                    font = @"^AB,N";
                    labelLength = "^LL30";
                }
                else if (fontSize == FontSize.Large)
                {
                    font = @"^AF,N,8,8";
                    labelLength = "^LL40";
                }
            }

            // Bold repeats the one-dot double strike without ^CI28, while Normal and Reverse get a
            // single field with ^CI28. Any other fontType gives an empty string, which Print
            // writes as zero bytes.
            if (fontType == FontType.Bold)
            {
                return Start + labelLength + fieldOrigin + font + @"^FD" + text + @"^FS" + boldFieldOrigin + font + @"^FD" + text + @"^FS" + End;
            }
            if (fontType == FontType.Normal || fontType == FontType.Reverse)
            {
                return Start + encoding + labelLength + fieldOrigin + font + @"^FD" + text + @"^FS" + End;
            }

            return string.Empty;
        }

        private string[] FontFromConfig(string config)
        {
            // Split keeps empty parts, so an empty middle entry still counts toward the three
            // parts GetNormalText requires.
            return config.Split(';');
        }

        private string LineFeed()
        {
            // An 80-dot label whose only field is three spaces, giving vertical blank space on the
            // paper.
            return Start + @"^LL80" + @"^FO1,10" + @"^AD,N" + @"^FD   " + @"^FS" + End;
        }

        private string SolidLine()
        {
            // Forty-nine underscores in font P on a 60-dot label form a horizontal rule.
            return Start + @"^LL60" + @"^FO1,10" + @"^AP,N" + @"^FD" + string.Empty.PadRight(49, '_') + @"^FS" + End;
        }
    }
}
