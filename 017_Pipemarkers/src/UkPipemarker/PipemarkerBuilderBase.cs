/*
 * Holds the layout settings of one pipemarker and provides shared helpers for building arrow
 * entities and recoloring groups. Subclasses supply the standard, the type and Build. TextRenderer
 * is created lazily for each instance. Renderer and IsElementsDraggable are static and shared by
 * every builder. CreateArrowEntity picks the arrow's box and rotation from PipemarkerType and
 * ArrowDirection, and ApplyForegroundColor paints grouped polylines in one color when color
 * graphics are turned off.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.BuildUDF;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.UkPipemarker
{
    public abstract class PipemarkerBuilderBase
    {
        private readonly Lazy<RichTextRenderer?> _textRenderer;

        public abstract PipemarkerStandard PipemarkerLayoutStandard { get; }
        public abstract PipemarkerType PipemarkerType { get; }

        public abstract void Build();
        #region Constructors
        protected PipemarkerBuilderBase()
        {
            // Asks RendererFactory for the renderer registered under this GUID the first time
            // TextRenderer is read. If the result is null or is not a RichTextRenderer, a new
            // RichTextRenderer is used instead, so Value is never null.
            _textRenderer = new Lazy<RichTextRenderer?>(() => RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextRenderer ?? new RichTextRenderer());
        }
        #endregion
        #region Properties
        public bool IsBackgroundColorPrinted { get; set; }
        public string? FirstLegendLine { get; set; }
        public string? SecondLegendLine { get; set; }
        public string? SupplementalDataLine { get; set; }
        public ArrowDirection ArrowDirection { get; set; }
        public bool IncludeLeftArrow { get; set; }
        public bool IncludeRightArrow { get; set; }
        public PipemarkerEntitiesNames PipemarkerNamingConvention { get; set; }
        public Color TapeColor { get; set; }
        public Color RibbonColor { get; set; }
        public double PipemarkerWidth { get; set; }
        public double PipemarkerHeight { get; set; }
        public double PipemarkerMinimumLength { get; set; }
        public double PipemarkerMaximumLength { get; set; }
        public double PipemarkerLength { get; set; }
        public IList<string> ImagePathCollection { get; set; }
        public double TextHeight { get; set; }
        public double ImageHeight { get; set; }
        public double LeftImageMargin { get; set; }
        public double SymbolArrowTapeLength { get; set; }
        public double SafetyColorWidth { get; set; }
        public bool BuildSafetyColorCodeRect { get; set; }
        public int DecimalPlaces { get; set; }
        public string ContentStringFormat { get; set; }
        public Color BasicIdentificationColor { get; set; }
        public Color? FirstUniqueSafetyColor { get; set; }
        public Color? SecondUniqueSafetyColor { get; set; }
        public Region Region { get; set; }
        public bool IsInchesMeasure { get; set; }
        public RectangleF LayoutFrameRect { get; set; }
        /// <summary>
        /// Only derived builders can set this value.
        /// </summary>
        public double LayoutFrameRectHeight { get; protected set; }
        public Color TextColor { get; set; }
        public double TopMargin { get; set; }
        public double LeftMargin { get; set; }
        public double BetweenFrameMargin { get; set; }
        public Color ArrowFillColor { get; set; }
        public bool IsUserDesired { get; set; }
        public bool IsColorGraphicsEnabled { get; set; }
        #endregion
        #region ProtectedStaticProperties
        /// <summary>
        /// Static, so one renderer is shared by all builders; MeasureTextEntitySize fills it on
        /// first use.
        /// </summary>
        protected static IRenderer? Renderer { get; set; }
        /// <summary>
        /// Static; CreateRichTextEntity copies it into each text entity's CanSelect.
        /// </summary>
        protected static bool IsElementsDraggable { get; set; }
        #endregion
        #region Properties
        protected RichTextRenderer TextRenderer => _textRenderer.Value!;
        #endregion
        #region Protected Methods
        protected EntityBase CreateArrowEntity(ArrowData arrowData)
        {
            // The default box is a square of ArrowSize by ArrowSize, and types other than Standard
            // and Rollform keep it.
            RectangleF arrowRect = RectangleExtensions.CreateFromSize(new SizeF(
                (float)arrowData.ArrowSize,
                (float)arrowData.ArrowSize)
            );
            switch (PipemarkerType)
            {
                // A Standard arrow is half as tall as it is long, for example an ArrowSize of 2
                // gives a 2 by 1 box.
                case PipemarkerType.Standard:
                    arrowRect = RectangleExtensions.CreateFromSize(new SizeF(
                        (float)arrowData.ArrowSize,
                        (float)(arrowData.ArrowSize / 2.0))
                    );
                    break;
                // A Rollform arrow is three head widths tall, for example a HeadWidth of 0.5 gives
                // a height of 1.5.
                case PipemarkerType.Rollform:
                    arrowRect = RectangleExtensions.CreateFromSize(new SizeF(
                        (float)arrowData.ArrowSize,
                        (float)(arrowData.HeadWidth * 3.0))
                    );
                    break;
            }
            EntityBase arrow = BuildUDF.CreateAdvancedArrowEntity(null, arrowRect, arrowData);
            // Rotation is set only for Standard arrows. Left gives 180 degrees and every other
            // direction gives 0; Rollform arrows keep the rotation they were created with.
            if (PipemarkerType == PipemarkerType.Standard)
                arrow.Rotation = ArrowDirection == ArrowDirection.Right ? 0 : ArrowDirection == ArrowDirection.Left ? 180 : 0;
            return arrow;
        }
        protected bool ApplyForegroundColor(GroupEntity groupEntity, Color foreGroundColor)
        {
            // Colors are forced only when color graphics are disabled; otherwise the group is left
            // as it is.
            if (!IsColorGraphicsEnabled)
            {
                // The foreach casts each entity, so every entity in the group must be a
                // PolyPolyLineEntity, or an InvalidCastException is thrown.
                foreach (PolyPolyLineEntity polyPolyLineEntity in groupEntity.EntityList)
                {
                    foreach (PolyLine polyLine in polyPolyLineEntity.PolyLines)
                    {
                        polyLine.FillColor = foreGroundColor;
                        polyLine.StrokeColor = foreGroundColor;
                    }
                }
            }

            // Returns true in every case.
            return true;
        }
        #endregion
    }
}
