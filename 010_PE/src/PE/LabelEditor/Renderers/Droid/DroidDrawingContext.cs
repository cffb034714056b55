/*
 * Implements a drawing context on an Android Canvas. Shapes, lines, path geometry, bitmaps and
 * text are drawn by multiplying label coordinates by the base class's ScaleX and ScaleY. Each
 * shape call builds one Paint, fills first and then strokes, and sets up dash and line-join styles
 * from the pen through two shared helpers. Every Push method saves canvas state and pushes a
 * matching restore action onto a stack, and Pop runs the newest one, so pushes and pops must pair
 * in reverse order. Text is split into plain runs and emoji runs. Emoji are drawn to a bitmap,
 * turned into a single-colour image in the text colour, and cached by a hash of what shaped them.
 */
using Android.Graphics;
using Microsoft.Maui.Controls.Shapes;
using PE.Fonts;
using PE.Renderers;
using PE.TextRendering.Droid;
using PE.UDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Common.Framework;
using CymeNia.Common.Framework.ExtensionMethods;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using Android.Text;
using BitmapMonochromizer = CymeNia.UDF.BitmapMonochromizerBase;
using PointF = System.Drawing.PointF;
using Color = System.Drawing.Color;
using Paint = Android.Graphics.Paint;
using Rect = Android.Graphics.Rect;
using RectF = Android.Graphics.RectF;
using SolidColorBrush = PE.Renderers.SolidColorBrush;
using Region = Android.Graphics.Region;

namespace PE.LabelEditor.Renderers.Droid
{
    using CymeNia.Logging;
    using System.Collections.Generic;
    using Microsoft.Maui.Controls.Shapes;

    public class DroidDrawingContext : RasterizedDrawingContext
    {
        /// <summary>
        /// Only the bitmap constructor sets this to true; Dispose then leaves the bitmap alone
        /// because the caller still owns it.
        /// </summary>
        readonly bool _isUsingExternalBitmap;

        /// <summary>
        /// Only the bitmap-taking constructor assigns this, so a context built from sizes alone has
        /// no bitmap.
        /// </summary>
        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// Every drawing method writes through this field. A context built without a bitmap can
        /// only draw after a canvas is assigned through Canvas.
        /// </summary>
        Canvas _canvas;

        public Android.Graphics.Canvas Canvas
        {
            get { return _canvas; }
            set { _canvas = value; }
        }

        /// <summary>
        /// Static, so one monochromizer is shared by every context once the property below has
        /// created it.
        /// </summary>
        private static BitmapMonochromizer _bitmapMonochromizerBase;

        /// <summary>
        /// Creates the monochromizer lazily on first use, resolving it from the container and
        /// fixing its parameters and ColorMono mode that one time.
        /// </summary>
        private static BitmapMonochromizer BitmapMonochromizer
        {
            get
            {
                if (_bitmapMonochromizerBase == null)
                {
                    _bitmapMonochromizerBase = DI.Container.GetInstance<BitmapMonochromizer>();
                    _bitmapMonochromizerBase.ProcessParameters = new ImageProcessing.ImageProcessParameters(0.7, 0.5, 0.5);
                    _bitmapMonochromizerBase.Mode = ImageProcessing.MonochromizationMode.ColorMono;
                }

                return _bitmapMonochromizerBase;
            }
        }

        /// <summary>
        /// Holds one restore action per successful Push call; Pop removes and runs the newest, and
        /// popping an empty stack throws.
        /// </summary>
        readonly Stack<Action> _popActions = new Stack<Action>();

        /// <summary>
        /// Leaves both the bitmap and the canvas unset.
        /// </summary>
        public DroidDrawingContext(double width, double height, double dpiX, double dpiY)
            : base(width, height, dpiX, dpiY)
        {
            UseAntiAlias = true;
        }

        /// <summary>
        /// Draws straight into the caller's bitmap through a canvas that this context creates and
        /// later disposes.
        /// </summary>
        public DroidDrawingContext(Android.Graphics.Bitmap bitmap, double width, double height, double dpiX, double dpiY)
            : base(width, height, dpiX, dpiY)
        {
            Bitmap = bitmap;
            _canvas = new Android.Graphics.Canvas(Bitmap);
            _isUsingExternalBitmap = true;
            UseAntiAlias = true;
        }

        /// <summary>
        /// Each drawing call copies this into the AntiAlias flag of the Paint it creates.
        /// </summary>
        public override bool UseAntiAlias { get; set; }

        public override void DrawEllipse(
            PE.Renderers.Brush brush,
            PE.Renderers.Pen pen,
            PointF center,
            double radiusX,
            double radiusY)
        {
            // Nothing to fill or stroke, so the call draws nothing instead of throwing.
            if (brush == null && pen == null)
                return;

            if (brush != null && brush is not SolidColorBrush)
                throw new ArgumentException("SolidColorBrush is the only currently supported Brush type.", "brush");

            using (Paint paint = new() { AntiAlias = UseAntiAlias })
            {
                // Fill and Stroke
                if (brush != null)
                {
                    paint.Color = ((SolidColorBrush)brush).Color.FromPEColor();
                    paint.SetStyle(Paint.Style.Fill);
                    // The oval's bounding box is the centre plus or minus each radius, then
                    // scaled. For example, centre (10,5), radii 4 and 2, ScaleX 2 and ScaleY 3
                    // give (12,9,28,21).
                    _canvas.DrawOval(new RectF((float)((center.X - radiusX) * ScaleX), (float)((center.Y - radiusY) * ScaleY), (float)((center.X + radiusX) * ScaleX), (float)((center.Y + radiusY) * ScaleY)), paint);
                }
                // The stroke reuses the same Paint after the fill, so style, colour and width are
                // all set again here. Its width follows ScaleX only, even when ScaleY differs.
                if (pen != null)
                {
                    // Initialize our Dash Style if the Pen contains one
                    InitializePaintWithPenDashStyle(paint, pen);
                    // Initialize the line join style
                    InitializePaintWithJoinStyle(paint, pen);
                    // Initialize our Color
                    paint.Color = pen.Brush.Color.FromPEColor();
                    // Set the PaintStyle
                    paint.SetStyle(Paint.Style.Stroke);
                    // Account for scaling in PaintWidth
                    paint.StrokeWidth = (float)(ScaleX * pen.Thickness);

                    // Draw our element
                    _canvas.DrawOval(new RectF((float)((center.X - radiusX) * ScaleX), (float)((center.Y - radiusY) * ScaleY), (float)((center.X + radiusX) * ScaleX), (float)((center.Y + radiusY) * ScaleY)), paint);
                }
            }
        }

        public override object GetDrawingArea()
        {
            return _canvas;
        }

        public override void DrawLine(
            PE.Renderers.Pen pen,
            PointF pointStart,
            PointF pointStop)
        {
            // Unlike the shape methods, a line has no fill to fall back on, so a null pen is
            // rejected.
            if (pen == null)
                throw new ArgumentNullException("pen", "The pen must not be null.");

            using (Paint paint = new() { AntiAlias = UseAntiAlias })
            {
                // Initialize our Color
                paint.Color = pen.Brush.Color.FromPEColor();

                // Set the PaintStyle
                paint.SetStyle(Paint.Style.FillAndStroke);

                // Initialize our Dash Style if the Pen contains one
                InitializePaintWithPenDashStyle(paint, pen);
                // Initialize the line join style
                InitializePaintWithJoinStyle(paint, pen);

                // Account for scaling in PaintWidth
                paint.StrokeWidth = (float)(ScaleX * pen.Thickness);

                using (Android.Graphics.Path path = new())
                {
                    path.MoveTo((float)(ScaleX * pointStart.X), (float)(ScaleY * pointStart.Y));
                    path.LineTo((float)(ScaleX * pointStop.X), (float)(ScaleY * pointStop.Y));

                    // Draw our element
                    Canvas.DrawPath(path, paint);
                }
            }
        }

        public override void DrawRectangle(PE.Renderers.Brush brush, PE.Renderers.Pen pen, RectangleF bounds)
        {
            if (brush == null && pen == null)
                return;

            if (brush != null && brush is not SolidColorBrush)
                throw new ArgumentException("SolidColorBrush is the only currently supported Brush type.", "brush");

            // One Paint is used for both passes. The pen's dash and join settings are applied
            // before the fill, and only style, colour and width change between the passes.
            using (Paint paint = new() { AntiAlias = UseAntiAlias })
            {
                // Put our PE Pen settings into the Paint
                if (pen != null)
                {
                    // Initialize our Dash Style if the Pen contains one
                    InitializePaintWithPenDashStyle(paint, pen);
                    // Initialize the line join style
                    InitializePaintWithJoinStyle(paint, pen);
                }

                // Bounds are scaled once and the same native rectangle is used for both fill and
                // stroke.
                bounds = bounds.Scale(ScaleX, ScaleY);
                RectF rectF = bounds.ToNativeRectF();

                if (brush != null)
                {
                    var solidBrush = (SolidColorBrush)brush;

                    // Set the PaintStyle
                    paint.SetStyle(Paint.Style.Fill);

                    // Initialize our Color
                    paint.Color = solidBrush.Color.FromPEColor();

                    // Draw our element
                    _canvas.DrawRect(rectF, paint);
                }
                if (pen != null)
                {
                    // Account for scaling in PaintWidth
                    paint.StrokeWidth = (float)(ScaleX * pen.Thickness);

                    // Set the PaintStyle
                    paint.SetStyle(Paint.Style.Stroke);

                    // Initialize our Color
                    paint.Color = pen.Brush.Color.FromPEColor();

                    // Draw our element
                    _canvas.DrawRect(rectF, paint);
                }
            }
        }

        public override void DrawRoundedRectangle(
            PE.Renderers.Brush brush,
            PE.Renderers.Pen pen,
            RectangleF bounds,
            double radiusX,
            double radiusY)
        {
            if (brush == null && pen == null)
                return;

            if (brush != null && brush is not SolidColorBrush)
                throw new ArgumentException("SolidColorBrush is the only currently supported Brush type.", "brush");

            // Radii are limited to between zero and half the side in unscaled units before
            // scaling. For example, bounds 10 by 4 with radiusY 5 give radiusY 2.
            radiusX = Math.Max(radiusX, 0);
            radiusY = Math.Max(radiusY, 0);
            radiusX = Math.Min(radiusX, bounds.Width / 2);
            radiusY = Math.Min(radiusY, bounds.Height / 2);

            using (Paint paint = new() { AntiAlias = UseAntiAlias })
            {
                // Put our PE Pen settings into the Paint
                if (pen != null)
                {
                    // Initialize our Dash Style if the Pen contains one
                    InitializePaintWithPenDashStyle(paint, pen);
                    // Initialize the line join style
                    InitializePaintWithJoinStyle(paint, pen);
                }

                bounds = bounds.Scale(ScaleX, ScaleY);
                RectF rectF = bounds.ToNativeRectF();

                if (brush != null)
                {
                    var solidBrush = (SolidColorBrush)brush;

                    // Set the PaintStyle
                    paint.SetStyle(Paint.Style.Fill);

                    // Initialize our Color
                    paint.Color = solidBrush.Color.FromPEColor();

                    // Draw our element
                    _canvas.DrawRoundRect(rectF, (float)(radiusX * ScaleX), (float)(radiusY * ScaleY), paint);
                }
                if (pen != null)
                {
                    // Account for scaling in PaintWidth
                    paint.StrokeWidth = (float)(ScaleX * pen.Thickness);

                    // Set the PaintStyle
                    paint.SetStyle(Paint.Style.Stroke);

                    // Initialize our Color
                    paint.Color = pen.Brush.Color.FromPEColor();

                    // Draw our element
                    _canvas.DrawRoundRect(rectF, (float)(radiusX * ScaleX), (float)(radiusY * ScaleY), paint);
                }
            }
        }

        public override void DrawGeometry(
            PE.Renderers.Brush brush,
            PE.Renderers.Pen pen,
            Microsoft.Maui.Controls.Shapes.Geometry geometry)
        {
            // Every type check runs before any drawing, so an unsupported input throws without
            // drawing part of the shape.
            if (geometry is not PathGeometry)
                throw new ArgumentException("PathGeometry is the only currently support Geometry type.", "geometry");
            if (brush != null && brush is not SolidColorBrush)
                throw new ArgumentException("SolidColorBrush is the only currently supported Brush type.", "brush");

            PathGeometry pathGeometry = (PathGeometry)geometry;
            // Throws if any segment in any figure is not a LineSegment, so the OfType filter below
            // never skips a segment.
            if (pathGeometry.Figures.Any(f => f.Segments.Any(s => s as LineSegment == null)))
                throw new ArgumentException("LineSegment is the only currently supported PathSegment type.", "geometry");

            using (Paint paint = new() { AntiAlias = UseAntiAlias })
            {
                using (Android.Graphics.Path path = new())
                {
                    // EvenOdd keeps its meaning; any other fill rule becomes Android's Winding
                    // (nonzero).
                    path.SetFillType
                    (
                        pathGeometry.FillRule == FillRule.EvenOdd
                        ? Android.Graphics.Path.FillType.EvenOdd
                        : Android.Graphics.Path.FillType.Winding
                    );

                    if (pen != null)
                    {
                        InitializePaintWithPenDashStyle(paint, pen);
                        InitializePaintWithJoinStyle(paint, pen);
                    }

                    // Each figure starts with its own MoveTo, so figures become separate subpaths
                    // of one path. Only figures marked IsClosed get a closing edge back to their
                    // start.
                    foreach (var figure in pathGeometry.Figures)
                    {
                        path.MoveTo((float)(figure.StartPoint.X * ScaleX), (float)(figure.StartPoint.Y * ScaleY));

                        foreach (var segment in figure.Segments.OfType<LineSegment>())
                        {
                            path.LineTo((float)(segment.Point.X * ScaleX), (float)(segment.Point.Y * ScaleY));
                        }

                        if (figure.IsClosed)
                            path.Close();
                    }

                    if (brush != null)
                    {
                        SolidColorBrush solidBrush = (SolidColorBrush)brush;

                        paint.SetStyle(Paint.Style.Fill);

                        paint.Color = solidBrush.Color.FromPEColor();

                        _canvas.DrawPath(path, paint);
                    }
                    // When both brush and pen are null, the path is still built but nothing is
                    // drawn.
                    if (pen != null)
                    {
                        paint.StrokeWidth = (float)(ScaleX * pen.Thickness);

                        paint.SetStyle(Paint.Style.Stroke);

                        paint.Color = pen.Brush.Color.FromPEColor();

                        _canvas.DrawPath(path, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Only rotate, translate and scale transforms are handled. Any other transform changes
        /// nothing and pushes no restore action.
        /// </summary>
        public override void PushTransform(Microsoft.Maui.Controls.Shapes.Transform transform)
        {
            if (transform is PE.Renderers.RotateTransform)
            {
                PE.Renderers.RotateTransform rotateTransform = (PE.Renderers.RotateTransform)transform;
                int restoreToCount = _canvas.Save();
                // The angle goes through unchanged as degrees. Only the pivot point is converted
                // to device pixels.
                _canvas.Rotate((float)rotateTransform.Angle, (float)(ScaleX * rotateTransform.CenterX), (float)(ScaleY * rotateTransform.CenterY));
                Action act =
                    delegate
                    {
                        _canvas.RestoreToCount(restoreToCount);
                    };
                _popActions.Push(act);
            }
            else if (transform is PE.Renderers.TranslateTransform)
            {
                PE.Renderers.TranslateTransform translateTransform = (PE.Renderers.TranslateTransform)transform;
                int restoreToCount = _canvas.Save();
                // Offsets are label units, so they are scaled into device pixels like every other
                // coordinate.
                _canvas.Translate((float)(ScaleX * translateTransform.OffsetX), (float)(ScaleY * translateTransform.OffsetY));
                Action act =
                    delegate
                    {
                        _canvas.RestoreToCount(restoreToCount);
                    };
                _popActions.Push(act);
            }
            else if (transform is PE.Renderers.ScaleTransform)
            {
                PE.Renderers.ScaleTransform scaleTransform = (PE.Renderers.ScaleTransform)transform;
                int restoreCount = _canvas.Save();
                // The scale factors are ratios and are passed unchanged. Only the pivot centre is
                // scaled.
                _canvas.Scale((float)scaleTransform.ScaleX, (float)scaleTransform.ScaleY, (float)(scaleTransform.CenterX * ScaleX), (float)(scaleTransform.CenterY * ScaleY));
                Action act =
                    delegate
                    {
                        _canvas.RestoreToCount(restoreCount);
                    };
                _popActions.Push(act);
            }
        }

        public override void PushOpacity(double opacity)
        {
            // The layer covers the whole canvas and composites its content back at the given alpha
            // on restore. For example, opacity 0.5 gives Math.Round(127.5), which is 128.
            int restoreToCount = _canvas.SaveLayerAlpha(0, 0, _canvas.Width, _canvas.Height, (int)Math.Round(255 * opacity));
            Action act =
                delegate
                {
                    _canvas.RestoreToCount(restoreToCount);
                };
            _popActions.Push(act);
        }

        public override void PushClip(PE.Renderers.RectangleGeometry clipRect)
        {
            int restoreToCount = _canvas.Save();

            RectangleF rectF = clipRect.Rect;
            rectF = rectF.Scale(ScaleX, ScaleY);
            RectF androidRect = rectF.ToNativeRectF();

            // From Android P on, the plain overload is used, which intersects with the current
            // clip. Older versions use Replace, which sets the clip to this rectangle alone.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
                _canvas.ClipRect(androidRect);
            else
                _canvas.ClipRect(androidRect, Region.Op.Replace);

            Action act =
                delegate
                {
                    _canvas.RestoreToCount(restoreToCount);
                };
            _popActions.Push(act);
        }

        public override void Pop()
        {
            // Restoring to a saved count also drops any saves made after it, so restores must run
            // in the reverse order of the pushes.
            Action act = _popActions.Pop();
            act();
        }

        public override void DrawImage(IBitmapImage image, RectangleF rect)
        {
            // The image is expected to wrap an Android Bitmap; the whole bitmap is stretched into
            // the scaled target rectangle.
            var nativeImage = image.GetBitmap() as Bitmap;

            rect = rect.Scale(ScaleX, ScaleY);
            RectF nativeRect = rect.ToNativeRectF();

            _canvas.DrawBitmap(nativeImage, null, nativeRect, new Paint());
        }

        public override IBitmapImage RotateImage(IBitmapImage image, double rotation)
        {
            var nativeImage = image.GetBitmap() as Bitmap;

            if (rotation != 0.0)
            {
                Android.Graphics.Matrix matrix = new();
                // The pivot is the bitmap centre using integer division. For example, a width of
                // 101 gives a pivot x of 50.
                matrix.PostRotate((float)rotation, (nativeImage.Width/2), (nativeImage.Height/2));
                nativeImage = Bitmap.CreateBitmap(nativeImage, 0, 0, nativeImage.Width, nativeImage.Height, matrix, false);

                // The rotated copy is returned in an image of its own; the caller's image keeps its
                // bitmap.
                var rotatedImage = new BitmapImage();
                rotatedImage.InitializeFromImage(nativeImage);
                return rotatedImage;
            }

            // Without a rotation the input image is returned as it is.
            return image;
        }

        public override void PrintingRenderingCompleted()
        {
        }

        /// <summary>
        /// Draws the characters from startIndex up to, but not including, stopIndex at the scaled
        /// (x, y) baseline. The paint's AntiAlias flag is restored afterwards so the caller's paint
        /// comes back unchanged.
        /// </summary>
        public void DrawString(TextPaint textPaint, string s, float x, float y, int startIndex, int stopIndex, float referenceDpi)
        {
            var prevAntiAlias = textPaint.AntiAlias;
            try
            {
                textPaint.AntiAlias = UseAntiAlias;
                x = x * (float)ScaleX;
                y = y * (float)ScaleX;
                var count = _canvas.Save();

                // Text measured for referenceDpi is enlarged around the start point to match this
                // context's DpiX. For example, DpiX 300 with referenceDpi 150 draws at twice the
                // size.
                float scaleFactor = (float)DpiX / referenceDpi;
                _canvas.Scale(scaleFactor, scaleFactor, x, y);

                // Every run returns the x where the next run begins, so plain text and emoji runs
                // sit next to each other on one baseline.
                float xOffset = x;

                // Process the text
                var textDatas = s.Substring(startIndex, stopIndex - startIndex).SplitStringIntoTextAndEmojiData(true);
                foreach (TextData textData in textDatas)
                {
                    if (textData.IsEmoji)
                        xOffset = DrawTextAsEmoji(textPaint, textData.Text, y, xOffset);
                    else
                        xOffset = DrawTextAsString(textPaint, textData.Text, y, xOffset);
                }

                // Undoes the DPI scale so later drawing calls are not affected.
                _canvas.RestoreToCount(count);
            }
            finally
            {
                textPaint.AntiAlias = prevAntiAlias;
            }
        }

        private float DrawTextAsString(TextPaint textPaint, string s, float y, float xOffset)
        {
            _canvas.DrawText(s, 0, s.Length, xOffset, y, textPaint);
            // The pen position moves forward by the measured width of the run, in the scaled
            // canvas units.
            xOffset += textPaint.MeasureText(s, 0, s.Length);
            return xOffset;
        }

        /// <summary>
        /// Draws an emoji run as a cached single-colour bitmap and returns the advanced x. On any
        /// exception the error is logged and the original x comes back, so the run takes no width.
        /// </summary>
        private float DrawTextAsEmoji(TextPaint textPaint, string s, float y, float xOffset)
        {
            try
            {
                Paint.FontMetrics baseFontMetrics = textPaint.GetFontMetrics();

                // Determine sizing using emojiTextPaint
                TextPaint emojiTextPaint = new TextPaint(textPaint);
                // Emoji glyphs are drawn at the text size times the platform emoji scale. Both the
                // bitmap size and the vertical offset come from this enlarged paint.
                emojiTextPaint.TextSize *= FontStyleContext.DroidEmojiScale;
                Paint.FontMetrics emojiFontMetrics = emojiTextPaint.GetFontMetrics();

                // Determine how large the bitmap would be if we use emojiTextPaint
                var bitmapBounds = new Rect();
                emojiTextPaint.GetTextBounds(s, 0, s.Length, bitmapBounds);

                // The bitmap is always 32-bit, so the format of the color will always be the same
                Color backgroundColor =
                    Color.FromArgb(255,
                    textPaint.Color.R,
                    textPaint.Color.G,
                    textPaint.Color.B);

                // Because of the scaling factor, the bitmap could be larger than UInt16.MaxValue, so we need to make sure that our bitmap is <= UInt16.MaxValue)
                // The parameters of importance to the use of our bitmaps are the string, the rendered bitmap size, the scale, height, and the color
                var idObject = new
                {
                    str = s,
                    bitmapWidth = bitmapBounds.Width(),
                    bitmapHeight = bitmapBounds.Height(),
                    scale = ScaleX,
                    color = backgroundColor.ToString()
                };

                using (SHA256 sha256Hash = SHA256.Create())
                {
                    // The key is the SHA-256 hash of the JSON of the fields above, turned from
                    // UTF-16 bytes back into a string. Equal text, size, scale and colour
                    // therefore share one cached bitmap.
                    string idObjectHash = Encoding.Unicode.GetString(sha256Hash.ComputeHash(Encoding.Unicode.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(idObject))));

                    IImageCache<Bitmap> imageCache = DI.Container.GetInstance<IImageCache<Bitmap>>();

                    Bitmap bmp;
                    if (imageCache.HasImage(idObjectHash))
                    {
                        bmp = imageCache.GetImage(idObjectHash);
                    }
                    else
                    {
                        // Make an image
                        bmp = Bitmap.CreateBitmap(bitmapBounds.Width(), bitmapBounds.Height(), Bitmap.Config.Argb8888);
                        var bitMapCanvas = new Canvas(bmp);
                        // Ascent is negative, so minus (ascent plus descent) places the baseline
                        // so the base font's glyph box sits inside the bitmap.
                        float y2 = -(baseFontMetrics.Ascent + baseFontMetrics.Descent);

                        bitMapCanvas.DrawText(s, 0, s.Length, 0f, y2, emojiTextPaint);

                        var nativeImage = DI.Container.GetInstance<IBitmapImage>();
                        nativeImage.InitializeFromImage(bmp);
                        // Converted to black and white first, then dark pixels become the text
                        // colour and the rest become transparent, so the emoji takes the text
                        // colour.
                        nativeImage = BitmapMonochromizer.GetBlackAndWhiteImage(nativeImage);
                        nativeImage = BitmapMonochromizer.GetMonoImage(nativeImage, backgroundColor, Color.Transparent);

                        bmp = nativeImage.GetBitmap() as Bitmap;

                        imageCache.AddImage(idObjectHash, bmp);
                    }

                    // Need to adjust the y upwards to account for a difference between textPaint and emojiTextPaint
                    float adjustedY = y - (emojiFontMetrics.Descent - emojiFontMetrics.Ascent);
                    // Drawn with the text paint, so that paint's alpha and anti-alias setting also
                    // apply to the bitmap.
                    _canvas.DrawBitmap(bmp, xOffset, adjustedY, textPaint);

                    // Advances by the glyph bounds width rather than the measured text advance.
                    xOffset += bitmapBounds.Width();
                }
            }
            catch(Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error drawing emoji.");
            }
            return xOffset;
        }

        protected override void Dispose(bool disposing)
        {
            if (_canvas != null)
            {
                // The canvas is always disposed because this context created it, even over an
                // external bitmap.
                _canvas.Dispose();
                _canvas = null;
            }
            // A bitmap that came from outside is left for its owner to release.
            if (Bitmap != null && !_isUsingExternalBitmap)
            {
                Bitmap.Recycle();
                Bitmap.Dispose();
                Bitmap = null;
            }
        }

        /// <summary>
        /// Determines the DashEffect to be used with the passed Paint from the PE manifest Pen
        /// </summary>
        /// <param name="paint"></param>
        /// <param name="pen"></param>
        static void InitializePaintWithPenDashStyle(Paint paint, PE.Renderers.Pen pen)
        {
            // Only modify our Paint settings if we find a custom Dash value
            if (paint != null && pen != null && pen.DashStyle != DashStyles.Solid && pen.DashStyle.Dashes != null && !(pen.DashStyle.Dashes.Count < 2))
            {
                List<float> dashesCutIn = new List<float>();
                for (int i = 0; i < pen.DashStyle.Dashes.Count; i++)
                {
                    // Every even slot gets Dashes[0] times the thickness plus one thickness for
                    // the two half-thickness ends. Every odd slot gets Dashes[1] times the
                    // thickness. For example, dashes {2,1} at thickness 3 give {9,3}.
                    if (i % 2 == 0)
                    {
                        // Even indicies denote element on
                        dashesCutIn.Add((float)(pen.DashStyle.Dashes[0] * pen.Thickness + 2 * (.5 * pen.Thickness)));
                    }
                    else
                    {
                        // Odd indicies denote element off
                        dashesCutIn.Add((float)(pen.DashStyle.Dashes[1] * pen.Thickness));
                    }
                }

                // The phase is zero, so each line starts at the beginning of an "on" segment.
                paint.SetPathEffect(new DashPathEffect(dashesCutIn.ToArray(), 0f));
            }
        }

        /// <summary>
        /// Maps a joining radius to a join style for the provided paint
        /// </summary>
        /// <param name="paint"></param>
        /// <param name="pen"></param>
        void InitializePaintWithJoinStyle(Paint paint, PE.Renderers.Pen pen)
        {
            // Every pen-drawing method calls this, so a pen whose LineJoin is not Bevel, Miter or
            // Round makes that drawing call throw.
            switch (pen.LineJoin)
            {
                case PenLineJoin.Bevel:
                    paint.StrokeJoin = Paint.Join.Bevel;
                    break;
                case PenLineJoin.Miter:
                    paint.StrokeJoin = Paint.Join.Miter;
                    break;
                case PenLineJoin.Round:
                    paint.StrokeJoin = Paint.Join.Round;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public override void FillBackgroundWithColor(Color color)
        {
            // DrawColor fills the whole current clip, with no scaling and no bounds.
            _canvas.DrawColor(color.FromPEColor());
        }
    }
}
