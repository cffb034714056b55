using PE.PrinterServices;
using PE.UDF;
using CymeNia.Common;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PE.Printing;

namespace CymeNia.Printing
{
    /// <summary>
    /// The semantics of the VglRlePrintDataGenerator5 printer generator are the same/close
    /// as the semantics of the VglRlePrintDataGenerator4 printer generator.  They are
    /// different in terms of compressed dot-row encoding but the same in terms of pixel
    /// printing dot-pattern.  The VglRlePrintDataGenerator5 logic was originally developed for the
    /// C# Microsoft Windows Universal CymeNia Microsoft Windows driver.
    /// </summary>
    public class VglRlePrintDataGenerator5 : PrinterLanguageGenerator
    {
        /// <summary>
        /// When true, the cut mode is sent per page in PrintPageStart and the label count and
        /// job-end cut mode are not sent in PrintJobStart.
        /// </summary>
        public bool SendOnePageAtATime { get; set; } = true;
        /// <summary>
        /// Only an explicit true sends STX W with false at each page start; null and false send
        /// nothing.
        /// </summary>
        public bool? DontPrintTrailer { get; set; } = null;

        /// <summary>
        /// Adds 2 to the landscape start location, so landscape yields 0 to 3 and portrait only 0
        /// or 1.
        /// </summary>
        public bool LandscapeIsRotated = false;
        private int _rasterLineCount;
        private int _rasterLineByteOffset;
        private int _pageCount;

        [Flags]
        protected enum VglVariant
        {
            Default = 1,
            Apollo = 2
        }

        protected virtual VglVariant VglVariantFlag => VglVariant.Default;

        /// <summary>
        /// Start location is 1 for mirror print and 0 otherwise, plus 2 for landscape when
        /// LandscapeIsRotated is set.
        /// </summary>
        public void SetPageProcessingStartLocation(DirectRenderData renderData)
        {
            if (renderData.bLandscape)
            {
                if (renderData.bMirrorPrint)
                    renderData.nPageProcessingStartLoc = 1;
                else
                    renderData.nPageProcessingStartLoc = 0;

                if (LandscapeIsRotated)
                {
                    renderData.nPageProcessingStartLoc += 2;
                }
            }
            else
            {
                if (renderData.bMirrorPrint)
                    renderData.nPageProcessingStartLoc = 1;
                else
                    renderData.nPageProcessingStartLoc = 0;
            }
        }


        public void CutPageStart(DirectRenderData renderData)
        {
            // N/A !! - not used by the VglRlePrintDataGenerator5 printer driver
        }

        public void CutPageEnd(DirectRenderData renderData)
        {
            // N/A !! - not used by the VglRlePrintDataGenerator5 printer driver
        }


        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        {
            // N/A !! - not used by the VglRlePrintDataGenerator5 printer driver
        }


        protected virtual void OnWritePrintJobName(DirectRenderData renderData)
        {
            // Write the print job name, and specify to automatically determine the STX-K label name that matches the print job name.
            VglStxCommands.SendPrintJobName(renderData.PrintJobOutputStream, renderData.Options.DocumentName);
        }


        protected virtual void OnPrintJobStart(DirectRenderData renderData) { }

        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            OnPrintJobStart(renderData);

            _pageCount = 0;

            var templateName = renderData.Options.LabelPartInfo.Name;
            // A " : Y" marker takes precedence; otherwise " | " is the separator. For example "ABC
            // | 4x6" selects "ABC".
            templateName = templateName.Contains(" : Y") ?
                templateName.Replace(" : Y", "*") : templateName.Replace(" | ", "*");

            // With no separator the whole name is kept, and SendLabelPartName then sends at most
            // its first 10 characters.
            var selectTmplName = (templateName.Split('*')).First();

            // Write the print job name, and specify to automatically determine the STX-K
            // label name that matches the print job name.
            OnWritePrintJobName(renderData);

            // The job name is still written when sendSTX is false, so the job framing stays intact
            // even though no setup commands follow.
            if (!sendSTX)
                return;

            VglStxCommands.SendLabelPartName(renderData.PrintJobOutputStream, selectTmplName);

            if (!SendOnePageAtATime)
            {
                // The number of labels that will be printed
                VglStxCommands.SendStxD(renderData.PrintJobOutputStream, renderData.printJobPageCount);
            }

            if (renderData.Options.SelectedPrinter.PrinterInfo.SupportsCopiesAndCollating)
            {
                // Set number of copies (STX-C 1 or 2 bytes)
                VglStxCommands.SendStxC(renderData.PrintJobOutputStream,
                    renderData.Options.LabelCopies);

                // Collate option
                VglStxCommands.SendStxc(renderData.PrintJobOutputStream,
                    renderData.Options.Collate);
            }

            // Only the Default variant sends label size, printable area and region offset; the
            // Apollo variant skips all three.
            if (VglVariantFlag.HasFlag(VglVariant.Default))
            {
                // Specify the type of label to be printed
                int LD_sizex_UPI = (int)(renderData.Options.LabelPartInfo.LabelPageWidth * renderData.xUPI);
                int LD_sizey_UPI = (int)(renderData.Options.LabelPartInfo.LabelPageLength * renderData.yUPI);

                // Specify printable area when using the Printed Label Calibrator
                int LD_jamx_UPI = (int)(renderData.Options.LabelPartInfo.LabelPagePrintableWidth * renderData.xUPI);
                int LD_jamy_UPI = (int)(renderData.Options.LabelPartInfo.LabelPagePrintableLength * renderData.yUPI);
                int LD_area_XS = 0;
                int LD_area_YS = 0;

                VglStxCommands.SendLabelPageSize(renderData.PrintJobOutputStream, LD_sizex_UPI, LD_sizey_UPI);
                VglStxCommands.SendLabelPrintableAreaSize(renderData.PrintJobOutputStream, LD_jamx_UPI, LD_jamy_UPI);
                VglStxCommands.SendLabelPrintableRegionOffset(renderData.PrintJobOutputStream, LD_area_XS, LD_area_YS);
            }

            // All four margin commands are sent as zero, each encoded as "+00".
            int pgMargin = 0;
            VglStxCommands.SendSTXp(renderData.PrintJobOutputStream, pgMargin);
            VglStxCommands.SendSTXo(renderData.PrintJobOutputStream, pgMargin);
            VglStxCommands.SendSTXO(renderData.PrintJobOutputStream, pgMargin);
            VglStxCommands.SendSTXb(renderData.PrintJobOutputStream, pgMargin);

            if (!SendOnePageAtATime)
            {
                // The behavior at the end of the print job
                VglStxCommands.SendStxM(renderData.PrintJobOutputStream,
                    renderData.Options.EndOfJobCutOption);
            }
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
            if (SendOnePageAtATime)
            {
                // The behavior at the end of the print job.
                var cutOption = renderData.Options.EndOfJobCutOption;

                // In per-page mode only the last page of the job keeps Cut; earlier pages are
                // downgraded so the labels are not cut apart.
                if (cutOption is EndOfJobCutOption.Cut)
                {
                    if (renderData.printJobPageCount != renderData.currentPagePrinting)
                    {
                        cutOption = EndOfJobCutOption.NoCutOrAdvance;
                    }
                }
                VglStxCommands.SendStxM(renderData.PrintJobOutputStream, cutOption);
            }

            // The per-page size comes from the rendered page, not from the label definition sent
            // at job start.
            int LD_sizex_UPI = (int)(renderData.fPageWidth * renderData.xUPI);
            int LD_sizey_UPI = (int)(renderData.fPageHeight * renderData.yUPI);

            VglStxCommands.SendLabelPageSize(renderData.PrintJobOutputStream, LD_sizex_UPI, LD_sizey_UPI);

            if (DontPrintTrailer.HasValue && DontPrintTrailer.Value)
            {
                VglStxCommands.SendStxW(renderData.PrintJobOutputStream, false);
            }

            VglStxCommands.SendSTXA(renderData.PrintJobOutputStream);
            VglStxCommands.SendSTXQ(renderData.PrintJobOutputStream);
            VglStxCommands.SendSTXa(renderData.PrintJobOutputStream);

            // Starts the image with the page index as its map name, so each page in a job gets a
            // distinct name.
            VglStxCommands.SendSTXI(renderData.PrintJobOutputStream, _pageCount);

            // Both cursors start at 0 to match the row counter and byte offset reset below.
            int rasterLineStart = 0;
            VglStxCommands.SendXCURS(renderData.PrintJobOutputStream, rasterLineStart);
            VglStxCommands.SendYCURS(renderData.PrintJobOutputStream, rasterLineStart);

            // Reset row counter
            _rasterLineCount = 0;

            // RLE Row Reset Count
            _rasterLineByteOffset = 0;
        }


        public void PrintPageEnd(DirectRenderData renderData)
        {
            // A background page sends no image terminator or print command, but it still advances
            // the page counter.
            if (renderData.nPrintPageType != PrintPageType.BackgroundPrintPage)
            {
                VglStxCommands.SendSTXITerminator(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXa(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXG(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXA(renderData.PrintJobOutputStream);

                // Please do not send STX-L because it adds about 20 seconds to printing a
                // multi-page print job.
            }

            _pageCount++;
        }


        protected virtual void OnPrintJobEnd(DirectRenderData renderData) { }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            VglStxCommands.SendPrintJobNameEnd(renderData.PrintJobOutputStream, renderData.Options.DocumentName);
            OnPrintJobEnd(renderData);
        }

        /// <summary>
        /// Blank rows send no data; only the Y cursor jumps past them, so _rasterLineCount must
        /// include every row already emitted.
        /// </summary>
        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
            // Count the empty line(s) that need to be sent to the printer driver
            _rasterLineCount += nEmptyLineCount;

            // Send STX Y (vertical position)
            VglStxCommands.SendYCURS(destStream, _rasterLineCount);
        }

        /// <summary>
        /// The X cursor is moved back only if a previous dot row left it offset, because RLE rows
        /// start at column 0.
        /// </summary>
        public void StartRunLengthLine(Stream destStream, int num)
        {
            // If we are not at the start, when we find content on this line
            if (_rasterLineByteOffset != 0)
            {
                // Reset the x curser to 0
                _rasterLineByteOffset = 0;
                VglStxCommands.SendXCURS(destStream, _rasterLineByteOffset);
            }

            VglStxCommands.SendRleRow(destStream, num);
            _rasterLineCount++;
        }

        public void StartGraphicsLine(Stream destStream, short nByteCount)
        {
            throw new InvalidOperationException("should not call");
        }

        public bool UseStartGraphicsLine()
        {
            return false;
        }

        /// <summary>
        /// pData must contain at least one nonzero byte; an all-zero row runs past the end of the
        /// array.
        /// </summary>
        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            int iFirstByteWithData = 0;
            while (pData[iFirstByteWithData] == 0)
                ++iFirstByteWithData;


            // Leading zeros shorter than 3 bytes are sent as data, because an X move costs 3 bytes
            // itself.
            if (iFirstByteWithData < 3)
                iFirstByteWithData = 0;

            if (_rasterLineByteOffset != iFirstByteWithData)
            {
                _rasterLineByteOffset = iFirstByteWithData;
                // The offset is counted in bytes but the cursor is counted in dots, so byte 5
                // becomes X=40.
                VglStxCommands.SendXCURS(destStream, _rasterLineByteOffset * 8);
            }

            // The count is written as a single byte, so a row must not hold more than 255 bytes
            // after the offset.
            VglStxCommands.SendDotRow(destStream, pData, _rasterLineByteOffset, nByteCount - _rasterLineByteOffset);

            _rasterLineCount++;
        }

        public bool SupportsLineRepeat()
        {
            return true;
        }

        public bool DontUseStartGraphicsLine()
        {
            return true;
        }

        public void SendLineRepeat(Stream destStream, int lineRepeatCount)
        {
            // Counted before the loop destroys lineRepeatCount. For example 600 repeats becomes
            // 255, 255 and 90.
            _rasterLineCount += lineRepeatCount;

            while (lineRepeatCount > 0)
            {
                int currentRepeatCount = lineRepeatCount;

                // The maximum number of repeats per command is 255 (0xff).
                if (currentRepeatCount > 255)
                    currentRepeatCount = 255;

                VglStxCommands.SendLineRepeat(destStream, currentRepeatCount);

                lineRepeatCount -= currentRepeatCount;
            }
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.RLE;
        }

        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
            // N/A !! - not used by the VglRlePrintDataGenerator5 printer driver
        }

        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            // N/A !! - not used by the VglRlePrintDataGenerator5 printer driver
        }
    }
}
