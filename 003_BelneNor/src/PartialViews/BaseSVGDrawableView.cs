using BelneNor.BaseClasses;
using BelneNor.Controls;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Maui;
using System;
using System.IO;
using System.Reflection;

namespace BelneNor.PartialViews;

/// <summary>
/// Base for views that paint an embedded SVG resource onto a SkiaCanvasView surface, cleared each
/// paint and scaled to the surface.
/// </summary>
public class BaseSVGDrawableView : BaseContentView
{
    public BaseSVGDrawableView()
	{	}

    protected virtual void OnDrawSVG(Object sender, SKPaintSurfaceEventArgs e)
    {
        SkiaCanvasView source = sender as SkiaCanvasView;
        if (source is null)
        {
            return;
        }
        string fileName = source.SVGDrawable;
        // The manifest resource name is the assembly name, a dot, then the file name, so
        // SVGDrawable must match an embedded resource path.
        string resourceName = AppConstants.AssemblyName + "." + fileName;
        using Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
        SKCanvas canvas = e.Surface.Canvas;
        double canvasWidth = e.Info.Width;
        double canvasHeight = e.Info.Height;
        canvas.Clear(SKColors.Transparent); 

        // Use the new SKSvg class directly
        SKSvg svg = new SKSvg(e.Info.Size); // Pass the canvas size to the SKSvg constructor
        svg.Load(stream); // Load the SVG file from the stream

        // Calculate the scale factor to fit the SVG within the canvas bounds
        double scalingFactor = System.Math.Min(canvasWidth , canvasHeight);
        double maxDimension = System.Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
        // Uses the shorter canvas side over the longer SVG side, e.g. a 300x600 canvas and a
        // 100x50 SVG give 300 / 100 = 3.
        float scaleFactor = (float)(scalingFactor / maxDimension);

        // Ensure the scale factor is at least 1.0 to display the SVG in original size if possible
        if (scaleFactor < 1.0f)
        {
            // Never shrinks: a 50x50 canvas with a 100x100 SVG stays at 1 and draws past the
            // edges.
            scaleFactor = 1.0f;
        }

        // Create a scaling matrix
        SKMatrix scaleMatrix = SKMatrix.CreateScale(scaleFactor, scaleFactor);

        // Draw the SVG on the SKCanvas with the applied scaling matrix
        canvas.DrawPicture(svg.Picture, ref scaleMatrix);
    }

}
