/*
 * Static point helpers used by the direct renderers, in the order rotate, adjust to the page, then
 * round to integer cut points. Each one works in place on the first nCount entries of a PointF
 * array, so the array may be longer than the points in use. AdjustEntityPoints reads page size,
 * orientation and processing start corner from DirectRenderData.
 */
using System;
using System.Drawing;
using PE.Renderers;

namespace CymeNia.Printing
{
    public sealed class DirectPrintUtilityFunctions
    {
        /// <summary>
        /// The private constructor means the class is only used through its static methods.
        /// </summary>
        private DirectPrintUtilityFunctions()
        {
        }

        /// <summary>
        /// Each point is replaced by its transformed value, using a RotateTransform built from the
        /// angle and the anchor coordinates.
        /// </summary>
        public static void RotateEntityPoints(PointF[] entityPoints, int nCount, double rotationAngle, PointF rotationAnchor)
        {
            RotateTransform transform = new RotateTransform(rotationAngle, rotationAnchor.X, rotationAnchor.Y);
            for (int i = 0; i < nCount; i++)
            {
                entityPoints[i] = transform.Transform(entityPoints[i]);
            }
        }

        public static void AdjustEntityPoints(PointF[] entityPoints, int nCount, DirectRenderData renderData)
        {
            int i;
            DirectInternalPrintData printData;
            double adjustedWidth, adjustedHeight, transX, transY;

            printData = (DirectInternalPrintData)renderData.Options.Tag;

            // Page width and height are converted to device units, the same units the points are
            // already in.
            adjustedWidth = ((double)renderData.fPageWidth * renderData.xUPI);
            adjustedHeight = ((double)renderData.fPageHeight * renderData.yUPI);

            // Landscape turns each point a quarter turn within the page: X becomes width minus Y,
            // and Y becomes the old X. With a width of 800, (100, 50) becomes (750, 100).
            if (renderData.bLandscape == true)
            {
                for (i = 0; i < nCount; i++)
                {
                    float tempVal = entityPoints[i].X;
                    entityPoints[i].X = (float)adjustedWidth - entityPoints[i].Y;
                    entityPoints[i].Y = tempVal;
                }
            }

            transX = 0;
            transY = 0;
            // The start corner decides which axes are flipped. BOTTOM_RIGHT flips X, BOTTOM_LEFT
            // flips X and Y, and TOP_LEFT flips Y. Any other value leaves the points as they are.
            if (renderData.nPageProcessingStartLoc == (int)PrinterLanguageGenerator.PrintPageProcessingStartLocations.BOTTOM_RIGHT)
            {
                transX = adjustedWidth;
            }
            else if (renderData.nPageProcessingStartLoc == (int)PrinterLanguageGenerator.PrintPageProcessingStartLocations.BOTTOM_LEFT)
            {
                transX = adjustedWidth;
                transY = adjustedHeight;
            }
            else if (renderData.nPageProcessingStartLoc == (int)PrinterLanguageGenerator.PrintPageProcessingStartLocations.TOP_LEFT)
            {
                transY = adjustedHeight;
            }

            // A flip mirrors a coordinate across the page, so with transX 800 an X of 750 becomes
            // 50. A page width or height of zero skips that flip.
            if (transX != 0)
            {
                for (i = 0; i < nCount; i++)
                    entityPoints[i].X = (float)transX - entityPoints[i].X;
            }
            if (transY != 0)
            {
                for (i = 0; i < nCount; i++)
                    entityPoints[i].Y = (float)transY - entityPoints[i].Y;
            }
        }

        public static void FinalizeCutPoints(PointF[] inEntityPoints, int nCount, Point[] outEntityPoints)
        {
            for (int i = 0; i < nCount; i++)
            {
                // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
                // outEntityPoints must hold at least nCount entries.
                outEntityPoints[i].X = (int)Math.Round(inEntityPoints[i].X, MidpointRounding.AwayFromZero);
                outEntityPoints[i].Y = (int)Math.Round(inEntityPoints[i].Y, MidpointRounding.AwayFromZero);
            }
        }

 

    }
}
