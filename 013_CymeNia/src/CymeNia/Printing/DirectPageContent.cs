/*
 * Represents one page of a direct print job as a list of label numbers from the region.
 * DirectPaginator fills in the label set, page size and page type. Render then places each label
 * on the page grid, adds the page location and print adjustment, subtracts the hard margin, and
 * lets DirectLabelRenderer draw or cut the label. It signals the drawing context when the page is
 * done.
 */
using System.Drawing;
using System.Collections.Generic;
using PE.Renderers;
using PE.Printing;
using CymeNia.UDF;
using CymeNia.Common;

namespace CymeNia.Printing
{
    public class DirectPageContent
    {
        private Region m_region;
        private PrintOptions m_options;
        private DirectPaginator m_paginator;
        private double m_fPageWidth;
        private double m_fPageHeight;
        private List<int> m_labelSet = new List<int>();
        private int m_nPrintPageType;
        public DirectPageContent(PrintOptions options, Region printRegion,
                DirectPaginator paginator)
        {
            m_region = printRegion;
            m_options = options;
            m_paginator = paginator;
        }

        public List<int> LabelSet
        {
            get
            {
                return m_labelSet;
            }
            set
            {
                m_labelSet = value;
            }
        }

        public int PrintPageType
        {
            get { return m_nPrintPageType; }
            set { m_nPrintPageType = value; }
        }
        /// <summary>
        /// A single-label page whose label has OverrideLabelLength uses that value divided by 10000
        /// as its height: a value of 40000 gives 4.
        /// </summary>
        public void SetPageSize(double fPageWidth, double fPageHeight)
        {
            m_fPageWidth = fPageWidth;
            m_fPageHeight = fPageHeight;
            if (m_labelSet.Count == 1)
            {
                LabelContent labelContent = m_region.LabelContents.Find(m_labelSet[0]);
                if (labelContent != null && labelContent.OverrideLabelLength != null)
                    m_fPageHeight = (double)labelContent.OverrideLabelLength.Value / 10000;
            }
        }

        public void GetPageSize(out double fPageWidth, out double fPageHeight)
        {
            fPageWidth = m_fPageWidth;
            fPageHeight = m_fPageHeight;
        }

        public bool ContainsCutEntities()
        {
            bool ret = false;
            // Any label found with cut entities makes the result true.
            foreach (int labelNumber in m_labelSet)
            {
                // Labels not found in the region are ignored, and an empty LabelContents leaves
                // the result false.
                if(m_region.LabelContents.Count > 0)
                {
                    LabelContent labelContent = m_region.LabelContents.Find(labelNumber);
                    if (labelContent != null)
                        ret |= labelContent.LabelEntities.ContainsCutEntities();
                }
            }

            return ret;
        }

        /// <summary>
        /// Same rule as ContainsCutEntities, applied to printable entities.
        /// </summary>
        public bool ContainsPrintEntities()
        {
            bool ret = false;
            foreach (int labelNumber in m_labelSet)
            {
                if (m_region.LabelContents.Count > 0)
                {
                    LabelContent labelContent = m_region.LabelContents.Find(labelNumber);
                    if (labelContent != null)
                        ret |= labelContent.LabelEntities.ContainsPrintEntities();
                }
            }
            return ret;
        }

        public void Render(DirectRenderData renderData, bool bDrawBackground, PointF pageLocation)
        {
            DirectLabelRenderer renderer = new DirectLabelRenderer();
            if (bDrawBackground)
                DrawPageBackground(renderData);
            int k = 0;
            foreach (int labelNumber in m_labelSet)
            {   renderData.Location = GetLabelPosition(k, renderData);
                // The grid position from GetLabelPosition is shifted by the page location and by
                // the print adjustments scaled by the UPI factors, minus the hard margins, all in
                // the units of renderData.Location.
                renderData.Location = new PointF(
                    pageLocation.X + renderData.Location.X + (float)(renderData.Options.PrintAdjustmentHorizontal * renderData.xUPI) - renderData.HardMarginX,
                    pageLocation.Y + renderData.Location.Y + (float)(renderData.Options.PrintAdjustmentVertical * renderData.yUPI) - renderData.HardMarginY);
                renderer.Render(renderData, labelNumber, PrintPageType);
                k++;
            }
            // Called once, after all labels of the page.
            renderData.DrawContext.PrintingRenderingCompleted();
        }

        /// <summary>
        /// Fills the grid row by row: index / HorizontalQty is the row and index % HorizontalQty
        /// the column. With HorizontalQty 3, index 4 lands in row 1, column 1, that is one label
        /// width plus gap right of the left margin and one label height plus gap below the top
        /// margin. The margins come from the DirectInternalPrintData that m_options.Tag must hold.
        /// </summary>
        private PointF GetLabelPosition(int index, DirectRenderData renderData)
        {
            int nHQty = m_region.PageProperties.HorizontalQty;
            int nVQty = m_region.PageProperties.VerticalQty;
            float fSubLabelWidth = (float)(m_region.PageProperties.SubLabelWidth * renderData.xUPI);
            float fSubLabelHeight = (float)(m_region.PageProperties.SubLabelHeight * renderData.yUPI);
            float fHGap = (float)(m_region.PageProperties.HorizontalGap * renderData.xUPI);
            float fVGap = (float)(m_region.PageProperties.VerticalGap * renderData.yUPI);
            DirectInternalPrintData internalPrintData = (DirectInternalPrintData)m_options.Tag;

            float fLeftMargin = (float)(internalPrintData.LeftMargin * (renderData.xUPI));
            float fTopMargin = (float)(internalPrintData.TopMargin * ( renderData.yUPI));
            int nV = index / nHQty;
            int nH = index % nHQty;
            float x = fLeftMargin;
            x += (fSubLabelWidth + fHGap) * nH;
            float y = fTopMargin;
            y += (fSubLabelHeight + fVGap) * nV;
            return new PointF(x, y);
        }
        
        /// <summary>
        /// Does nothing outside DrawMode.Generating; otherwise it fills the whole background with
        /// the region's back color.
        /// </summary>
        private void DrawPageBackground(DirectRenderData renderData)
        {
            if(renderData.Options.DrawMode != DrawMode.Generating)
                return;
            int cx, cy;
            
            if (renderData.bLandscape)
            {
                cy = (int)((double)renderData.nRasterLinePixelCount / (double)renderData.xUPI * 96) + 1;
                cx = (int)((double)renderData.nRasterLineCount / (double)renderData.yUPI * 96) + 1;

            }
            else
            {
                cx = (int)((double)renderData.nRasterLinePixelCount / (double)renderData.xUPI * 96) + 1;
                cy = (int)((double)renderData.nRasterLineCount / (double)renderData.yUPI * 96) + 1;
            }
            System.Drawing.Color reg_bakColor = renderData.Region.BackColor;
            renderData.DrawContext.FillBackgroundWithColor(reg_bakColor);
        }
    }
}
