/*
 * Draws an SVG embedded in the assembly onto a Skia canvas. The SVG is chosen by resource name,
 * and the picture is scaled and positioned to fit the surface. Setting SVGDrawable invalidates the
 * surface so that the next paint redraws it. OnDrawSVG takes its pixel size from the paint-surface
 * event arguments. It loads the named resource, picks one of two fit modes by comparing aspect
 * ratios, and draws the picture through a scale-and-translate matrix. DoThrowExceptionOnError
 * decides whether a failure while drawing is rethrown or swallowed.
 */
using System;
using System.IO;
using Microsoft.Maui.Devices;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Svg.Skia;
using Microsoft.Maui.Controls;
using System.Reflection;

namespace BelneNor.Controls;

public class SkiaCanvasView : SKCanvasView
{
    /// <summary>
    /// Resource name that is appended after AppConstants.AssemblyName and a dot to form the
    /// manifest resource path.
    /// </summary>
    public string SVGDrawable
    {
        get { return (string)GetValue(SVGDrawableProperty); }
        set { SetValue(SVGDrawableProperty, value); }
    }

    /// <summary>
    /// Defaults to true, so drawing errors propagate unless this is switched off.
    /// </summary>
    public bool DoThrowExceptionOnError
    {
        get { return (bool)GetValue(DoThrowExceptionOnErrorProperty); }
        set { SetValue(DoThrowExceptionOnErrorProperty, value); }
    }
    /// <summary>
    /// Default 1. Only the branch where the canvas is relatively wider than the picture uses it,
    /// multiplying both the scale and the upward shift.
    /// </summary>
    public int SafetyHeaderMultipier
    {
        get { return (int)GetValue(SafetyHeaderMultipierProperty); }
        set { SetValue(SafetyHeaderMultipierProperty, value); }
    }

    public static readonly BindableProperty SVGDrawableProperty =
        BindableProperty.Create(
            "SVGDrawable",
            typeof(string),
            typeof(SkiaCanvasView),
            string.Empty,
            BindingMode.TwoWay,
            null,
            (o, value, newValue) => ((SkiaCanvasView)o).InvalidateSurface());

    public static readonly BindableProperty DoThrowExceptionOnErrorProperty = BindableProperty.Create(
             "DoThrowExceptionOnError",
             typeof(bool),
             typeof(SkiaCanvasView),
             true,
             BindingMode.TwoWay);

    public static readonly BindableProperty SafetyHeaderMultipierProperty = BindableProperty.Create(
        "SafetyHeaderMultipier",
        typeof(int),
        typeof(SkiaCanvasView),
        1,
        BindingMode.TwoWay);

    protected virtual void OnDrawSVG(object sender, SKPaintSurfaceEventArgs e)
    {
        Stream? stream = null;
        try
        {
            var resource = SVGDrawable;
            // Uses the runtime type's assembly, so a subclass defined in another assembly looks up
            // resources in its own assembly.
            var assembly = GetType().GetTypeInfo().Assembly;
            var path = $"{AppConstants.AssemblyName}.{resource}";

            var canvas = e.Surface.Canvas;
            var width = e.Info.Width;
            var height = e.Info.Height;

            canvas.Clear(SKColors.Transparent);

            using var svg = new SKSvg();
            stream = assembly.GetManifestResourceStream(path);

            // If the exact resource is missing and the name ends in " Color.svg", the code retries
            // once with the plain ".svg" name, for example "Logo Color.svg" becoming "Logo.svg".
            if (stream == null)
            {
                if (path.EndsWith(" Color.svg"))
                {
                    path = path.Replace(" Color.svg", ".svg");
                    stream = assembly.GetManifestResourceStream(path);
                }
            }

            svg.Load(stream);

            float scale, transX, transY;
            const float pxInOneMm = 19.2F;
            // A fixed value scaled by the display density. It is used only as the upward shift in
            // the wider-canvas branch.
            float HELP_bleedMarginsSizeInPx = pxInOneMm * (float)DeviceDisplay.MainDisplayInfo.Density;

            // Cross-multiplied aspect-ratio test that avoids division. It is true when the canvas
            // is relatively wider than the picture, for example a 1000x500 canvas against a
            // 100x100 picture (100000 > 50000).
            if (width * svg.Picture.CullRect.Height > height * svg.Picture.CullRect.Width)
            {
                scale = height / svg.Picture.CullRect.Height;

                // Holds the picture width after scaling to the canvas height. With 1000x500 and
                // 100x100 this gives scale 5 and a value of 500, so transX = (1000 - 500) / 2 =
                // 250 with multiplier 1, or 0 with multiplier 2 (scale 10).
                float ScaledHeight = svg.Picture.CullRect.Width * (height) / svg.Picture.CullRect.Height;
                transX = (width - (ScaledHeight * SafetyHeaderMultipier)) / 2;
                transY = (0 - HELP_bleedMarginsSizeInPx * SafetyHeaderMultipier);

                scale *= SafetyHeaderMultipier;
            }
            else
            {
                // The canvas is relatively taller, so the picture fills the width and is centred
                // vertically. A 500x1000 canvas with a 100x100 picture gives scale 5, a scaled
                // height of 500 and transY 250.
                scale = width / svg.Picture.CullRect.Width;

                float ScaledHeight = svg.Picture.CullRect.Height * (width) / svg.Picture.CullRect.Width;
                transX = 0;
                transY = (height - ScaledHeight) / 2;
            }

            var matrix = SKMatrix.CreateScale(scale, scale);
            matrix.TransX = transX;
            matrix.TransY = transY;

            canvas.DrawPicture(svg.Picture, ref matrix);
        }
        catch
        {
            // When this is false the exception is discarded and nothing further is drawn for this
            // frame.
            if (DoThrowExceptionOnError)
                throw;
        }
        finally
        {
            // The stream is still null here if neither resource name was found.
            if (stream != null)
                stream.Close();
        }
    }
}
