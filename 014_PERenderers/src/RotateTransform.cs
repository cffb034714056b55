/*
 * Rotates points and rectangles by an angle in degrees about a fixed centre. The angle and centre
 * are set only by the constructors. Transform turns a single point; TransformBounds builds the
 * axis-aligned box that encloses a turned rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using CymeNia.Common.ExtensionMethods;

namespace PE.Renderers
{
	public class RotateTransform : Microsoft.Maui.Controls.Shapes.Transform
	{
		#region Properties

		public double CenterX
		{
			get;
			private set;
		}

		public double CenterY
		{
			get;
			private set;
		}

		public double Angle
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public RotateTransform(double angle)
		{
			this.Angle = angle;
			this.CenterX = 0;
			this.CenterY = 0;
		}

		public RotateTransform(double angle, double centerX, double centerY)
		{
			this.Angle = angle;
			this.CenterX = centerX;
			this.CenterY = centerY;
		}

		public RotateTransform(double angle, System.Drawing.PointF center)
			: this(angle, center.X, center.Y)
		{
		}

		#endregion

		#region Transform Methods

		/// <summary>
		/// All four corners are turned and enclosed by their minimum and maximum. Left and top pass
		/// through Round(5), and width and height are measured from those rounded edges.
		/// </summary>
		public System.Drawing.RectangleF TransformBounds(System.Drawing.RectangleF bounds)
		{
			List<System.Drawing.PointF> points = new List<System.Drawing.PointF>()
			{
				this.Transform(bounds.Location),
				this.Transform(bounds.TopRight()),
				this.Transform(bounds.BottomLeft()),
				this.Transform(bounds.BottomRight())
			};

			var left = points.Min(p => p.X).Round(5);
			var top = points.Min(p => p.Y).Round(5);

			var transformedBounds = new System.Drawing.RectangleF(
				left,
				top,
				(points.Max(p => p.X) - left).Round(5),
				(points.Max(p => p.Y) - top).Round(5));

			return transformedBounds;
		}

		/// <summary>
		/// Standard rotation about (CenterX, CenterY). In y-down coordinates a positive angle turns
		/// clockwise; for example, (10, 0) at 90 degrees about the origin maps to about (0, 10).
		/// </summary>
		public System.Drawing.PointF Transform(System.Drawing.PointF point)
		{
			return new System.Drawing.PointF(
				(float)(Math.Cos(this.Angle.DegreesToRadians()) * (point.X - CenterX) - Math.Sin(this.Angle.DegreesToRadians()) * (point.Y - CenterY) + CenterX),
				(float)(Math.Sin(this.Angle.DegreesToRadians()) * (point.X - CenterX) + Math.Cos(this.Angle.DegreesToRadians()) * (point.Y - CenterY) + CenterY));
		}

		#endregion
	}
}
