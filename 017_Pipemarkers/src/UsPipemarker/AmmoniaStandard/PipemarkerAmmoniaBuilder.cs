/*
 * Builds an ammonia pipe marker in a region. Build sets an orange tape and a black ribbon, can
 * draw a background rectangle, then fills _contents left to right with arrows, abbreviation text,
 * a physical-state box, the ammonia text and a pressure-level box. It adds up their widths and
 * margins into CurrentLength. If that exceeds PipemarkerLength, the text elements are compressed
 * in proportion to their widths. Relative elements are then placed one after another and rendered,
 * and a final pass centres and aligns them within the frame. _contents is cleared at the start of
 * each Build, and many helpers read its current order, so the order in which Build adds elements
 * decides the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using CymeNia.Common.ExtensionMethods;
using CymeNia.Common.Framework;
using CymeNia.BuildUDF;

using PE.UDF.Enumerations;

using CymeNia.UDF;

using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

using Pipemarkers.Common;
using Pipemarkers;   

namespace Pipemarkers.UsPipemarker.AmmoniaStandard
{
    /// <summary>
    /// Marker builder whose per-build state is the _contents list plus the option properties set
    /// before Build is called.
    /// </summary>
    public class PipemarkerAmmoniaBuilder : PipemarkerBuilderUsStandard
    {        
        private const int ZERO = 0;
        /// <summary>
        /// Used as the left margin of the first element and the right margin of the last one.
        /// Divided by 5 (0.05) and 2.5 (0.1), it also sets the inset of the printed background
        /// rectangle.
        /// </summary>
        private const double EDGE_MARGIN = 0.25;

        /// <summary>
        /// Names given to the generated entities. AlignElementsInside finds the ammonia text by
        /// matching AMMONIA_ENTITY.
        /// </summary>
        private const string NONE_NAME_ENTITY = "state0";
        private const string VAPOR_NAME_ENTITY = "state1";
        private const string LIQUID_NAME_ENTITY = "state2";
        private const string PRESSURE_LEVEL_ENTITY = "pressure";
        private const string ABBREVIATION_ENTITY = "abbreviations";
        private const string AMMONIA_ENTITY = "ammonia";

        /// <summary>
        /// Size groups compared by GetBoxWidth: "8-10" and "10+" give 1.5 wide vertical boxes, and
        /// any other value gives 1.
        /// </summary>
        private const string SIZE_GROUP_TEN_PLUS = "10+";
        private const string SIZE_GROUP_EIGHT_TEN = "8-10";
        private const string SIZE_GROUP_TWO_SEVEN = "2-7";

        private const string ARIAL_FONT_FAMILY = "Arial";

        /// <summary>
        /// Element order here is the left-to-right order on the marker. LayoutContents,
        /// AlignElementsInside and the next/previous helpers all depend on it.
        /// </summary>
        private List<LayoutElement> _contents = new List<LayoutElement>();
        /// <summary>
        /// 0.125 on the left and right, nothing on top or bottom.
        /// </summary>
        private Thickness MARGIN = new Thickness(0.125, 0, 0.125, 0);

        /// <summary>
        /// Background colours of the vertical state and pressure boxes. White goes behind the empty
        /// "none" boxes.
        /// </summary>
        private Color WHITE_LIQUID = Color.FromArgb(255, 255, 255);
        private Color YELLOW_LIQUID = Color.FromArgb(255, 205, 0);
        private Color BLUE_VAPOR = Color.FromArgb(75, 125, 175);
        private Color RED_HIGH = Color.FromArgb(200, 31, 31);
        private Color GREEN_LOW = Color.FromArgb(60, 132, 52);

        private Color ORANGE_BACKGROUND = Color.FromArgb(255, 100, 0);

        /// <summary>
        /// Localized initials printed inside the vertical state and pressure boxes.
        /// </summary>
        private string LOW = Standards.UsStandard.LocalizedResources.AmmoniaAbbreviations.Initials_LowPressure;
        private string HIGH = Standards.UsStandard.LocalizedResources.AmmoniaAbbreviations.Initials_HighPressure;
        private string LIQUID = Standards.UsStandard.LocalizedResources.AmmoniaAbbreviations.Initials_Liquid;
        private string VAPOR = Standards.UsStandard.LocalizedResources.AmmoniaAbbreviations.Initials_Vapor;

        /// <summary>
        /// Share of the marker height a vertical box may use. GetVerticalBoxHeight divides it by
        /// the character count, so a marker 4 high showing two characters gets 4 × 0.675 / 2 =
        /// 1.35.
        /// </summary>
        private double VERTICAL_LABEL_MAX_PERCENTAGE_HEIGHT = 0.675;

        public string SizeGroup { get; set; }
        public string Abbreviations { get; set; }

        public bool IsInchesMeasure { get; set; }
        public PhysicalStates? State { get; set; }
        public PressureLevels? PressureLevel { get; set; }

        /// <summary>
        /// Both sides are in display units: CurrentLength is converted by its getter, and
        /// PipemarkerLength is compared as given.
        /// </summary>
        public bool ExceedsLength { get => CurrentLength > this.PipemarkerLength; }

        private double currentLength;

        /// <summary>
        /// The backing field holds the summed layout width from Build, measured in the inch-based
        /// frame. The getter returns it unchanged in inch mode and converts it with InchesToMM
        /// otherwise, so 10 becomes 254.
        /// </summary>
        public double CurrentLength
        {
            get => GetAsUnitsAccordingly(currentLength);
            private set
            {
                if (currentLength == value)
                    return;

                currentLength = value;
            }
        }

        /// <summary>
        /// Build writes this only when the content overflows, setting it to PipemarkerMaximumLength
        /// when the content is longer than that maximum.
        /// </summary>
        public double? UserDefinedLength { get; set; }

        protected override string StandardFontFamily => "Arial Narrow";

        /// <summary>
        /// Steps run in a fixed order: colours and background, building elements in visual order,
        /// edge margins, measuring, compression, layout and rendering, then alignment. Each step
        /// reads what the previous one left in _contents.
        /// </summary>
        public override void Build(Region region)
        {
            // These are static members of PipemarkerBuilderBase, so the values are shared with
            // every builder that reads them, not just this instance.
            PipemarkerBuilderBase.RichTextProperties = 25;
            PipemarkerBuilderBase.IsElementsDraggable = true;
            this.FirstLegendLine = Chemicals.Ammonia;
            this.TapeColor = ORANGE_BACKGROUND;
            this.RibbonColor = System.Drawing.Color.FromArgb(255, 0, 0, 0);
			region.BackColor = this.TapeColor;
            region.ForeColor = this.RibbonColor;
            // Without this, a second Build would keep the earlier elements. CheckEdgeMargins would
            // also no longer see an empty list for the first element.
            this._contents.Clear();

            var height = this.PipemarkerHeight;
            // The frame is measured in inches: the length is converted from millimetres when not
            // in inch mode, while the height is used as is.
            var length = this.IsInchesMeasure ? this.PipemarkerLength : this.PipemarkerLength.MMToInches();
            var frameRectangle = RectangleExtensions.CreateFromSize(new System.Drawing.SizeF((float)length, (float)height));

            if (IsBackgroundColorPrinted)
            {
                // Insets the frame by 0.05 on the left and 0.075 at the top, shrinking width by
                // 0.1 and height by 0.125. For example, a 12 long, 4 high marker gets an 11.9 ×
                // 3.875 frame.
                frameRectangle = new RectangleF(new PointF((float)(EDGE_MARGIN / 5), 0.075f), new SizeF((float)(length - EDGE_MARGIN / 2.5), (float)height - 0.125f));
                var backgroundRectangle = MakeCoreEntities.CreateRectangle(region, frameRectangle);
                backgroundRectangle.IsFilled = true;
                backgroundRectangle.LineThickness = 0;
                backgroundRectangle.ZOrder = -1;
                backgroundRectangle.CanSelect = false;
                backgroundRectangle.BackColor = this.TapeColor;
                MakeCoreEntities.AddEntityToRegion(backgroundRectangle, region);
            }
            
            // Full frame width by the standard text height, passed to the ammonia and abbreviation
            // text builders.
            var textSizeF = new System.Drawing.SizeF((float)frameRectangle.Width, (float)this.GetChemicalTextHeight());

            // The left arrow is added first, so CheckEdgeMargins gives it the 0.25 left edge
            // margin.
            if (this.IncludeLeftArrow)
            {
                LayoutElement leftArrow = this.BuildArrow(region);
                this.CheckEdgeMargins(leftArrow);
                this._contents.Add(leftArrow);
            }

            // With a right arrow, the abbreviations come right after any left arrow, at the start
            // of the marker.
            if (this.IncludeRightArrow)
            {
                var abbreviations = this.CreateAbbreviationText(region, textSizeF);
                if (abbreviations != null)
                {
                    this.CheckEdgeMargins(abbreviations);
                    this._contents.Add(abbreviations);
                }
            }

            // With no arrows, the abbreviations are the first element and take the left edge
            // margin.
            if (!this.IncludeLeftArrow && !this.IncludeRightArrow)
            {
                var abbreviations = this.CreateAbbreviationText(region, textSizeF);
                if (abbreviations != null)
                {
                    this.CheckEdgeMargins(abbreviations);
                    this._contents.Add(abbreviations);
                }
            }

            // Adds the state box ahead of the ammonia text. Both adds a liquid box and then a
            // vapor box, without the 0.125 side margins that the single boxes get.
            if (this.State.HasValue)
            {
                if (this.State.Value == PhysicalStates.None)
                {
                    // An empty text keeps the full 67.5% height in GetVerticalBoxHeight, so the
                    // "none" box is a blank white bar.
                    var nonEntityText = this.BuildVerticalTextElement(region, string.Empty, this.WHITE_LIQUID, NONE_NAME_ENTITY);
                    nonEntityText.Margin = this.MARGIN;
                    
                    this.CheckEdgeMargins(nonEntityText);
                    this._contents.Add(nonEntityText);
                }
                else if (this.State.Value == PhysicalStates.Liquid)
                {
                    var liquidEntityText = this.BuildVerticalTextElement(region, LIQUID, this.YELLOW_LIQUID, LIQUID_NAME_ENTITY);
                    liquidEntityText.Margin = this.MARGIN;

                    this.CheckEdgeMargins(liquidEntityText);                    
                    this._contents.Add(liquidEntityText);
                }
                else if (this.State.Value == PhysicalStates.Vapor)
                {
                    var vaporEntityText = this.BuildVerticalTextElement(region, VAPOR, this.BLUE_VAPOR, VAPOR_NAME_ENTITY);
                    vaporEntityText.Margin = this.MARGIN;

                    this.CheckEdgeMargins(vaporEntityText);
                    this._contents.Add(vaporEntityText);
                }
                else if (this.State.Value == PhysicalStates.Both)
                {
                    var liquidEntityText = this.BuildVerticalTextElement(region, LIQUID, this.YELLOW_LIQUID, LIQUID_NAME_ENTITY);                    
                    this.CheckEdgeMargins(liquidEntityText);
                    this._contents.Add(liquidEntityText);

                    var vaporEntityText = this.BuildVerticalTextElement(region, VAPOR, this.BLUE_VAPOR, VAPOR_NAME_ENTITY);
                    this._contents.Add(vaporEntityText);
                }
            }

            // The ammonia text is always added, between the state box and the pressure box.
            var ammoniaText = this.CreateAmmoniaText(region, textSizeF);
            this._contents.Add(ammoniaText);

            // Pressure boxes are LeftCentered, so AlignElementsInside centres them in the space
            // between their neighbours.
            if (this.PressureLevel.HasValue)
            {
                if (this.PressureLevel.Value == PressureLevels.None)
                {
                    var nonPressureText = this.BuildVerticalTextElement(region, string.Empty, this.WHITE_LIQUID, NONE_NAME_ENTITY);
                    nonPressureText.HorizontalAlignment = HorizontalAlignment.LeftCentered;

                    this._contents.Add(nonPressureText);
                }
                else if (this.PressureLevel.Value == PressureLevels.Low)
                {
                    var lowPressureText = this.BuildVerticalTextElement(region, LOW, this.GREEN_LOW, PRESSURE_LEVEL_ENTITY);
                    lowPressureText.HorizontalAlignment = HorizontalAlignment.LeftCentered;

                    this._contents.Add(lowPressureText);
                }
                else if (this.PressureLevel.Value == PressureLevels.High)
                {
                    var highPressureText = this.BuildVerticalTextElement(region, HIGH, this.RED_HIGH, PRESSURE_LEVEL_ENTITY);
                    highPressureText.HorizontalAlignment = HorizontalAlignment.LeftCentered;
                    this._contents.Add(highPressureText);
                }
            }

            // With only a left arrow, the abbreviations move to after the pressure box. Their
            // RightCentered alignment then pulls them to the right edge in the final pass.
            if (this.IncludeLeftArrow && !this.IncludeRightArrow)
            {
                var abbreviations = this.CreateAbbreviationText(region, textSizeF);
                if (abbreviations != null)
                {
                    this.CheckEdgeMargins(abbreviations);
                    this._contents.Add(abbreviations);
                }
            }

            // The right arrow is always the last element.
            if (this.IncludeRightArrow)
            {
                LayoutElement rightArrow = this.BuildArrow(region);
                this.CheckEdgeMargins(rightArrow);
                this._contents.Add(rightArrow);
            }
            
            // All elements are now in place, so this call sets the right edge margin on the last
            // one.
            this.CheckEdgeMargins(this._contents.LastOrDefault());
            // Sum of width plus side margins, rounded up. For example, totals of 1.375, 6.45 and
            // 1.625 give 9.45, which is stored as 10.
            this.CurrentLength = Math.Ceiling(this._contents.Sum(item => item.Margin.Left + item.Bounds.Width + item.Margin.Right));

            // Overflow path: compress the texts, then decide whether the frame should grow.
            if (this.ExceedsLength)
            {
                this.ReduceTextEntities();

               // CurrentLength still holds the length measured before compression, less 0.1 when
               // the background is printed.
               double scaleLenght = CurrentLength - (IsBackgroundColorPrinted ? .1 : 0);
               // Only caps at the maximum length. When scaleLenght is within the maximum, the
               // existing UserDefinedLength is kept.
               this.UserDefinedLength = scaleLenght > this.PipemarkerMaximumLength ? this.PipemarkerMaximumLength : this.UserDefinedLength;
                
                // A null UserDefinedLength makes this lifted comparison false, so the frame keeps
                // its width. For example, a maximum of 36 against a scaleLenght of 40 sets 36,
                // which is not greater, so the frame is also unchanged.
                if (this.UserDefinedLength > scaleLenght)
                {
                    scaleLenght = this.IsInchesMeasure ? scaleLenght : scaleLenght.MMToInches();
                    frameRectangle.Size = new System.Drawing.SizeF((float)scaleLenght, (float)frameRectangle.Height);                  
                }
            }

            // Positions the relative elements and renders every element. Alignment below receives
            // the local frameRectangle, not the union returned here.
            var rectangleArea = this.LayoutContents(frameRectangle, region);            

            // Runs after layout so it works from the positions and sizes that LayoutContents set.
            this.AlignElementsInside(frameRectangle);

        }

        /// <summary>
        /// Build calls this before adding an element. A new element is then never the list's last
        /// item, so only the first element gets a margin (the left edge one). The call after all
        /// additions passes the last element, which gets the right edge margin.
        /// </summary>
        private void CheckEdgeMargins(LayoutElement element)
        {
            if (element == null) { return; }

            if (this._contents.Any())
            {
                if (element == this._contents.Last())
                {
                    element.Margin = new Thickness(element.Margin.Left, element.Margin.Top, EDGE_MARGIN, element.Margin.Bottom);
                }
            }
            else element.Margin = new Thickness(EDGE_MARGIN, element.Margin.Top, element.Margin.Right, element.Margin.Bottom);
        }

        /// <summary>
        /// Splits the height among the characters. An empty text keeps the whole height, and a
        /// 3-character text with maxHeight 2.7 gets 0.9.
        /// </summary>
        private double GetVerticalBoxHeight(double maxHeight, string textToShow)
        {
            var realHeight = maxHeight; var charactersLength = textToShow.Length;
            if (charactersLength > ZERO)
            {
                realHeight = maxHeight / charactersLength;
            }

            return realHeight;
        }

        /// <summary>
        /// Distance up to the next whole length: 9.45 gives 0.55, and a whole number gives 0.
        /// </summary>
        private double CheckRoundedLength()
        {
            if (this.CurrentLength % 1 != 0)
            {
                var result = Math.Ceiling(this.CurrentLength) - this.CurrentLength;
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Spreads the overflow over the elements held as TextLayoutElement, such as the ammonia
        /// and abbreviation texts, in proportion to their current widths.
        /// </summary>
        private void ReduceTextEntities()
        {
            var textElements = this._contents.OfType<TextLayoutElement>().ToArray();
            // Overflow in display units, converted to inches to match element widths. For example,
            // 254 − 240 mm gives 14 mm, about 0.551 inch.
            var unitsToReduce = this.CurrentLength - this.PipemarkerLength;
            unitsToReduce = this.IsInchesMeasure ? unitsToReduce : unitsToReduce.MMToInches();

            if (textElements.Any())
            {
                // This is double division in GetScalingUnits, so a total width of zero yields
                // infinity or NaN rather than an exception.
                var totalElementsWidth = textElements.Sum(item => item.Bounds.Width);

                foreach (var textItem in textElements)
                {
                    var scalingUnits = this.GetScalingUnits(textItem, unitsToReduce, totalElementsWidth);                    
                    textItem.CompressTextTo(scalingUnits);
                }
            }
        }

        /// <summary>
        /// The item's share of the total width times the overflow. For example, widths 6 and 2 with
        /// an overflow of 1 give 0.75 and 0.25.
        /// </summary>
        private double GetScalingUnits(TextLayoutElement item, double totalUnitsToReduce, double totalElementsWidth)
        {
            var normalizedWidth = item.Bounds.Width / totalElementsWidth;
            var result = normalizedWidth * totalUnitsToReduce;
            return result;
        }

        /// <summary>
        /// Bold Chemicals.Ammonia text named AMMONIA_ENTITY. LeftCentered lets the alignment pass
        /// centre it between its neighbours.
        /// </summary>
        private TextLayoutElement CreateAmmoniaText(Region region, SizeF textSizeF)
        {
            var result = new TextLayoutElement(region, this.GetStandardBasedTextEntity(region, textSizeF, Chemicals.Ammonia, AMMONIA_ENTITY));
            result.LayoutMode = LayoutOptions.Relative;
            result.HorizontalAlignment = HorizontalAlignment.LeftCentered;
            result.VerticalAlignment = VerticalAlignment.StandardCentered;

            return result;
        }

        /// <summary>
        /// Returns null when there are no abbreviations, and every caller skips a null result.
        /// </summary>
        private TextLayoutElement CreateAbbreviationText(Region region, SizeF textSizeF)
        {
            if (string.IsNullOrEmpty(this.Abbreviations))
            {
                return null;
            }

            var result = new TextLayoutElement(region, this.GetStandardBasedTextEntity(region, textSizeF, this.Abbreviations, ABBREVIATION_ENTITY));
            result.LayoutMode = LayoutOptions.Relative;
            // Next to a left arrow the text is right aligned in the final pass. Otherwise it is
            // LeftTop and stays where layout put it.
            result.HorizontalAlignment = this.IncludeLeftArrow ? HorizontalAlignment.RightCentered : HorizontalAlignment.LeftTop;
            result.VerticalAlignment = VerticalAlignment.StandardCentered;
            result.Margin = this.MARGIN;

            return result;
        }

        

        /// <summary>
        /// Creates a rich text entity the size of the whole marker at the origin, with the legend
        /// text, name, bold font and TextHeight applied by MakeTextEntity.
        /// </summary>
        private RichTextEntity GetStandardBasedTextEntity(Region region, SizeF textSizeF, string text, string entityName)
        {
            return this.MakeTextEntity(
                entity: PipemarkerBuilderBase.CreateRichTextEntity(region, RectangleExtensions.CreateFromSize(new SizeF((float)PipemarkerLength, (float)PipemarkerHeight))),
                legendLine: text, 
                entityName: entityName,
                height: this.TextHeight,
                position: entity => new PointF(0, 0),
                isFontBold: true);
        }
        
        
        private double GetChemicalTextHeight()
        {
            return this.TextHeight;
        }

        /// <summary>
        /// SizeGroup is dereferenced directly, so it must be set before Build whenever a state or
        /// pressure box is built.
        /// </summary>
        private double GetBoxWidth()
        {
            if (this.SizeGroup.Equals(SIZE_GROUP_EIGHT_TEN) || this.SizeGroup.Equals(SIZE_GROUP_TEN_PLUS))
            {
                return 1.5;
            }

            return 1;
        }

        /// <summary>
        /// Builds a coloured box holding rotated text. The text height comes from the per-character
        /// share of 67.5% of the marker height, and the width comes from the size group. The box
        /// and text are returned as one group sized to the box.
        /// </summary>
        private LayoutElement BuildVerticalTextElement(Region region, string text, Color color, string name)
        {
            var realHeight = this.GetVerticalBoxHeight(this.PipemarkerHeight * this.VERTICAL_LABEL_MAX_PERCENTAGE_HEIGHT, text);
            
            var boxSize = new SizeF((float)this.GetBoxWidth(), (float)realHeight);
            var entityText = this.GetVerticalText(region, boxSize, text);
            entityText.Name = name;
            entityText.MakeVerticalText();

            // Text sits above the coloured rectangle, which has ZOrder -1.
            entityText.Entity.ZOrder = 1;
            entityText.LayoutMode = LayoutOptions.Relative;
                        
            var backgroundRectangle = MakeCoreEntities.CreateRectangle(region, RectangleExtensions.CreateFromSize(boxSize));
            backgroundRectangle.BackColor = color;
            // The rectangle takes the height of the rotated text entity rather than the computed
            // box height.
            backgroundRectangle.Height = entityText.Entity.Height;
            backgroundRectangle.IsFilled = true;
            backgroundRectangle.BorderColor = Color.Transparent;
            backgroundRectangle.ZOrder = -1;
            backgroundRectangle.BorderWidth = 0;
            backgroundRectangle.LineThickness = 0;

            var entityGroup = new GroupLayoutElement();
            entityGroup.Add(new LayoutElement<EntityBase>(backgroundRectangle));
            entityGroup.Add(entityText);

            // Starts the group at the origin; LayoutContents later moves it beside the previous
            // element.
            entityGroup.ResetLocation(default(PointF));
            entityGroup.LayoutMode = LayoutOptions.Relative;
            entityGroup.HorizontalAlignment = HorizontalAlignment.LeftTop;
            entityGroup.VerticalAlignment = VerticalAlignment.StandardCentered;
            entityGroup.ResetSize(boxSize);

            return entityGroup;
        }

        /// <summary>
        /// Absolute elements stay where they are. Relative elements are placed after the previous
        /// element's right edge plus both margins, with the first one shifted by its own left
        /// margin. Every element is rendered, and the frame grows to cover each one.
        /// </summary>
        private RectangleF LayoutContents(RectangleF frameRectangle, Region region)
        {
            foreach (var element in this._contents)
            {
                var previousIndex = this._contents.IndexOf(element) - 1;
                LayoutElement previousElement = null;
                LayoutElement renderElement = element;

                if (previousIndex > -1)
                {
                    previousElement = this._contents[previousIndex];
                }

                if (element.LayoutMode == LayoutOptions.Absolute)
                {
                    frameRectangle = RectangleF.Union(frameRectangle, element.Bounds);
                    renderElement?.Render(region);
                }
                else
                {
                    if (element.LayoutMode == LayoutOptions.Relative)
                    {
                        if (previousElement == null)
                        {
                            var position = new PointF((float)element.Bounds.Left, (float)element.Bounds.Y);
                            position.X += (float)element.Margin.Left;
                            position.Y += (float)element.Margin.Top;
                            element.ResetLocation(position);
                        }
                        else
                        {
                            // For example, a previous right edge of 1.25 with margins 0.125 and
                            // 0.125 puts this element at X 1.5. Its Y moves only by its top
                            // margin.
                            var position = new PointF((float)previousElement.Bounds.Right, (float)element.Bounds.Y);
                            position.X += (float)previousElement.Margin.Right;
                            position.X += (float)element.Margin.Left;
                            position.Y += (float)element.Margin.Top;
                            element.ResetLocation(position);
                        }
                    }

                    frameRectangle = RectangleF.Union(frameRectangle, element.Bounds);
                    renderElement?.Render(region);                    
                }

            }

            return frameRectangle;
        }

        /// <summary>
        /// Frame rectangle in tape colour with the region's fore colour and a 0.5 line. It is
        /// always named PipemarkerNamingConvention.Frame.
        /// </summary>
        private RectangleEntity BuildRect(Region region, RectangleF frameRectangle, string entityName, Color color)
        {
            var rect = CymeNia.BuildUDF.BuildUDF.CreateRectangle(region, frameRectangle);
            rect.ForeColor = region.ForeColor;
            rect.LineThickness = 0.5;
            rect.Name = PipemarkerNamingConvention.Frame;
            rect.BackColor = this.TapeColor;
            return rect;
        }

        

        /// <summary>
        /// Wraps the arrow entity in black as a vertically centred element with side margins. The
        /// right-side arrow is RightCentered, so the final pass pins it to the frame's right edge.
        /// </summary>
        private LayoutElement BuildArrow(Region region)
        {
            var entity = this.BuildStandaloneArrow();
            entity.ForeColor = Color.FromArgb(255, 0, 0, 0);
            entity.BackColor = Color.FromArgb(255, 0, 0, 0);

            if (entity == null)
            {
                return null;
            }

            var result = new LayoutElement<EntityBase>(entity) { VerticalAlignment = VerticalAlignment.StandardCentered };
            result.Margin = this.MARGIN;

            if (entity.Name == PipemarkerNamingConvention.SingleRightRightSideArrow)
            {
                result.HorizontalAlignment = HorizontalAlignment.RightCentered;
            }
            return result;
        }

        /// <summary>
        /// Chooses the direction from the arrow flags and from whether _contents is empty. Only a
        /// right arrow gives Right. Both arrows give Left on the first call and Right on the
        /// second. Only a left arrow gives Left. GetArrowData reads ArrowDirection as it stands
        /// before this call changes it.
        /// </summary>
        private EntityBase BuildStandaloneArrow()
        {
            var arrowData = GetArrowData(this.ArrowDirection, this.PipemarkerWidth, this.PipemarkerHeight, this.ImageHeight, this.LeftImageMargin);

            // The left arrow is always built first, while _contents is still empty.
            if (this.IncludeRightArrow && (!this.IncludeLeftArrow || this._contents.Any()))
            {
                this.ArrowDirection = ArrowDirection.Right;
                var entity = this.CreateArrowEntity(arrowData);
                entity.Name = PipemarkerNamingConvention.SingleRightRightSideArrow;
                return entity;
            }
            else
            {
                this.ArrowDirection = ArrowDirection.Left;
                var entity = this.CreateArrowEntity(arrowData);
                entity.Name = PipemarkerNamingConvention.SingleLeftRightSideArrow;
                return entity;
            }
        }

        /// <summary>
        /// Arrow geometry from the image height. For ImageHeight 2, marker height 4 and margin 0.1
        /// with a single direction, this gives width 1, length 1.2, width 0.8, scroll 0.5, top 1
        /// and left 0.1. For Both it gives arrow width 0.5 and left 0.6 − 0.25 + 0.1 = 0.45.
        /// </summary>
        private static ArrowData GetArrowData(ArrowDirection direction, double pipemarkerWidth, double PipemarkerHeight, double ImageHeight, double LeftImageMargin)
        {
            var imageSize = ImageHeight;
            var arrowWidth = direction == ArrowDirection.Both ? imageSize / 4 : imageSize / 2;
            var length = (imageSize * .6); var width = (imageSize * .4);
            var scrollWidth = arrowWidth / 2;

            var top = (PipemarkerHeight - imageSize) / 2;
            var left = direction == ArrowDirection.Both ? (length / 2) - (arrowWidth / 2) + LeftImageMargin : LeftImageMargin;

            var arrowData = new ArrowData(imageSize, arrowWidth, length, width, scrollWidth, left, top);
            return arrowData;
        }
		
		/// <summary>
		/// Centres elements vertically and handles the LeftTop and LeftCentered cases in list
		/// order. When the ammonia text is reached, it places the first vertical state group around
		/// it. A second pass then aligns the RightCentered elements from right to left.
		/// </summary>
		private void AlignElementsInside(RectangleF frameRectangle)
        {
            if (!this._contents.Any()) { return; }

            // An array copy of all elements, walked in list order.
            var textElements = this._contents.OfType<LayoutElement>().ToArray();
            var index = 0;
            // Stays an empty group outside _contents when no group qualifies. GetNextElementFrom
            // then returns the first element, GetPreviousElementFrom returns null, and AlignLeft
            // only moves this empty group to the frame's left.
            var ammoniaEntity = new GroupLayoutElement();

            foreach (var currentElement in textElements)
            {
                var indexOf = this._contents.IndexOf(currentElement);
                var nextElements = this._contents.Where(next => this._contents.IndexOf(next) > indexOf).ToArray();
                var previousElement = this._contents.Where(previous => this._contents.IndexOf(previous) < indexOf).LastOrDefault();

                if (currentElement.VerticalAlignment == VerticalAlignment.StandardCentered)
                {
                    currentElement.CenterVertically(frameRectangle);
                }

                // Groups built by BuildVerticalTextElement are LeftTop unless changed, as the
                // pressure boxes are. So the first one counted is the state box, or the liquid box
                // when the state is Both.
                if (currentElement.HorizontalAlignment == HorizontalAlignment.LeftTop && currentElement is GroupLayoutElement)
                {
                    index++;

                    // Only the first left-top group is kept as the element that is
                    // positioned around the ammonia text, and only when there are at most six
                    // elements.
                    if (index == 1 && textElements.Length <= 6)
                        ammoniaEntity = currentElement as GroupLayoutElement;
                }

                // Absolute LeftTop elements are placed directly after their predecessor and skip
                // the centering logic.
                if (currentElement.LayoutMode == LayoutOptions.Absolute && currentElement.HorizontalAlignment == HorizontalAlignment.LeftTop)
                {
                    this.AlignLeft(currentElement, previousElement, frameRectangle);
                    continue;
                }
                else
                {
                    // A LeftTop neighbour is first pulled to this element's right. This element is
                    // then centred in the space left between its previous and following elements.
                    if (currentElement.HorizontalAlignment == HorizontalAlignment.LeftCentered)
                    {
                        var nextElement = nextElements.FirstOrDefault();
                        if (nextElement != null && nextElement.HorizontalAlignment == HorizontalAlignment.LeftTop)
                        {                            
                            this.AlignLeft(nextElements.FirstOrDefault(), currentElement, frameRectangle);
                        }

                        var elementRectangle = currentElement.SubstractRectangle(frameRectangle, previousElement, nextElements);
                        currentElement.CenterHorizontally(elementRectangle);
                    }

                    // The ammonia text triggers placement of the state group between that group's
                    // own neighbours in the list.
                    if (currentElement is TextLayoutElement entityText && entityText.Name == AMMONIA_ENTITY)
                    {                      
                        var ammoniaNextElement = this.GetNextElementFrom(ammoniaEntity);
                        var ammoniaPreviousElement = this.GetPreviousElementFrom(ammoniaEntity);
                        this.AlignLeft(ammoniaEntity, ammoniaPreviousElement, frameRectangle, true, ammoniaNextElement);
                    }
                }
            }

            // Reversed so the rightmost element is aligned first, and the elements to its left
            // align against its new bounds.
            var rightElements = textElements.Where(item => item.HorizontalAlignment == HorizontalAlignment.RightCentered).Reverse().ToArray();
            
            foreach (var rightElement in rightElements)
            {
                var nextElement = this.GetNextElementFrom(rightElement);                
                // Having no following element means aligning against the frame's right edge.
                var isRightColision = nextElement == null;
                var frameElement = isRightColision ? frameRectangle : nextElement.Bounds;
                rightElement.AlignHorizontallyRight(frameElement, isRightColision);

                if (rightElement.VerticalAlignment == VerticalAlignment.StandardCentered)
                {
                    rightElement.CenterVertically(frameRectangle);
                }
            }            
        }

        /// <summary>
        /// Places an element horizontally. Without a previous element it starts at the frame's left
        /// plus its left margin. Otherwise it follows the previous element with both margins,
        /// unless isPhysicalState with a next element is set, which centres it.
        /// </summary>
        private void AlignLeft(LayoutElement currentElement, LayoutElement previousElement, RectangleF frameRectangle, 
            bool isPhysicalState = false, LayoutElement nextElement = null)
        {
            double newPositionX;
            if (previousElement == null)
            {
                newPositionX = frameRectangle.Left + currentElement.Margin.Left;
                currentElement.ResetLocation(new PointF((float)newPositionX, (float)currentElement.Bounds.Y));
            }
            else
            {
                if (isPhysicalState && nextElement != null)
                {
                    // Centres a single state box in the gap. For example, a previous right edge of
                    // 2, a next left edge of 8 and width 1 give 2 + (8 − 2 − 1) / 2 = 4.5.
                    if (this.State.HasValue && this.State.Value != PhysicalStates.Both)
                        newPositionX = previousElement.Bounds.Right + (nextElement.Bounds.Left - previousElement.Bounds.Right - currentElement.Bounds.Width) / 2;
                    else
                    {
                        // For Both, or no state at all, the box and the next one are centred as a
                        // pair before the element after next, which must exist. For example, 2 +
                        // (10 − 2 − 2) / 2 = 5, plus the left margin, with the second box placed
                        // flush to the first one's right edge.
                        var nextOfNextElement = this.GetNextElementFrom(nextElement);
                        newPositionX = previousElement.Bounds.Right + (nextOfNextElement.Bounds.Left - previousElement.Bounds.Right - (currentElement.Bounds.Width * 2)) / 2;
                        newPositionX += currentElement.Margin.Left;

                        currentElement.ResetLocation(new PointF((float)newPositionX, (float)currentElement.Bounds.Y));
                        nextElement.ResetLocation(new PointF((float)currentElement.Bounds.Right, (float)currentElement.Bounds.Y));

                        return;
                    }
                }
                else
                {
                    newPositionX = previousElement.Bounds.Right + previousElement.Margin.Right + currentElement.Margin.Left;
                }

                currentElement.ResetLocation(new PointF((float)newPositionX, (float)currentElement.Bounds.Y));
            }
        }

        /// <summary>
        /// Removes the element from the layout order and hides it.
        /// </summary>
        private void RemoveContent(LayoutElement currentElement)
        {
            this._contents.Remove(currentElement);
            currentElement.Hide();
        }

        /// <summary>
        /// IndexOf gives -1 for an item not in the list, so this then returns the first element. It
        /// returns null after the last element.
        /// </summary>
        private LayoutElement GetNextElementFrom(LayoutElement item)
        {
            var indexOf = this._contents.IndexOf(item);            
            return indexOf + 1 < this._contents.Count ? this._contents[indexOf + 1] : null;
        }

        /// <summary>
        /// Returns null for the first element or one not in the list.
        /// </summary>
        private LayoutElement GetPreviousElementFrom(LayoutElement item)
        {            
            var indexOf = this._contents.IndexOf(item);
            if (indexOf <= 0) return null;
            return indexOf - 1 < this._contents.Count ? this._contents[indexOf - 1] : null;
        }

        /// <summary>
        /// Compresses the text when it can shrink by the given units; otherwise drops it from the
        /// marker altogether.
        /// </summary>
        private void TryCompressingText(TextLayoutElement currentElement, double units)
        {
            if (!currentElement.CanCompress(units))
            {
                this.RemoveContent(currentElement);
                return;
            }

            currentElement.CompressTextTo(units);
        }

        /// <summary>
        /// Arial text in the ribbon colour, which Build sets to black, centred inside the given box
        /// before it is rotated.
        /// </summary>
        private TextLayoutElement GetVerticalText(Region region, SizeF size, string text)
        {
            var textElement = new TextLayoutElement(region, text, size, true) { FontFamily = ARIAL_FONT_FAMILY, HorizontalAlignment = HorizontalAlignment.LeftCentered, VerticalAlignment = VerticalAlignment.StandardCentered };
            textElement.Entity.ForeColor = this.RibbonColor;
            return textElement;
        }

        /// <summary>
        /// Converts an inch value to millimetres unless in inch mode.
        /// </summary>
        private double GetAsUnitsAccordingly(double value)
        {
            return this.IsInchesMeasure ? value : value.InchesToMM();
        }
    }
}
