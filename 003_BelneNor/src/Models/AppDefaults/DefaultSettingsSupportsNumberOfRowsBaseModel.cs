#nullable disable

using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System.Drawing;
using System.Runtime.CompilerServices;
using LabelPartInfo = CymeNia.LabelPartsDB.LabelPartInfo;
using Color = System.Drawing.Color;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Base for apps whose line mode lays text out in rows that must fit the label height at a
    /// given font size.
    /// </summary>
    public abstract class DefaultSettingsSupportsNumberOfRowsBaseModel : DefaultSettingsBaseModel
    {
        [JsonConstructor]
        protected DefaultSettingsSupportsNumberOfRowsBaseModel(AppType appType, string yNumber = null)
            : base(appType, yNumber) => NumberOfRows = CalculateNumberOfRows();

        protected DefaultSettingsSupportsNumberOfRowsBaseModel(AppType appType, LabelDesignFile labelDesignFile) : base(appType, labelDesignFile)
        {
        }

        /// <summary>
        /// The maximum row count assumes this smallest font, so it is an upper bound on rows.
        /// </summary>
        private const double _minFontSizeInPoints = 4.0;
        private int? _maxNumberOfRows;
        private int _numberOfRows = 1;

        public virtual int NumberOfRows
        {
            get { return _numberOfRows; }
            set
            {
                // Zero, negative and unchanged values are ignored, so the row count always stays
                // at least 1.
                if (_numberOfRows != value && value > 0)
                {
                    _numberOfRows = value;

                    OnPropertyChanged(nameof(NumberOfRows));
                }
            }
        }

        [JsonIgnore]
        public virtual int MaxNumberOfRows
        {
            get
            {
                // The maximum is computed once, then cached until OnPropertyChanged recomputes it.
                if (!_maxNumberOfRows.HasValue)
                {
                    _maxNumberOfRows = CalculateMaximumNumberOfRows();
                }

                return _maxNumberOfRows.Value;
            }
        }

        [JsonIgnore]
        public override string AnalyticsString
        {
            get
            {
                var analyticsString = base.AnalyticsString;
                if (!IsGraphicMode)
                {
                    analyticsString += ",#R=" + NumberOfRows.ToString();
                }

                return analyticsString;
            }
        }

        /// <summary>
        /// Upon saving an existing label from selected options, builds an Existing part and its Label UDF Design. If the selected options vary largely
        /// and cannot be scaled down, nullify the UDF Design and set the Existing part as a Default YNumber part.
        /// </summary>
        /// <param name="existingPart">LabelPartsInfo object of an existing label</param>
        /// <param name="existingDesign">UDF Design object of an existing label</param>
        /// <returns>A new Label and UDF Design. This must be processed in multiple pathways and routes depending on the type of Broken Change that occured.</returns>
        public override (LabelPartInfo part, Design design) BuildLabelFromExistingLabel(
            LabelPartInfo existingPart,
            Design existingDesign,
            bool existingModelIsFitToContent,
            bool doFavorExistingContentOrientation,
            FrameTypes? frameType = null,
            double frameWidth = 1.0,
            bool isFramePrint = true,
            bool isFrameCut = false,
            Color? ribbonColor = null,
            bool isFrameRemoved = false,
            bool keepSameLabelAndDesign = false)
        {
            // The model is updated first, because the later bounds calculation reads FitToContent
            // from it.
            if (doFavorExistingContentOrientation)
            {
                UpdateModelToFavorOrientationOfExistingLabel(existingPart, existingDesign, existingModelIsFitToContent);
            }

            LabelPartInfo labelPart;
            Design labelDesign;

            if (keepSameLabelAndDesign)
            {
                labelPart = existingPart;
                labelDesign = existingDesign;
            }
            else
            { 
                // Building a fresh part and design discards the old content, which is then copied
                // back per output below.
                var labelPartAndDesign = BuildLabel();
                labelPart = labelPartAndDesign.part;
                labelDesign = labelPartAndDesign.design;
            }

            RectangleF productionBounds = GetLargestPrintableZoneInInches(labelPart, FitToContent);

            // The frame adjustment is doubled except on ELM Lite.
            var appYNumberScale = Common.IsELMLite ? 1 : 2; // ELM Lite uses Lore Part, which is 1" by 1"
            if (frameType.HasValue)
            {
                // The frame width in points is converted to inches through dots, so it follows the
                // printer resolution.
                var frameWidthInInches = CymeNia.Common.ExtensionMethods.DoubleExtensions.DotsToInches(CymeNia.Common.ExtensionMethods.DoubleExtensions.PointsToDots(frameWidth));
                // Decrease frame area from Label Area. Adding 0.05" to the inner edge of the Bracket Frame; 0.025" outward, and 0.025" inward.
                var bracketWidth = 0.05 + (frameWidthInInches / 2);
                // Each side shrinks by twice (0.05 + half the frame width). For example, a 1 pt
                // frame is about 0.014" wide, so each side moves in about 0.064 × 2 = 0.128".
                productionBounds.Inflate((float)-bracketWidth * appYNumberScale, (float)-bracketWidth * appYNumberScale);
            }

            if (isFrameRemoved)
            {
                var frameWidthInInches = CymeNia.Common.ExtensionMethods.DoubleExtensions.DotsToInches(CymeNia.Common.ExtensionMethods.DoubleExtensions.PointsToDots(frameWidth));
                // Increase frame area. Adding 0.05" to the inner edge of the Bracket Frame; 0.025" outward, and 0.025" inward.
                var bracketWidth = 0.05 + (frameWidthInInches * 2);
                productionBounds.Inflate((float)bracketWidth * appYNumberScale, (float)bracketWidth * appYNumberScale);
            }

            // Date and time entities are refreshed on the existing design before its content is
            // copied.
            DateTimeUtilities.UpdateDateTimeEntities(existingDesign, existingDesign.FirstSide);

            if (IsGraphicMode)
            {
                // Scaling from fit to content frame, to non-fit to content frame.
                if (existingModelIsFitToContent && FitToContent is false)
                {
                    // UDF Design must use same outputs from existing Design for spatial intelligence calculations. 
                    foreach (var outputContentFromExistingDesign in existingDesign.FirstSide.LabelContents)
                    {
                        // Bounds are taken per output without fit to content, so each output gets
                        // its own scale factor.
                        var existingProductionBoundsForOutput = GetLargestPrintableZoneInInches(existingPart, false, outputContentFromExistingDesign);
                        float scaleFactor = CalculateScaleFactorForNewDesign(productionBounds.Size, existingProductionBoundsForOutput.Size);

                        // When the design is kept, its entities are scaled in place rather
                        // than copied.
                        if (!keepSameLabelAndDesign)
                        {
                            // Copy existing UDF entities to new design from each output
                            CopyLayoutEntitiesToNewDesign(outputContentFromExistingDesign, existingDesign, labelDesign, ribbonColor);
                        }

                        // Scale the UDF entities to conform to current user selections.
                        ScaleEntitiesOnNewDesign(
                            labelDesign.FirstSide.LabelContents[outputContentFromExistingDesign.LabelNumber],
                            scaleFactor,
                            existingProductionBoundsForOutput,
                            productionBounds,
                            existingPart);
                    }
                }

                // Scaling from non-fit to content frame to either fit to content frame, or non-fit to content frame.
                else
                {
                    // One scale factor, from the first output's bounds, is shared by every output.
                    var existingProductionBoundsForOutput = GetLargestPrintableZoneInInches(existingPart, existingModelIsFitToContent, existingDesign.FirstSide?.LabelContents.FirstOrDefault());
                    float scaleFactor = CalculateScaleFactorForNewDesign(productionBounds.Size, existingProductionBoundsForOutput.Size);

                    foreach (var outputContentFromExistingDesign in existingDesign.FirstSide.LabelContents)
                    {
                        // An empty output just gets a blank content slot, so label numbers stay
                        // aligned in the new design.
                        if (outputContentFromExistingDesign.LabelEntities.Any())
                        {
                            // When the design is kept, its entities are scaled in place rather
                            // than copied.
                            if (!keepSameLabelAndDesign)
                            {
                                // Copy existing UDF entities to new design from each output
                                CopyLayoutEntitiesToNewDesign(outputContentFromExistingDesign, existingDesign, labelDesign, ribbonColor);
                            }


                            // Scale the UDF entities to conform to current user selections.
                            ScaleEntitiesOnNewDesign(
                                labelDesign.FirstSide.LabelContents[outputContentFromExistingDesign.LabelNumber],
                                scaleFactor,
                                existingProductionBoundsForOutput,
                                productionBounds,
                                existingPart);
                        }
                        else
                        {
                            labelDesign.FirstSide.CreateLabelContent(outputContentFromExistingDesign.LabelNumber);
                        }
                    }
                }
            }

            return (labelPart, labelDesign);
        }

        /// <summary>
        /// The backing field is copied directly, so the clone does not raise change events or run
        /// the row validation.
        /// </summary>
        public override DefaultSettingsBaseModel Clone()
        {
            var dsm = (DefaultSettingsSupportsNumberOfRowsBaseModel)base.Clone();
            dsm._numberOfRows = _numberOfRows;

            return dsm;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Nothing is recalculated when the part is unknown or the model is in graphic mode.
            var lpi = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);

            if (lpi is null || IsGraphicMode)
            {
                return;
            }

            // Only mode, orientation and length changes affect the printable height, so only these
            // recompute the maximum.
            if (propertyName == nameof(IsGraphicMode) ||
                propertyName == nameof(Orientation) ||
                propertyName == nameof(LabelLength))
            {
                // recalculate.
                _maxNumberOfRows = CalculateMaximumNumberOfRows();
                // The row count is clamped to the new maximum. The setter already raises the
                // change event, so it is raised twice here.
                if (NumberOfRows > _maxNumberOfRows)
                {
                    NumberOfRows = _maxNumberOfRows.Value;
                    OnPropertyChanged(nameof(NumberOfRows));
                }

                OnPropertyChanged(nameof(MaxNumberOfRows));
            }
        }

        /// <summary>
        /// Any row-count change is breaking, whatever the mode, before the base checks run.
        /// </summary>
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            // Breaking change - if the number of rows differs from the original.
            var originalModelRowCount = (DefaultSettingsSupportsNumberOfRowsBaseModel)originalModel;
            if (NumberOfRows != originalModelRowCount.NumberOfRows)
            {
                return ModelChangeType.Breaking;
            }

            return base.BreakingChangesMadeInLabelSetupPage(originalModel);
        }

        /// <summary>
        /// This parses the saved font size with the current culture and throws if the value is not
        /// numeric.
        /// </summary>
        protected virtual int CalculateNumberOfRows()
        {
            var heightInDots = GetHeightInDots();

            return LineModeHelper.GetNumberOfRows(
                Double.Parse(AppSettings.SavedFontSize).PointsToDots(), // fontSizeInDots
                AppSettings.SavedFontName,
                heightInDots); // canvasSquareInPixels
        }

        protected virtual int CalculateMaximumNumberOfRows()
        {
            var heightInDots = GetHeightInDots();

            return LineModeHelper.GetNumberOfRows(
                _minFontSizeInPoints.PointsToDots(), // fontSizeInDots
                AppSettings.SavedFontName,
                heightInDots); // canvasSquareInPixels
        }

        /// <summary>
        /// Calculations to find current Height of label in dots.
        /// WORKS FOR LINE MODE ONLY.
        /// </summary>
        /// <returns></returns>
        private double GetHeightInDots()
        {
            // With no part selected the height is 0, and the row count comes from that height.
            if (string.IsNullOrEmpty(YNumber))
            {
                return 0;
            }

            LabelPartInfo part = null;

            // This is likely the label page part info when creating a new label
            if (YNumber == LabelDesignFile.Instance.PartInfo?.DefaultYNumber)
            {
                part = LabelDesignFile.Instance.PartInfo;
            }
            else
            {
                part = Common.GetPartsDb().GetLabelPartByYNumber(YNumber)?.Clone();
            }

            if (part is null)
            {
                var errorMessage = $"Unexpected part with YNumber: {YNumber}.";
                ProxyLogger.Instance.Warn(typeof(DefaultSettingsSupportsNumberOfRowsBaseModel), errorMessage);
                // An unknown part throws here, unlike the constructors, which only log.
                throw new ArgumentNullException(errorMessage, nameof(YNumber));
            }

            // For Comparison to PE - Don't Print Trailer should be mandatory and not impacted by defaults
            part.DontPrintTrailer = AppSettings.DontPrintTrailerKey || (IsWiremarkMode && this.Orientation == LabelOutputOrientation.Portrait);

            // Uses the printer length instead of the standard label length
            part.PrinterLength = PartDefinitionHelper.GetPrinterLength(part, this.UsePrinterLength);

            LabelZoneInfo zoneInfo = part.Zones.FirstOrDefault(z => z.ZoneType == CymeNia.LabelPartsDB.ZoneType.Printable);

            var labelPosition = new LabelPosition()
            {
                offsetX = 0,
                offsetY = 0,
                width = zoneInfo == null ? part.Width : zoneInfo.Width,
                height = zoneInfo == null ? part.Height : zoneInfo.Height
            };

            // In portrait mode, the actual PrinterLength (or LabelLength) might have been increased to accommodate the fitting length
            if (this.Orientation == LabelOutputOrientation.Portrait && part.IsContinuous)
            {
                // Continuous Across labels take their height from the chosen length, in
                // ten-thousandths. The unprintable top is subtracted twice unless the trailer is
                // skipped.
                labelPosition.height = this.LabelLength.PartDimensionInTenThousandths() - part.UnPrintableTop * (part.DontPrintTrailer == true ? 1 : 2);
            }

            part.AdjustLabelPosition(ref labelPosition);

            // Down uses the width as the row direction, and Across uses the height.
            return this.Orientation == LabelOutputOrientation.Landscape ?
                labelPosition.width.PartDimensionInInches().InchesToDots() :
                labelPosition.height.PartDimensionInInches().InchesToDots();
        }
    }
}
