/*
 * Holds the patch panel label settings and keeps a label design in step with a PatchPanelModel,
 * whose per-port lengths set the label length, the text placement and the separator lines. Loading
 * a design reads the first model stored in the design's app data. For a legacy design it infers a
 * model from the rich text and line entities and then stores it. UpdateDesignForNewLabel copies
 * the model's values onto this object and then takes the horizontal or vertical path: set the
 * label length to the sum of the port lengths, remove and redraw the separators, drop text beyond
 * the port count and reposition the rest. Each path returns the created and deleted entities with
 * the old and new lengths for the undo history.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.PatchPanel_Undo_Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using LabelPartInfo = CymeNia.LabelPartsDB.LabelPartInfo;
using DeletedEntity = CymeNia.UDF.DeletedEntity;
using BelneNor.Controls;
using CymeNia.Common.ExtensionMethods;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Graphics.Text;
using Color = System.Drawing.Color;
using Colors = System.Drawing.Color;
using Region = CymeNia.UDF.Region;
using Label = PE.LabelEditor.Mobile.Label;

namespace BelneNor.Models.AppDefaults
{
    /// <summary>
    /// Its port count, spacing, separator and sequence values are copies taken from whichever
    /// PatchPanelModel was last loaded or applied, and LabelLength is computed from them rather
    /// than stored.
    /// </summary>
    public sealed class DefaultSettingsPatchPanelModel : DualEntitySettingsBaseModel
    {

        #region Properties


        /// <summary>
        /// Backing fields for the change-notifying properties at the end of the class; each setter
        /// raises OnPropertyChanged only when the value really changes.
        /// </summary>
        private int _numberOfPorts = 0;
        private double _distanceBetweenPortsInInches;
        private BelneNor.Controls.PatchPanelSeparatorType _separatorType;
        private PatchPanelSequenceType _sequenceType;

        /// <summary>
        /// Spacing used when a legacy design has no rich text entities, and so no ports to divide
        /// its length among.
        /// </summary>
        public const double DefaultDistanceBetweenPortsInInches = 0.61;

        #endregion

        #region Constructors


        /// <summary>
        /// Used for JSON deserialization: graphic mode on, fit-to-content off, not legacy and no
        /// selected dual entity; the port values keep their field defaults unless the serialized
        /// data sets them.
        /// </summary>
        [JsonConstructor]
        public DefaultSettingsPatchPanelModel(string yNumber = null)
            : base(AppType.PatchPanel, yNumber)
        {
            IsGraphicMode = true;
            FitToContent = false;
            IsLegacyModelFile = false;
            SelectedDualEntity = null;
        }

        /// <summary>
        /// Loads settings from an existing design by reading the stored model, or inferring one
        /// from legacy content, and then pairs each port with the saved entities through one
        /// DualEntity per port.
        /// </summary>
        public DefaultSettingsPatchPanelModel(LabelDesignFile labelDesignFile)
            : base(AppType.PatchPanel, labelDesignFile)
        {
            IsGraphicMode = true;
            FitToContent = false;

            var patchPanelModelAppData = PatchPanelModelAppData.GetAppDataInstance(labelDesignFile?.UdfDesign);

            PatchPanelModel model;

            // Only the first stored model is used; the three checks cover a design with no app
            // data, no model list or an empty list, all of which fall back to the legacy path.
            if (patchPanelModelAppData != null
                && patchPanelModelAppData.PatchPanelModels != null
                && patchPanelModelAppData.PatchPanelModels.Count > 0)
            {
                model = PatchPanelModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign).PatchPanelModels[0];

                DistanceBetweenPortsInInches = model.Distance;
                // Separator, orientation and port count come from the stored model, as the
                // distance does.
                SeparatorType = model.Separator;
                Orientation = model.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
                NumberOfPorts = model.PortConfiguration.Count();
                IsLegacyModelFile = false;
            }
            else
            {
                // BuildModelFromLegacyFile sets this object's port count, spacing, orientation and
                // separator itself, so this branch only has to flag the file as legacy.
                model = BuildModelFromLegacyFile(labelDesignFile);
                IsLegacyModelFile = true;
            }

            // Only the first element of this result is passed on below, to match saved entities to
            // each port by index.
            var entitiesOnDesign = FindEntitiesOnSavedLabelDesign(1, labelDesignFile.UdfDesign);

            double offsetInInches = 0;
            LabelPosition labelPositionInInches = GetLabelPosition(labelDesignFile.PartInfo);

            // Ports are laid end to end, so each port's bounds start at the sum of the earlier
            // port lengths; ports of 0.61, 0.61 and 0.5 inches start at 0, 0.61 and 1.22.
            for (int i = 0; i < model.PortConfiguration.Count(); i++)
            {
                var dualEntity = new DualEntity(i);
                float dimension = (float)model.PortConfiguration[i];

                SetDualEntityBounds(dualEntity, model.IsVertical, dimension, offsetInInches, labelPositionInInches);
                SetDualEntitiesOfLabel(entitiesOnDesign[0], i, dualEntity, model);
                offsetInInches += model.PortConfiguration[i];
            }

            SelectedDualEntity = null;

            // The first call's result is discarded, so it runs only for its effect on the design's
            // app data; the next call then appends the inferred model, which lets a later load of
            // the same design take the stored-model branch.
            if (IsLegacyModelFile)
            {
                PatchPanelModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign, true);
                PatchPanelModelAppData.GetAppDataInstance(labelDesignFile.UdfDesign).PatchPanelModels.Add(model);
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Orientation is set from the last used or default settings before the base build runs.
        /// The open design replaces the base's design when it exists, and that model is then
        /// applied to label 0 with no on-screen label, and its history data is not kept.
        /// </summary>
        public override (LabelPartInfo part, Design design) BuildLabel()
        {
            Orientation = AppSettings.LastUsedOrDefaultPatchPanelModelSettings.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

            var labelDetails = base.BuildLabel();
            if (LabelDesignFile.Instance.UdfDesign != null)
            {
                labelDetails.design = LabelDesignFile.Instance.UdfDesign;
            }

            UpdateDesignForNewLabel(AppSettings.LastUsedOrDefaultPatchPanelModelSettings, labelDetails.part, labelDetails.design, 0, null);

            return labelDetails;
        }


        /// <summary>
        /// Clears the model's DualEntities, copies its spacing, separator, orientation and port
        /// count onto this object, then picks the path from IsVertical. The returned data is what
        /// the undo history needs: the created and deleted entities plus the previous and new label
        /// lengths.
        /// </summary>
        public PatchPanelModelChangedHistoryItemData UpdateDesignForNewLabel(PatchPanelModel patchPanelModel, LabelPartInfo part,
            Design labelDesign, int labelNumber, PE.LabelEditor.Mobile.Label label)
        {

            patchPanelModel.DualEntities.Clear();

            DistanceBetweenPortsInInches = patchPanelModel.Distance;
            SeparatorType = patchPanelModel.Separator;

            Orientation = patchPanelModel.IsVertical ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;
            NumberOfPorts = patchPanelModel.PortConfiguration.Count();

            if (patchPanelModel.IsVertical == false)
            {
                return UpdateHorizontalDesignForNewLabel(patchPanelModel, part, labelDesign, labelNumber, label);
            }
            return UpdateVerticalDesignForNewLabel(patchPanelModel, part, labelDesign, labelNumber, label);
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Vertical path: ports run down the label, so separators are drawn at fixed X and step
        /// along Y.
        /// </summary>
        private PatchPanelModelChangedHistoryItemData UpdateVerticalDesignForNewLabel(PatchPanelModel patchPanelModel, LabelPartInfo part, Design labelDesign, int labelNumber, PE.LabelEditor.Mobile.Label label)
        {
            var region = labelDesign.FirstSide;

            // The label length is the sum of the port lengths in inches, converted with
            // PartDimensionInTenThousandths; six ports of 0.61 give 3.66 inches before conversion.
            var newHeight = patchPanelModel.PortConfiguration.Sum().PartDimensionInTenThousandths();
            // The old override length is read before it is overwritten so the history item can
            // hold both values.
            var previousLabelLength = region.LabelContents.Find(labelNumber).OverrideLabelLength;
            // Unlike the horizontal path, part.Height is left unchanged here; only the label's
            // override length changes.
            region.LabelContents.Find(labelNumber).OverrideLabelLength = newHeight;

            //Prepare required length of label
            var labelPosition = GetLabelPosition(part);
            part.AdjustLabelPosition(ref labelPosition);
            // After adjustment, the position's width and X offset become the length each separator
            // spans and the fixed coordinate it starts from.
            var heightInInches = labelPosition.width.PartDimensionInInches();
            var yOffsetInInches = labelPosition.offsetX.PartDimensionInInches();

            //Revert back to a clean slate
            var createdEntitiesAddSeparators = AddVerticalModeSeparators(patchPanelModel, heightInInches, yOffsetInInches, labelDesign, labelNumber);

            // Runs after the separators are redrawn; the text entities it deletes are appended to
            // the separator deletions in the result.
            var deletedEntitiesDualEntities = UpdateModelDualEntities(patchPanelModel, labelDesign, labelNumber, label, labelPosition, part);
            return new PatchPanelModelChangedHistoryItemData
            {
                LabelDesign = labelDesign,
                PartInfo = part,
                LabelNumber = labelNumber,
                PreviousLabelLength = previousLabelLength,
                NewLabelLength = newHeight,
                CreatedEntities = createdEntitiesAddSeparators.CreatedEntities,
                DeletedEntities = createdEntitiesAddSeparators.DeletedEntities.Concat(deletedEntitiesDualEntities)
            };
        }

        #endregion Private


        /// <summary>
        /// Removes text entities whose port index, stored as a double property, is at or above the
        /// new port count; with 4 ports, entities tagged 4, 5 and up are deleted. It then pairs
        /// each remaining port with its entities and moves them into that port's bounds. Throws
        /// ArgumentException for any model that is not a PatchPanelModel.
        /// </summary>
        protected override IEnumerable<DeletedEntity> UpdateModelDualEntities(IDualEntityModel newPatchModel, Design labelDesign,  int labelNumber,
            PE.LabelEditor.Mobile.Label label,  LabelPosition labelPosition, LabelPartInfo part)
        {
            var deletedEntities = new List<DeletedEntity>();

            if(newPatchModel is not PatchPanelModel newPatchPanelModel)
            {
                throw new ArgumentException($"Expected model type to be {typeof(PatchPanelModel)}");
            }

            var entitiesOnDesign = FindEntitiesOnDesign(labelNumber, labelDesign);
            var entitiesToDelete = entitiesOnDesign
                .Where(e => e.ContainsDoublePropertyKey(TextEntityProperty) && e.GetDoubleProperty(TextEntityProperty) >= newPatchPanelModel.PortConfiguration.Count)
                .ToList();

            // Each removed entity is recorded with its region and label number so that the history
            // item can list what was removed.
            if (entitiesToDelete.Any())
            {
                //The label got shorter
                labelDesign.FirstSide.RemoveLabelEntites(entitiesToDelete);
                foreach (var entity in entitiesToDelete)
                {
                    deletedEntities.Add(new DeletedEntity(entity, labelDesign.FirstSide, labelNumber));
                }
            }

            //If the label got longer, IntendedLabelPosition will have been updated earlier in UpdateForNewLabel, which passes in a labelPosition
            //If the rotate/stretch button is used, IntendedLabelPosition will not have been updated, so it is done here
            //this if statement makes sure that if the label position hasn't changed, we haven't already modified the width of the position to account for the adjacent text
            if (part.Width == labelPosition.width)
            {
                part.AdjustLabelPosition(ref labelPosition);
            }


            // Running offset in inches; each port's bounds start where the previous port ended, as
            // in the loading constructor.
            double totalHeightInches = 0;
            for (int i = 0; i < newPatchPanelModel.PortConfiguration.Count(); i++)
            {
                float dimension = (float)newPatchPanelModel.PortConfiguration[i];
                var dualEntity = new DualEntity(i);
                SetDualEntityBounds(dualEntity, newPatchPanelModel.IsVertical, dimension, totalHeightInches, labelPosition);

                SetDualEntitiesOfLabel(entitiesOnDesign, i, dualEntity, newPatchPanelModel);

                // A port holding two entities is split, with the second placed in the lower bounds
                // and the first in the upper. A single entity takes the whole port, and a port
                // with none is skipped, though its length still advances the offset.
                if (dualEntity.Entity2 != null)
                {
                    //We have 2 entities, need to resize/reposition both
                    UpdateEntity(dualEntity.Entity2, dualEntity.BottomBounds, label);
                    UpdateEntity(dualEntity.Entity1, dualEntity.TopBounds, label);
                }
                else if (dualEntity.Entity1 != null)
                {
                    //We just have 1 entity, resize/reposition its
                    UpdateEntity(dualEntity.Entity1, dualEntity.Bounds, label);
                }
                totalHeightInches += newPatchPanelModel.PortConfiguration[i];
            }
            return deletedEntities;
        }

        /// <summary>
        /// Horizontal path: the same flow as the vertical one, except that part.Height is also set
        /// to the new length before the label position is read.
        /// </summary>
        private PatchPanelModelChangedHistoryItemData UpdateHorizontalDesignForNewLabel(PatchPanelModel patchPanelModel, LabelPartInfo part, Design labelDesign, int labelNumber, PE.LabelEditor.Mobile.Label label)
        {
            var region = labelDesign.FirstSide;
            var newHeight = patchPanelModel.PortConfiguration.Sum().PartDimensionInTenThousandths();
            var previousLabelLength = region.LabelContents.Find(labelNumber).OverrideLabelLength;
            part.Height = newHeight;
            region.LabelContents.Find(labelNumber).OverrideLabelLength = newHeight;

            //Prepare required length of label
            var labelPosition = GetLabelPosition(part);
            part.AdjustLabelPosition(ref labelPosition);
            var heightInInches = labelPosition.width.PartDimensionInInches();
            var yOffsetInInches = labelPosition.offsetX.PartDimensionInInches();

            //Revert back to a clean slate
            var (createdEntitiesFromAddSeparators, deletedEntitiesFromAddSeparators) = AddHorizontalModeSeparators(patchPanelModel, heightInInches, yOffsetInInches, labelDesign, labelNumber);
            IEnumerable<CreatedEntity> createdEntities = createdEntitiesFromAddSeparators;
            IEnumerable<DeletedEntity> deletedEntities = deletedEntitiesFromAddSeparators;

            IEnumerable<DeletedEntity> deletedEntitiesDualEntities = new List<DeletedEntity>();
            deletedEntitiesDualEntities = UpdateModelDualEntities(patchPanelModel, labelDesign, labelNumber, label, labelPosition, part);

            
            

            return new PatchPanelModelChangedHistoryItemData
            {
                LabelDesign = labelDesign,
                PartInfo = part,
                LabelNumber = labelNumber,
                PreviousLabelLength = previousLabelLength,
                NewLabelLength = newHeight,
                CreatedEntities = createdEntities,
                DeletedEntities = deletedEntities.Concat(deletedEntitiesDualEntities)
            };
        }
        /// <summary>
        /// Deletes every entity on the label that carries the boolean property key "SepartorEntity"
        /// and records each one. Unless the type is None, it then draws one separator between each
        /// pair of adjacent ports: ports of 0.61, 0.61 and 0.61 give separators at 0.61 and 1.22,
        /// with none at either end. With zero ports, Count - 1 is -1 and nothing is drawn.
        /// </summary>
        private static (IEnumerable<CreatedEntity> CreatedEntities, IEnumerable<DeletedEntity> DeletedEntities) AddHorizontalModeSeparators(PatchPanelModel patchPanelModel, double partHeightInInches, double yOffsetInInches, Design labelDesign, int labelNumber)
        {
            var createdEntities = new List<CreatedEntity>();
            var deletedEntities = new List<DeletedEntity>();

            var region = labelDesign.FirstSide;
            var seperators = region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>().Where(e => e.ContainsBooleanPropertyKey("SepartorEntity")).ToList();
            // The deletion records are made before the removal, while the entities are still in
            // the region.
            seperators.ForEach(e => deletedEntities.Add(new DeletedEntity(e, region, labelNumber)));
            region.RemoveLabelEntites(seperators);

            if (patchPanelModel.Separator == PatchPanelSeparatorType.None)
            {
                return (createdEntities, deletedEntities);
            }

            double offsetInInches = 0;
            for (var i = 0; i < patchPanelModel.PortConfiguration.Count - 1; i++)
            {
                offsetInInches += patchPanelModel.PortConfiguration[i];
                CreateAndAddSeparatorEntity(offsetInInches, yOffsetInInches, partHeightInInches, patchPanelModel, region, labelNumber, createdEntities);
            }

            return (createdEntities, deletedEntities);
        }

        /// <summary>
        /// Same removal and redraw as the horizontal version, but the port offsets step along Y
        /// while X stays at the given offset; ports of 0.5 and 0.7 give one separator at Y 0.5.
        /// </summary>
        private static (IEnumerable<CreatedEntity> CreatedEntities, IEnumerable<DeletedEntity> DeletedEntities) AddVerticalModeSeparators(PatchPanelModel patchPanelModel, double partWidthInInches, double xOffsetInInches, Design labelDesign, int labelNumber)
        {
            var createdEntities = new List<CreatedEntity>();
            var deletedEntities = new List<DeletedEntity>();

            var region = labelDesign.FirstSide;
            var seperators = region.LabelContents[labelNumber].LabelEntities.OfType<EntityWithDynamicProperties>().Where(e => e.ContainsBooleanPropertyKey("SepartorEntity")).ToList();
            seperators.ForEach(e => deletedEntities.Add(new DeletedEntity(e, region, labelNumber)));
            region.RemoveLabelEntites(seperators);

            if (patchPanelModel.Separator == PatchPanelSeparatorType.None)
            {
                return (createdEntities, deletedEntities);
            }

            double offsetInInches = 0;
            for (var i = 0; i < patchPanelModel.PortConfiguration.Count - 1; i++)
            {
                offsetInInches += patchPanelModel.PortConfiguration[i];
                CreateAndAddSeparatorEntity(xOffsetInInches, offsetInInches, partWidthInInches, patchPanelModel, region, labelNumber, createdEntities);
            }

            return (createdEntities, deletedEntities);
        }


        /// <summary>
        /// Draws one separator of the model's type at the given point and length, with the
        /// direction taken from IsVertical. One separator can yield several line entities, and each
        /// is configured, added to the label and recorded as created. None maps to a solid line
        /// here, though both callers return before reaching it; any unknown value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void CreateAndAddSeparatorEntity(double xOffset, double yOffset, double length, PatchPanelModel patchPanelModel, Region region, int labelNumber, List<CreatedEntity> createdEntities)
        {
            List<PolyPolyLineEntity> separatorEntities;
            switch (patchPanelModel.Separator)
            {
                case PatchPanelSeparatorType.SolidLines:
                case PatchPanelSeparatorType.None:
                    separatorEntities = CreateSolidLine(xOffset, yOffset, length, region, patchPanelModel.IsVertical);
                    break;

                case PatchPanelSeparatorType.DashedLines:
                    separatorEntities = CreateDashedLines(xOffset, yOffset, length, region, patchPanelModel.IsVertical);
                    break;

                case PatchPanelSeparatorType.Tics:
                    separatorEntities = CreateTickLines(xOffset, yOffset, length, region, patchPanelModel.IsVertical);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            foreach (var separatorEntity in separatorEntities)
            {
                ConfigureSeparatorEntity(separatorEntity);
                region.AddLabelEntity(separatorEntity, labelNumber);
                createdEntities.Add(new CreatedEntity(region, separatorEntity, labelNumber));
            }
        }

        /// <summary>
        /// Only a change of YNumber is breaking; changes to ports, spacing or separator made in the
        /// setup page are reported as safe.
        /// </summary>
        public override ModelChangeType BreakingChangesMadeInLabelSetupPage(DefaultSettingsBaseModel originalModel)
        {
            return originalModel.YNumber == YNumber ? ModelChangeType.Safe : ModelChangeType.Breaking;
        }

        /// <summary>
        /// Reads the models from the design held by LabelDesignFile.Instance, not from any design
        /// given to the constructor.
        /// </summary>
        public override List<IDualEntityModel> GetDualEntityModelList()
        {
            return PatchPanelModelAppData.GetAppDataInstance(LabelDesignFile.Instance.UdfDesign).PatchPanelModels.Cast<IDualEntityModel>().ToList();
        }

        #region PrivateMethods

        /// <summary>
        /// Infers a model from a legacy design: one port per rich text entity on the first side, an
        /// orientation taken from the part, equal port lengths, and a separator type guessed from
        /// the line entities. Lengths come from the first zone when the part has zones, otherwise
        /// from the part itself.
        /// </summary>
        private PatchPanelModel BuildModelFromLegacyFile(LabelDesignFile labelDesignFile)
        {
            var model = new PatchPanelModel();
            NumberOfPorts = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<RichTextEntity>().Count();
            Orientation = labelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

            // IsVertical is true only for portrait output; any other orientation is treated as
            // landscape.
            model.IsVertical = Orientation == LabelOutputOrientation.Portrait;
            var totalLengthInInches = labelDesignFile.PartInfo.Zones.Any() ? labelDesignFile.PartInfo.Zones[0].Height.PartDimensionInInches() : labelDesignFile.PartInfo.Height.PartDimensionInInches();
            var singleDimension = labelDesignFile.PartInfo.Zones.Any() ? labelDesignFile.PartInfo.Zones[0].Width.PartDimensionInInches() : labelDesignFile.PartInfo.Width.PartDimensionInInches();

            // A legacy file holds no per-port sizes, so the total length is split evenly and
            // rounded to two places; 3.66 inches over 6 ports gives 0.61 each. A file with no rich
            // text entities has zero ports and takes the default distance.
            DistanceBetweenPortsInInches = NumberOfPorts > 0 ? Math.Round(totalLengthInInches / NumberOfPorts, 2) : DefaultDistanceBetweenPortsInInches;
            model.Distance = DistanceBetweenPortsInInches;

            for (var i = 0; i < NumberOfPorts; i++)
            {
                model.PortConfiguration.Add(DistanceBetweenPortsInInches);
            }
            var separatorEntities = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<PolyPolyLineEntity>();

            // The type is guessed from the entity count and the size of the first line. With 6
            // ports, 7 line entities whose first line is 0.01 shorter than the cross dimension
            // mean solid lines, 14 whose first line is a tenth of it mean tics, and any other
            // non-empty set means dashed lines.
            if (!separatorEntities.Any())
            {
                SeparatorType = PatchPanelSeparatorType.None;
            }
            else if (separatorEntities.Count().Equals(NumberOfPorts + 1) && (separatorEntities.FirstOrDefault().PolyLines.FirstOrDefault().Height.Equals(singleDimension - 0.01) || separatorEntities.FirstOrDefault().PolyLines.FirstOrDefault().Width.Equals(singleDimension - 0.01)))
            {
                SeparatorType = PatchPanelSeparatorType.SolidLines;
            }
            else if (separatorEntities.Count().Equals(NumberOfPorts * 2 + 2) && (separatorEntities.FirstOrDefault().PolyLines.FirstOrDefault().Height.Equals(singleDimension * 0.1) || separatorEntities.FirstOrDefault().PolyLines.FirstOrDefault().Width.Equals(singleDimension * 0.1)))
            {
                SeparatorType = PatchPanelSeparatorType.Tics;
            }
            else
            {
                SeparatorType = PatchPanelSeparatorType.DashedLines;
            }

            // A legacy design always gets SequenceType None.
            SequenceType = PatchPanelSequenceType.None;

            model.Separator = SeparatorType;

            return model;
        }


        #endregion PrivateMethods

        #region Properties - Implementations for DefaultSettingsBaseModel

        /// <summary>
        /// Derived from the even spacing: 6 ports at 0.61 give 3.66 inches. The setter discards its
        /// value and the property is not serialized, and the per-port lengths of a model with
        /// uneven ports are not read.
        /// </summary>
        [JsonIgnore]
        public override double LabelLength
        {
            get => DistanceBetweenPortsInInches * NumberOfPorts;
            set { }
        }

        public override bool IsLayoutFixed => true;

        /// <summary>
        /// Appends the port count, the spacing rounded to two places and the separator name to the
        /// base string, for example ",#P=6,DBP=0.61,Sep=SolidLines".
        /// </summary>
        [JsonIgnore]
        public override string AnalyticsString =>
            base.AnalyticsString + $",#P={NumberOfPorts},DBP={Math.Round(DistanceBetweenPortsInInches, 2)},Sep={SeparatorType}";

        /// <summary>
        /// The text is looked up by its resource key through Localize.
        /// </summary>
        public override string IncompatibleSupplyMessage => "IncompatibleSupplyMessageTextForPatchPanel".Localize();

        #endregion Properties - Implementations for DefaultSettingsBaseModel

        #region Properties - Specific to this app type



        /// <summary>
        /// Notifies only on a real change, so copying the same model's values again in
        /// UpdateDesignForNewLabel raises no events.
        /// </summary>
        public int NumberOfPorts
        {
            get => _numberOfPorts;
            set
            {
                if (_numberOfPorts != value)
                {
                    _numberOfPorts = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Compared with exact double equality, so any difference in value, however small, raises a
        /// notification.
        /// </summary>
        public double DistanceBetweenPortsInInches
        {
            get => _distanceBetweenPortsInInches;
            set
            {
                if (_distanceBetweenPortsInInches != value)
                {
                    _distanceBetweenPortsInInches = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set from the stored model, from the legacy guess, or from each model applied through
        /// UpdateDesignForNewLabel.
        /// </summary>
        public PatchPanelSeparatorType SeparatorType
        {
            get => _separatorType;
            set
            {
                if (_separatorType != value)
                {
                    _separatorType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only the legacy path assigns this here, always to None; the other paths leave it at its
        /// current value.
        /// </summary>
        public PatchPanelSequenceType SequenceType
        {
            get => _sequenceType;
            set
            {
                if (_sequenceType != value)
                {
                    _sequenceType = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion Properties - Specific to this app type
    }
}
