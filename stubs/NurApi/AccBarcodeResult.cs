// Stand-in for NurApi's core: the outcome of a scan with the reader's barcode accessory.
namespace NurApiDotNet
{
    public class AccBarcodeResult : EventArgs
    {
        public NurApi.BarcodeReadStatus status { get; set; }
        public string Barcode { get; set; }
    }
}
