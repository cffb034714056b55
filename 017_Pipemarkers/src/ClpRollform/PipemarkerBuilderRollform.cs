/*
 * Lays out a rollform pipemarker as a region of frames repeated down the label's length. Each
 * frame holds an arrow band, optional images at both sides and up to three text lines, printed
 * alternately upright and rotated 180 degrees. Build runs the steps in order, and
 * BuildRollformText must come first because it stores the RollformLayoutData that the image, arrow
 * and frame steps read. RollformLayoutData turns the text height, measured line heights, standard
 * and image count into margins, frame heights and the frame count. Every repeated element steps
 * down the region by ArrowFrameHeight, or by the derived reflection and pair distances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PE.Renderers;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

#nullable disable
namespace Pipemarkers.ClpRollform
{
  public abstract class PipemarkerBuilderRollform : PipemarkerBuilderBase
  {
    /// <summary>
    /// Set by BuildRollformText and holding default zeros until then, so the image, arrow and frame
    /// steps read meaningful values only after the text has been built.
    /// </summary>
    protected PipemarkerBuilderRollform.RollformLayoutData RollformLayoutDimensions { get; set; }

    public bool IsBackgroundColorPrinted { get; set; }

    /// <summary>
    /// Sets a static flag on the base, so it applies to every builder sharing
    /// PipemarkerBuilderBase, and text entities created afterwards take it as their CanSelect
    /// value.
    /// </summary>
    public PipemarkerBuilderRollform() => PipemarkerBuilderBase.IsElementsDraggable = true;

    public override void Build(Region region)
    {
      region.BackColor = this.TapeColor;
      region.ForeColor = this.RibbonColor;
      // The fill is inset 0.05 from the left and top and shrunk by 0.125 in width and 0.1 in
      // length, e.g. a 4 by 36 marker gets a 3.875 by 35.9 rectangle at (0.05, 0.05); it cannot be
      // selected.
      if (this.IsBackgroundColorPrinted)
      {
        RectangleF boundingRect = new RectangleF(new PointF(0.05f, 0.05f), new SizeF((float) (this.PipemarkerWidth - 0.125), (float) (this.PipemarkerLength - 0.1)));
        RectangleEntity entity = MakeCoreEntities.CreateRectangle(region, boundingRect);
        entity.BackColor = this.TapeColor;
        entity.IsFilled = true;
        entity.LineThickness = 0.0;
        entity.CanSelect = false;
        MakeCoreEntities.AddEntityToRegion(entity, region);
      }
      // Text is built first because this step creates RollformLayoutDimensions from the measured
      // line heights, and the later steps depend on those values.
      this.BuildRollformText(region, this.IsBackgroundColorPrinted);
      if (this.ImagePathCollection.Count > 0)
        this.BuildRollformImages(region, this.IsBackgroundColorPrinted);
      // Arrows and frames are drawn only when at least one text line or an image exists, so an
      // empty marker gets at most the background fill.
      if (!string.IsNullOrEmpty(this.FirstLegendLine) || !string.IsNullOrEmpty(this.SecondLegendLine) || !string.IsNullOrEmpty(this.SupplementalDataLine) || this.ImagePathCollection.Count > 0)
      {
        this.BuildRollformArrows(region, this.IsBackgroundColorPrinted);
        this.BuildRollformFrames(region, this.IsBackgroundColorPrinted);
      }
      // Every label content gets an override length derived from PipemarkerLength through
      // PartDimensionInTenThousandths.
      foreach (LabelContent labelContent in region.LabelContents)
        labelContent.OverrideLabelLength = new int?(DoubleExtensions.PartDimensionInTenThousandths(this.PipemarkerLength));
    }

    /// <summary>
    /// Places the images in the image row: the first at the left margin and the last at the right
    /// margin, plus an inner pair for three or four images. One image is drawn at both sides and
    /// two go one per side. With three, the middle image fills both inner slots; with four, images
    /// 1 and 2 fill them; with five or more, only the first and last are shown.
    /// </summary>
    protected virtual void BuildRollformImages(Region region, bool isBackgroundColorPrinted)
    {
      // The image row starts below the arrow band (head width plus a small margin above and below)
      // and one side margin further down.
      double arrowBandHeight = this.RollformLayoutDimensions.ArrowHeadWidth + 2.0 * this.RollformLayoutDimensions.SmallMargin;
      RectangleF boundingRect = new RectangleF((float) this.RollformLayoutDimensions.SideMargin, (float) (arrowBandHeight + this.RollformLayoutDimensions.SideMargin), (float) this.RollformLayoutDimensions.ImageWidth, (float) this.RollformLayoutDimensions.ImageHeight);
      int index = 0;
      this.BuildRollformImage(region, boundingRect, this.ImagePathCollection[index]);
      boundingRect.X = (float) (this.PipemarkerWidth - (this.RollformLayoutDimensions.SideMargin + this.RollformLayoutDimensions.ImageWidth));
      index = this.ImagePathCollection.Count - 1;
      this.BuildRollformImage(region, boundingRect, this.ImagePathCollection[index]);
      if (this.ImagePathCollection.Count == 3 || this.ImagePathCollection.Count == 4)
        index = 1;
      else
        return;
      boundingRect.X = (float) (this.RollformLayoutDimensions.SideMargin + this.RollformLayoutDimensions.ImageWidth + this.RollformLayoutDimensions.SmallMargin);
      this.BuildRollformImage(region, boundingRect, this.ImagePathCollection[index]);
      if (this.ImagePathCollection.Count == 3)
        index = 1;
      else if (this.ImagePathCollection.Count == 4)
        index = 2;
      boundingRect.X = (float) (this.PipemarkerWidth - (this.RollformLayoutDimensions.SideMargin + 2.0 * this.RollformLayoutDimensions.ImageWidth + this.RollformLayoutDimensions.SmallMargin));
      this.BuildRollformImage(region, boundingRect, this.ImagePathCollection[index]);
    }

    /// <summary>
    /// Empty here; derived builders supply the drawing for each image and bounding rectangle.
    /// </summary>
    protected virtual void BuildRollformImage(Region region, RectangleF boundRect, string imagePath)
    {
    }

    /// <summary>
    /// Layout data is built first with zero text heights, only to obtain margins. It is then
    /// rebuilt with the measured first-line height and the combined lower-block height, because the
    /// reflection and pair distances depend on them. The first line uses the full TextHeight with
    /// auto-fit; the second and supplemental lines use half of it.
    /// </summary>
    protected virtual void BuildRollformText(Region region, bool IsBackgroundColorPrinted)
    {
      this.RollformLayoutDimensions = new PipemarkerBuilderRollform.RollformLayoutData(this.PipemarkerWidth, this.TextHeight, 0.0, 0.0, this.PipemarkerLayoutStandard, this.SymbolClpRollformLength, this.ImagePathCollection);
      double sideMargin = this.RollformLayoutDimensions.SideMargin;
      // Text is bounded by the marker width less both side margins and may run the full symbol
      // length, e.g. width 8 and side margin 0.3409 give a 7.318 wide box.
      RectangleF rectangleF = new RectangleF(0.0f, 0.0f, (float) (this.PipemarkerWidth - 2.0 * sideMargin), (float) this.SymbolClpRollformLength);
      double arrowBandHeight = this.RollformLayoutDimensions.ArrowHeadWidth + 2.0 * this.RollformLayoutDimensions.SmallMargin;
      double imageHeight = 0.0;
      double imageGap = 0.0;
      if (this.ImagePathCollection.Count > 0)
      {
        imageHeight = this.RollformLayoutDimensions.ImageHeight;
        imageGap = this.RollformLayoutDimensions.SmallMargin;
      }
      double firstLegendLineHeight = 0.0;
      double lowerBlockHeight = 0.0;
      RichTextEntity firstLineEntity = null;
      RichTextEntity secondLineEntity = null;
      RichTextEntity thirdLineEntity = null;
      if (!string.IsNullOrEmpty(this.FirstLegendLine))
      {
        firstLineEntity = PipemarkerBuilderRollform.CreateRollfromTextEntity(region, rectangleF, this.RibbonColor, this.TextHeight, this.FirstLegendLine, true);
        firstLegendLineHeight += firstLineEntity.Height;
      }
      if (!string.IsNullOrEmpty(this.SecondLegendLine))
      {
        secondLineEntity = PipemarkerBuilderRollform.CreateRollfromTextEntity(region, rectangleF, this.RibbonColor, this.TextHeight / 2.0, this.SecondLegendLine);
        lowerBlockHeight += secondLineEntity.Height;
      }
      // The supplemental line takes secondLineEntity when there is no second legend line; when both
      // are set it is placed below the second legend line, and lowerBlockHeight counts both heights.
      if (!string.IsNullOrEmpty(this.SupplementalDataLine))
      {
        RichTextEntity supplementalEntity = PipemarkerBuilderRollform.CreateRollfromTextEntity(region, rectangleF, this.RibbonColor, this.TextHeight / 2.0, this.SupplementalDataLine);
        if (secondLineEntity == null)
          secondLineEntity = supplementalEntity;
        else
          thirdLineEntity = supplementalEntity;
        lowerBlockHeight += supplementalEntity.Height;
      }
      this.RollformLayoutDimensions = new PipemarkerBuilderRollform.RollformLayoutData(this.PipemarkerWidth, this.TextHeight, firstLegendLineHeight, lowerBlockHeight, this.PipemarkerLayoutStandard, this.SymbolClpRollformLength, this.ImagePathCollection);
      // Text starts below the arrow band and one side margin, and, when images exist, below the
      // image height plus a small gap.
      double textTop = arrowBandHeight + this.RollformLayoutDimensions.SideMargin + imageHeight + imageGap;
      double secondLineTop = textTop;
      if (firstLineEntity != null)
      {
        // UpdateTextEntitySize sets each entity's width to the bounding width, so this centring
        // lands the line at SideMargin, e.g. 8/2 - 7.318/2 = 0.341.
        firstLineEntity.Position = new PointF((float) (this.PipemarkerWidth / 2.0 - firstLineEntity.Width / 2.0), (float) textTop);
        this.BuildRollformTextEntity(region, rectangleF, firstLineEntity, this.RollformLayoutDimensions.FirstLegendLineReflectionDistance, this.RollformLayoutDimensions.FirstLegendLinePairDistance);
        // The lower line starts one half text height below the first line, or at textTop when there
        // is no first line.
        secondLineTop += firstLineEntity.Height + this.TextHeight / 2.0;
      }
      // When there is neither a second nor a supplemental line, only the first line is repeated.
      if (secondLineEntity == null)
        return;
      double thirdLineHeight = thirdLineEntity != null ? thirdLineEntity.Height : 0.0;
      double secondLineHeight = secondLineEntity.Height;
      secondLineEntity.Position = new PointF((float) (this.PipemarkerWidth / 2.0 - secondLineEntity.Width / 2.0), (float) secondLineTop);
      this.BuildRollformTextEntity(region, rectangleF, secondLineEntity, this.RollformLayoutDimensions.SecondLegendLineReflectionDistance + thirdLineHeight, this.RollformLayoutDimensions.SecondLegendLinePairDistance - thirdLineHeight);
      if (thirdLineEntity == null)
        return;
      thirdLineEntity.Position = new PointF((float) (this.PipemarkerWidth / 2.0 - thirdLineEntity.Width / 2.0), (float) (secondLineTop + secondLineHeight));
      this.BuildRollformTextEntity(region, rectangleF, thirdLineEntity, this.RollformLayoutDimensions.SecondLegendLineReflectionDistance - secondLineHeight, this.RollformLayoutDimensions.SecondLegendLinePairDistance + secondLineHeight);
    }

    private void BuildRollformTextEntity(
      Region region,
      RectangleF boundingRect,
      RichTextEntity textEntity,
      double textReflectionDistance,
      double textPairDistance)
    {
      this.BuildRollformTextEntity(region, boundingRect, textEntity, textReflectionDistance, textPairDistance, false, this.RollformLayoutDimensions.ArrowFrameCount);
    }

    /// <summary>
    /// Adds frameCount clones, one per frame, alternating orientation. The first clone keeps the
    /// entity's current position and rotation. After each add, rotation becomes 180 and the entity
    /// moves down by textReflectionDistance (even index), or rotation becomes 0 and it moves by
    /// textPairDistance (odd index). For example, frameCount 3 gives copies at y, y+R rotated, and
    /// y+R+P upright.
    /// </summary>
    protected void BuildRollformTextEntity(
      Region region,
      RectangleF boundingRect,
      RichTextEntity textEntity,
      double textReflectionDistance,
      double textPairDistance,
      bool isTextBold,
      int frameCount)
    {
      double x = textEntity.Position.X;
      for (int index = 0; index < frameCount; ++index)
      {
        MakeCoreEntities.AddEntityToRegion(textEntity.Clone(), region);
        textEntity.ParentRegion = region;
        double y = textEntity.Position.Y;
        textEntity.Rotation = index % 2 == 0 ? 180 : 0;
        textEntity.Position = new PointF((float) x, (float) (y + (index % 2 == 0 ? textReflectionDistance : textPairDistance)));
      }
    }

    /// <summary>
    /// Forwards to the full overload with non-bold text.
    /// </summary>
    protected static RichTextEntity CreateRollfromTextEntity(
      Region region,
      RectangleF boundingRect,
      Color ribbonColor,
      double textHeight,
      string textString,
      bool autofit = false)
    {
      return PipemarkerBuilderRollform.CreateRollfromTextEntity(region, boundingRect, ribbonColor, textHeight, textString, false, autofit);
    }

    /// <summary>
    /// Creates a wrapping rich-text entity in the bounding rectangle, with its font size from
    /// textHeight converted to dots and its maximum font size rounded up. It then condenses or
    /// auto-fits the text and takes the measured height.
    /// </summary>
    protected static RichTextEntity CreateRollfromTextEntity(
      Region region,
      RectangleF boundingRect,
      Color ribbonColor,
      double textHeight,
      string textString,
      bool isTextBold,
      bool autofit = false)
    {
      Color color = ribbonColor;
      RichTextEntity entity = MakeCoreEntities.CreateWrapRichText(region, boundingRect);
      entity.Value = PipemarkerBuilderBase.CreateDocument(textHeight.InchesToDots(), textString, isTextBold);
      entity.MaxFontSize = (int) Math.Ceiling(textHeight.InchesToDots());
      entity.ForeColor = color;
      entity.CanSelect = PipemarkerBuilderBase.IsElementsDraggable;
      entity.AutoFit = autofit;
      PipemarkerBuilderRollform.UpdateTextEntitySize(entity, boundingRect);
      return entity;
    }

    /// <summary>
    /// Same as CreateRollfromTextEntity with auto-fit forced on; ribbonColor becomes the fore
    /// color.
    /// </summary>
    protected static RichTextEntity CreateRollfromAutoFitTextEntity(
      Region region,
      RectangleF boundingRect,
      Color ribbonColor,
      double textHeight,
      string textString,
      bool isTextBold)
    {
      Color backColor = ribbonColor;
      RichTextEntity entity = MakeCoreEntities.CreateWrapRichText(region, boundingRect);
      entity.Value = PipemarkerBuilderBase.CreateDocument(textHeight.InchesToDots(), textString, isTextBold);
      entity.MaxFontSize = (int) Math.Ceiling(textHeight.InchesToDots());
      entity.ForeColor = backColor;
      entity.CanSelect = PipemarkerBuilderBase.IsElementsDraggable;
      entity.AutoFit = true;
      PipemarkerBuilderRollform.UpdateTextEntitySize(entity, boundingRect);
      return entity;
    }

    /// <summary>
    /// Makes sure the shared renderer is a RichTextRenderer, getting one from the factory by GUID
    /// when it is not, because AutoFitTextToBounds below needs that type.
    /// </summary>
    private static void UpdateTextEntitySize(RichTextEntity textEntity, RectangleF bound)
    {
      if (!(PipemarkerBuilderBase.Renderer is RichTextRenderer))
        PipemarkerBuilderBase.Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
      // Condenses the text in steps of 5 while it measures wider than the bound, stopping once the
      // percentage is 25 or less. For example, starting at 40 with the text still too wide, it
      // goes 35, 30, 25 and stops even if the text still overflows.
      for (; textEntity.ExpandCondensePercentage > 25.0 && bound.Width < PipemarkerBuilderBase.Renderer.Measure(textEntity).Width.DotsToInches(); textEntity.ExpandCondensePercentage -= 5.0)
        ;
      textEntity.Width = bound.Width;
      textEntity.Height = bound.Height;
      // Auto-fit is applied once to the bound converted to dots and then switched off, so later
      // size updates on this entity don't fit it again.
      if (textEntity.AutoFit)
      {
        ((RichTextRenderer) PipemarkerBuilderBase.Renderer).AutoFitTextToBounds(textEntity, new SizeF(bound.Width.InchesToDots(), bound.Height.InchesToDots()));
        textEntity.AutoFit = false;
      }
      // The final height is the measured height in inches, not the bound height, which lets
      // BuildRollformText stack the lines by their real heights.
      SizeF sizeF = PipemarkerBuilderBase.Renderer.Measure(textEntity);
      textEntity.Width = bound.Width;
      textEntity.Height = sizeF.Height.DotsToInches();
    }

    /// <summary>
    /// Only the first and second legend lines are checked, at up to 60 characters each; null lines
    /// pass, and the supplemental line is not considered.
    /// </summary>
    public bool IsRollformTextFitting()
    {
      return (this.FirstLegendLine == null || this.FirstLegendLine.Length <= 60) && (this.SecondLegendLine == null || this.SecondLegendLine.Length <= 60);
    }

    /// <summary>
    /// Draws one arrow per frame between the image columns; ImageWidth is non-zero even without
    /// images, so the columns are always left free. Example, standard layout with text height 0.5
    /// and width 8: side margin 0.3409, image width 1.0, arrow size 5.318, stem part 3.545, head
    /// part 1.773, and stem height 0.5 from a head width of 1.5.
    /// </summary>
    protected virtual void BuildRollformArrows(Region region, bool isBackgroundColorPrinted)
    {
      double arrowSize = this.PipemarkerWidth - 2.0 * (this.RollformLayoutDimensions.SideMargin + this.RollformLayoutDimensions.ImageWidth);
      double stemHeight = this.RollformLayoutDimensions.ArrowHeadWidth / 3.0;
      double headLength = arrowSize * (1.0 - this.RollformLayoutDimensions.ArrowStemLength);
      ArrowData data = new ArrowData(arrowSize, arrowSize * this.RollformLayoutDimensions.ArrowStemLength, stemHeight, headLength, stemHeight, 0.0, 0.0);
      double arrowTop = this.RollformLayoutDimensions.SmallMargin;
      double arrowLeft = this.RollformLayoutDimensions.SideMargin + this.RollformLayoutDimensions.ImageWidth;
      // Each arrow sits a small margin below its frame's top and steps down by ArrowFrameHeight.
      for (int index = 0; index < this.RollformLayoutDimensions.ArrowFrameCount; ++index)
      {
        EntityBase entity = CreateArrowEntity(data);
        entity.Position = new PointF((float) arrowLeft, (float) arrowTop);
        entity.BackColor = this.RibbonColor;
        entity.ForeColor = this.RibbonColor;
        entity.ParentRegion = region;
        entity.CanSelect = false;
        MakeCoreEntities.AddEntityToRegion(entity, region);
        arrowTop += this.RollformLayoutDimensions.ArrowFrameHeight;
      }
    }

    /// <summary>
    /// Each pass adds the current rectangle and prepares the next one ArrowFrameHeight lower, so
    /// exactly ArrowFrameCount rectangles are added, starting at the GetFrameBounding position.
    /// </summary>
    protected virtual void BuildRollformFrames(Region region, bool isBackgroundColorPrinted)
    {
      RectangleF frameBounding = this.GetFrameBounding();
      RectangleEntity entity = MakeCoreEntities.CreateRectangle(region, frameBounding);
      entity.ForeColor = this.RibbonColor;
      entity.LineThickness = 0.02;
      entity.CanSelect = false;
      double x = entity.Position.X;
      double y = entity.Position.Y;
      for (int index = 0; index < this.RollformLayoutDimensions.ArrowFrameCount; ++index)
      {
        MakeCoreEntities.AddEntityToRegion(entity, region);
        entity = MakeCoreEntities.CreateRectangle(region, frameBounding);
        entity.ForeColor = this.RibbonColor;
        entity.CanSelect = false;
        entity.LineThickness = 0.02;
        y += this.RollformLayoutDimensions.ArrowFrameHeight;
        entity.Position = new PointF((float) x, (float) y);
      }
    }

    /// <summary>
    /// Empty by default; derived builders return the rectangle of the first frame.
    /// </summary>
    protected virtual RectangleF GetFrameBounding() => RectangleF.Empty;

    /// <summary>
    /// Derives all rollform spacing from the text height: BigMargin is textHeight / 2.2 and
    /// SmallMargin is half of that. For both legend lines the reflection and pair distances sum to
    /// twice ArrowFrameHeight, because the image and margin terms cancel. Each upright and inverted
    /// pair of copies therefore repeats every two frames.
    /// </summary>
    protected struct RollformLayoutData
    {
      public readonly double BigMargin;
      public readonly double SmallMargin;
      public readonly double SideMargin;
      public readonly double ImageWidth;
      public readonly double ImageHeight;
      public readonly double ArrowHeadWidth;
      public readonly double ArrowStemLength;
      public readonly double FrameHeight;
      public readonly double ArrowFrameHeight;
      public readonly double ImageReflectionDistance;
      public readonly double FirstLegendLineReflectionDistance;
      public readonly double SecondLegendLineReflectionDistance;
      public readonly double ImagePairDistance;
      public readonly double FirstLegendLinePairDistance;
      public readonly double SecondLegendLinePairDistance;
      public readonly int ArrowFrameCount;

      public RollformLayoutData(
        double pipemarkerWidth,
        double textHeight,
        double firstLegendLineHeight,
        double secondLegendLineHeight,
        PipemarkerStandard pipemarkerLayoutStandard,
        double symbolClpRollformLength,
        IList<string> imagePathCollection)
      {
        // The text block is both measured heights plus half a text height of spacing.
        double textBlockHeight = firstLegendLineHeight + secondLegendLineHeight + textHeight * 0.5;
        this.BigMargin = textHeight / 2.2;
        this.SmallMargin = this.BigMargin / 2.0;
        // Under EuropeanHSID, images scale with the marker width at a 0.68 width-to-height ratio
        // (width 8 gives 0.96 by 1.412); the other standard uses square images twice the text
        // height.
        if (pipemarkerLayoutStandard == PipemarkerStandard.EuropeanHSID)
        {
          this.SideMargin = this.SmallMargin * 2.0;
          this.ImageReflectionDistance = this.SideMargin;
          this.ImagePairDistance = this.SideMargin;
          this.ImageWidth = pipemarkerWidth * 0.12;
          this.ImageHeight = this.ImageWidth * 1.0 / 0.68;
          this.ArrowStemLength = 0.875;
          this.ArrowHeadWidth = textHeight * 1.5;
        }
        else
        {
          this.ImageWidth = textHeight * 2.0;
          this.ImageHeight = this.ImageWidth;
          this.ArrowStemLength = 2.0 / 3.0;
          this.ArrowHeadWidth = textHeight * 3.0;
          this.SideMargin = this.SmallMargin + this.BigMargin;
        }
        // The frame is the text block with a side margin above and below, plus an image row and
        // small gap when images exist; without images ImageHeight is forced to 0, so the distances
        // below ignore it.
        this.FrameHeight = 2.0 * this.SideMargin + textBlockHeight;
        if (imagePathCollection.Count > 0)
        {
          this.FrameHeight += this.ImageHeight + this.SmallMargin;
        }
        else
        {
          this.ImageHeight = 0.0;
        }
        this.ArrowFrameHeight = this.FrameHeight + this.ArrowHeadWidth + this.BigMargin;
        this.ImageReflectionDistance = this.ArrowFrameHeight + this.FrameHeight - 3.0 * this.BigMargin - this.ImageHeight;
        this.ImagePairDistance = this.ImageHeight + this.ArrowHeadWidth + 4.0 * this.BigMargin;
        this.FirstLegendLineReflectionDistance = this.ImageReflectionDistance - this.ImageHeight - firstLegendLineHeight;
        this.FirstLegendLinePairDistance = this.ImagePairDistance + this.ImageHeight + firstLegendLineHeight;
        if (imagePathCollection.Count > 0)
        {
          this.FirstLegendLineReflectionDistance -= this.BigMargin;
          this.FirstLegendLinePairDistance += this.BigMargin;
        }
        this.SecondLegendLineReflectionDistance = this.FirstLegendLineReflectionDistance - textBlockHeight;
        this.SecondLegendLinePairDistance = this.FirstLegendLinePairDistance + textBlockHeight;
        // Truncation drops any partial frame; a length shorter than one ArrowFrameHeight gives 0,
        // and nothing is repeated.
        this.ArrowFrameCount = (int) Math.Truncate(symbolClpRollformLength / this.ArrowFrameHeight);
      }

      /// <summary>
      /// Returns the non-European side margin for a text height without building the struct, e.g.
      /// 0.5 gives 0.2273 + 0.1136 = 0.3409.
      /// </summary>
      public double GetSideMargin(double textHeight)
      {
        double bigMargin = textHeight / 2.2;
        double smallMargin = bigMargin / 2.0;
        return smallMargin + bigMargin;
      }
    }
  }
}
