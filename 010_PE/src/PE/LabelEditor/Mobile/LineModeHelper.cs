/*
 * Builds and copies line-mode label content, where each zone is a ZoneContainerEntity holding text
 * lines stacked down from the zone's top, and sizes fonts by rendering sample text. Initial
 * filling measures one placeholder line to decide how many lines fit each zone. Duplication clones
 * containers from one label content into another. The two font helpers convert between a row count
 * and a font size for a height in dots.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;



namespace PE.LabelEditor.Mobile;

public static class LineModeHelper
{
	public static Design? CurrentDesign { get; set; }


    /// <summary>
    /// Adds zone containers for labelNumber to region, one per zone, filled with empty text lines;
    /// throws when region has no label content at that index.
    /// </summary>
    public static void CreateAndFillInitialTextForZoneContainer(int labelNumber, Region region, Action<EntityBase?>? applyProperties, IList<ZoneInfo> zoneInfoInInches)
    {
        if (region.LabelContents.Count < labelNumber + 1)
        {
            throw new Exception("No label content exists for this label number");
        }

        // This builds a temporary text block to calculate the line height, just once
        var placeholderText = new RichTextEntity();
        placeholderText.Initialize();
        // A sample with a tall capital and a descender gives a full line height.
        placeholderText.Value.Text = "Tg";
        // The caller's properties are applied before measuring so the line height reflects their
        // font.
        applyProperties?.Invoke(placeholderText);
        var textRenderer = RendererFactory.GetRenderer(placeholderText.TypeId);
        var boundsInDots = textRenderer.CalculateBounds(placeholderText);
        placeholderText.RenderedWidthInLinemode = boundsInDots.Width.DotsToInches();
        double lineHeightInInches = boundsInDots.Height.DotsToInches();
        // Cleared after measuring, so every cloned line starts empty while keeping the measured
        // RenderedWidthInLinemode.
        placeholderText.Value.Text = string.Empty;

        // Now for each zone, create a zone container filled with empty text lines
        foreach (var zone in zoneInfoInInches)
        {
            // Whole lines that fit, at least one: a 1.0 in zone with 0.3 in lines gives 3 lines at
            // top, top + 0.3 and top + 0.6.
            var numberOfLines = Math.Max(1, (int)(zone.Bounds.Height / lineHeightInInches));

            var zoneContainer = new ZoneContainerEntity
            {
                ZoneBounds = RectangleExtensions.CreateFromPoints(zone.Bounds.Location,
                    RectangleExtensions.BottomRight(zone.Bounds)),
                ParentRegion = region,
                ZoneId = zone.ZoneID
            };
            applyProperties?.Invoke(zoneContainer); // override anything from the template
            for (var i = 0; i < numberOfLines; i++)
            {
                var newTextLine = zoneContainer.CloneTextLine(placeholderText);
                newTextLine.Width = zone.Bounds.Width;
                newTextLine.Height = lineHeightInInches;
                newTextLine.LineNumber = i;
                newTextLine.Position = new PointF(zoneContainer.ZoneBounds.Left, (float)(lineHeightInInches * i + zoneContainer.ZoneBounds.Top));
                zoneContainer.AddLabelEntity(newTextLine);
            }

            region.AddLabelEntity(zoneContainer, labelNumber);
        }

        // Covers every zone container in that label's contents, including any present before this
        // call.
        foreach (var container in region.LabelContents[labelNumber].LabelEntities.OfType<ZoneContainerEntity>())
        {
            if(container.IsWiremarked) container.StartWireMark();
        }
    }


    /// <summary>
    /// Finds a font size for one row of a height split into numberOfRows rows: an initial size is
    /// computed from the height, then AutoFit adjusts a "1" sample to heightInDots / numberOfRows
    /// by widthInDots. Example: 300 dots over 3 rows targets 100 dots.
    /// </summary>
    public static double GetFontHeightForRowCount(int numberOfRows, string fontName, double heightInDots, double widthInDots = 10000)
    {
        var height = (heightInDots / 96.0 * 100) / numberOfRows;
        var fitHeight = (heightInDots / numberOfRows);

        var text = MakeCoreEntities.CreateRichText(null, new PointF(0, 0), "1");
        var udfFont = new UdfFont
        {
            Size = height,
            FontFamily = fontName
        };
        // The same font object is set on the value, paragraph and run, and the run's size is the
        // one read back after AutoFit.
        text.Value.Font = udfFont;
        text.Value.Paragraphs[0].Font = udfFont;
        text.Value.Paragraphs[0].Runs[0].Font = udfFont;
        var targetSize = new SizeF((float)widthInDots, (float)fitHeight);
        AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(text, text.Value, targetSize);
        return text.Value.Paragraphs[0].Runs[0].Font.Size;
    }

    /// <summary>
    /// Counts whole rows of a "Wg" sample at fontSize that fit in heightInDots, never fewer than
    /// one: 300 dots with 70-dot rows gives 4.
    /// </summary>
    public static int GetNumberOfRows(double fontSize, string fontName, double heightInDots)
    {
        double textHeight;
        var text = MakeCoreEntities.CreateRichText(null, new PointF(0, 0), "Wg");
        var udfFont = new UdfFont
        {
            Size = fontSize,
            FontFamily = fontName
        };
        text.Value.Font = udfFont;
        text.Value.Paragraphs[0].Font = udfFont;
        text.Value.Paragraphs[0].Runs[0].Font = udfFont;
        var renderer = RendererFactory.GetRenderer(text.TypeId);
        textHeight = renderer.CalculateBounds(text).Height;

        var lines = (int)(heightInDots / textHeight);
        return lines == 0 ? 1 : lines;
    }

    /// <summary>
    /// Replaces the target label's entities with copies of the source label's zone containers;
    /// other entity types are not copied. Each copy is also added to the region's own entity list.
    /// A null entry at either index ends the call with no change.
    /// </summary>
    public static void DuplicateLineModeLabel(int fromLabelIndex, int toLabelIndex, Region region)
    {
        var originalLabel = region.LabelContents[fromLabelIndex];
        var duplicate = region.LabelContents[toLabelIndex];
        if(originalLabel is null || duplicate is null) return;
        
        duplicate.LabelEntities.Clear();
        foreach (var zoneContainer in originalLabel.LabelEntities.OfType<ZoneContainerEntity>())
        {
            var newContainer = CloneLineModeZoneContainerAndClearTextLines(zoneContainer);
			if(newContainer is null) throw new NullReferenceException();
			duplicate.LabelEntities.Add(newContainer);
            region.LabelEntities.Add(newContainer);
        }
    }
    /// <summary>
    /// Clones the container, empties the clone's children and refills it with CloneTextLine copies
    /// of each RichTextEntity of the original, so child types other than rich text are dropped;
    /// lines are renumbered afterwards. Throws ArgumentNullException on null.
    /// </summary>
    public static ZoneContainerEntity? CloneLineModeZoneContainerAndClearTextLines(ZoneContainerEntity zoneContainerEntity)
    {
        if (zoneContainerEntity is null)
            throw new ArgumentNullException(nameof(zoneContainerEntity));

        var newContainer = (ZoneContainerEntity)zoneContainerEntity.Clone();

        newContainer.LabelEntities.Clear();

        foreach (var text in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
        {
            var newText = zoneContainerEntity.CloneTextLine(text);
            newContainer.AddLabelEntity(newText);
        }
        newContainer.RenumberLines();
        return newContainer;
    }
}
