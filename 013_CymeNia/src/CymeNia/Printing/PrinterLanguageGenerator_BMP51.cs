using PE.Common.Framework;
using CymeNia.Common;
using System.Drawing;

namespace CymeNia.Printing
{
    /// <summary>
    /// Generates the PrompterCommmand stream.
    /// </summary>
    public class PrinterLanguageGenerator_BMP51 : PrinterLanguageGenerator
    {
        public void SetPageProcessingStartLocation(DirectRenderData renderData)
        {
            if (renderData.bLandscape)
            {
                if (renderData.bMirrorPrint)
                    renderData.nPageProcessingStartLoc = 3;
                else
                    renderData.nPageProcessingStartLoc = 2;
            }
            else
            {
                if (renderData.bMirrorPrint)
                    renderData.nPageProcessingStartLoc = 1;
                else
                    renderData.nPageProcessingStartLoc = 0;
            }
        }
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            // Job start is written once per job, while the page start with its cut bytes is
            // written on every page.
            byte[] BPStartPrintJob = { 27, 88, 0 };
            renderData.PrintJobOutputStream.Write(BPStartPrintJob, 0, 3);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
            byte[] BPStartPrintPage = { 27, 77, };
            renderData.PrintJobOutputStream.Write(BPStartPrintPage, 0, 2);

            // PerJobFixedLength maps to the same value as an unrecognized option, 0.
            byte eolCutOption = 0;
            if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FixedLength)
                eolCutOption = 1;
            else if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.PerJobFixedLength)
                eolCutOption = 0;
            else if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.NoCut)
                eolCutOption = 2;

            // Two cut bytes follow the page start command; the second is always 0 here.
            renderData.PrintJobOutputStream.WriteByte(eolCutOption); //cut eop, cut eoj
            eolCutOption = 0;// fault no further cut 
            renderData.PrintJobOutputStream.WriteByte(eolCutOption);
        }

        public void PrintPageEnd(DirectRenderData renderData)
        {
            // A cut page skips the end-of-copies command; the job end command still follows in
            // PrintJobEnd.
            if (renderData.nPrintPageType != DirectPrintPageType.Cut)  //not last sheeet(with direct-print, we don't know which is the last sheet until all data sent)
            {
                byte[] BPEndOfCopies = { 27, 69 };
                renderData.PrintJobOutputStream.Write(BPEndOfCopies, 0, 2);
            }
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            byte[] BPEndPrintJob = { 27, 68 };
            renderData.PrintJobOutputStream.Write(BPEndPrintJob, 0, 2);
        }

        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
            byte[] emptyLinesCommand = { 27, 90 };
            destStream.Write(emptyLinesCommand, 0, emptyLinesCommand.Length);
            // The count is written as two bytes, low byte first, so only counts up to 65535 fit.
            // For 300 lines the bytes are 44 then 1.
            destStream.WriteByte((byte)nEmptyLineCount);
            destStream.WriteByte((byte)(nEmptyLineCount >> 8));
        }

        public void StartRunLengthLine(Stream destStream, int num)
        {
            byte[] runLengthLineCommand = { 27, 104 };
            destStream.Write(runLengthLineCommand, 0, runLengthLineCommand.Length);
            // Run length is written low byte first in two bytes, so values above 65535 lose their
            // upper bits.
            destStream.WriteByte((byte)num);
            destStream.WriteByte((byte)(num >> 8));
        }

        public void StartGraphicsLine(Stream destStream, short nByteCount)
        {
            byte[] graphicsLineCommand = { 27, 103 };
            destStream.Write(graphicsLineCommand, 0, graphicsLineCommand.Length);
            // Byte count follows the command as two bytes, low byte first.
            destStream.WriteByte((byte)nByteCount);
            destStream.WriteByte((byte)(nByteCount >> 8));
        }

        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
            //no ribbom to print onto a 351 - overprint is done by using a darker substrate where over printed pixels are set.
        }

        public void CutPageStart(DirectRenderData renderData)
        { } //no cut command for 351 printer

        public void CutPageEnd(DirectRenderData renderData)
        { } //no cut command for 351 printer

        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        { } //no cut command for 351 printer

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            // This model takes run-length lines only, so SendMonoBitmap and SendGraphicsLine write
            // nothing.
            return PrinterLanguageImageType.RLE;
        }

        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            //Not supported on 351 printer
        }

        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            //we don't use 351 printer printing the BMP archive format
        }

        /// <summary>
        /// Graphics lines must be preceded by StartGraphicsLine, which writes the length header.
        /// </summary>
        public bool UseStartGraphicsLine()
        {
            return true;
        }

        public void SendLineRepeat(Stream destStream, int num)
        {
            //not supported on 351.
            throw new InvalidOperationException("not supported");
        }

        public bool SupportsLineRepeat()
        {
            //not supported on 351.
            return false;
        }
    }
}
