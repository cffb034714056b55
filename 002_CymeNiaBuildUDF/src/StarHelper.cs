/*
 * Builds a star outline as a polyline that fits a rectangle. GetStarLine asks GetPointOnEllipse
 * for one ring of vertices on the ellipse inscribed in the bounds and a second ring on a smaller
 * ellipse with the same center, shifted by half an angular step, then alternates them outer,
 * inner, outer. Each vertex comes from GetRadius, the ellipse's polar radius at that angle, and
 * GetPoint, which places it relative to the center with angle zero along the longer axis.
 */
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CymeNia.BuildUDF
{
    internal static class StarHelper
    {
        /// <summary>
        /// startAngle is in radians, since it is added to the radian step. The final check replaces
        /// any line holding a NaN coordinate with a one-point line at bounds.Location. A zero
        /// raysCount produces no points at all.
        /// </summary>
        public static PolyLine GetStarLine(RectangleF bounds, int raysCount, double raysLengthRatio, double startAngle)
        {
            var line = new PolyLine();

            var outerPoints = GetPointOnEllipse(bounds, raysCount, startAngle, angleOffset: 0).ToList();

            // The inner ellipse keeps the same center: each side moves in by half the ratio of
            // that dimension. Example: bounds (0,0,100,80) with ratio 0.5 gives inner bounds
            // (25,20,50,40).
            var raysLengthWidthOffset = bounds.Width / 2 * raysLengthRatio;
            var raysLengthHeightOffset = bounds.Height / 2 * raysLengthRatio;
            var innerBounds = new RectangleF((float)(bounds.X + raysLengthWidthOffset),
                                             (float)(bounds.Y + raysLengthHeightOffset),
                                             (float)(bounds.Width * (1 - raysLengthRatio)),
                                             (float)(bounds.Height * (1 - raysLengthRatio)));

            // Offset 0.5 puts each inner vertex halfway between two rays. With 5 rays the outer
            // vertices are 72° apart and the inner ones sit at 36°, 108° and so on past
            // startAngle.
            var innerPoints = GetPointOnEllipse(innerBounds, raysCount, startAngle, angleOffset: 0.5).ToList();

            for (var i = 0; i < outerPoints.Count; i++)
            {
                line.Points.Add(outerPoints[i]);
                line.Points.Add(innerPoints[i]);
            }

            line.Filled = false;

            line.ScaleToFit(bounds);

            return line.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)) ? new PolyLine { Points = { bounds.Location } } : line;
        }

        private static IEnumerable<PointF> GetPointOnEllipse(RectangleF bounds, int raysCount, double startAngle, double angleOffset)
        {
            // Angle zero lies along the longer axis: X when the bounds are wider, otherwise Y,
            // which includes circles. GetPoint swaps the coordinates to match.
            var isHorizontalOriented = bounds.Width > bounds.Height;
            var semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2;
            var semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2;

            var angleStep = (360.0 / raysCount) * Math.PI / 180;
            var startPoint = new PointF((float)(bounds.X + bounds.Width / 2), (float)(bounds.Y + bounds.Height / 2));

            for (var i = 0; i < raysCount; i++)
            {
                var currentAngle = ((i + angleOffset) * angleStep) + startAngle;

                var radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);

                yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
            }
        }

        private static PointF GetPoint(double currentAngle, double radius, PointF startPoint, bool isHorizontalOriented)
        {
            var coordinate1 = radius * Math.Cos(currentAngle);
            var coordinate2 = radius * Math.Sin(currentAngle);

            var p = startPoint;
            p = isHorizontalOriented ? p.Offset(coordinate1, coordinate2) : p.Offset(coordinate2, coordinate1);

            return p;
        }

        private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
        {
            // This is the polar ellipse equation from the center, with the angle measured from the
            // major axis. Example a=50, b=25: angle 0 gives 1250/25=50 and angle π/2 gives
            // 1250/50=25. When both axes are zero it computes 0/0, which is NaN.
            return (semiMajorAxis * semiMinorAxis) / Math.Sqrt(Math.Pow(semiMinorAxis * Math.Cos(angle), 2) + Math.Pow(semiMajorAxis * Math.Sin(angle), 2));
        }
    }
}
