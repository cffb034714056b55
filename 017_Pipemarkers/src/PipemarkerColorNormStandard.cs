/*
 * Bundles the dimensions, classifications and color norms of one layout standard, and tracks the
 * classification and color norm chosen by the user. The constructor derives the distinct tape
 * widths and norm names and preselects the first classification. SetSelectedColorNorm depends on
 * that preselection, and GetNormListByRequiredMulticolorPrinter filters the norm names by what the
 * named printer can print.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Pipemarkers
{
    public class PipemarkerColorNormStandard: INotifyPropertyChanged
    {
        private const string J5000_PRINTER_NAME = "J5000";
        private const string J2000_PRINTER_NAME = "J2000";
        public List<StandardPipemarkerDimension> StandardDimensions { get; set; }
        public List<double> SymbolAndArrowTapeDimensions { get; set; }
        public List<RollformPipemarkerDimension> RollformDimensions { get; set; }
        public List<PipemarkerClassification> Classifications { get; set; }
        public List<string> PipeContents { get; set; }
        public List<string> SignalWords { get; set; }
        public List<string> ColorNormNames { get; private set; }
        public PipemarkerStandard PipemarkerLayoutStandard { get; set; }
        public PipemarkerClassification SelectedClassification { get; set; }
        public PipemarkerColorNorm SelectedColorNorm { get; set; }
        public List<string> SortedClassifications {get;set;}

        public PipemarkerColorNormStandard(PipemarkerStandard pipemarkerLayoutStandard, List<StandardPipemarkerDimension> standardDimensions, List<RollformPipemarkerDimension> rollformSymbolArrowTapeDimensions, List<PipemarkerClassification> classifications)
        {
            PipemarkerLayoutStandard = pipemarkerLayoutStandard;
            StandardDimensions = standardDimensions;
            RollformDimensions = rollformSymbolArrowTapeDimensions;
            Classifications = classifications;
            SortedClassifications = new List<string>();
            if (StandardDimensions != null)
            {
                // Media widths 1.0, 1.0 and 2.25 yield [1.0, 2.25]; the list stays null when no
                // standard dimensions are given.
                SymbolAndArrowTapeDimensions = StandardDimensions.Select(d => d.PipemarkerMediaWidth).Distinct().ToList();
            }

            // An empty classification list returns here, leaving SelectedClassification and
            // ColorNormNames null.
            if (Classifications.Count <= 0) return;
            SelectedClassification = Classifications.First();
            // Names are gathered only when every classification has a norm list; otherwise
            // ColorNormNames stays null.
            if (Classifications.All(c => c.ColorNorms != null))
            {
                ColorNormNames = Classifications.SelectMany(c => c.ColorNorms, (c,n) => n.Name).Distinct().ToList();
            }
        }

        public void SetSelectedColorNorm(string colorNormStandartName)
        {
            // Requires SelectedClassification and its ColorNorms to be set. On no match,
            // FirstOrDefault returns a default struct whose Name is null, which the next line
            // detects.
            SelectedColorNorm = SelectedClassification.ColorNorms.FirstOrDefault(n => n.Name == colorNormStandartName);
            // The fallback norm keeps the requested name but has an empty color scheme and does
            // not require a multicolor printer.
            if (SelectedColorNorm.Name == null) SelectedColorNorm = new PipemarkerColorNorm(colorNormStandartName, new PipemarkerColorScheme());
        }

        public List<string> GetNormListByRequiredMulticolorPrinter(string printerName)
        {
            bool isMonochromePrinter = IsMonochromePrinter(printerName);

            // A norm that does not need multicolor always passes (false == false). A norm that
            // does pass only when the printer is not monochrome (true == true). Names shared
            // across classifications appear once.
            List<string> allowedNorms = Classifications
                .SelectMany(c => c.ColorNorms.Where(cn => cn.RequireMultiColorPrinter == (!isMonochromePrinter && cn.RequireMultiColorPrinter)), (c, n) => n.Name)
                .Distinct()
                .ToList();

            return allowedNorms;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only J5000 and J2000, compared case-insensitively, count as multicolor; any other name,
        /// including null, is monochrome.
        /// </summary>
        private bool IsMonochromePrinter(string printerName)
        {
            return !string.Equals(printerName, J5000_PRINTER_NAME, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(printerName, J2000_PRINTER_NAME, StringComparison.OrdinalIgnoreCase);
        }
    }
}
