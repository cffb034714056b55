/*
 * Carries page margins and size; DirectPageContent reads it from PrintOptions.Tag to place labels
 * using the margins.
 */
namespace CymeNia.Printing
{
    internal class DirectInternalPrintData
    {
        public double LeftMargin { get; set; }
        public double TopMargin { get; set; }
        public double PageHeight { get; set; }
        public double PageWidth { get; set; }
    }
}
