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
        private const string Start = "^XA^POI";
        private const string End = "^XZ";
        private const string FieldSeperator = "^FS";
        private const string FieldData = "^FD";

        private int printerPrintWidth;
        private readonly int paperSizeInMillimeters;
        private Connection connection;
        private BluetoothDevice device;

        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Bluetooth;
        public override bool UsesPrinterWidth => true;
        public string BluetoothNameSelected { get; set; }

        public Printer(int paperSizeInMillimeters)
        {
            this.paperSizeInMillimeters = paperSizeInMillimeters;
            BluetoothNameSelected = string.Empty;
        }

        public override Task<bool> Connect(string connectionString)
        {
            BluetoothNameSelected = connectionString;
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
                if (device == null || connection == null)
                {
                    OpenPrinterConnection();
                }
                if (!connection.Connected)
                {
                    connection.Open();
                }

                var s = await base.PrintReceipt(receipt, true, printerConfig);

                return s;
            }
            finally
            {
                if (connection.Connected)
                {
                    connection.Close();
                }
            }
        }

        public override async Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            var str = GetNormalText(printerConfig, text, fontSize, fontType);
            var resp = await Print(str);
            return resp;
        }

        public override Task<bool> Print(string text)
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
            if (bitmap.Width > printerPrintWidth)
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, printerPrintWidth, (int)((long)bitmap.Height * printerPrintWidth / bitmap.Width), false);
            }

            CheckPrinterLanguage(connection);
            PreCheckPrinterStatus(connection);
            connection.Write(GetBytes(Start + string.Format("^LL{0}^FO0,0", bitmap.Height) + End));
            var printer = ZebraPrinterFactory.GetInstance(connection);
            ((GraphicsUtil)printer).PrintImage(ZebraImageFactory.GetImage(bitmap), (printerPrintWidth - bitmap.Width) / 2, 0, bitmap.Width, bitmap.Height, false);
            return Task.FromResult(true);
        }

        public override Task<bool> PrintLineFeed()
        {
            return Print(LineFeed());
        }
        private void CheckPrinterResolution()
        {
            if (printerPrintWidth != 0)
            {
                return;
            }
            if (!connection.Connected)
            {
                connection.Open();
            }
            var res = connection.SendAndWaitForResponse(GetBytes("~HI"), 500, 100, null);
            var s = System.Text.Encoding.UTF8.GetString(res, 0, res.Length);
            var strarr = s.Split(',');
            int dotsMillimeters = Convert.ToInt32(strarr[2]);
            printerPrintWidth = dotsMillimeters * paperSizeInMillimeters;
        }

        private void CheckPrinterLanguage(Connection connection)
        {
            if (!connection.Connected)
            {
                connection.Open();
            }

            var res2 = connection.SendAndWaitForResponse(GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            string s = System.Text.Encoding.UTF8.GetString(res2, 0, res2.Length);
            if (!s.Contains("line_print") && s.Contains("zpl"))
            {
                return;
            }

            connection.Write(GetBytes("! U1 setvar \"device.languages\" \"zpl\"\r\n"));
            var res = connection.SendAndWaitForResponse(GetBytes("! U1 getvar \"device.languages\"\r\n"), 500, 100, null);
            s =  System.Text.Encoding.UTF8.GetString(res, 0, res.Length);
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
            byte[] bytes = new byte[str.Length];
            bytes = System.Text.Encoding.UTF8.GetBytes(str);
            return bytes;
        }

        private void ConnectToBluetooth(string bluetoothAddress)
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                throw new Exception("No Bluetooth adapter found.");
            }

            if (!adapter.IsEnabled)
            {
                throw new Exception("Bluetooth adapter is not enabled.");
            }

            if (string.IsNullOrEmpty(bluetoothAddress))
            {
                device = adapter.BondedDevices.FirstOrDefault(x => x.Name.Contains("XXRAJ"));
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
                if (device == null)
                {
                    ConnectToBluetooth(BluetoothNameSelected);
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
            if (connection != null && connection.Connected)
            {
                connection.Close();
            }
        }

        private string QRCode(string text)
        {

            string qrCodeWithPorts = "^XA^LL300^FO70,10^BQ,2,10^FDQA," + text + "^FS^XZ";

            return qrCodeWithPorts;
        }

        private string GetBarcode(string text, BarcodeSystem barcodeSystem, int width, int height)
        {
            var start = "^FO0,10";
            var end = string.Empty;
            var barcodedata = string.Empty;
            var x = 0;
            switch (barcodeSystem)
            {
                case BarcodeSystem.Code39:
                    barcodedata += string.Format("^B3N,N,{0},Y,N", height);
                    barcodedata += FieldData + text + FieldSeperator;
                    x = (text.Length * 13 + 26) * width;
                    end = string.Format("^LL{0}", height + 40);
                    if (x > printerPrintWidth)
                    {
                        width = (int)Math.Floor((((double)printerPrintWidth / (double)x) * (double)width));
                        x = (text.Length * 13 + 26) * width;
                    }
                    start = string.Format("^FO{0},10", ((printerPrintWidth - x) / 2));
                    break;
                case BarcodeSystem.Code128:
                    barcodedata += string.Format("^BCN,{0},Y,N,N", height);
                    barcodedata += FieldData + text + FieldSeperator;
                    // more testing showed that Link-OS xml code with more symbols takes more space, so added 11 * text.Length to account for the added symbols
                    x = (text.Length * 11 + 22 + 11) * width;
                    end = string.Format("^LL{0}", height + 40);
                    if (x > printerPrintWidth)
                    {
                        width = (int)Math.Floor((((double)printerPrintWidth / (double)x) * (double)width));
                        x = (text.Length * 11 + 22 + 11) * width;
                    }
                    start = string.Format("^FO{0},10", ((printerPrintWidth - x) / 2));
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
            var p = string.Format("^BY{0},2", width);

            return Start + start + p + end + barcodedata + End;
        }

        private string GetNormalText(PrinterConfig printerConfig, string text, FontSize fontSize, FontType fontType)
        {

            string csF = "^CI28";
            string llF = "^LL30";
            string pF = "^FO1,10";
            string ndF = "^FO2,11";


            if (String.IsNullOrEmpty(text))
            {
                text = " ";
            }

            if (printerConfig != null)
            {
                if (fontType == FontType.Bold)
                {
                    string[] p = FontFromConfig(printerConfig.PrinterBold);
                    if (p.Length == 3)
                    {
                        return "^XA^POI" + @"^CW" + "Z," + p[0]
                            + @"^FS^XZ" + Start + csF + llF + pF
                        + @"^AZN," + p[1] + "," + p[2]
                            + @"^FD" + text + @"^FS" + ndF + @"^AZN," + p[1] + "," + p[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
                else if (fontSize == FontSize.Normal)
                {
                    string[] p = FontFromConfig(printerConfig.PrinterNormal);
                    if (p.Length == 3)
                    {
                        return "^XA^POI" + @"^CW" + "Z," + p[0]
                          + @"^FS^XZ" + Start + csF + llF + pF
                        + @"^AZN," + p[1] + "," + p[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
                else if (fontSize == FontSize.Large)
                {
                    string[] p = FontFromConfig(printerConfig.PrinterHigh);
                    if (p.Length == 3)
                    {
                        llF = "^LL40";
                        return "^XA^POI" + @"^CW" + "Z," + p[0] + @"^FS"
                             + csF + llF + pF + @"^AZN," + p[1] + "," + p[2]
                            + @"^FD" + text + @"^FS" + End;
                    }
                }
            }
            var f = string.Empty;
            if (printerPrintWidth >= 576)
            {
                if (fontSize == FontSize.Bold)
                {
                    f = @"^AAN,2,2";
                    llF = "^LL30";
                }
                else if (fontSize == FontSize.Normal)
                {
                    f = @"^AAN,15,12";
                    llF = "^LL30";
                }
                else if (fontSize == FontSize.Large)
                {
                    f = @"^AAN,0,20";
                    llF = "^LL40";
                }
            }
            else
            {
                if (fontSize == FontSize.Bold)
                {
                    f = @"^AAN,10,6";
                    llF = "^LL30";
                }
                else if (fontSize == FontSize.Normal)
                {
                    f = @"^AB,N";
                    llF = "^LL30";
                }
                else if (fontSize == FontSize.Large)
                {
                    f = @"^AF,N,8,8";
                    llF = "^LL40";
                }
            }

            if (fontType == FontType.Bold)
            {
                return Start + llF + pF + f + @"^FD" + text + @"^FS" + ndF + f + @"^FD" + text + @"^FS" + End;
            }
            if (fontType == FontType.Normal || fontType == FontType.Reverse)
            {
                return Start + csF + llF + pF + f + @"^FD" + text + @"^FS" + End;
            }

            return string.Empty;
        }

        private string[] FontFromConfig(string config)
        {
            return config.Split(';');
        }

        private string LineFeed()
        {
            return Start + @"^LL80" + @"^FO1,10" + @"^AD,N" + @"^FD   " + @"^FS" + End;
        }

        private string SolidLine()
        {
            return Start + @"^LL60" + @"^FO1,10" + @"^AP,N" + @"^FD" + string.Empty.PadRight(49, '_') + @"^FS" + End;
        }
    }
}
