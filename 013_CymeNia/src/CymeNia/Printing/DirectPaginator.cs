/*
 * Splits a region's labels into DirectPageContent pages when constructed. The label-saver column
 * and row set how many label positions the first page skips, and that count feeds the page count.
 * The page contents come from DefaultLabelPaginator. Each page is given the page size and a type
 * chosen by whether its labels hold printable entities, cuttable entities, both or neither.
 */
using System.Collections.Generic;
using System;
using PE.Renderers;
using PE.Printing;
using CymeNia.UDF;
using CymeNia.Common;
using System.Drawing;

namespace CymeNia.Printing
{
    public class DirectPaginator
    {
        private Region m_region = null;
        private PrintOptions m_options;
        private int m_labelsToSkip = 0;
        private int m_labelCount = 0;
        private List<DirectPageContent> m_pages = new List<DirectPageContent>();
        private double m_fPageWidth;
        private double m_fPageHeight;
        private bool m_isPageCountValid = false;
        private int m_pageCount = 0;
        public DirectPaginator(Region printRegion, PrintOptions options, double fPageWidth, double fPageHeight)
        {
            m_region = printRegion;
            m_options = options;
            m_labelCount = options.TotalPrintedLabelCount;
            m_fPageWidth = fPageWidth;
            m_fPageHeight = fPageHeight;

            // Because this reduces performance noticeably especially when dealing
            // with large (over 500 labels) jobs, only take label saver column 
            // and label saver row into account when both are not equal to 1.
            int nLabelSaverCol = options.LabelSaverCol;
            int nLabelSaverRow = options.LabelSaverRow;
            if ((nLabelSaverCol != 1) || (nLabelSaverRow != 1))
            {
                // The column is clamped to the labels per row, so the skip for the column stays
                // within one row.
                if (nLabelSaverCol > m_region.PageProperties.HorizontalQty)
                    nLabelSaverCol = m_region.PageProperties.HorizontalQty;
            }
 
            // using label saver column and row settings
            m_labelsToSkip = nLabelSaverCol - 1 +
                (nLabelSaverRow - 1) * m_region.PageProperties.HorizontalQty;

            // Example: column 2, row 3 with 4 labels per row skips 1 + 2 * 4 = 9 positions before
            // SetPageCount runs.
            SetPageCount();
        }

        public bool IsPageCountValid
        {
            get
            {
                return m_isPageCountValid;
            }
        }

        public int PageCount
        {
            get
            {
                return m_pageCount;
            }
        }

        public DirectPageContent GetPage(int pageNumber)
        {
            // Page numbers are zero-based and checked against the pages actually built, not
            // against PageCount.
            if (pageNumber < 0 || pageNumber > (m_pages.Count - 1))
                throw new ArgumentOutOfRangeException("pageNumber");

            return m_pages[pageNumber];
        }

        private void SetPageCount()
        {
            // The flag is false while the pages are rebuilt and true once PaginateLabels has
            // finished.
            m_isPageCountValid = false;
            int nLabelsToPrint = m_labelCount + m_labelsToSkip;
            int nLabelsPerPage = m_region.PageProperties.LabelsPerPage;
            // Skipped positions count toward the total: 10 labels plus 9 skipped at 8 per page
            // give ceil(19 / 8) = 3 pages.
            m_pageCount = (int)Math.Ceiling((double)nLabelsToPrint / (double)nLabelsPerPage);

            PaginateLabels();

            m_isPageCountValid = true;
        }

        private void PaginateLabels()
        {
            m_pages.Clear();
            // The label sets come from DefaultLabelPaginator with the same region and options;
            // every set becomes a page, including one with no entities, which gets BlankPage.
            List<List<int>> pageLabelSets = DefaultLabelPaginator.Paginate(m_region, m_options);
            foreach (List<int> pageLabelSet in pageLabelSets)
            {
                DirectPageContent page = new DirectPageContent(m_options, m_region, this);
                page.LabelSet = pageLabelSet;
                // The page size is set after LabelSet, because SetPageSize checks for a
                // single-label length override.
                page.SetPageSize(m_fPageWidth, m_fPageHeight);
                // set page type
                bool bContainsPrintEntities = page.ContainsPrintEntities();
                bool bContainsCutEntities = page.ContainsCutEntities();

                if (bContainsPrintEntities && bContainsCutEntities)
                {
                    page.PrintPageType = PrintPageType.AlphaCutPage;
                    m_pages.Add(page);
                }
                else if (bContainsPrintEntities)
                {
                    page.PrintPageType = PrintPageType.AlphaPage;
                    m_pages.Add(page);
                }
                else if (bContainsCutEntities)
                {
                    page.PrintPageType = PrintPageType.BlankWithCutPage;
                    m_pages.Add(page);
                }
                else
                {
                    page.PrintPageType = PrintPageType.BlankPage;
                    m_pages.Add(page);
                }
            }
        }
    }
}
