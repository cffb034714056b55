/*
 * Holds the source rectangle, stride and the start and increment values for walking pixels and
 * lines. Clone copies all twelve fields into a new instance.
 */
using System;
using PE.Renderers;

namespace CymeNia.Printing
{
    public class PrintProcessControlVars : ICloneable
    {
        public Int32Rect copyPixel_srcRect;
        public int copyPixel_xInc;
        public int copyPixel_yInc;
        public int copyPixel_stride;
        public int nSrcIndexStart;
        public int nSrcIndexAdvance;
        public int xStartLoc;
        public int yStartLoc;
        public int xNextPixelInc;
        public int yNextPixelInc;
        public int xNextLineInc;
        public int yNextLineInc;

        #region ICloneable Members

        /// <summary>
        /// The interface version returns object and passes the call to the typed Clone, so code
        /// holding the concrete type needs no cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public PrintProcessControlVars Clone()
        {
            PrintProcessControlVars cVars = new PrintProcessControlVars();

            cVars.copyPixel_srcRect = copyPixel_srcRect;
            cVars.copyPixel_xInc = copyPixel_xInc;
            cVars.copyPixel_yInc = copyPixel_yInc;
            cVars.copyPixel_stride = copyPixel_stride;
            cVars.nSrcIndexStart = nSrcIndexStart;
            cVars.nSrcIndexAdvance = nSrcIndexAdvance;
            cVars.xStartLoc = xStartLoc;
            cVars.yStartLoc = yStartLoc;
            cVars.xNextPixelInc = xNextPixelInc;
            cVars.yNextPixelInc = yNextPixelInc;
            cVars.xNextLineInc = xNextLineInc;
            cVars.yNextLineInc = yNextLineInc;

            return cVars;
        }

        #endregion
    }
}
