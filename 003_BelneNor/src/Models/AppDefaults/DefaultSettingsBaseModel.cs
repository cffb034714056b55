using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelneNor.Data;
using BelneNor.Helpers;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// This class encapsulates all of the settings for a print call. An instance of this class is passed to the label designer ViewModel's
    /// ProcessLabelSettings call, where it in turn gets passed to any Mediator listeners (the mediator that responds to this presently being
    /// the BleAndPrintJobHandler for the print call).
    /// </summary>
    public abstract class DefaultSettingsBaseModel : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The type of app the application is running.
        /// </summary>
        /// 
        private AppType _appType;
        public AppType ApplicationType
        {
            get { return _appType; }
            protected set
            {
                if (_appType != value)
                {
                    _appType = value;
                    OnPropertyChanged();
                }
            }
        }

        #region regionPreviousProperties
        private string _yNumber;
        /// <summary>
        /// The Y number of the part to print on QL, or the part to draw if not
        /// being used for printing (starter label creation, etc).
        /// </summary>
        private CymeNia.LabelPartsDB.LabelOutputOrientation _orientation;

        /// <summary>
        /// If true, forces the base model logic to not use the PrinterLength when creating labels. This is needed to implement design time sizing
        /// of new starter labels that were created in the ePrint desktop app
        /// </summary>
        protected bool UsePrinterLength = true;

        private bool _fitToContent;
        private double _labelLength;
        private bool _isGraphicMode;
        private bool _usePartInstalledInPrinter;
       
        /// <summary>
        /// This property was placed in workaround mode to get around the fact that the ePrint console app updates the UDF with backwards-incompatible
        /// changes, that are not part of the JSON of the Options used to initialized the model. This is only meaningful if the value of YNumber didn't change.
        /// </summary>
        [JsonIgnore]
        public bool HadBidiOnCreation { get; set; }

        private bool _isWiremarkMode;
        private bool IsVoiceCreatedLabel;

        #endregion

        [JsonConstructor]
        public DefaultSettingsBaseModel(AppType appType, string yNumber = null)
        {
            ApplicationType = appType;

            // A missing or unknown Y number falls back to the printer's default part. If that part
            // is not found either, YNumber stays null and the orientation defaults to horizontal.
            if (String.IsNullOrEmpty(yNumber) || Common.GetPartsDb().GetLabelPartByYNumber(yNumber) == null)
            {
                //First, check if the default for the printer is available on this type of media.
                var defaultPartForPrinter = ExpressLabelsPrinterData.GetDefaultPart(AppSettings.SelectedPrinterInformation?.DriverName, this.ApplicationType);
                var labelPart = Common.GetPartsDb().GetLabelPartByName(defaultPartForPrinter);

                if (labelPart == null)
                {
                    YNumber = null;
                }
                else
                {
                    // White media is preferred by sorting it first. First() throws if the default
                    // part has no related parts.
                    YNumber = labelPart.RelatedParts.OrderBy(rp => rp.Color.Color, new SpecificColorFirstComparer(Color.FromArgb(255, 255, 255, 255))).First().YNumber; //White media if available.
                }
            }
            else
            {
                YNumber = yNumber;
            }
            
            Orientation = YNumber == null ? CymeNia.LabelPartsDB.LabelOutputOrientation.Landscape :
                Common.GetPartsDb().GetLabelPartByYNumber(YNumber)?.OutputOrientation ?? CymeNia.LabelPartsDB.LabelOutputOrientation.Landscape;
        }

        protected DefaultSettingsBaseModel(AppType appType, LabelDesignFile labelDesignFile)
        {
            if (labelDesignFile == null)
                throw new ArgumentNullException(nameof(labelDesignFile), "labelDesignFile must not be null");

            // These flags are read from the LabelDesignFile singleton, not from the
            // labelDesignFile argument.
            UsePrinterLength = LabelDesignFile.Instance.UsePrinterLength;
            IsVoiceCreatedLabel = LabelDesignFile.Instance.IsVoiceCreatedLabel;

            ApplicationType = appType;

            if (string.IsNullOrEmpty(labelDesignFile.PartInfo.DefaultYNumber))
            {
                // When there is no default Y number, the first related part that has one is used.
                // If none has one, FirstOrDefault returns null and accessing YNumber throws.
                YNumber = labelDesignFile.PartInfo.RelatedParts
                    .FirstOrDefault(rp => !string.IsNullOrEmpty(rp.YNumber)).YNumber;
            }
            else
            {
                YNumber = labelDesignFile.PartInfo.DefaultYNumber;
            }

            Orientation = labelDesignFile.PartInfo.OutputOrientation;

            var firstEntity = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
                .FirstOrDefault(e => e.CanPrint);
            // The ribbon colour is taken from the first printable entity, or opaque black if there
            // is none.
            this.RibbonColor = firstEntity?.ForeColor ?? Color.FromArgb(255, 0, 0, 0);
        }

        /// <summary>
        /// Exposes the part that has been selected.
        /// Note: since parts can now be created from the API independent of the PartsDatabase, when possible, one should now
        /// use the YNumber rather than the PartName.
        /// </summary>
        [Obsolete("This method is deprecated is should not be used. Use YNumber instead.")]
        public string PartName
        {
            get { return _partName; }
            set
            {
                if (_partName != value)
                {
                    _partName = value;
                    if (_partName != null)
                    {
                        // Setting a part name switches YNumber to the first related part of that
                        // name. An unknown name throws.
                        YNumber = Common.GetPartsDb().GetLabelPartByName(_partName).RelatedParts.First().YNumber;
                    }
                }
            }
        }

        private string _partName;

        /// <summary>
        /// Exposes the part that has been selected, represented by a Y number.
        /// May be null if the model is used to create a custom label not originating from the standard part DB.
        /// </summary>
        public string YNumber
        {
            get { return _yNumber; }
            set
            {
                if (_yNumber != value)
                {
                    _yNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes whether or not the label will have a portrait or landscape layout (tall/narrow or short/wide).
        /// </summary>
        public LabelOutputOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes whether or not the continuous label (if the part is such) should have its length limited to fit its content.
        /// </summary>
        public bool FitToContent
        {
            get { return _fitToContent; }
            set
            {
                if (_fitToContent != value)
                {
                    _fitToContent = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes the requested length of the label (in inches) in case the part is continuous - and FitToContent is not selected.
        /// </summary>
        public virtual double LabelLength
        {
            get { return _labelLength; }
            set
            {
                if (_labelLength != value)
                {
                    _labelLength = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes whether or not to create a graphic label.
        /// </summary>
        public bool IsGraphicMode
        {
            get { return _isGraphicMode; }
            set
            {
                if (_isGraphicMode != value)
                {
                    _isGraphicMode = value;
                    OnPropertyChanged();
                    // Graphic mode and wiremark mode exclude each other, so turning graphic mode
                    // on clears wiremark. Setting wiremark does not clear graphic mode.
                    if (value)
                    {
                        IsWiremarkMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Exposes whether or not the printer information for this type should be used instead of what the user chose in the app settings.
        /// </summary>
        public bool UsePartInstalledInPrinter
        {
            get { return _usePartInstalledInPrinter; }
            set
            {
                if (_usePartInstalledInPrinter != value)
                {
                    _usePartInstalledInPrinter = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsWiremarkMode
        {
            get { return _isWiremarkMode; }
            set
            {
                if (_isWiremarkMode != value)
                {
                    _isWiremarkMode = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsContinuous
        {
            get
            {
                // Gives false when YNumber is null or not in the database.
                return Common.GetPartsDb().GetLabelPartByYNumber(YNumber)?.IsContinuous ?? false;
            }
        }

        [JsonIgnore]
        public Color RibbonColor
        {
            get { return _ribbonColor; }
            set
            {
                if (_ribbonColor != value)
                {
                    _ribbonColor = value;
                    OnPropertyChanged();
                }
            }
        }

        private Color _ribbonColor = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// If true, indicates that a newly built label from this model should be disallowed from being resized
        /// so it does not end up with a size incompatible with being stored in the printer memory.
        /// </summary>
        public virtual bool IsLayoutFixed
        {
            get { return false; }
        }

        /// <summary>
        /// The message shown for a supply this kind of label cannot be made on.
        /// </summary>
        [JsonIgnore]
        public abstract string IncompatibleSupplyMessage { get; }

        [JsonIgnore]
        public virtual string AnalyticsString
        {
            get
            {
                //This string must be less than 100 chars in length per the FireBase analytics doc, or it could get truncated at an arbitrary length.
                //Display format: GM=T,H
                //            -or-  GM=F,H,L=X.XX,W=F,F=F
                var resultLabel = $"GM={(IsGraphicMode ? "T" : "F")}" +
                                  $",{Orientation.ToString().First()}";

                var part = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
                if (part != null && part.IsContinuous)
                {
                    // Only continuous parts report a length, rounded to two places.
                    resultLabel += $",L={LabelLength.Round(2)}"; //Non-GM labels requesting fit to content will still report their requested length.
                }

                if (!IsGraphicMode)
                {
                    resultLabel += $",W={(IsWiremarkMode ? "T" : "F")}";
                    resultLabel += $",F={(FitToContent ? "T" : "F")}";
                }

                return resultLabel;
            }
        }

        #region ICloneable
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public virtual DefaultSettingsBaseModel Clone()
        {
            DefaultSettingsBaseModel clone = (DefaultSettingsBaseModel)this.MemberwiseClone();
            // The Y number string is copied explicitly. This throws if _yNumber is null, because
            // new string(null) is not allowed for a string argument.
            clone._yNumber = new string(_yNumber);
            return clone;
        }

        #endregion

        /// <summary>
        /// Constructs a new design from these settings using the base template from the part's design.
        /// Uses the YNumber to find the part info if needed.
        /// </summary>
        public virtual (LabelPartInfo part, Design design) BuildLabel()
        {
            LabelPartInfo partClone;

            // When the Y number matches the default Y number of the loaded design file, use that file's part info.
            if (YNumber == LabelDesignFile.Instance.PartInfo?.DefaultYNumber)
            {
                partClone = LabelDesignFile.Instance.PartInfo?.Clone();
            }
            else
            {
                partClone = Common.GetPartsDb().GetLabelPartByYNumber(YNumber)?.Clone();
            }

            // A missing part is logged and reported as an invalid operation, since a label
            // cannot be built without it.
            if (partClone == null)
            {
                ProxyLogger.Instance.Warn(GetType(), $"Failed to find part with YNumber: {YNumber}.");
                throw new InvalidOperationException($"Failed to find part with YNumber: {YNumber}.");
            }

            // Horizontal wiremark labels never print a trailer, and the app-wide key can also turn
            // it off. This flag must be set before the height calculation, which counts
            // unprintable sides from it.
            partClone.DontPrintTrailer = AppSettings.DontPrintTrailerKey || (IsWiremarkMode && Orientation == LabelOutputOrientation.Landscape);
            partClone.DefaultYNumber = this.YNumber;
                
            // Force orientation to the user's selection if it's not a custom part.
            if (!partClone.IsCustom)
            {
                // Orientation is set before PrinterLength is computed, because the printer length
                // depends on the orientation that has been forced here.
                partClone.OutputOrientation = Orientation;
            }
                
            partClone.PrinterLength =
                PartDefinitionHelper.GetPrinterLength(partClone,
                    UsePrinterLength); //This must be checked after the orientation is forced.

            // Sanity check that the label length that's specified in the settings is sufficient to accommodate the part's height,
            // and make it larger to fit in the case it's too small.
            if (partClone.IsContinuous)
            {
                // Continuous parts get a height derived from the minimum label length for this
                // part on the selected printer, in ten-thousandths of an inch, so they never come
                // out shorter than that minimum.
                var minLabelHeightInTenThousandths = PE.LabelEditor.Mobile.EditorSurface.GetMinLabelLength(YNumber, AppSettings.SelectedPrinterInformation).PartDimensionInTenThousandths();
                // The trailer's unprintable margin is only subtracted when a trailer is printed,
                // so one margin is removed if DontPrintTrailer is true and two otherwise. Example:
                // with UnPrintableTop 500 and a trailer, 1000 is removed.
                var numOfUnPrintableSides = partClone.DontPrintTrailer is true ? 1 : 2;
                if (FitToContent)
                {
                    // If the default Y Number part is a fit to content continuous part, set the Height property to the default
                    // (since it is not specified when creating a new part via the WebAPI and FitToContent was checked.)
                    if (Orientation == LabelOutputOrientation.Landscape)
                    {
                        partClone.Height = minLabelHeightInTenThousandths;
                    }
                    else
                    {
                        // Since this must be for Wiremark, set the height to the minimum height the continuous part can be.
                        var wiremarkHeight = minLabelHeightInTenThousandths - (partClone.UnPrintableTop * numOfUnPrintableSides);
                        // If the margins exceed the minimum length the subtraction goes negative,
                        // so the full minimum length is used instead of a negative height.
                        if (wiremarkHeight < 0)
                        {
                            wiremarkHeight = minLabelHeightInTenThousandths;
                        }

                        partClone.Height = wiremarkHeight;
                    }
                }
                else
                {
                    //OP-2271 lock out the user from selecting the label and printing a label that will fail due to the lengths
                    var newLabelLengthInTenThousandths = DoubleExtensions.PartDimensionInTenThousandths(LabelLength);
                    // A requested length below the part's minimum is raised to the minimum, so a
                    // label too short for the printer is not produced.
                    if (newLabelLengthInTenThousandths < minLabelHeightInTenThousandths)
                        newLabelLengthInTenThousandths = minLabelHeightInTenThousandths;
                    // Height is the printable length, meaning the clamped request minus the
                    // unprintable margins. For example, a 3 inch request becomes 30000, and with
                    // two 500 margins the height is 29000.
                    partClone.Height = newLabelLengthInTenThousandths - (partClone.UnPrintableTop * numOfUnPrintableSides); //& truncated tails.
                }

             
            }


            string prePrintImagePath = null;
            if (partClone.IsPrePrinted)
            {
                prePrintImagePath = PrePrintImageHelper.GetPrePrintImageFullPath(YNumber);
            }

            var newDesign = UdfObjectCreationHelper.CreateNewDesign(partClone, prePrintImagePath);
            // The design is set not to generate empty label contents at this point. The zones, the
            // back colour and the caller fill in the rest.
            newDesign.FirstSide.GenerateEmptyLabelContents = false;
            // LineModeHelper.CurrentDesign is set to the new design as a side effect, so building
            // a throwaway label, as UpdateModelToFavorOrientationOfExistingLabel does, also
            // changes this shared value.
            LineModeHelper.CurrentDesign = newDesign;

            // Do some special stuff to prep the design for a continuous part.
            if (partClone.IsContinuous)
            {
                //Set the continuous label cut zones to match the label height so that the zones show up.
                foreach (var zone in partClone.Zones)
                {
                    // Zone heights are matched to the computed part height so the cut zones line
                    // up with the label's length.
                    zone.Height = partClone.Height;
                }
            }

            if (!string.IsNullOrWhiteSpace(partClone.DefaultYNumber))
            {
                // The tape colour of the part becomes the design's background. If no colour is
                // found, the template background is kept.
                var color = Common.GetPartsDb().GetTapeColorByYNumber(partClone.DefaultYNumber)?.Color;
                if (color != null)
                {
                    newDesign.FirstSide.BackColor = color.Value;
                }
            }

            return (partClone, newDesign);
        }

        /// <summary>
        /// Constructs a new design from these settings; the existing label is not taken into account.
        /// </summary>
        public virtual (LabelPartInfo part, Design design) BuildLabelFromExistingLabel(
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
            return this.BuildLabel();
        }

        /// <summary>
        /// Handles ViewModel-specific processing for breaking label setting changes that are made when label setup first loads.
        /// </summary>
        /// <param name="originalModel">The original model with which the new changes will be compared.</param>
        /// <returns>A value representing what variety of changes were made; whether breaking or safe.</returns>
        public virtual ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            // A missing Y number on either side is always treated as safe.
            if (originalModel == null || string.IsNullOrEmpty(originalModel.YNumber) || string.IsNullOrEmpty(YNumber))
            {
                return ModelChangeType.Safe;
            }
            var geometryCheck = ArePartGeometriesDifferent(YNumber, originalModel.YNumber);
            // A length difference only counts as breaking for horizontal labels.
            var hasDifferentLabelLengths = (Orientation == LabelOutputOrientation.Landscape && LabelLength != originalModel.LabelLength);
            bool changesWouldBeBreaking = geometryCheck || IsGraphicMode != originalModel.IsGraphicMode || hasDifferentLabelLengths;

            return changesWouldBeBreaking ? ModelChangeType.Breaking : ModelChangeType.Safe;
        }

        /// <summary>
        /// Checks whether the parts found for the 2 given Y numbers are different parts.
        /// </summary>
        public static bool ArePartGeometriesDifferent(string yNumber1, string yNumber2)
        {
            var db = Common.GetPartsDb();
            var geometry1 = db.GetLabelPartByYNumber(yNumber1)?.Id;
            var geometry2 = db.GetLabelPartByYNumber(yNumber2)?.Id;

            // Two unknown Y numbers count as the same, while one unknown and one known count as
            // different.
            if (geometry1 == null && geometry2 == null)
            {
                return false;
            }
            if ((geometry1 == null && geometry2 != null) || (geometry1 != null && geometry2 == null))
            {
                return true;
            }
            return geometry1!.Value != geometry2!.Value;
        }

        /// <summary>
        /// Allows a model to refine a list of label parts according to app specific rules.
        /// </summary>
        public virtual IEnumerable<LabelPartInfo> ExtraFamilyFiltering(IEnumerable<LabelPartInfo> parts)
        {
            return parts;
        }

        /// <summary>
        /// Modifies this model to favor the orientation and fit-to-content state of the current model if encountered during label build.
        /// This code is kind of weird: given Part A and Design A and Part B the user has picked for the new model,
        /// it checks if Part A is continuous or not, and the same for part B, and based on that, figures out it it should match modes or not
        /// based on comparing how the label(s) will be affected by the orientation change from horz to vert.
        /// If it determines the design won't be effectively changed if it matched the mode, it will change it, and if it determines it would
        /// have an impact it won't. This allows the user experience to be friendly in that applying supplies doesn't invalidate an existing
        /// design, AND to switch between continuous and not, while not completely invalidating an existing design due to orientation change.
        /// </summary>
        protected virtual void UpdateModelToFavorOrientationOfExistingLabel(LabelPartInfo existingPart, Design existingDesign, bool existingModelIsFitToContent)
        {
            var targetPart = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
            // When both parts are continuous, the existing orientation is kept, and fit-to-content
            // is used only for vertical labels, so a horizontal label's length comes from the
            // request.
            if (targetPart.IsContinuous && existingPart.IsContinuous)
            {
                // new content has existing label orientation by default
                Orientation = existingPart.OutputOrientation;

                // If existing design is horizontal, limit new design fit to content as we do not want min label length of new part to interfere 
                // if it is not checked off (e.g; if default YNumber part is a 100mm fit to content part, but the user does not check fit to content, we want the new side
                // to retain a portion of its length and not be too tall so do our fit to content calculations on the new side itself and use that as the FitToContent, its
                // length will come from the request)
                FitToContent = Orientation == LabelOutputOrientation.Portrait;
            }
            else if (!targetPart.IsContinuous && !existingPart.IsContinuous)
            {
                // BuildLabel is run on a clone, so trying out the current settings does not change
                // this model's properties. It does still set LineModeHelper.CurrentDesign.
                var (part, design) = Clone().BuildLabel();
                var newZoneSizeInches = GetLargestPrintableZoneInInches(part, false, design.FirstSide?.LabelContents?.FirstOrDefault());

                var existingZoneSizeInInches = GetLargestPrintableZoneInInches(existingPart, false, existingDesign.FirstSide.LabelContents.FirstOrDefault());

                // Orientation is flipped only when the new and existing largest zones differ in
                // aspect, with one landscape (width >= height) and one portrait. A square zone
                // counts as landscape.
                if (newZoneSizeInches.Width >= newZoneSizeInches.Height &&
                    existingZoneSizeInInches.Width < existingZoneSizeInInches.Height ||
                    newZoneSizeInches.Width < newZoneSizeInches.Height &&
                    existingZoneSizeInInches.Width >= existingZoneSizeInInches.Height)
                {
                    Orientation = Orientation == LabelOutputOrientation.Landscape ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
                    FitToContent = false;
                }
            }
            else if (!existingPart.IsContinuous && targetPart.IsContinuous)
            {
                var existingZoneSizeInches = GetLargestPrintableZoneInInches(existingPart, false, existingDesign.FirstSide.LabelContents.FirstOrDefault());

                // A landscape or square discrete label moved to a continuous part becomes a
                // vertical fit-to-content label. A portrait one becomes horizontal with a fixed
                // length.
                if (existingZoneSizeInches.Width >= existingZoneSizeInches.Height)
                {
                    Orientation = LabelOutputOrientation.Portrait;
                    FitToContent = true;
                }
                else
                {
                    Orientation = LabelOutputOrientation.Landscape;
                    FitToContent = false;
                }
            }
            else if (existingPart.IsContinuous && !targetPart.IsContinuous)
            {
                // Discrete target parts have no length to fit, so fit-to-content is always cleared
                // here.
                FitToContent = false;
                if (existingPart.OutputOrientation == LabelOutputOrientation.Landscape)
                {
                    var (part, design) = Clone().BuildLabel();
                    var newZoneSizeInches = GetLargestPrintableZoneInInches(part, false, design.FirstSide?.LabelContents?.FirstOrDefault());

                    // When the existing label is horizontal continuous, orientation is flipped
                    // only if the new discrete zone comes out wider than it is tall.
                    if (newZoneSizeInches.Height < newZoneSizeInches.Width)
                    {
                        Orientation = Orientation == LabelOutputOrientation.Landscape ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
                    }
                }
                else if (existingModelIsFitToContent)
                {
                    var (part, design) = Clone().BuildLabel();
                    var newZoneSizeInches = GetLargestPrintableZoneInInches(part, false, design.FirstSide?.LabelContents?.FirstOrDefault());

                    // Formerly we used the max length of the existing printer length for comparison, but that is obviously incorrect, as one can set it to the max length.
                    // Iterate across all of the label contents on the existing design and take the largest size found of all.
                    var existingZoneSizeInInches = RectangleF.Empty;
                    // Every label content of the existing design is checked, and the zone with the
                    // largest area is used as the reference. The first content always seeds the
                    // value because the starting value is RectangleF.Empty.
                    foreach (var existingLabelContent in existingDesign.FirstSide.LabelContents)
                    {
                        var thisZoneSize = GetLargestPrintableZoneInInches(existingPart, false, existingLabelContent);
                        if (existingZoneSizeInInches == RectangleF.Empty || ((existingZoneSizeInInches.Width * existingZoneSizeInInches.Height) < (thisZoneSize.Width * thisZoneSize.Height)))
                        {
                            existingZoneSizeInInches = thisZoneSize;
                        }
                    }

                    if (newZoneSizeInches.Width >= newZoneSizeInches.Height &&
                        existingZoneSizeInInches.Width < existingZoneSizeInInches.Height ||
                        newZoneSizeInches.Width < newZoneSizeInches.Height &&
                        existingZoneSizeInInches.Width >= existingZoneSizeInInches.Height)
                    {
                        Orientation = Orientation == LabelOutputOrientation.Landscape ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
                    }
                }
                else
                {
                    var (part, design) = Clone().BuildLabel();
                    var newZoneSizeInches = GetLargestPrintableZoneInInches(part, false, design.FirstSide?.LabelContents?.FirstOrDefault());
                    var existingZoneSizeInInches = GetLargestPrintableZoneInInches(existingPart, false, existingDesign.FirstSide?.LabelContents?.FirstOrDefault());

                    if (newZoneSizeInches.Width >= newZoneSizeInches.Height &&
                        existingZoneSizeInInches.Width < existingZoneSizeInInches.Height ||
                        newZoneSizeInches.Width < newZoneSizeInches.Height &&
                        existingZoneSizeInInches.Width >= existingZoneSizeInInches.Height)
                    {
                        Orientation = Orientation == LabelOutputOrientation.Landscape ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
                    }
                }
            }
        }

        protected virtual RectangleF GetLargestPrintableZoneInInches(LabelPartInfo part, bool getFullContinuousLength, LabelContent? labelContent = null)
        {
            // Picks the zone with the largest area. Aggregate throws on an empty sequence, so the
            // part must report at least one printable zone. Ties keep the later zone.
            var zoneInfo = part.GetPrintableZoneBoundsInInchesForLabelContent(true, labelContent).Aggregate((z1, z2) => z1.Bounds.Width * z1.Bounds.Height > z2.Bounds.Width * z2.Bounds.Height ? z1 : z2);
            if (getFullContinuousLength)
            {
                var printerLengthInfo = Common.GetLabelLengthsDb().PrinterLengths.Where(pl => pl.Name.Equals(AppSettings.SelectedPrinterInformation?.PrinterLengthInfoName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // When no printer length entry matches the selected printer, the width is
                // stretched to a 40 inch maximum.
                var maxLength = printerLengthInfo == null ? 40.0 : printerLengthInfo.MaxLength;
                zoneInfo.Bounds = new RectangleF(zoneInfo.Bounds.Location, new SizeF((float)maxLength, zoneInfo.Bounds.Height));
            }

            return zoneInfo.Bounds;
        }

        protected virtual float CalculateScaleFactorForNewDesign(SizeF zoneSizeInInchesForThisModel, SizeF existingZoneSizeInInches)
        {
            // Fit-to-content labels scale by height only. Other labels take the smaller of the
            // height and width ratios so the content fits both ways, e.g. min(1/2, 4/2) = 0.5.
            if (FitToContent) //Must scale based on will fit user's length request, which is not guaranteed to match printer's length
                return zoneSizeInInchesForThisModel.Height / existingZoneSizeInInches.Height;
            return Math.Min(zoneSizeInInchesForThisModel.Height / existingZoneSizeInInches.Height, zoneSizeInInchesForThisModel.Width / existingZoneSizeInInches.Width);
        }

        protected virtual void CopyLayoutEntitiesToNewDesign(LabelContent? sourceLabelContent, Design sourceDesign, Design targetDesign, Color? ribbonColor)
        {
            foreach (var entity in sourceLabelContent.LabelEntities)
            {
                // Preprinted graphics come from the part itself, so they are not copied as
                // entities.
                if (entity.IsPreprintedGraphic())
                    continue;
                var copy = entity.Clone();
                if (ribbonColor != null)
                {
                    // The ribbon colour replaces each copied entity's colour with alpha forced to
                    // 255.
                    copy.ForeColor = Color.FromArgb(255, ribbonColor.Value);
                }
                targetDesign.FirstSide.AddLabelEntity(copy, sourceLabelContent.LabelNumber);

                // No DataScheme, or, already added it
                if ((copy is not IDataBoundEntity dataBoundEntity) ||
                    dataBoundEntity.DataSchemeId.Equals(Guid.Empty)) continue;
                var udfDataScheme = sourceDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
                if (udfDataScheme != null && targetDesign.GetDataScheme(dataBoundEntity.DataSchemeId) == null)
                {
                    targetDesign.AddDataScheme(udfDataScheme);
                }
            }
        }

        protected virtual void ScaleEntitiesOnNewDesign(LabelContent? targetLabelContent, float scaleFactor, RectangleF sourceBounds, RectangleF targetBounds, LabelPartInfo partInfo)
        {
            ITextRenderer? textRenderer = null;
            foreach (var entity in targetLabelContent.LabelEntities.GetNonContainerEntities()
                         .Where(e => !e.IsPreprintedGraphic() && !e.IsFrame()))
            {
                // Each position is moved relative to the source zone origin, scaled, and then
                // offset to the target zone origin, so entities keep their relative layout.
                var p1 = new PointF(entity.Position.X - sourceBounds.X, entity.Position.Y - sourceBounds.Y);
                var scaledP1 = new PointF(p1.X * scaleFactor, p1.Y * scaleFactor);
                entity.Position = new PointF(targetBounds.X + scaledP1.X, targetBounds.Y + scaledP1.Y);
                entity.Resize(scaleFactor, scaleFactor);
                
                // Only keep XY cutting where the part supports it.
                if (entity.CanCut)
                {
                    // Cutting can only be switched off here, never on, so entities that were not
                    // cuttable stay that way.
                    entity.CanCut = partInfo.IsXYCuttable;
                }
                
                DoEntitySpecificAdjustments(entity, scaleFactor, ref textRenderer);
            }
        }

        protected virtual void DoEntitySpecificAdjustments(EntityBase entity, double scaleFactor, ref ITextRenderer? textRenderer)
        {
            if (entity is RichTextEntity richTextEntity)
            {
                // Perform post entity-scaling checks
                // Get a renderer for the entity
                if (textRenderer == null)
                {
                    // A single renderer is created on first use and passed back by ref, so the
                    // other rich text entities in the same pass share it.
                    textRenderer = RendererFactory.GetRenderer(richTextEntity.TypeId) as ITextRenderer;
                }

                foreach (var paragraph in richTextEntity.Value.Paragraphs)
                {
                    // Line spacing is scaled by the same factor as the entity so text keeps its
                    // proportions.
                    paragraph.LineSpacing *= scaleFactor;
                }

                if (textRenderer != null)
                {
                    // AutoFit and wrapping are switched on only while the text is fitted to its
                    // new bounds, and their original values are restored afterwards. Width and
                    // height are converted at 96 per inch.
                    bool originalAutoFit = richTextEntity.AutoFit;
                    bool originalIsWrapText = richTextEntity.IsWrapText;
                    richTextEntity.AutoFit = true;
                    richTextEntity.IsWrapText = true;
                    var size = new SizeF((float)(richTextEntity.Width * 96.0),
                        (float)(richTextEntity.Height * 96.0));
                    AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(
                        richTextEntity, richTextEntity.Value, size, false, false);
                    richTextEntity.AutoFit = originalAutoFit;
                    richTextEntity.IsWrapText = originalIsWrapText;
                }
            }
            else if (entity is PolyPolyLineEntity ppl)
            {
                if (!ppl.ShapeTypeId.ToString().ToUpper().Equals("B12C7FD5-363B-4FFB-88FC-DA3EBA36F919") &&
                    !ppl.ShapeTypeId.ToString().ToUpper().Equals("3ED3AD31-8011-4D20-B127-51BC56A0BED3"))
                {
                    // Scaled line thickness is kept at 0.01 or more so lines do not vanish. The
                    // two shape type ids listed are left unscaled.
                    ppl.LineThickness = ppl.LineThickness * scaleFactor < 0.01
                        ? 0.01
                        : ppl.LineThickness * scaleFactor;
                }
            }
            else if (entity is RectangleEntity rect)
            {
                rect.LineThickness = rect.LineThickness * scaleFactor < 0.01
                    ? 0.01
                    : rect.LineThickness * scaleFactor;
            }
            else if (entity is BarcodeEntity barcode)
            {
                barcode.Font.Size *= scaleFactor;
            }
        }

#region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

#endregion
    }
}
