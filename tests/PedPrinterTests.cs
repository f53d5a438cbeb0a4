/*
 * Checks the PED printer driver printing through the payment service's SIMULATED terminal, by
 * reading back the entries that terminal's printer records on its paper. Connected selects that
 * provider and returns a connected Printer, and the order of the paper entries shows the order in
 * which the driver sent its output.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidHost;
using Infrastructure.Devices.Printer.PedPrinter;
using LSPay.Domain.ExternalAccessoryManagement;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Xunit;

namespace SytaNia.Tests
{
    // The PED printer driver (part 009) printing on the SIMULATED payment terminal's printer.
    public class PedPrinterTests : HostTest
    {
        private const string Logo = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        private static async Task<Printer> Connected()
        {
            var service = PaymentService.GetPaymentService();
            service.SetPaymentServiceProvider(ExternalAccessoryType.SIMULATED);
            // Built on the service's accessory management, so the printer prints on whichever
            // terminal the selected provider uses.
            var printer = new Printer(service.GetEaManagement());
            await printer.Connect("");
            return printer;
        }

        [Fact]
        public async Task AReceiptLandsOnTheTerminalsPaperInOrder()
        {
            var receipt = new List<PrintLine>
            {
                new PrintLine { LineType = PrintLineType.Text, Text = "SytaNia", FontSize = FontSize.Big, FontType = FontType.Bold },
                new PrintLine { LineType = PrintLineType.Text, Text = "TOTAL EUR 12.50", FontSize = FontSize.Normal },
                new PrintLine { LineType = PrintLineType.Barcode, Text = "5701234567899", BarcodeType = BarcodeSystem.Code128 },
                new PrintLine { LineType = PrintLineType.Image, Base64Image = Logo },
                new PrintLine { LineType = PrintLineType.LineFeed }
            };
            Assert.True(await (await Connected()).PrintReceipt(receipt));
            // Text lines arrive as TEXT entries, the barcode and image lines both as IMAGE
            // entries, and the line feed as FEED 1, in list order.
            Assert.Equal(new[] { "TEXT SytaNia", "TEXT TOTAL EUR 12.50", "IMAGE 400x50", "IMAGE 1x1", "FEED 1" }, Devices.Terminal("SIMULATED").Paper);
        }

        [Fact]
        public async Task TextWaitsInTheDriverUntilABitmapOrLineFeedSendsIt()
        {
            var printer = await Connected();
            await printer.Print(null, "Thank you", FontType.Normal, FontSize.Normal);
            // The text is held in the driver: the paper stays empty until the line feed sends it,
            // ahead of the feed itself.
            Assert.Empty(Devices.Terminal("SIMULATED").Paper);
            await printer.PrintLineFeed();
            Assert.Equal(new[] { "TEXT Thank you", "FEED 1" }, Devices.Terminal("SIMULATED").Paper);
        }
    }
}
