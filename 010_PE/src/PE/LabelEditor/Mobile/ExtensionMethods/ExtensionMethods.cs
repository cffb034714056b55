using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using ContentView = Microsoft.Maui.Controls.ContentView;

namespace PE.LabelEditor.Mobile.ExtensionMethods;

    /// <summary>
    /// Extension methods for the <see cref="System.Drawing.RectangleF"/> struct.
    /// </summary>
    [DebuggerStepThrough]
    public static class RectangleExtensions
    {
        #region System.Drawing.RectangleF / Microsoft.Maui.Graphics.Rect conversions

        /// <summary>
        /// Converts this <see cref="System.Drawing.RectangleF"/> to a <see cref="Microsoft.Maui.Graphics.Rect"/>.
        /// </summary>
        /// <param name="peRectangle">This <see cref="System.Drawing.RectangleF"/>.</param>
        /// <returns>A new <see cref="Microsoft.Maui.Graphics.Rect"/>.</returns>
        public static Rect ToMauiRectangle(this RectangleF peRectangle)
        {
            return new Rect(peRectangle.Location.ToMauiPoint(), peRectangle.Size.ToMauiSize());
        }

        /// <summary>
        /// Converts this <see cref="Microsoft.Maui.Graphics.Rect"/> to a <see cref="System.Drawing.RectangleF"/>.
        /// </summary>
        /// <param name="xamarinRectangle">This <see cref="Microsoft.Maui.Graphics.Rect"/>.</param>
        /// <returns>A new <see cref="System.Drawing.RectangleF"/>.</returns>
        public static RectangleF ToCymeNiaRectangle(this Rect xamarinRectangle)
        {
            return new RectangleF(xamarinRectangle.Location.ToCymeNiaPoint(), xamarinRectangle.Size.ToCymeNiaSize());
        }

        #endregion

        #region InchesToScreenDots and ScreenDotsToInches

        /// <summary>
        /// Converts this rectangle in inches to screen dots.
        /// </summary>
        /// <param name="rectInInches">This <see cref="System.Drawing.RectangleF"/> in inches.</param>
        /// <param name="scaleToDeviceDensity">If true, will scale screen dots from device density.</param>
        /// <returns>This rect in screen dots.</returns>
        public static RectangleF InchesToScreenDots(this RectangleF rectInInches, bool scaleToDeviceDensity = true)
        {
            // The rectangle is rebuilt from its converted top-left and bottom-right corners, so
            // its size is the difference of the converted corners rather than a separately
            // converted size.
            return CymeNia.Common.ExtensionMethods.RectangleExtensions.CreateFromPoints(rectInInches.Location.InchesToScreenDots(scaleToDeviceDensity), rectInInches.BottomRight().InchesToScreenDots(scaleToDeviceDensity));
        }

        /// <summary>
        /// Converts this rectangle in inches to screen dots.
        /// </summary>
        /// <param name="rectInInches">This <see cref="Microsoft.Maui.Graphics.Rect"/> in inches.</param>
        /// <param name="scaleToDeviceDensity">If true, will scale screen dots from device density.</param>
        /// <returns>This rect in screen dots.</returns>
        public static Rect InchesToScreenDots(this Rect rectInInches, bool scaleToDeviceDensity = true)
        {
            // Each component is converted on its own, unlike the RectangleF overload, which
            // converts the corners.
            return new Rect(rectInInches.X.InchesToScreenDots(scaleToDeviceDensity), rectInInches.Y.InchesToScreenDots(scaleToDeviceDensity), rectInInches.Width.InchesToScreenDots(scaleToDeviceDensity), rectInInches.Height.InchesToScreenDots(scaleToDeviceDensity));
        }

        /// <summary>
        /// Converts this rectangle in screen dots to inches.
        /// </summary>
        /// <param name="rectInDots">This <see cref="System.Drawing.RectangleF"/> in screen dots.</param>
        /// <param name="scaleToDeviceDensity">If true, will scale screen dots from device density.</param>
        /// <returns>This rect in inches.</returns>
        public static RectangleF ScreenDotsToInches(this RectangleF rectInDots, bool scaleToDeviceDensity = true)
        {
            // Converted through the corners, the same way as the inches-to-dots RectangleF
            // overload.
            return CymeNia.Common.ExtensionMethods.RectangleExtensions.CreateFromPoints(rectInDots.Location.ScreenDotsToInches(scaleToDeviceDensity), rectInDots.BottomRight().ScreenDotsToInches(scaleToDeviceDensity));
        }

        /// <summary>
        /// Converts this rectangle in screen dots to inches.
        /// </summary>
        /// <param name="rectInDots">This <see cref="Microsoft.Maui.Graphics.Rect"/> in screen dots.</param>
        /// <param name="scaleToDeviceDensity">If true, will scale screen dots from device density.</param>
        /// <returns>This rect in inches.</returns>
        public static Rect ScreenDotsToInches(this Rect rectInDots, bool scaleToDeviceDensity = true)
        {
            return new Rect(rectInDots.X.ScreenDotsToInches(scaleToDeviceDensity), rectInDots.Y.ScreenDotsToInches(scaleToDeviceDensity), rectInDots.Width.ScreenDotsToInches(scaleToDeviceDensity), rectInDots.Height.ScreenDotsToInches(scaleToDeviceDensity));
        }

        #endregion

        #region Group move and resize methods

        /// <summary>
        /// Gets a location relative to this rectangle's location.
        /// </summary>
        /// <param name="rectangle">This <see cref="System.Drawing.RectangleF"/>.</param>
        /// <param name="location">The location to get a location relative to this rectangle.</param>
        /// <returns>A new location relative to this rectangle's location.</returns>
        public static PointF GetRelativeLocationInRectangle(this RectangleF rectangle, PointF location)
        {
            // The location is relative to the rectangle's top-left corner;
            // GetMirrorLocationFromRelativeLocation reverses it.
            return new PointF(location.X - rectangle.X, location.Y - rectangle.Y);
        }

        /// <summary>
        /// Gets the location absolute location based on a relative location and this rectangle's location.
        /// </summary>
        /// <param name="rectangle">This <see cref="System.Drawing.RectangleF"/>.</param>
        /// <param name="relativeLocation">This relative location to get a mirror absolute location.</param>
        /// <returns>A new absolute location.</returns>
        public static PointF GetMirrorLocationFromRelativeLocation(this RectangleF rectangle, PointF relativeLocation)
        {
            return new PointF(rectangle.X + relativeLocation.X, rectangle.Y + relativeLocation.Y);
        }

        /// <summary>
        /// Gets a location that is the inverse of the relative location given.
        /// </summary>
        /// <param name="rectangle">This <see cref="System.Drawing.RectangleF"/>.</param>
        /// <param name="relativeLocation">The relative location to get an inverse location.</param>
        /// <param name="entity">The entity to use its width and height to get inverse location.</param>
        /// <returns>The inverse location of the relative location given.</returns>
        public static PointF GetInverseLocationFromRelativeLocation(this RectangleF rectangle, PointF relativeLocation, EntityBase entity)
        {
            // This mirrors the entity inside the rectangle. For example, with rectangle X 0 and
            // Width 10, an entity 2 wide at relative X 1 gets X 10 - (2 + 1) = 7.
            var inverseX = rectangle.X + rectangle.Width - (entity.Width + relativeLocation.X);
            var inverseY = rectangle.Y + rectangle.Height - (entity.Height + relativeLocation.Y);

            // Entity sizes are doubles, so the result is narrowed to float.
            return new PointF((float)inverseX, (float)inverseY);
        }

        #endregion

        #region Method to get the closest of two rectangles

        /// <summary>
        /// Gets the rectangle that is closest to the position given.
        /// </summary>
        /// <param name="position">The position to measure the distance from.</param>
        /// <param name="firstRectangle">The first rectangle.</param>
        /// <param name="rectangleF">The second rectangle.</param>
        /// <returns>The rectangle whose center is closest to the position.</returns>
        public static RectangleF GetClosestRectangle(this PointF position, RectangleF firstRectangle, RectangleF rectangleF)
        {
            var firstRectangleCenter = firstRectangle.GetCenter();
            var rectangleFCenter = rectangleF.GetCenter();

            var distToFirstRect = Math.Sqrt(Math.Pow((firstRectangleCenter.X - position.X), 2) + Math.Pow((firstRectangleCenter.Y - position.Y), 2));
            var distToSecondRect = Math.Sqrt(Math.Pow((rectangleFCenter.X - position.X), 2) + Math.Pow((rectangleFCenter.Y - position.Y), 2));

            // Only the centers are compared. On equal distances the second rectangle is returned.
            return distToFirstRect < distToSecondRect ? firstRectangle : rectangleF;
        }

        #endregion

        #region Misc methods

        /// <summary>
        /// Creates a new System.Drawing.RectangleF in inches from the label info's zone dimensions.
        /// </summary>
        /// <param name="zoneInfo">The label info zone to get its dimensions.</param>
        /// <returns>The created RectangleF where X, Y, Width and Height are of the label info zone.</returns>
        public static RectangleF CreateFromLabelInfoZone(this LabelZoneInfo zoneInfo)
        {
            // The part dimensions are converted to inches and narrowed from double to float.
            return new RectangleF(
                (float)zoneInfo.OffsetX.PartDimensionInInches(),
                (float)zoneInfo.OffsetY.PartDimensionInInches(),
                (float)zoneInfo.Width.PartDimensionInInches(),
                (float)zoneInfo.Height.PartDimensionInInches());
        }

        #endregion
    }

    /// <summary>
    /// Extension methods for RichTextEntity.
    /// </summary>
    public static class RichTextEntityExtensions
    {
        /// <summary>
        /// Method set the rich text entity's width and height based on its parent's zone container width.
        /// </summary>
        /// <param name="richTextEntity">The rich text entity to set width and height.</param>
        /// <exception cref="ArgumentNullException">If richtTextEntity argument is null.</exception>
        /// <exception cref="ArgumentException">If richTextEntity's ParentZoneContainer property is null.</exception>
        public static void SetRichTextBoundsForZoneContainer(this RichTextEntity richTextEntity)
        {
            // The checks fail before any entity state is changed.
            if (richTextEntity == null) throw new ArgumentNullException(nameof(richTextEntity));
            if (richTextEntity.ParentZoneContainer == null)
                throw new ArgumentException("Text entity does not have a parent zone container.", nameof(richTextEntity));

            var entityContainer = richTextEntity.ParentZoneContainer;

            if (richTextEntity.AutoFit)
            {
                // The font size of the first run of the first paragraph is captured before
                // fitting, so a change can be detected and undone. This assumes at least one
                // paragraph with one run.
                var fontSize = richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size;

                //AutofitTextFontForLinemode will takes zone container height into consideration
                //also, we should only Autofit if the text has actually been set.
                if (richTextEntity.Value.Text != string.Empty) AutofitTextFontForLinemode(richTextEntity);

                // When the font size is unchanged there is nothing to remeasure, and the entity's
                // bounds keep their current values.
                if (fontSize == richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size) return;

                var renderer = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId);
                var size = renderer.Measure(richTextEntity).DotsToInches();

                if (entityContainer.IsFixedSize)
                {
                    //if the fixed container content currently fits, then keep the modified font size.
                    if (entityContainer.GetMaxHeight() <= entityContainer.RotatedBoundsInInches().Height)
                    {
                        richTextEntity.Height = size.Height;
                        richTextEntity.RenderedWidthInLinemode = size.Width;
                        // Width is never narrower than the fixed container, so the entity spans
                        // it. RenderedWidthInLinemode still holds the measured text width.
                        richTextEntity.Width = Math.Max(size.Width, entityContainer.RotatedBoundsInInches().Width);
                    }
                    else
                    {
                        //for fixed size zone containers, if stack height is more than zone height, we should resize the zone container and not increase font height
                        //beyond original.
                        richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size = fontSize; //set the font size back to the original font size.
                    }
                }
                else richTextEntity.Width = size.Width;
            }
            else
            {
                // Wrapping is switched off only for the measurement, so the size is that of the
                // unwrapped line.
                richTextEntity.IsWrapText = false;
                var renderer = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId);
                var size = renderer.Measure(richTextEntity).DotsToInches();

                richTextEntity.RenderedWidthInLinemode = size.Width;
                richTextEntity.Height = size.Height;

                if (entityContainer.IsFixedSize)
                {
                    // As in the autofit path, fixed containers set a minimum width equal to their
                    // own width.
                    richTextEntity.Width = Math.Max(size.Width, entityContainer.RotatedBoundsInInches().Width);
                }
                else richTextEntity.Width = size.Width;

                // Wrapping is always left on after this call, whatever it was before.
                richTextEntity.IsWrapText = true;
            }
        }

        #region Auto-fit technology

        private static void AutofitTextFontForLinemode(RichTextEntity richTextEntity)
        {
            if (richTextEntity == null) throw new ArgumentNullException(nameof(richTextEntity));
            if (richTextEntity.ParentZoneContainer == null)
                throw new ArgumentException("Text entity does not have a parent zone container.", nameof(richTextEntity));
            // This repeats the public method's checks, and also returns when AutoFit is off, so
            // the font is never touched for entities that don't autofit.
            if (!richTextEntity.AutoFit) return;

            var autoFitEngine = AutoFitEngine.Instance;

            // Only the position is kept from the entity's current bounds; width and height are
            // replaced below.
            var textBounds = new RectangleF(richTextEntity.Position, new SizeF((float)richTextEntity.Width, (float)richTextEntity.Height));
            var entityContainer = richTextEntity.ParentZoneContainer;
            var isLinemodeFixedSize = entityContainer.IsFixedSize;
            var containerWidth = entityContainer.RotatedBoundsInInches().Width;
            containerWidth -= containerWidth > 0 ? 0.02f : 0.0f; //give 0.02 inch (1.92 dots) extra tolerance to the container width to ensure the text actually fits when using printer horz. y resolution of 203 and horz. x resolution of 300 and x74
            textBounds.Width = (float)containerWidth;
            
            //expand the height to allow more room for single line auto-fit: 2x for fixed size containers, 1% otherwise.
            textBounds.Height *= isLinemodeFixedSize ? 2 : 1.01f;
            
            // This is the height left for this entity: the container's rotated height minus the
            // heights of all its other entities. For example, a 1.0 in container holding others of
            // 0.3 in and 0.25 in leaves 0.45 in. When nothing is left (zero or less), no fitting
            // happens and the font stays as it was.
            var heightRemaining = entityContainer.RotatedBoundsInInches().Height - entityContainer.LabelEntities.Except(new[] { richTextEntity }).Sum(e => e.Height);
            if (heightRemaining > 0)
            {
                // The enlarged height is capped at the space left. For example, a 0.3 in entity in
                // a fixed container grows to 0.6 in and is then capped to 0.45 in.
                textBounds.Height = Math.Min(textBounds.Height, (float)heightRemaining);
                // Bounds are passed at 96 units per inch, so 2.0 in by 0.45 in becomes 192 by
                // 43.2.
                autoFitEngine.SingleLineAutoFitTextToBounds(richTextEntity, richTextEntity.Value, new SizeF(textBounds.Width * 96, textBounds.Height * 96), true, false);
                // In fixed-size containers the fit may shrink the font but never leave it above
                // the recorded original size. An original size of zero or less means there is no
                // cap.
                if (richTextEntity.OriginalFontSizeForLinemodeAutosizeFont > 0 & isLinemodeFixedSize &&
                    richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size > richTextEntity.OriginalFontSizeForLinemodeAutosizeFont)
                    richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size =
                        richTextEntity.OriginalFontSizeForLinemodeAutosizeFont;
            }
        }

        #endregion
    }

    /// <summary>
    /// Extension methods for the <see cref="ShapeBase"/> class.
    /// </summary>
    [DebuggerStepThrough]
    public static class ShapeExtensions
    {
        /// <summary>
        /// Gets the parent <see cref="StackedTextShape"/> of this shape.
        /// If this shape does not have a stacked text group, then it returns null.
        /// </summary>
        /// <param name="shape">This <see cref="ShapeBase"/>.</param>
        /// <returns>The parent <see cref="ShapeGroup"/> of the <see cref="StackedTextShape"/> type. </returns>
        public static StackedTextShape GetParentStackedTextShape(this ShapeBase shape)
        {
            // This returns null when the shape is null or when its parent group is not a
            // StackedTextShape.
            return shape?.ParentGroup as StackedTextShape;
        }

        /// <summary>
        /// Returns true if this ShapeBase's LabelEntity is a RichTextEntity and it has
        /// a non-null ParentZoneContainer property.
        /// </summary>
        /// <param name="shape">This <see cref="ShapeBase"/>.</param>
        /// <returns>True if this ShapeBase's LabelEntity is a RichTextEntity and it has a non-null ParentZoneContainer property.</returns>
        public static bool IsPartOfStackedTextShape(this ShapeBase shape)
        {
            // A null shape, or an entity that is not rich text, gives false.
            return (shape?.LabelEntity as RichTextEntity)?.ParentZoneContainer != null;
        }
    }

    /// <summary>
    /// Extension methods for the <see cref="System.Drawing.SizeF"/> struct.
    /// </summary>
    [DebuggerStepThrough]
    public static class SizeExtensions
    {
        #region System.Drawing.SizeF / Microsoft.Maui.Graphics.Size extension methods

        /// <summary>
        /// Converts this <see cref="System.Drawing.SizeF"/> to a <see cref="Microsoft.Maui.Graphics.Size"/>.
        /// </summary>
        /// <param name="peSizeF">This <see cref="System.Drawing.SizeF"/>.</param>
        /// <returns>A new <see cref="Microsoft.Maui.Graphics.Size"/>.</returns>
        public static Microsoft.Maui.Graphics.Size ToMauiSize(this SizeF peSizeF)
        {
            return new Microsoft.Maui.Graphics.Size(peSizeF.Width, peSizeF.Height);
        }

        /// <summary>
        /// Converts this <see cref="Microsoft.Maui.Graphics.Size"/> to <see cref="System.Drawing.SizeF"/>.
        /// </summary>
        /// <param name="xamarinSize">This <see cref="Microsoft.Maui.Graphics.Size"/>.</param>
        /// <returns>A new <see cref="System.Drawing.SizeF"/>.</returns>
        public static SizeF ToCymeNiaSize(this Microsoft.Maui.Graphics.Size xamarinSize)
        {
            // Narrowing from double to float may lose precision on large values.
            return new SizeF((float)xamarinSize.Width, (float)xamarinSize.Height);
        }

        /// <summary>
        /// Converts This size in inches to screen dots.
        /// </summary>
        /// <param name="sizeFInInches">The <see cref="System.Drawing.SizeF"/> in inches.</param>
        /// <param name="scaleToDeviceDensity">If true, will scale screen dots from device density.</param>
        /// <returns>A new <see cref="System.Drawing.SizeF"/> in screen dots.</returns>
        public static SizeF InchesToScreenDots(this SizeF sizeFInInches, bool scaleToDeviceDensity = true)
        {
            return new SizeF(sizeFInInches.Width.InchesToScreenDots(scaleToDeviceDensity), sizeFInInches.Height.InchesToScreenDots(scaleToDeviceDensity));
        }

        #endregion
    }
