/*
 * Holds every setting in one object: the server address and login, the payment terminal's
 * connection and identity, and the receipt printer, so they can be saved or loaded together.
 */
namespace LSRetail.Omni.Domain.DataModel.Base.Setup
{
    // The app's settings as one XML file, exported and imported by the settings screen.
    public class SettingsConfig
    {
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// A new object starts at -1 here but at 0 for PrinterSelectedDevice, so the two "selected
        /// device" defaults differ.
        /// </summary>
        public int EftSelectedDevice { get; set; } = -1;
        /// <summary>
        /// The terminal's ports, timeout and receipt line width are kept as text, so code that uses
        /// them as numbers must parse them and handle text that is empty or not a number.
        /// </summary>
        public string EftIpAddress { get; set; }
        public string EftMainPort { get; set; }
        public string EftSecondaryPort { get; set; }
        public string EftTimeout { get; set; }
        public string EftMerchantId { get; set; }
        public string EftTerminalId { get; set; }
        public string EftReceiptLineWidth { get; set; }
        public string EftUserFieldOnReceipt { get; set; }
        public string EftSoftwareVersion { get; set; }
        public string EftSoftwareName { get; set; }
        public string EftSoftwareManufacturer { get; set; }
        public string EftSerialNumber { get; set; }
        public string EftPassword { get; set; }
        public string EftHostAddress { get; set; }
        public string EftEnvironment { get; set; }
        public string EftApiKey { get; set; }
        public string EftSaleId { get; set; }
        public string EftConnection { get; set; }
        public string EftKeyIdentifier { get; set; }
        public string EftVersion { get; set; }

        /// <summary>
        /// The printer values are plain ints; nothing here checks them against a list of devices,
        /// models or languages.
        /// </summary>
        public int PrinterSelectedDevice { get; set; }
        public int PrinterPrintWidth { get; set; }
        public string PrinterNetworkAddress { get; set; }
        public int PrinterModel { get; set; }
        public int PrinterLanguage { get; set; }
    }
}
