using LZ4ps;
using PE.Common.Framework;
using PE.Printing;
using CymeNia.Common;
using System.Drawing;

namespace CymeNia.Printing
{
    /// <summary>
    /// Generates the js on print commands that are stored in jobs.
    /// </summary>
    public class JSONPrintDataGenerator1 : PrinterLanguageGenerator
    {
        /// <summary>
        /// The id given segments of JSON Print Job files. This allows more than one
        /// file segments to be combined into one print job. This is needed for GenicFonts
        /// where we start on new print job per page, but need to have all the headers and pages
        /// appear in the combined print job in the correct order. 
        /// </summary>
        private string _printJobGuid;

        /// <summary>
        /// keeps track of the number of bitmap layers that have been added for the current print page.
        /// </summary>
        private long _pageBmpLayersAdded;

        /// <summary>
        /// points to the place where the printPage lenth will be recorded - after the JsonHeader.
        /// </summary>
        private long _pageHeaderSizePos;
        private int _bmpPixelLineByteCount;
        private JsonPrintJobPage _jsonPrintPage;
        private List<JsonLayer> _jsonLayers;
        private Point _currentCutterPos;
        public bool LandscapeIsRotated = false;

        /// <summary>
        /// Stores the cuts entered by a user using the Canvas Editor component/Cosap controller.
        /// </summary>
        public List<List<ushort>> XYCuts
        {
            get
            {
                return _xYCuts;
            }
            set
            {
                _xYCuts = value;
            }
        }
        List<List<ushort>> _xYCuts;


        public void SetPageProcessingStartLocation(DirectRenderData renderData)
        {
            if (renderData.bLandscape)
            {
                if (renderData.bMirrorPrint)
                    renderData.nPageProcessingStartLoc = 3;
                else
                    renderData.nPageProcessingStartLoc = 2;
                    
                if (LandscapeIsRotated)
                {
                    renderData.nPageProcessingStartLoc = renderData.nPageProcessingStartLoc - 2;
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

        /// <summary>
        /// So far, Json Printing only works on CF cards mounted as a folder. 
        ///  - create this print jobs unique job id
        ///  - generate the Json Header commands
        /// </summary>
        /// <param name="renderData"></param>
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            // A fresh job id is made on every job start, so pages written later carry this id and
            // can be matched to this header.
            _printJobGuid = System.Guid.NewGuid().ToString("N");
            GenerateJSONPrintJobHeader(renderData);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
            _pageBmpLayersAdded = 0;
            int w = (int)(renderData.fPageWidth * renderData.xUPI); // width in pixels
            // Each bitmap line is padded to a whole number of 32-bit words. For a 50 mm page at 8
            // pixels per mm, w is 400 pixels, (400 + 31) / 32 is 13 words, so the line is 52
            // bytes.
            _bmpPixelLineByteCount = ((w + 31) / 32) * 4; //width in bits
            StartJSONPrintPage(renderData);
        }
        public void PrintPageEnd(DirectRenderData renderData)
        {
            EndJSONPrintPage(renderData);
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            //no need to do anything here
            //left on purpoise
        }

        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
            // prompt printer does not support this - it it assumed that there will be no work here.
        }

        public void StartRunLengthLine(Stream destStream, int num)
        {
            // prompt printer does not support this - it it assumed that there will be no work here.
        }

        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            // The source bytes are inverted in place, so the caller's buffer is changed after this
            // call.
            for (int i = 0; i < nByteCount; i++)
                pData[i] = (byte)~pData[i];
            destStream.Write(pData, 0, nByteCount);
            // fill any remaining bytes in the bmp line to zero
            int byteCountToAdd = _bmpPixelLineByteCount - nByteCount;
            // Only a shortfall of one to three bytes is padded; a shortfall of four or more bytes,
            // or a line longer than the padded width, is written with no padding at all.
            if (byteCountToAdd > 0 && byteCountToAdd < 4)
            {
                // Padding uses set bits to match the inverted data written above.
                byte[] add = { 0xff, 0xff, 0xff, 0xff };
                destStream.Write(add, 0, byteCountToAdd);
            }
        }

        public bool SupportsLineRepeat()
        {
            return false;
        }

        public void SendLineRepeat(Stream destStream, int num)
        {
            //we don't use JSON printing on FikonPrinter so no need to implement this at all.
            throw new InvalidOperationException("not supported");
        }

        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
            //at the moment we don't support ribbon on the JSO print
        }

        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            AddJSONPrintPageLayer(renderData, color, bitmapImageData);
        }

        public bool UseStartGraphicsLine()
        {
            //we don't use JSON printing on FikonPrinter so no need to implement this at all.
            return true;
        }

        public bool SupportsLineRepeats()
        {
            //we don't use JSON printing on FikonPrinter so no need to implement this at all.
            return false;
        }

        private long InitializeJsonHeader(Stream destStream)
        {
            //the Json print job header GUID
            byte[] jpHeaderGuid = { 0x7F, 0x42, 0xEE, 0x41, 0xA9, 0x1D, 0x40, 0x90, 0x9B, 0xEC, 0xFF, 0x7A, 0x66, 0x14, 0xCC, 0x22 };
            destStream.Write(jpHeaderGuid, 0, jpHeaderGuid.Length);
            // we will now record space for the size of the header to be recorded after it's been built
            long jpHeaderSizePos = destStream.Position;
            // Four bytes are skipped here and filled in once the serialized block is written, so
            // the stream must be seekable.
            destStream.Position += 4L; // make room for header size to be recorded later
            return jpHeaderSizePos;
        }
        private void GenerateJSONPrintJobHeader(DirectRenderData renderData)
        {
            // The header size can only be known after serialization, so the position returned here
            // is kept and patched afterwards.
            long jpHeaderSizePos = InitializeJsonHeader(renderData.PrintJobOutputStream);

            JsonPrintJobHeader header = new JsonPrintJobHeader(
                _printJobGuid,
                renderData.Options?.DocumentName,
                renderData.Options?.PrintJobCreator,
                DateTime.Now.ToString("yyyyMMddHHmmss"),
                renderData.printJobPageCount,
                renderData.substrateTapePartName,
                renderData.Options != null && renderData.Options.StoreToPrinter ? "Store" : "Print",
                renderData.Options?.PrintJobClientId,
                renderData.Options.UserPostPrintOperation
            );
            var bytes = header.Serialize();
            renderData.PrintJobOutputStream.Write(bytes);
            // The size excludes the marker and the four-byte size field itself; it counts only the
            // serialized bytes that follow.
            long headerTotalSize = renderData.PrintJobOutputStream.Position - jpHeaderSizePos - 4;
            StreamUtility.WriteLongAtPos(renderData.PrintJobOutputStream, headerTotalSize, jpHeaderSizePos);
        }

        private void StartJSONPrintPage(DirectRenderData renderData)
        {
            string fileName = "Page" + Convert.ToString(renderData.currentPagePrinting) + ".prn"; //We are just using a fixed name to make debugging easy - (break fast for production)
            // Each page gets the same marker and size slot as the job header, so a reader can walk
            // header and pages with one block format.
            _pageHeaderSizePos = InitializeJsonHeader(renderData.PrintJobOutputStream);

            _jsonPrintPage = new JsonPrintJobPage(
                fileName, 
                _printJobGuid, 
                renderData.currentPagePrinting - 1, 
                (int)(renderData.fPageWidth * 1000),    // Scale to drawnum(0.001mm) from mm
                (int)(renderData.fPageHeight * 1000));
            _jsonLayers = new List<JsonLayer>();
        }

        private void AddJSONPrintPageLayer(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
            // A null color leaves the colour field empty for the print server to default.
            JsonColor jc = null; // default is black on white, and more a subroutine on print server's interpretation of this field
            if (color != null)
            {
                // The packed int is split as 0xRRGGBB. For example 0xFF8000 gives red 255, green
                // 128, blue 0.
                jc = new JsonColor((color.Value & 0xFF0000) >> 16, (color.Value & 0x00FF00) >> 8, color.Value & 0x0000FF);
            }
            byte[] monoBmp = BitmapUtility.CreateMonoBitmap(
                bitmapImageData,
                renderData.nRasterLinePixelCount,
                renderData.nRasterLineCount);
            byte[] lz4Encoded = LZ4Codec.Encode32(monoBmp, 0, monoBmp.Length);
            string base64lz4Encoded = Convert.ToBase64String(lz4Encoded);

            _jsonLayers.Add(new JsonLayer(jc, base64lz4Encoded, "lz4"));
            _pageBmpLayersAdded++;
        }

        private void EndJSONPrintPage(DirectRenderData renderData)
        {
            _jsonPrintPage.Pages.Layers = _jsonLayers;

            // Cut paths are only added when cuts were recorded, through MoveCutterPos on
            // CutPageStart or CutLine.
            if (renderData.m_xYCuts != null)
            {
                List<string> base64lz4Encode = new List<string>();
                
                for (int i = 0; i < renderData.m_xYCuts.Count; i++)
                {
                    // Each cut value is a ushort, so two bytes per entry in the byte order of
                    // BitConverter on the running platform.
                    byte[] byteoutput = new byte[2 * renderData.m_xYCuts[i].Count];
                    for (int j = 0; j < renderData.m_xYCuts[i].Count; j++)
                    {
                        Array.Copy(BitConverter.GetBytes(renderData.m_xYCuts[i][j]), 0, byteoutput, j * 2, 2);
                    }
                    var lz4Encoded = LZ4Codec.Encode32(byteoutput, 0, byteoutput.Length);
                    // The uncompressed length goes in front of the LZ4 data as four bytes so the
                    // reader can size its output buffer. Ten ushorts give 20 bytes, so the prefix
                    // holds 20.
                    byte[] applyLength = new byte[lz4Encoded.Length + 4];

                    Array.Copy(BitConverter.GetBytes(byteoutput.Length), 0, applyLength, 0, 4);
                    Array.Copy(lz4Encoded, 0, applyLength, 4, lz4Encoded.Length);

                    var base64Encode = Convert.ToBase64String(applyLength);
                    base64lz4Encode.Add(base64Encode);
                }


                _jsonPrintPage.Pages.PostPrintOperations.Add(new JsonPostPrintOperation(null, null, base64lz4Encode, null));

            }

            // When printer settings are used, no shear or cut-mark step is added.
            if(renderData.Options.PostPrintUsePrinterSettings)
            {
                _jsonPrintPage.Pages.PostPrintOperations.Add(new JsonPostPrintOperation(null, null, null, "SetByPrinter"));
            }
            else
            {
                SetPostPrintOperations(renderData);
            }

            // Page state is serialized before it is cleared below, so this must stay ahead of the
            // reset.
            var bytes = _jsonPrintPage.Serialize();
            renderData.PrintJobOutputStream.Write(bytes);
            long headerTotalSize = renderData.PrintJobOutputStream.Position - _pageHeaderSizePos - 4;
            StreamUtility.WriteLongAtPos(renderData.PrintJobOutputStream, headerTotalSize, _pageHeaderSizePos);

            // Page state is reset so a page cannot be ended twice or receive layers after it is
            // written.
            _jsonPrintPage = null;
            _jsonLayers = null;
        }

        public void StartGraphicsLine(Stream destStream, short nByteCount)
        {
            //we don't use JSON printing on FikonPrinter so no need to implement this at all.
        }

        public void CutPageStart(DirectRenderData renderData)
        {
            _currentCutterPos.X = 0; _currentCutterPos.Y = 0; //start from machine origin
            // A new cut list is started per cut page; CutPath appends into it, so CutPageStart
            // must run first.
            _xYCuts = new List<List<ushort>>();
            MoveCutterPos(renderData, _currentCutterPos);
        }

        public void CutPageEnd(DirectRenderData renderData)
        {
            Point bottomRight = new Point();

            DirectInternalPrintData pid = (DirectInternalPrintData)renderData.Options.Tag;

            bottomRight.X = (int)(renderData.fPageWidth * renderData.xUPI);   //pixel coordinates of the bottom-right pixel of the page (taking into account the xLeftMargin)

            double fCumPageLength = renderData.fCumulativeCutPageLen;

            //do minimum page length clipping
            if (fCumPageLength < renderData.fMinPageLength)
                fCumPageLength = renderData.fMinPageLength;
            
            bottomRight.Y = (int)(fCumPageLength * renderData.yUPI); //pixel coordinates of the bottom-right pixel of the page
            MoveCutterPos(renderData, bottomRight); // move to bottom corner of the page
        }

        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        {
            double pageOffset = renderData.fCumulativeCutPageLen;
            // The clip window spans from the cumulative page offset down by one page height, in
            // pixels.
            Point clipTopLeft = new Point(0,(int)(pageOffset * renderData.yUPI)); //note limiting the top here

            pageOffset += renderData.fPageHeight;
            Point clipBottomRight = new Point(
                (int)(renderData.fPageWidth * renderData.xUPI),
                (int)(pageOffset * renderData.yUPI)
                );

            var offsetPoint = new Point(0, 0);
            List<ushort> XYCuts = new List<ushort>();
            // Points are stored as deltas from the previous point, with the first one relative to
            // origin. Points (10,5) then (30,5) become 10,5,20,0. Casting to ushort wraps negative
            // deltas, so -20 is stored as 65516.
            for (int n = 0; n < nNumPoints; n++)
            {
                Point point = points[n];
                XYCuts.Add((ushort)(point.X - offsetPoint.X));
                XYCuts.Add((ushort)(point.Y - offsetPoint.Y));
                offsetPoint = point;
            }
            if (bClosePath)
            {
                XYCuts.Add((ushort)(points[0].X - offsetPoint.X));
                XYCuts.Add((ushort)(points[0].Y - offsetPoint.Y));
            }
            this.XYCuts.Add(XYCuts);

            // Clipped line segments are walked only to track the cutter position; the recorded cut
            // list above is unclipped.
            for (int i = 1; i < nNumPoints; i++)
            {
                CutLine(renderData, points[i - 1], points[i], clipTopLeft, clipBottomRight);
            }
            if (bClosePath)
                CutLine(renderData, points[nNumPoints - 1], points[0], clipTopLeft, clipBottomRight);
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.JSON;
        }

        private void MoveCutterPos(DirectRenderData renderData, Point point)
        {
            _currentCutterPos = point;
            // The shared cut list is handed to the render data on every move, so EndJSONPrintPage
            // reads the same list.
            renderData.m_xYCuts = this.XYCuts;
        }
        private void CutLineto(DirectRenderData renderData, Point point)
        {
        }

        private void CutLine(DirectRenderData renderData, Point startPoint, Point endPoint, Point clipTopLeft, Point clipBottomRight)
        {
            if (ClipLine.Clip(ref startPoint, ref endPoint, clipTopLeft, clipBottomRight))
            {
                Point point;

                // A cutter move happens only when the segment does not start where the cutter
                // already is.
                if( ( _currentCutterPos.X != startPoint.X ||  _currentCutterPos.Y != startPoint.Y ) )
                {
                    point = startPoint;
                    ConstructPoint(ref point, false);
                    MoveCutterPos(renderData, point); // move to the cut start position
                    _currentCutterPos = startPoint;
                }
                if( _currentCutterPos.X != endPoint.X || _currentCutterPos.Y != endPoint.Y )
                {
                    point = endPoint;
                    ConstructPoint( ref point, true );
                    CutLineto(renderData, point); // execute the cut line
                    _currentCutterPos = endPoint;
                }
            }
        }

        private void ConstructPoint(ref Point pPoint, bool bRelative)
        {
            // Relative points are offsets from the cutter position before this call; the cutter
            // position is updated to the absolute point.
            int newX = bRelative ? pPoint.X - _currentCutterPos.X : pPoint.X;
            int newY = bRelative ? pPoint.Y - _currentCutterPos.Y : pPoint.Y;
            _currentCutterPos = pPoint;
            pPoint.X = newX;
            pPoint.Y = newY;
        }

        private void SetPostPrintOperations(DirectRenderData renderData)
        {
            if (IsShearByOptions(renderData))
            {
                _jsonPrintPage.Pages.PostPrintOperations.Add(new JsonPostPrintOperation("Shear", null, null, null));
            }
            else
            {
                //Draw cutmarks
                _jsonPrintPage.Pages.PostPrintOperations.Add(new JsonPostPrintOperation(null, "DrawCutMarks", null, null));
            }
        }

        private bool IsShearByOptions(DirectRenderData renderData)
        {
            //Never shear        
            if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.NoCut) return false;

            bool fixedCut = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FixedLength;
            // Shear for per-job fixed length happens only on the last page of the job.
            bool finalFixedCut = renderData.Options.EndOfJobCutOption == EndOfJobCutOption.PerJobFixedLength & renderData.currentPagePrinting == renderData.printJobPageCount;
            // The last page always counts here, whatever the cut option, because the page check
            // sits outside the CutAfterRange test.
            bool cutAfterRange = (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.CutAfterRange && IsCutAfterIndexReady(renderData)) | renderData.currentPagePrinting == renderData.printJobPageCount;

            if (fixedCut || finalFixedCut || cutAfterRange) {
                return true;
            }
            return false;
        }

        private bool IsCutAfterIndexReady(DirectRenderData renderData)
        {
            // A zero row value would divide by zero, so it is treated as never ready.
            if (renderData.Options.PostPrintCutAfterRowValue != 0)
            {
                // Pages are counted from one, so with a value of 3 the shear happens after pages
                // 3, 6, 9.
                if (renderData.currentPagePrinting % renderData.Options.PostPrintCutAfterRowValue == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
