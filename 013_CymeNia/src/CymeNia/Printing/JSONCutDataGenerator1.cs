/*
 * Records cut paths as lists of X/Y offsets and tracks where the cutter is. CutPageStart creates
 * the path list, so it must run before CutPath, which adds one offset list per path. CutPath also
 * walks each segment, clipped to the current page window, and moves the tracked cutter position.
 * Each time the cutter moves, the list is stored on renderData.m_xYCuts. CutPageEnd moves the
 * cutter to the page's far corner.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization.Json;
using PE.Common.Framework;

namespace CymeNia.Printing
{
    internal class JSONCutDataGenerator1 : ICutDataPrinterLanguageGenerator
    {
        /// <summary>
        /// Absolute position of the cutter, in device units.
        /// </summary>
        private Point _currentCutterPos;
        private List<List<ushort>> _xYCuts;

        public List<List<ushort>> XYCuts
        {
            get { return _xYCuts; }
            set { _xYCuts = value; }
        }

        public void CutPageStart(DirectRenderData renderData)
        {
            _currentCutterPos.X = 0;
            _currentCutterPos.Y = 0;
            _xYCuts = new List<List<ushort>>();
            MoveCutterPos(renderData, _currentCutterPos);
        }

        public void CutPageEnd(DirectRenderData renderData)
        {
            Point endPoint = new Point();

            DirectInternalPrintData printData = (DirectInternalPrintData)renderData.Options.Tag;

            // The end point is at the full page width and at the cut length so far, raised to
            // fMinPageLength if it is shorter. For example, a length of 1.5 with a minimum of 2
            // and a yUPI of 300 gives Y = 600.
            endPoint.X = (int)((double)renderData.fPageWidth * renderData.xUPI);

            double fActualCutPageHeight = renderData.fCumulativeCutPageLen;

            if (fActualCutPageHeight < renderData.fMinPageLength)
                fActualCutPageHeight = renderData.fMinPageLength;

            endPoint.Y = (int)(fActualCutPageHeight * renderData.yUPI);

            MoveCutterPos(renderData, endPoint);
        }

        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        {
            double currentPos;
            Point clipTopLeft = new Point();
            Point clipBottomRight = new Point();

            // The clip window covers the full width and runs from the cumulative page offset to
            // that offset plus the page height. An offset of 1, a height of 2 and a yUPI of 300
            // give Y from 300 to 900.
            currentPos = renderData.fCumulativeCutPageLen;
            clipTopLeft.X = 0;
            clipTopLeft.Y = (int)(currentPos * renderData.yUPI);
            currentPos += renderData.fPageHeight;
            clipBottomRight.X = (int)((double)renderData.fPageWidth * renderData.xUPI);
            clipBottomRight.Y = (int)((currentPos) * renderData.yUPI);
            Point prevPoint=new Point(0,0);

            List<ushort> JsonData = new List<ushort>();

            for (int n = 0; n < nNumPoints; n++)
            {
                Point point = points[n];
                // Each pair is the offset from the previous point, and the first point is measured
                // from (0, 0). A negative offset wraps when cast to ushort, so (10, 20) then (15,
                // 18) store 10, 20, 5, 65534.
                JsonData.Add((ushort)(point.X - prevPoint.X));
                JsonData.Add((ushort)(point.Y - prevPoint.Y));
                prevPoint = point;
            }

            // A closed path adds one more pair leading back to the first point.
            if (bClosePath)
            {
                JsonData.Add((ushort)(points[0].X - prevPoint.X));
                JsonData.Add((ushort)(points[0].Y - prevPoint.Y));
            }
            XYCuts.Add(JsonData);

            // CutLine runs for each segment to update the cutter position. The stored offsets
            // above cover only the first nNumPoints points in the array.
            for (int i = 1; i < nNumPoints; i++)
            {
                CutLine(renderData, points[i - 1], points[i], clipTopLeft, clipBottomRight);
            }
            if (bClosePath)
            {
                CutLine(renderData, points[nNumPoints - 1], points[0], clipTopLeft, clipBottomRight);
            }
        }

        private void CutLine(DirectRenderData renderData, Point startPoint, Point endPoint, Point clipTopLeft, Point clipBottomRight)
        {

            // Clip takes the endpoints by ref, and the position checks below use the values it
            // leaves there. A segment is skipped when Clip returns false.
            if (ClipLine.Clip(ref startPoint, ref endPoint, clipTopLeft, clipBottomRight)==true)
            {
                Point pPoint;
                // The cutter is moved only when it is not already at the segment start.
                if (_currentCutterPos.X != startPoint.X || _currentCutterPos.Y != startPoint.Y)
                {
                    pPoint = startPoint;
                    ConstructPoint(ref pPoint, false);                   
                    MoveCutterPos(renderData, pPoint);
                    _currentCutterPos = startPoint;
                }

                if (_currentCutterPos.X != endPoint.X || _currentCutterPos.Y != endPoint.Y)
                {
                    pPoint = endPoint;
                    ConstructPoint(ref pPoint, true);
                    CutLineto(renderData, pPoint);
                    _currentCutterPos = endPoint;
                }

            }
        }

        /// <summary>
        /// In relative mode the point becomes the offset from the current position. With the cutter
        /// at (100, 100), the point (130, 90) becomes (30, -10). The current position is updated to
        /// the absolute point before the point is rewritten.
        /// </summary>
        private void ConstructPoint(ref Point pPoint, bool bRelative)
        {
            int x = bRelative ? pPoint.X - _currentCutterPos.X : pPoint.X;
            int y = bRelative ? pPoint.Y - _currentCutterPos.Y : pPoint.Y;
            _currentCutterPos = pPoint;
            pPoint.X = x;
            pPoint.Y = y;
        }

        private void MoveCutterPos(DirectRenderData renderData, Point point)
        {
            // The current list reference is stored on renderData at every move, including the
            // first move made from CutPageStart.
            _currentCutterPos = point;
            renderData.m_xYCuts = XYCuts;
        }

        private void CutLineto(DirectRenderData renderData, Point point)
        {

        }

    }
}
