/*
 * Carries the state that the direct renderers and the cut generator share while a job runs. That
 * state includes page size, the xUPI and yUPI scale, orientation and start corner, the group
 * rotation, the generator, the cut results and the band and ribbon settings. Renderers read it and
 * sometimes write to it; the zone container, for example, sets and clears the group rotation
 * around its children. Setting Options also refreshes bMirrorPrint. Clone builds a new instance
 * field by field: it clones Options and shares the other reference-type values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;

using CymeNia.Common;
using PE.Renderers;
using CymeNia.UDF;

using PE.Printing;

namespace CymeNia.Printing
{
    public class DirectRenderData : ICloneable
    {

        private PrintOptions _options;

        public CymeNia.UDF.Region Region { get; set; }
        public PrintOptions Options
        {
            get { return _options; }
            // The setter is the only place bMirrorPrint is taken from the options, so a value set
            // on bMirrorPrint before Options is overwritten.
            set
            {
                _options = value;
                InitializeRenderDataFromOptions();
            }
        }
        public PointF Location { get; set; }
        public double fPageWidth { get; set; }
        public double fPageHeight { get; set; }

        /// <summary>
        /// The anchor and angle for rotating every point of a group's children.
        /// DirectZoneContainerEntityRenderer sets them and sets them back to zero afterwards; while
        /// the angle is zero no group rotation is applied.
        /// </summary>
        public PointF groupEntityRotationAnchor { get; set; }
        public double groupEntityRotationAngle { get; set; }
        public DrawingContext DrawContext { get; set; }
        public Stream PrintJobOutputStream { get; set; }

        /// <summary>
        /// When true, AdjustEntityPoints turns points into landscape orientation.
        /// </summary>
        public bool bLandscape;
        public float HardMarginX { get; set; }
        public float HardMarginY { get; set; }
        public int nRasterLinePixelCount;
        public int nRasterLineByteCount;
        public int nRasterLineCount;
        public bool bReversePrint;
        public bool bMirrorPrint;
        /// <summary>
        /// AdjustEntityPoints compares this value with
        /// PrinterLanguageGenerator.PrintPageProcessingStartLocations.
        /// </summary>
        public int nPageProcessingStartLoc;// NOTE: 0 = Top-Right, 1 = Bottom-Right, 2 = Bottom_Left
        public bool bCutting { get; set; }
        public double fMinPageLength { get; set; }
        public ColorPanel[] m_cColorPanels;
        public ColorPanel[] m_cProcessColorPanels;
        public int m_nWritePortMaxBytecount;
        /// <summary>
        /// Filled by the JSON cut generator, which stores here the reference to its list of
        /// per-path offset lists each time it moves the cutter.
        /// </summary>
        public List<List<ushort>> m_xYCuts;
        public PrinterLanguageGenerator plGenerator;
        /// <summary>
        /// Multiplies inch values into device units along X, and yUPI does the same along Y. For
        /// example, with an xUPI of 300 a width of 2.0 becomes 600.
        /// </summary>
        public int xUPI { get; set; }
        public int yUPI { get; set; }
        public bool bPrintEmptyPages;
        public int currentPagePrinting;
        public int printJobPageCount;
        public string substrateTapePartName;

        public int nPrintPageType { get; set; }

        // Printhead Band Printinhg Support 
        public double fBandSize;
        public int nNumberOfBands;
        public double fLastBandSize;
        public int nCurrentBand;
        public RenderTargetBitmap rtb_PrintBand;
        /// <summary>
        /// The page's starting offset along Y, in the same units as fPageHeight. The JSON generator
        /// clips cuts to the window from here to here plus fPageHeight.
        /// </summary>
        public double fCumulativeCutPageLen;

        public byte RibbonPanelIndex;
        public Collection<System.Drawing.Color> RibbonColors;
        public bool UserNotifiedAboutNonInstalledRibbonColors;
        public bool bDoSyncWrites;
        public FullColorBlackTextDwgMode fullColorBlackTextDwgMode;

        private void InitializeRenderDataFromOptions()
        {
            // Options must be non-null when assigned, because MirrorPrint is read from it straight
            // away.
            bMirrorPrint = Options.MirrorPrint;
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DirectRenderData Clone()
        {
            DirectRenderData renderData = new DirectRenderData();

            // Region, DrawContext, the output stream, plGenerator, the colour panel arrays,
            // rtb_PrintBand and RibbonColors are copied as references and shared with the clone.
            renderData.Region = Region;

            // Options goes through the setter, which sets bMirrorPrint from the cloned options.
            // The later copy of bMirrorPrint then restores the source's value, even when that
            // value differs from Options.MirrorPrint.
            renderData.Options = Options.Clone();
            renderData.Location = Location;
            renderData.fPageWidth = fPageWidth;
            renderData.fPageHeight = fPageHeight;

            renderData.groupEntityRotationAnchor = groupEntityRotationAnchor;
            renderData.groupEntityRotationAngle = groupEntityRotationAngle;
            renderData.DrawContext = DrawContext;
            renderData.PrintJobOutputStream = PrintJobOutputStream;

            renderData.HardMarginX = HardMarginX;
            renderData.HardMarginY = HardMarginY;
            renderData.bCutting = bCutting;
            renderData.fMinPageLength = fMinPageLength;

            renderData.bLandscape = bLandscape;
            renderData.xUPI = xUPI;
            renderData.yUPI = yUPI;
            renderData.nPrintPageType = nPrintPageType;

            renderData.nRasterLinePixelCount = nRasterLinePixelCount;
            renderData.nRasterLineByteCount = nRasterLineByteCount;
            renderData.nRasterLineCount = nRasterLineCount;

            renderData.bReversePrint = bReversePrint;
            renderData.bMirrorPrint = bMirrorPrint;
            renderData.nPageProcessingStartLoc = nPageProcessingStartLoc;

            renderData.m_cColorPanels = m_cColorPanels;
            renderData.m_cProcessColorPanels = m_cProcessColorPanels;

            renderData.m_nWritePortMaxBytecount = m_nWritePortMaxBytecount;
            renderData.plGenerator = plGenerator;

            renderData.bPrintEmptyPages = bPrintEmptyPages;
            renderData.currentPagePrinting = currentPagePrinting;
            renderData.printJobPageCount = printJobPageCount;
            renderData.substrateTapePartName = substrateTapePartName;

            renderData.fBandSize = fBandSize;
            renderData.nNumberOfBands = nNumberOfBands;
            renderData.fLastBandSize = fLastBandSize;
            renderData.nCurrentBand = nCurrentBand;
            renderData.rtb_PrintBand = rtb_PrintBand;
            renderData.fCumulativeCutPageLen = fCumulativeCutPageLen;

            renderData.RibbonPanelIndex = RibbonPanelIndex;
            renderData.RibbonColors = RibbonColors;
            renderData.UserNotifiedAboutNonInstalledRibbonColors = UserNotifiedAboutNonInstalledRibbonColors;

            renderData.bDoSyncWrites = bDoSyncWrites;
            renderData.fullColorBlackTextDwgMode = fullColorBlackTextDwgMode;

            return renderData;
        }





        #endregion
    }
}
