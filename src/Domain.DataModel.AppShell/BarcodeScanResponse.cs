/*
 * Carries a barcode scan result as an integer data type code paired with a text label, set through
 * either constructor or the properties.
 */
namespace Domain.DataModel.AppShell
{
    public class BarcodeScanResponse
    {
        public int ScanDataType { get; set; }
        public string ScanDataLabel { get; set; }
        public BarcodeScanResponse() { }
        public BarcodeScanResponse(int scanDataType, string scanDataLabel)
        {
            ScanDataType = scanDataType;
            ScanDataLabel = scanDataLabel;
        }
    }
}
