using System;
using System.Collections.Generic;
using System.Linq;
using PE.Printing;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    /// <summary>
    /// Lays the labels of a job out on pages: which label numbers are printed and in what order, each
    /// as many times as its copies ask, filled into the page's label positions. Positions the label
    /// saver leaves empty at the start of the first page hold -1 (no label).
    /// </summary>
    public static class DefaultLabelPaginator
    {
        public static List<List<int>> Paginate(Region region, PrintOptions options)
        {
            List<int> labels = new List<int>();

            int labelsToSkip = 0;
            if ((options.LabelSaverCol != 1) || (options.LabelSaverRow != 1))
            {
                int labelSaverCol = Math.Min(options.LabelSaverCol, region.PageProperties.HorizontalQty);
                labelsToSkip = labelSaverCol - 1 + (options.LabelSaverRow - 1) * region.PageProperties.HorizontalQty;
            }

            bool printerCopies = options.SelectedPrinter?.PrinterInfo?.SupportsCopiesAndCollating == true;
            List<int> printed = new List<int>();
            if (options.LabelsToPrint == LabelsToPrint.AllLabels)
            {
                List<int> labelNumbers = Enumerable.Range(0, options.TotalLabelCount).ToList();
                if (options.CopiesToPrint == CopiesToPrint.UserLabelCopies)
                    AddCopies(printed, labelNumbers, 1, printerCopies ? 1 : options.LabelCopies, options.Collate);
                else
                    foreach (int labelNumber in labelNumbers)
                    {
                        LabelContent labelContent = region.LabelContents.Find(labelNumber);
                        AddCopies(printed, new List<int> { labelNumber }, 1, Math.Max(1, labelContent?.LabelCopies ?? 1), false);
                    }
            }
            else
            {
                // Range label numbers count from 1 and may run backwards.
                foreach (PrintRange range in options.PrintRanges)
                {
                    int step = range.EndLabel >= range.StartLabel ? 1 : -1;
                    List<int> labelNumbers = new List<int>();
                    for (int label = range.StartLabel; label != range.EndLabel + step; label += step)
                        labelNumbers.Add(label - 1);
                    AddCopies(printed, labelNumbers, range.Copies, printerCopies ? 1 : range.LabelCopies, options.Collate);
                }
            }

            if (options.PrintLabelsInReverse)
                printed.Reverse();

            labels.AddRange(Enumerable.Repeat(-1, labelsToSkip));
            labels.AddRange(printed);

            int labelsPerPage = Math.Max(1, region.PageProperties.LabelsPerPage);
            List<List<int>> pages = new List<List<int>>();
            for (int i = 0; i < labels.Count; i += labelsPerPage)
                pages.Add(labels.Skip(i).Take(labelsPerPage).ToList());
            return pages;
        }

        /// <summary>
        /// Adds the labels <paramref name="copies"/> times over, each label <paramref name="labelCopies"/>
        /// times in a row; collated, each pass of the labels is whole before the next begins.
        /// </summary>
        private static void AddCopies(List<int> printed, List<int> labelNumbers, int copies, int labelCopies, bool collate)
        {
            for (int copy = 0; copy < copies; copy++)
            {
                if (collate)
                {
                    for (int labelCopy = 0; labelCopy < labelCopies; labelCopy++)
                        printed.AddRange(labelNumbers);
                }
                else
                {
                    foreach (int labelNumber in labelNumbers)
                        printed.AddRange(Enumerable.Repeat(labelNumber, labelCopies));
                }
            }
        }
    }
}
