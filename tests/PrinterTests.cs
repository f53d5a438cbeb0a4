// Receipts printed through each printer driver onto its printer's paper, and the rules the drivers keep.
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidHost;
using Infrastructure.Devices.Printer.Base;
using Infrastructure.Devices.Printer.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Xunit;
using BixolonPrinter = Infrastructure.Devices.Printer.Bixolon.Printer;
using EpsonBluetoothPrinter = Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer;
using EpsonTcpPrinter = Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer;
using LinkOsPrinter = Infrastructure.Devices.Printer.LinkOS.Printer;
using ZQ110Printer = Infrastructure.Devices.Printer.ZQ110.Printer;

namespace SytaNia.Tests
{
    /// <summary>
    /// Each test pairs or adds a device through Devices, connects a driver to it, and compares the
    /// device's Paper list with the lines that driver should produce. Paper holds one string per
    /// printed element.
    /// </summary>
    public class PrinterTests : HostTest
    {
        // A white 200 x 100 PNG.
        private const string Logo = "iVBORw0KGgoAAAANSUhEUgAAAMgAAABkCAAAAADm7SDXAAAAaElEQVR42u3PQREAAAwCIPuX1gj776AB6RMREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREREbkMlkjWZI9qvxQAAAAASUVORK5CYII=";

        /// <summary>
        /// Built fresh on each call so no test shares line objects. It covers every line type the
        /// drivers print: plain and large text, a Code128 barcode with module width 2 and height
        /// 80, the logo image and a line feed.
        /// </summary>
        private static List<PrintLine> Receipt() => new List<PrintLine>
        {
            new PrintLine { LineType = PrintLineType.Text, Text = "SytaNia" },
            new PrintLine { LineType = PrintLineType.Text, Text = "Total 9.99", FontSize = FontSize.Large },
            new PrintLine { LineType = PrintLineType.Barcode, Text = "12345678", BarcodeType = BarcodeSystem.Code128, Width = 2, Height = 80 },
            new PrintLine { LineType = PrintLineType.Image, Base64Image = Logo },
            new PrintLine { LineType = PrintLineType.LineFeed }
        };

        /// <summary>
        /// Any name other than the first two, such as "LinkOS", gives the third driver built with
        /// 80, the same argument its single-driver tests use.
        /// </summary>
        private static PrinterBase Driver(string name) =>
            name == "Bixolon" ? new BixolonPrinter() : name == "ZQ110" ? new ZQ110Printer() : (PrinterBase)new LinkOsPrinter(80);

        private static async Task<List<string>> PrintReceipt(PrinterBase printer, Device device)
        {
            // Both steps must report true. Connect comes first because PrintReceipt sends to the
            // device the driver connected to, and the returned list is that device's Paper.
            Assert.True(await printer.Connect(device.Address));
            Assert.True(await printer.PrintReceipt(Receipt()));
            return device.Paper;
        }

        [Fact]
        public async Task BixolonPrintsAReceipt()
        {
            // Only this driver prints the large-font line as TEXT(double). It also adds FEED 2
            // between the barcode and the image, and turns the closing line feed into FEED 4.
            var paper = await PrintReceipt(new BixolonPrinter(), Devices.Pair("SPP-R200III", "00:01:90:AA:00:01"));
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT(double) Total 9.99", "BARCODE CODE128 12345678", "FEED 2", "IMAGE 200x100", "FEED 4" }, paper);
        }

        [Fact]
        public async Task ZQ110PrintsAReceipt()
        {
            var paper = await PrintReceipt(new ZQ110Printer(), Devices.Pair("XXZN15 ZQ110", "00:01:90:AA:00:02"));
            // Same sequence as the first driver, except that large text prints as plain TEXT.
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT Total 9.99", "BARCODE CODE128 12345678", "FEED 2", "IMAGE 200x100", "FEED 4" }, paper);
        }

        [Fact]
        public async Task LinkOsPrintsAReceipt()
        {
            var paper = await PrintReceipt(new LinkOsPrinter(80), Devices.Pair("XXRAJ ZQ220", "00:01:90:AA:00:03"));
            // This driver keeps the requested module width 2 for the short barcode, adds no feed
            // after it, and prints the line feed as FEED 1.
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT Total 9.99", "BARCODE CODE128 12345678 module=2", "IMAGE 200x100", "FEED 1" }, paper);
        }

        [Fact]
        public async Task EpsonBluetoothPrintsAReceipt()
        {
            // The network-model drivers take the app, a model and a language. On this receipt the
            // paper shows no barcode, then the logo widened to 576x288 with its 2:1 shape kept,
            // then FEED 2 and CUT.
            var printer = new EpsonBluetoothPrinter(Host.App, PrinterModels.T88V, PrinterLanguages.ENGLISH);
            var paper = await PrintReceipt(printer, Devices.Pair("TM-T88V", "00:01:90:AA:00:04"));
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT Total 9.99", "IMAGE 576x288", "FEED 2", "CUT" }, paper);
        }

        [Fact]
        public async Task EpsonTcpPrintsAReceipt()
        {
            var printer = new EpsonTcpPrinter(Host.App, PrinterModels.T88V, PrinterLanguages.ENGLISH);
            var device = Devices.AddNetworkDevice("TM-T88V", "127.0.0.1");
            // While the device is not ready, Connect still succeeds but PrintReceipt returns false
            // instead of throwing. The final paper holds only one receipt, so the refused attempt
            // put nothing on it, and the same connected printer prints once the device is ready.
            device.ReadyToPrint = false;
            Assert.True(await printer.Connect(device.Address));
            Assert.False(await printer.PrintReceipt(Receipt()));
            device.ReadyToPrint = true;
            var paper = await PrintReceipt(printer, device);
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT Total 9.99", "IMAGE 576x288", "FEED 2", "CUT" }, paper);
        }

        [Theory]
        [InlineData("Bixolon", "SPP-R200III")]
        [InlineData("ZQ110", "XXZN15 ZQ110")]
        [InlineData("LinkOS", "XXRAJ ZQ220")]
        public async Task ConnectWithoutAddressFindsThePrinterByName(string driver, string name)
        {
            // The headset is paired first, so a driver that took the first paired device would
            // reach it. An empty address makes the driver search the paired devices for the
            // printer's name.
            Devices.Pair("Headset", "00:01:90:AA:00:09");
            Devices.Pair(name, "00:01:90:AA:00:01");
            Assert.True(await Driver(driver).Connect(""));
        }

        [Theory]
        [InlineData("Bixolon", true, "Named device not found.")]
        [InlineData("Bixolon", false, "Bluetooth adapter is not enabled.")]
        [InlineData("ZQ110", true, "Named device not found.")]
        [InlineData("ZQ110", false, "Bluetooth adapter is not enabled.")]
        public async Task ConnectWithoutAddressFailsWithoutAPairedPrinter(string driver, bool bluetoothOn, string error)
        {
            Devices.Pair("Headset", "00:01:90:AA:00:09");
            Devices.BluetoothEnabled = bluetoothOn;
            // The first two drivers throw BluetoothException, and its message tells a switched-off
            // adapter apart from a printer that is not paired.
            var e = await Assert.ThrowsAsync<BluetoothException>(() => Driver(driver).Connect(""));
            Assert.Equal(error, e.Message);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task LinkOsConnectWithoutAddressFailsWithoutAPairedPrinter(bool bluetoothOn)
        {
            Devices.Pair("Headset", "00:01:90:AA:00:09");
            Devices.BluetoothEnabled = bluetoothOn;
            // This driver reports both failures by returning false instead of throwing.
            Assert.False(await new LinkOsPrinter(80).Connect(""));
        }

        [Theory]
        [InlineData("", BarcodeSystem.Code128)]
        [InlineData("12345678", BarcodeSystem.QrCode)]
        public async Task AnEmptyOrUnsupportedBarcodeIsRefusedBeforeAnythingPrints(string data, BarcodeSystem type)
        {
            var device = Devices.Pair("SPP-R200III", "00:01:90:AA:00:01");
            var printer = new BixolonPrinter();
            await printer.Connect(device.Address);
            var receipt = new List<PrintLine>
            {
                new PrintLine { LineType = PrintLineType.Text, Text = "SytaNia" },
                new PrintLine { LineType = PrintLineType.Barcode, Text = data, BarcodeType = type }
            };
            // The refusal comes before anything reaches the device, so even the text line ahead of
            // the bad barcode is not printed. Empty data and a QR code type both fail this way.
            await Assert.ThrowsAsync<BarcodeInvalidException>(() => printer.PrintReceipt(receipt));
            Assert.Empty(device.Paper);
        }

        /// <summary>
        /// A data URI prefix is stripped before decoding. The last case is a short base64 string
        /// that prints nothing and throws nothing.
        /// </summary>
        [Theory]
        [InlineData("data:image/png;base64," + Logo, new[] { "IMAGE 200x100" })]
        [InlineData(Logo, new[] { "IMAGE 200x100" })]
        [InlineData("aGVsbG8=", new string[0])]
        public async Task ALogoDecodesWithOrWithoutItsDataPrefix(string image, string[] paper)
        {
            var device = Devices.Pair("SPP-R200III", "00:01:90:AA:00:01");
            var printer = new BixolonPrinter();
            await printer.Connect(device.Address);
            await printer.PrintReceipt(new List<PrintLine> { new PrintLine { LineType = PrintLineType.Image, Base64Image = image } });
            Assert.Equal(paper, device.Paper);
        }

        [Fact]
        public async Task LinkOsFitsAWideBarcodeToThePrinterWidth()
        {
            var device = Devices.Pair("XXRAJ ZQ220", "00:01:90:AA:00:03");
            // The driver built with 58 is narrower than the 80 used elsewhere. Asking for module
            // width 3 on 20 digits gives module=1 on paper, while 8 digits at width 2 on the 80
            // driver kept module=2.
            var printer = new LinkOsPrinter(58);
            await printer.Connect(device.Address);
            var barcode = new PrintLine { LineType = PrintLineType.Barcode, Text = "12345678901234567890", BarcodeType = BarcodeSystem.Code128, Width = 3, Height = 80 };
            await printer.PrintReceipt(new List<PrintLine> { barcode });
            Assert.Equal(new[] { "BARCODE CODE128 12345678901234567890 module=1" }, device.Paper);
        }

        [Fact]
        public async Task LinkOsSwitchesALinePrintPrinterToZpl()
        {
            var device = Devices.Pair("XXRAJ ZQ220", "00:01:90:AA:00:03");
            // A printer reporting line_print as its language is switched by Connect, which writes
            // zpl into the same device variable.
            device.Variables["device.languages"] = "line_print";
            Assert.True(await new LinkOsPrinter(80).Connect(device.Address));
            Assert.Equal("zpl", device.Variables["device.languages"]);
        }

        [Theory]
        [InlineData(PrinterModels.T70II, 80, "IMAGE 576x288")]
        [InlineData(PrinterModels.T70II, 58, "IMAGE 420x210")]
        [InlineData(PrinterModels.T88III, 60, "IMAGE 432x216")]
        [InlineData(PrinterModels.TM88V, 80, "IMAGE 384x192")]
        public async Task EpsonPrintWidthFollowsTheModelAndPaperWidth(PrinterModels model, int paperWidthMm, string image)
        {
            // The device name is the same in every case, so the width comes from the model given
            // to the driver together with the device's paper width. For example, T70II gives 576
            // at 80 mm and 420 at 58 mm, while TM88V gives only 384 at 80 mm; the 200x100 logo is
            // scaled to that width at 2:1, so 576 becomes 576x288.
            var device = Devices.AddNetworkDevice("TM-T70II", "127.0.0.1");
            device.PaperWidthMm = paperWidthMm;
            var printer = new EpsonTcpPrinter(Host.App, model, PrinterLanguages.ENGLISH);
            await printer.Connect(device.Address);
            await printer.PrintReceipt(new List<PrintLine> { new PrintLine { LineType = PrintLineType.Image, Base64Image = Logo } });
            Assert.Equal(new[] { image, "CUT" }, device.Paper);
        }
    }
}
