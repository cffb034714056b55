/*
 * Keeps an ordered set of US pipe markers and arrow tapes in step with the multi-design entries of
 * the shared label design file, and drives the editor surface that renders them. Each entry pairs
 * a builder model, a part and a design. Property setters push undo items, write into the active
 * builder, and then rebuild that design through the overridden OnPropertyChanged, which also
 * raises ArrowTapeOrPipemarkerRebuiltEvent. The list index of each model matches the index of its
 * design and header in LabelDesignFile, so creation appends to both, deletion removes the same
 * index, saving rewrites every entry from the list, and loading turns headers back into models.
 * Chemical choices come from an embedded settings resource plus custom and recent lists kept in
 * AppSettings.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using AppDefaults = BelneNor.Models.AppDefaults;
using BelneNor.Models.Pipemarker_Undo_Commands;
using Pipemarkers;
using Pipemarkers.ArrowTape;
using ArrowDirection = Pipemarkers.ArrowDirection;
using Chemicals = Pipemarkers.UsPipemarker.Chemicals;
using Color = System.Drawing.Color;
using Pipemarkers.Common;
using Pipemarkers.PipemarkerDataAccessLayer;
using Pipemarkers.UsPipemarker;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.PrinterServices;
using PE.Renderers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml;

namespace BelneNor.ViewModels
{
    public class UsPipemarkerViewModel : ViewModel
    {
        #region Member Variables

        /// <summary>
        /// Backing field for LabelDesignFile; the setter subscribes OnLabelDesignPropertyChanged to
        /// whatever object is assigned here.
        /// </summary>
        private LabelDesignFile _labelDesignFile;

        /// <summary>
        /// Upper bound on the recent-chemicals list that UpdateRecentPipeContentsList writes back
        /// to AppSettings.
        /// </summary>
        private const int _maximumNumberOfRecentContents = 10;

        #region MultiPart Headers Constants

        /// <summary>
        /// Used as both the key and the value of the one header written when a file is saved with
        /// no models. LoadFromDesignFile stops reading designs at the first header that contains
        /// this key.
        /// </summary>
        private const string _isEmptyPipemarkerHeader = "IsEmptyPipemarker";

        #endregion

        #region Model Collection - backed by Header Dictionaries in LabelDesginFile

        /// <summary>
        /// Ordered so that model i corresponds to multi design and header i in LabelDesignFile.
        /// Every add or remove here is paired with the matching call on the design file at the same
        /// index.
        /// </summary>
        private readonly List<ArrowAndPipeInstanceModelBase> _arrowAndPipeInstanceModels =
            new List<ArrowAndPipeInstanceModelBase>();

        #endregion // end of Model Collection


        #region Editor Control Instance
        private readonly EditorControl _editorControl; // Editor control instance
        #endregion

        #region Undo String Holders

        /// <summary>
        /// Text captured by BeginSecondaryOrTertiaryTextChangeForUndo and used as the old value
        /// when EndSecondaryOrTertiaryTextChangeForUndo pushes the history item.
        /// </summary>
        private string _secondaryOrTertiaryTextForUndo;
        /// <summary>
        /// Chooses which text the pending undo refers to: true for SecondaryText, false for
        /// TertiaryText.
        /// </summary>
        private bool _isSecondaryTextForUndo;

        #endregion // end of Undo String Holders

        #region Part Database Holders


        /// <summary>
        /// Pipe marker size catalog, queried once per printer type by GetSupportedPipemarkerSizes.
        /// </summary>
        private readonly UsPipemarkerPrinterPartSizesModel _pipemarkerSizesModel =
            new UsPipemarkerPrinterPartSizesModel();

        /// <summary>
        /// Arrow tape size catalog, queried the same way by GetSupportedArrowTapeSizes.
        /// </summary>
        private readonly ArrowTapePrinterPartSizesModel _arrowTapePrinterPartSizesModel =
         new ArrowTapePrinterPartSizesModel();

        #endregion

        #region Loaded YNumber

        private string _loadedYNumber;

        /// <summary>
        /// Setting this re-applies the active model's part and colors to LabelDesignFile.Instance.
        /// That call reads PartInfo from the model, so an active model must exist when the value is
        /// assigned.
        /// </summary>
        public string LoadedYNumber
        {
            get
            {
                return _loadedYNumber;
            }
            set
            {
                _loadedYNumber = value;
                UpdatedPartRibbonColorBasedOnChemicalModel(ActiveArrowOrPipemarker);
            }
        }

        #endregion

        #region Chemical Data

        #region Standard Chemicals

        /// <summary>
        /// Filled once by InitializePipemarkerData: standard chemicals for the chosen norm come
        /// first, followed by the custom chemicals from AppSettings. AddCustomChemicalCategory
        /// appends to this same list afterwards.
        /// </summary>
        public List<ChemicalCategoriesInfoModel> ChemicalDataList { get; private set; }

        /// <summary>
        /// Each read copies the stored setting with ToList, so callers get a snapshot that later
        /// updates do not change.
        /// </summary>
        public IEnumerable<ChemicalCategoriesInfoModel> RecentChemicalDataList => AppSettings.RecentUsPipemarkerChemicalsList.ToList();

        #endregion

        #endregion

        #region Pipemarker Standard/DataAccess

        /// <summary>
        /// Holds the first color-norm name containing "2007". Only classifications listing a norm
        /// with this name (compared case-insensitively) contribute chemicals.
        /// </summary>
        public string PipemarkerStandardName { get; private set; }

        /// <summary>
        /// Set in the constructor path; InitializePipemarkerData throws before finishing if the
        /// factory does not yield an IPipeMarkerDataAccess.
        /// </summary>
        public IPipeMarkerDataAccess PipemarkerDataAccess { get; private set; }

        #endregion

        #region Active Pipemarker or Arrow Tape

        /// <summary>
        /// Backing field for ActiveArrowOrPipemarker. DeleteActivePipemarker clears it directly, so
        /// that path skips the setter's design-file and color updates.
        /// </summary>
        private ArrowAndPipeInstanceModelBase _activeArrowOrPipemarker;

        #endregion // end of active pipemarker or arrow tape.

        #endregion // end of Member Variables

        #region Non-standard Chemical Data

        /// <summary>
        /// Builds a new list and new instances on every read. The four entries share the same
        /// classification and empty content and differ only in their colors, so
        /// ChemicalCategoryComparer treats each one as distinct.
        /// </summary>
        public IEnumerable<ChemicalCategoriesInfoModel> NonStandardChemicalInfoModels =>
         new List<ChemicalCategoriesInfoModel>
         {
                new ChemicalCategoriesInfoModel
            {
                BackgroundColor = Color.FromArgb(255, 172, 45, 134), // Pipemarkers Raspberry
                ForegroundColor = Color.FromArgb(255, 255, 255, 255),
                Classification = "Pipemarker_CustomContent".Localize(),
                Content = string.Empty,
                IsCustom = true
            },
            new ChemicalCategoriesInfoModel
            {
                BackgroundColor = Color.FromArgb(255, 148, 152, 159), // Pipemarkers Slate Gray
                ForegroundColor = Color.FromArgb(255, 255, 255, 255),
                Classification = "Pipemarker_CustomContent".Localize(),
                Content = string.Empty,
                IsCustom = true
            },
            new ChemicalCategoriesInfoModel
            {
                BackgroundColor = Color.FromArgb(255, 0, 0, 0), // Black
                ForegroundColor = Color.FromArgb(255, 255, 255, 255),
                Classification = "Pipemarker_CustomContent".Localize(),
                Content = string.Empty,
                IsCustom = true
            },
            new ChemicalCategoriesInfoModel
            {
                BackgroundColor = Color.FromArgb(255, 255, 255, 255), // white
                ForegroundColor = Color.FromArgb(255, 0, 0, 0), // Black
                Classification = "Pipemarker_CustomContent".Localize(),
                Content = string.Empty,
                IsCustom = true
            }
         };

        #endregion // end of Non-standard Chemical Data

        #region Events

        /// <summary>
        /// Raised at the end of every Rebuild that has an active model, with that model as the
        /// argument, after its design has been regenerated.
        /// </summary>
        public event EventHandler<ArrowAndPipeInstanceModelBase> ArrowTapeOrPipemarkerRebuiltEvent;

        #endregion // end of Events

        #region Properties

        #region Model Properties

        /// <summary>
        /// Looks a model up by Id and returns null when none matches. SetActivePipemarker instead
        /// requires exactly one match.
        /// </summary>
        public ArrowAndPipeInstanceModelBase this[Guid id] => _arrowAndPipeInstanceModels.FirstOrDefault(m => Equals(m.Id, id));

        public ReadOnlyCollection<ArrowAndPipeInstanceModelBase> ArrowAndPipeInstanceModels => _arrowAndPipeInstanceModels.AsReadOnly();

        public LabelDesignFile LabelDesignFile
        {
            get { return _labelDesignFile; }
            set
            {
                _labelDesignFile = value;
                // The handler is added on each assignment, and Cleanup later removes it from
                // LabelDesignFile.Instance.
                _labelDesignFile.PropertyChanged += OnLabelDesignPropertyChanged;
            }
        }

        /// <summary>
        /// Set to true by Rebuild, by DeleteActivePipemarker and by certain design-file property
        /// changes. Set back to false by SaveToDesignFile and after each design read in
        /// LoadFromDesignFile.
        /// </summary>
        public bool FileSaveNeeded { get; set; }

        /// <summary>
        /// While true, the undo-aware setters below still apply their change and rebuild, but push
        /// no history item.
        /// </summary>
        public bool PauseUndoRedoHistory { get; set; }

        public ArrowAndPipeInstanceModelBase ActiveArrowOrPipemarker
        {
            get { return _activeArrowOrPipemarker; }
            // Assigning the same reference again does nothing. Otherwise the design file is told
            // which entry is now active and which one was active before, and the part and ribbon
            // colors are re-applied.
            private set
            {
                if (ReferenceEquals(_activeArrowOrPipemarker, value))
                    return;

                // IndexOf returns -1 both for a null previous value and for a model no longer in
                // the list. Both cases are passed on as null, meaning there was no previous entry.
                int? oldIndex = _arrowAndPipeInstanceModels.IndexOf(_activeArrowOrPipemarker);
                if (oldIndex == -1)
                    oldIndex = null;

                _activeArrowOrPipemarker = value;
                // The new model must already be in the list (and its design in the file) before it
                // is made active; otherwise IndexOf yields -1 here. The Create methods keep this
                // order.
                LabelDesignFile.SetActiveMultiDesignAndHeader(_arrowAndPipeInstanceModels.IndexOf(ActiveArrowOrPipemarker), oldIndex);
                UpdatedPartRibbonColorBasedOnChemicalModel(ActiveArrowOrPipemarker);
            }
        }

        public ChemicalCategoriesInfoModel ChemicalInfoModel
        {
            // Returns null without an active model. Otherwise it finds the chemical entry that
            // matches the active builder, so the result may also be null when nothing matches.
            get
            {
                if (ActiveArrowOrPipemarker == null) return null;

                if (ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstanceModel)
                    return GetUniqueChemicalCategories().FirstOrDefault(c => c.BackgroundColor == arrowTapeInstanceModel.BuilderModel.TapeColor &&
                                                                             c.ForegroundColor == arrowTapeInstanceModel.BuilderModel.RibbonColor);
                // Pipe markers are matched by an exact string comparison between the chemical
                // Content and FirstLegendLine, which the setter stores upper-cased.
                return ChemicalDataList.FirstOrDefault(c => 
                    c.Content == ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.FirstLegendLine);
            }
            set
            {
                var oldValue = ChemicalInfoModel;
                // Returns early only when there was a previous match equal to the new value. A
                // null old value always goes through the full update.
                if (oldValue != null && oldValue.Equals(value)) return;

                // The history item is built before the builder changes, so it records the current
                // chemical as the old value.
                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new ChemicalInfoChangedHistoryItem(this, oldValue, value));

                if (ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstanceModel)
                {
                    arrowTapeInstanceModel.BuilderModel.TapeColor = value.BackgroundColor;
                    arrowTapeInstanceModel.BuilderModel.RibbonColor = value.ForegroundColor;
                }
                else
                {
                    if (ActiveArrowOrPipemarker is PipeInstanceModel pipeInstanceModel)
                    {
                        pipeInstanceModel.BuilderModel.TapeColor = value.BackgroundColor;
                        pipeInstanceModel.BuilderModel.RibbonColor = value.ForegroundColor;
                        // The legend text is stored upper-cased. A chemical named "water", for
                        // example, becomes "WATER" on the marker.
                        pipeInstanceModel.BuilderModel.FirstLegendLine = value.Content.ToUpper();

                        // Only pipe markers feed the recent-chemicals list; arrow tape color
                        // changes do not.
                        UpdateRecentPipeContentsList(value);
                    }
                }

                // Re-applies the active part and colors to the shared design file.
                // OnPropertyChanged then rebuilds the design with the new colors.
                UpdatedPartRibbonColorBasedOnChemicalModel(ActiveArrowOrPipemarker);
                OnPropertyChanged();
            }
        }

        public PipemarkerSize PipeSize
        {
            // Not stored: each read rebuilds a PipemarkerSize from the active builder and part,
            // and returns null when the active model is not a pipe marker or no catalog size
            // matches.
            get { return GetPipeSizeFromModel(ActiveArrowOrPipemarker as PipeInstanceModel); }
            set
            {
                if (!(ActiveArrowOrPipemarker is PipeInstanceModel pipeInstance)) return;

                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new PipeSizeChangedHistoryItem(this, PipeSize, value));

                SetPipeSizeOnModel(pipeInstance, value);

                OnPropertyChanged();
            }
        }

        public ArrowTapeSize ArrowTapeSize
        {
            // Computed on each read from the active arrow tape, like PipeSize, and null for pipe
            // markers or unmatched widths.
            get { return GetArrowTapeSizeFromModel(ActiveArrowOrPipemarker as ArrowTapeInstanceModel); }
            set
            {
                if (!(ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstance)) return;

                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new ArrowTapeSizeChangedHistoryItem(this, ArrowTapeSize, value));

                SetArrowTapeSizeOnModel(arrowTapeInstance, value);

                OnPropertyChanged();
            }
        }

        public PipeArrowData ArrowData
        {
            // The getter casts the active model to PipeInstanceModel, so it may only be read while
            // a pipe marker is active.
            get
            {
                return new PipeArrowData
                {
                    IncludeLeftArrow = ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.IncludeLeftArrow,
                    IncludeRightArrow = ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.IncludeRightArrow,
                    ArrowDirection = ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.ArrowDirection
                };
            }
            set
            {
                if (!(ActiveArrowOrPipemarker is PipeInstanceModel pipeInstance)) return;
                // PipeArrowData does not override Equals, so the default struct comparison is
                // used: it counts as equal only when both arrow flags and the direction all match.
                if (Equals(ArrowData, value))
                    return;

                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new ArrowChangedHistoryItem(this, ArrowData, value));

                pipeInstance.BuilderModel.IncludeLeftArrow = value.IncludeLeftArrow;
                pipeInstance.BuilderModel.IncludeRightArrow = value.IncludeRightArrow;
                pipeInstance.BuilderModel.ArrowDirection = value.ArrowDirection;

                OnPropertyChanged();
            }
        }

        public string SecondaryText
        {
            // The text setters push no undo item of their own. Callers bracket an edit with
            // BeginSecondaryOrTertiaryTextChangeForUndo and
            // EndSecondaryOrTertiaryTextChangeForUndo, which pushes one item for the whole edit.
            get { return ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.SecondLegendLine; }
            set
            {
                if (!(ActiveArrowOrPipemarker is PipeInstanceModel pipeInstance)) return;
                // Only a changed value triggers OnPropertyChanged, and with it a rebuild of the
                // design.
                if (pipeInstance.BuilderModel.SecondLegendLine != value)
                {
                    pipeInstance.BuilderModel.SecondLegendLine = value;
                    OnPropertyChanged();
                }
            }
        }

        public string TertiaryText
        {
            get { return ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.SupplementalDataLine; }
            set
            {
                if (!(ActiveArrowOrPipemarker is PipeInstanceModel pipeInstance)) return;
                // Compares against SupplementalDataLine, the builder field that TertiaryText maps
                // to, so unchanged text does not cause a rebuild.
                if (pipeInstance.BuilderModel.SupplementalDataLine != value)
                {
                    pipeInstance.BuilderModel.SupplementalDataLine = value;
                    OnPropertyChanged();
                }
            }
        }

        public IEnumerable<string> Images
        {
            get
            {
                // Anything that is not an arrow tape is cast to PipeInstanceModel, so the getter
                // requires an active model.
                if (!(ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstance))
                    return ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.ImagePathCollection;

                return arrowTapeInstance.BuilderModel.ImagePathCollection;

            }
            set
            {
                IList<string> oldValueCollection;
                // The old collection is read from whichever builder is active, so the comparison
                // and the undo item use that model's own paths.
                if (ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstance)
                    oldValueCollection = arrowTapeInstance.BuilderModel.ImagePathCollection;
                else
                    oldValueCollection = ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.ImagePathCollection;

                // If the images are unchanged - we don't want to process anything here.
                if (oldValueCollection.SequenceEqual(value)) return;

                // The undo item receives the builder's current collection object, and the setter
                // then replaces it with a new list instead of editing it in place.
                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new ImagesChangedHistoryItem(this, oldValueCollection, value));

                if (ActiveArrowOrPipemarker is ArrowTapeInstanceModel arrowTapeInstanceModel)
                    arrowTapeInstanceModel.BuilderModel.ImagePathCollection = value.ToList();
                else
                    ((PipeInstanceModel)ActiveArrowOrPipemarker).BuilderModel.ImagePathCollection = value.ToList();

                OnPropertyChanged();
            }
        }

        public int Copies
        {
            // Reads and writes NumberOfCopies on the active model, which SaveToDesignFile then
            // writes to the NumberOfCopies header.
            get { return ActiveArrowOrPipemarker.NumberOfCopies; }
            set
            {
                // Setting the same count returns before any undo item or rebuild.
                if (ActiveArrowOrPipemarker.NumberOfCopies == value) return;

                if (!PauseUndoRedoHistory)
                    _editorControl.EditorSurfaceInstance.PushUndoItem(new CopiesChangedHistoryItem(this, ActiveArrowOrPipemarker.NumberOfCopies, value));

                ActiveArrowOrPipemarker.NumberOfCopies = value;

                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Exposes the surface that every undo item in this class is pushed to; it is null only if
        /// no editor control exists.
        /// </summary>
        public EditorSurface EditorSurface => _editorControl?.EditorSurfaceInstance;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the editor control with label auto-size resizing turned off, then loads the
        /// chemical data. The constructor throws if the pipemarker settings cannot be read.
        /// </summary>
        public UsPipemarkerViewModel()
        {
            _editorControl = new EditorControl
            {
                EditorSurfaceInstance = {AllowResizeLabelOnAutoSize = false},
                DrawMode = default(DrawMode)
            };
            InitializePipemarkerData();
        }

        #endregion // end of Constructor

        #region Public Methods

        public void Cleanup()
        {
            // Detaches from LabelDesignFile.Instance and turns off the editor's message
            // subscriptions. Call it once the view model is no longer used.
            LabelDesignFile.Instance.PropertyChanged -= OnLabelDesignPropertyChanged;

            _editorControl.HandleMessageSubscriptions(false);
        }

        /// <summary>
        /// With a printer, returns the sizes for its driver's printer type. Without one, returns
        /// the sizes of every printer type, appended one set per type with no de-duplication.
        /// </summary>
        public IEnumerable<PipemarkerSize> GetSupportedPipemarkerSizes(PrinterInformation printer)
        {
            List<PipemarkerSize> supportedSizes;

            if (printer == null)
            {
                supportedSizes = new List<PipemarkerSize>();

                foreach (var type in Common.GetPartsDb().PrinterTypes)
                {
                    supportedSizes.AddRange(_pipemarkerSizesModel.GetPrinterSizes(type.Id));
                }
            }
            else
            {
                // The printer type is looked up by the printer's driver name, and its Id selects
                // the sizes.
                var printerType = Common.GetPartsDb().GetPrinterTypeInfoByName(printer.DriverName);
                supportedSizes = _pipemarkerSizesModel.GetPrinterSizes(printerType.Id).ToList();
            }

            // Each returned size is changed in place: its unsupported related parts are removed
            // and its tape colors are loaded before it is handed out.
            supportedSizes.ForEach(p =>
            {
                RemoveUnsupportedRelatedParts(p);
                p.LoadTapeColors();
            });

            return supportedSizes;
        }
        /// <summary>
        /// Arrow tape counterpart of GetSupportedPipemarkerSizes, using the same printer-type
        /// selection and the same per-size clean-up.
        /// </summary>
        public IEnumerable<ArrowTapeSize> GetSupportedArrowTapeSizes(PrinterInformation printer)
        {
            List<ArrowTapeSize> supportedSizes;
            if(printer == null)
            {
                supportedSizes = new List<ArrowTapeSize>();

                foreach (var type in Common.GetPartsDb().PrinterTypes)
                {
                    supportedSizes.AddRange(_arrowTapePrinterPartSizesModel.GetPrinterSizes(type.Id));
                }
            }
            else
            {
                var printerType = Common.GetPartsDb().GetPrinterTypeInfoByName(printer.DriverName);
                supportedSizes = _arrowTapePrinterPartSizesModel.GetPrinterSizes(printerType.Id).ToList();
            }
            supportedSizes.ForEach(p =>
            {
                RemoveUnsupportedRelatedParts(p);
                p.LoadTapeColors();
            });

            return supportedSizes;
        }

        /// <summary>
        /// Merges the standard/custom list with the four non-standard entries, keeps one entry per
        /// classification and color pair, and returns copies with blank Content. Two standard
        /// chemicals in one classification that share both colors therefore collapse to a single
        /// category.
        /// </summary>
        public IEnumerable<ChemicalCategoriesInfoModel> GetUniqueChemicalCategories() => ChemicalDataList.Union(NonStandardChemicalInfoModels)
            .Distinct(new ChemicalCategoryComparer()).Select(c => new ChemicalCategoriesInfoModel(c) { Content = string.Empty });

        private void RemoveUnsupportedRelatedParts(LabelPartInfo labelPart)
        {
            // Related parts with "584" in their name are not offered on the US pipemarker app.
            var removeRelatedParts = new List<RelatedPart>();
            // Matches are gathered in a separate list first, so RelatedParts is not changed while
            // this foreach walks it.
            foreach (RelatedPart rp in labelPart.RelatedParts)
            {
                if (rp.PartName.Contains("584"))
                {
                    removeRelatedParts.Add(rp);
                }
            }
            foreach (RelatedPart rp in removeRelatedParts)
            {
                labelPart.RelatedParts.Remove(rp);
            }
        }

        public void SetActivePipemarker(Guid arrowTapeOrPipemarkerId)
        {
            // Switching markers discards undo history, so undo never reaches across markers.
            _editorControl.EditorSurfaceInstance.ClearUndoHistory();

            // Single throws unless exactly one model has this Id.
            ActiveArrowOrPipemarker = _arrowAndPipeInstanceModels.Single(p => p.Id == arrowTapeOrPipemarkerId);
        }

        /// <summary>
        /// Removes the active model and its design entry at the same index, leaves no active model,
        /// clears undo history and marks the file as needing a save. It does nothing when no model
        /// is active.
        /// </summary>
        public void DeleteActivePipemarker()
        {
            if (ActiveArrowOrPipemarker == null)
                return;

            var index = _arrowAndPipeInstanceModels.IndexOf(ActiveArrowOrPipemarker);

            _arrowAndPipeInstanceModels.Remove(ActiveArrowOrPipemarker);
            // The index is taken before the Remove call, since afterwards the model is no longer
            // in the list.
            LabelDesignFile.DeleteMultiDesignAndHeader(index);

            _activeArrowOrPipemarker = null;
            _editorControl.EditorSurfaceInstance.ClearUndoHistory();

            FileSaveNeeded = true;
        }

        /// <summary>
        /// Rewrites all design-file entries from the model list, in list order, then sets the
        /// active entry and the file name. It does nothing when no design file is assigned.
        /// </summary>
        public void SaveToDesignFile(string absoluteFilePath, double pipemarkerFileThumbnailWidthInInches)
        {
            if (LabelDesignFile == null) return;

            // Existing entries are dropped first, so the file ends up with exactly one entry per
            // model, or only the placeholder.
            LabelDesignFile.ClearMultiDesignsAndHeaders();

            for (var i = 0; i < _arrowAndPipeInstanceModels.Count; i++)
            {
                var instance = _arrowAndPipeInstanceModels[i];

                if (i == 0)
                {
                    // Only the first design carries the file thumbnail. The old stream is disposed
                    // before it is replaced.
                    instance.Design.ThumbnailView?.Dispose();
                    instance.Design.ThumbnailView = GetPipemarkerFileThumbnail(pipemarkerFileThumbnailWidthInInches);
                }

                // The header kind is chosen from the model type. PipemarkerOrArrowTape in that
                // header is what LoadFromDesignFile later uses to decide which model to rebuild.
                var headerData = instance is ArrowTapeInstanceModel model
                                     ? ArrowTapeInstanceModelToHeaderData(model)
                                     : PipeInstanceModelToHeaderData((PipeInstanceModel)instance);
                LabelDesignFile.AddMultiDesignAndHeader(instance.Design, headerData);
            }

            // An empty file still gets one design, built from a fixed catalog part with its height
            // overridden, plus a header flagged with _isEmptyPipemarkerHeader so loading skips it.
            if (!_arrowAndPipeInstanceModels.Any())
            {
                var labelPart = Common.GetPartsDb().GetLabelPartByYNumber("4136842", true).Clone();
                labelPart.Height = 120000;

                var design = UdfObjectCreationHelper.CreateNewDesign(labelPart, string.Empty);
                design.ThumbnailView = GetPipemarkerFileThumbnail(pipemarkerFileThumbnailWidthInInches);

                var headerData = new Dictionary<string, string>
                {
                    {"PartInfo", labelPart.GetBasicDataXmlString()},
                    {_isEmptyPipemarkerHeader, _isEmptyPipemarkerHeader}
                };

                LabelDesignFile.AddMultiDesignAndHeader(design, headerData);
            }

            var activeInstanceIndex = _arrowAndPipeInstanceModels.IndexOf(_activeArrowOrPipemarker);
            // When no model is active (index -1), entry 0 is marked active instead.
            LabelDesignFile.SetActiveMultiDesignAndHeader(activeInstanceIndex == -1 ? 0 : activeInstanceIndex);

            LabelDesignFile.FileName = absoluteFilePath;

            FileSaveNeeded = false;
        }

        /// <summary>
        /// Appends one model per stored design in file order, stopping at the empty-file marker.
        /// Each model is made active and rebuilt, so the last one read stays active.
        /// </summary>
        public void LoadFromDesignFile()
        {
            if (LabelDesignFile == null) return;

            // Undo history is cleared so nothing refers to models from before the load.
            _editorControl.EditorSurfaceInstance.ClearUndoHistory();

            for (var i = 0; i < LabelDesignFile.MultiPartFileInfo.NumberOfDesigns; i++)
            {
                // If IsEmptyPipemarker -> the user saved an empty pipemarker file, there is nothing to load.
                // In these cases Headers doesn't have a PipemarkerOrArrowTape header.
                if (LabelDesignFile.MultiPartFileInfo.Headers[i].ContainsKey(_isEmptyPipemarkerHeader))
                    break;

                ArrowAndPipeInstanceModelBase newInstance;
                // Check to see if the current file is a pipemarker, or Arrow Tape.  
                //      If PipemarkerOrArrowTape header is not present - then always create Pipemarker by default
                if (!LabelDesignFile.MultiPartFileInfo.Headers[i].ContainsKey("PipemarkerOrArrowTape") || LabelDesignFile.MultiPartFileInfo.Headers[i]["PipemarkerOrArrowTape"] == "Pipemarker")
                {
                    // Is Pipemarker
                    newInstance = HeaderDataToPipeInstanceModel(LabelDesignFile.MultiPartFileInfo.Headers[i]);
                }
                else
                {
                    //Is Arrow Tape
                    newInstance = HeaderDataToArrowTapeInstanceModel(LabelDesignFile.MultiPartFileInfo.Headers[i]);
                }
               
                
                // The model takes over the file's design object. Turning off empty label contents
                // before the rebuild lets the builder's entities define the contents.
                newInstance.Design = LabelDesignFile.MultiPartDesigns[i];
                newInstance.Design.FirstSide.GenerateEmptyLabelContents = false;
                _arrowAndPipeInstanceModels.Add(newInstance);
                // The model is added before it is made active so the setter finds its index.
                ActiveArrowOrPipemarker = newInstance;

                Rebuild();

                // Re-applied after Rebuild so the first label content's length follows the part
                // height that was read.
                newInstance.Design.FirstSide.LabelContents[0].OverrideLabelLength = newInstance.PartInfo.Height;

                // Rebuild has just set the flag to true; a freshly loaded file is reset to not
                // needing a save.
                FileSaveNeeded = false;
            }
        }

        /// <summary>
        /// Renders the model with the given Id through the shared editor control, so whatever the
        /// editor displayed before is replaced. Throws ArgumentException for an unknown Id.
        /// </summary>
        public Stream GetArrowTapeOrPipemarkerThumbnail(Guid tapeOrPipemarkerId)
        {
            var tapeOrPipemarkerModel =
                _arrowAndPipeInstanceModels.FirstOrDefault(i => Equals(i.Id, tapeOrPipemarkerId));
            if (tapeOrPipemarkerModel == null)
                throw new ArgumentException("No arrow tape or pipemarker model exists for the specified ID.", nameof(tapeOrPipemarkerId));

            _editorControl.DisplayLabel(tapeOrPipemarkerModel.Design, tapeOrPipemarkerModel.PartInfo);
            _editorControl.EditorSurfaceInstance.ShowLabelInSingleView(0);

            double width, height;
            bool landscape;
            // Arrow tapes render upright at their own width and height. Pipe markers swap the two
            // and render in landscape.
            if (tapeOrPipemarkerModel is ArrowTapeInstanceModel)
            {
                height = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Height * 96;
                width = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Width * 96;

                landscape = false;
            }
            else
            {
                // Both values are the first side's dimensions multiplied by 96. A side 8 tall and
                // 2 wide gives a 768 by 192 landscape thumbnail.
                width = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Height * 96;
                height = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Width * 96;
                landscape = true;
            }

            return new MemoryStream(_editorControl.EditorSurfaceInstance.MakeThumbnail(width, height, landscape, true));
        }

        /// <summary>
        /// Adds a pipe marker for the given chemical and size, registers it in the design file,
        /// makes it active, records the chemical as recent, and builds it.
        /// </summary>
        public PipeInstanceModel CreateNewPipemarker(ChemicalCategoriesInfoModel chemicalModel, PipemarkerSize pipeSize)
        {
            _editorControl.EditorSurfaceInstance.ClearUndoHistory();

            var builderModel = new PipemarkerBuilderUsStandard
            {
                FirstLegendLine = chemicalModel.Content.ToUpper(),
                TapeColor = chemicalModel.BackgroundColor,
                RibbonColor = chemicalModel.ForegroundColor,
                ImagePathCollection = new List<string>(),
                PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames()
                // Do not set the width/height/etc. here - we will do it via the Pipe Size assignment below.
            };

            // The size passed in is modified: its DefaultYNumber becomes the Y number of the first
            // related part whose color equals the tape color, or null when none matches.
            pipeSize.DefaultYNumber = pipeSize.RelatedParts.FirstOrDefault(
                (p) => ((AbstractColor)p.Color)?.Color == builderModel.TapeColor)?.YNumber;

            var instance = new PipeInstanceModel
            {
                BuilderModel = builderModel,
                Design = null,
                PartInfo = pipeSize,
                NumberOfCopies = 1
            };
            // The model joins the list before the size is applied and before its design entry is
            // added, keeping list and file indices aligned.
            _arrowAndPipeInstanceModels.Add(instance);

            // Sizing runs before the design is created, so CreateNewDesign receives the cloned and
            // resized part rather than the caller's size object.
            SetPipeSizeOnModel(instance, pipeSize);

            instance.Design = UdfObjectCreationHelper.CreateNewDesign(instance.PartInfo, string.Empty);
            instance.Design.FirstSide.GenerateEmptyLabelContents = false;

            var headerData = PipeInstanceModelToHeaderData(instance);
            // The header is written right away, so the file holds a matching entry even before the
            // next save.
            LabelDesignFile.AddMultiDesignAndHeader(instance.Design, headerData);

            // Made active only after the list and file both contain the new entry, so the setter
            // can resolve its index.
            ActiveArrowOrPipemarker = instance;

            UpdateRecentPipeContentsList(chemicalModel);

            Rebuild();

            return instance;
        }

        /// <summary>
        /// Arrow tape counterpart of CreateNewPipemarker. It uses the same
        /// add-then-size-then-register-then-activate order but does not touch the recent list or
        /// set a copy count.
        /// </summary>
        public ArrowTapeInstanceModel CreateNewArrowTape(ChemicalCategoriesInfoModel chemicalModel, ArrowTapeSize tapeSize)
        {
            _editorControl.EditorSurfaceInstance.ClearUndoHistory();

            // A new tape starts with one image path, "ImagesControl_Arrow.png", and has no legend
            // text.
            var builderModel = new SymbolArrowmarkerBuilderUsStandard
            {
                TapeColor = chemicalModel.BackgroundColor,
                RibbonColor = chemicalModel.ForegroundColor,
                ImagePathCollection = new List<string>(){"ImagesControl_Arrow.png"},
                SymbolArrowmarkerNamingConvention = SymbolArrowmarkerEntitiesNames.DeserializeSymbolArrowmarkerEntitiesNames()
                
                // Do not set the width/height/etc. here - we will do it via the Pipe Size assignment below.
            };

            var instance = new ArrowTapeInstanceModel
            {
                BuilderModel = builderModel,
                Design = null,
                PartInfo = tapeSize,
            };
            _arrowAndPipeInstanceModels.Add(instance);

            SetArrowTapeSizeOnModel(instance, tapeSize);

            instance.Design = UdfObjectCreationHelper.CreateNewDesign(instance.PartInfo, string.Empty);
            instance.Design.FirstSide.GenerateEmptyLabelContents = false;

            var headerData = ArrowTapeInstanceModelToHeaderData(instance);
            LabelDesignFile.AddMultiDesignAndHeader(instance.Design, headerData);

            ActiveArrowOrPipemarker = instance;

            Rebuild();

            return instance;
        }

        /// <summary>
        /// Upper-cases the chemical's Content on the object passed in, then adds it to both
        /// ChemicalDataList and the saved custom list, unless ChemicalDataList already holds an
        /// equal entry.
        /// </summary>
        public void AddCustomChemicalCategory(ChemicalCategoriesInfoModel chemicalModel)
        {
            chemicalModel.Content = chemicalModel.Content.ToUpper();

            // Only add items if they don't already exist in the list(s).

            if (ChemicalDataList.Any(c => c.Equals(chemicalModel))) return;

            // A new list is built and assigned back to the setting, instead of editing the stored
            // list in place.
            var savedList = new List<ChemicalCategoriesInfoModel>(AppSettings.CustomUsPipemarkerChemicalsList);
            savedList.Add(chemicalModel);

            ChemicalDataList.Add(chemicalModel);
            AppSettings.CustomUsPipemarkerChemicalsList = savedList;
        }

        /// <summary>
        /// Call before an edit of the second or third text line. It records which line is being
        /// edited and its current text.
        /// </summary>
        public void BeginSecondaryOrTertiaryTextChangeForUndo(bool isSecondary)
        {
            _isSecondaryTextForUndo = isSecondary;
            _secondaryOrTertiaryTextForUndo = isSecondary ? SecondaryText : TertiaryText;
        }

        /// <summary>
        /// Call after the edit. It pushes one history item from the captured text to the current
        /// text, regardless of PauseUndoRedoHistory.
        /// </summary>
        public void EndSecondaryOrTertiaryTextChangeForUndo()
        {
            if (_isSecondaryTextForUndo)
                _editorControl.EditorSurfaceInstance.PushUndoItem(new SecondaryTextChangedHistoryItem(this, _secondaryOrTertiaryTextForUndo, SecondaryText));
            else
                _editorControl.EditorSurfaceInstance.PushUndoItem(new TertiaryTextChangedHistoryItem(this, _secondaryOrTertiaryTextForUndo, TertiaryText));
        }

        #endregion // end of Public Methods

        #region Private Methods

        /// <summary>
        /// Loads the US pipemarker settings from the embedded resource, chooses the norm, and
        /// builds ChemicalDataList with localized category and content names followed by the saved
        /// custom chemicals.
        /// </summary>
        private void InitializePipemarkerData()
        {
            // The resource name is the assembly name followed by ".Data.UsPipemarkerSettings.xml".
            using (var assemblyStream = typeof(UsPipemarkerViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(Common.AssemblyName + ".Data.UsPipemarkerSettings.xml"))
            {
                if (PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.US, assemblyStream, out _) is IPipeMarkerDataAccess dataAccess)
                {
                    PipemarkerDataAccess = dataAccess;
                }
            }

            // Without data access no chemical list can be built, so construction stops here.
            if (PipemarkerDataAccess == null)
                throw new NullReferenceException("Pipemarker data access is null.");

            // Currently, only the 2007 standard is handled.
            PipemarkerStandardName = PipemarkerDataAccess.ColorNormStandard.ColorNormNames.First(name => name.Contains("2007"));

            // Names are localized for the culture of the selected app language, using the
            // Chemicals resources.
            var currentCulture = CultureInfo.GetCultureInfo(AppSettings.SelectedLanguage.CultureCode);
            var resourceManager = Chemicals.ResourceManager;

            var data = new List<ChemicalCategoriesInfoModel>(400);

            // Classifications that do not list the chosen norm are skipped entirely.
            foreach (var classification in PipemarkerDataAccess.ColorNormStandard.Classifications)
            {
                if (classification.ColorNorms.Any(norm => norm.Name.Equals(PipemarkerStandardName, StringComparison.OrdinalIgnoreCase)))
                {
                    var contents = classification.PipeContents;
                    // The category and content strings are overwritten in place inside the data
                    // access objects, so later readers of PipemarkerDataAccess see localized text.
                    classification.ContentsCategory = LocalizeResourcesHelper.Localize(classification.ContentsCategory, resourceManager, currentCulture);

                    for (var i = 0; i < contents.Count; ++i)
                    {
                        contents[i] = LocalizeResourcesHelper.Localize(contents[i], resourceManager, currentCulture);

                        // Every chemical in a classification takes the tape and ribbon colors of
                        // that classification's first color norm.
                        data.Add(new ChemicalCategoriesInfoModel
                        {
                            Content = contents[i],
                            Classification = classification.ContentsCategory,
                            BackgroundColor = classification.ColorNorms.First().ColorScheme.TapeColor,
                            ForegroundColor = classification.ColorNorms.First().ColorScheme.RibbonColor,
                            IsCustom = false
                        });
                    }
                }
            }

            // Add any custom data at the end.
            data.AddRange(AppSettings.CustomUsPipemarkerChemicalsList);

            // Assigned only after the list is complete, so the property never exposes a partly
            // built list.
            ChemicalDataList = data;
        }

        /// <summary>
        /// Renders the file thumbnail from the first model, or from a fixed placeholder part when
        /// there are none. It is scaled so the rendered width comes to the requested width times
        /// 96.
        /// </summary>
        private MemoryStream GetPipemarkerFileThumbnail(double thumbnailWidthInInches)
        {
            LabelPartInfo labelPartInfo;
            Design design;
            if (_arrowAndPipeInstanceModels.Any())
            {
                labelPartInfo = _arrowAndPipeInstanceModels.First().PartInfo;
                design = _arrowAndPipeInstanceModels.First().Design;
            }
            else
            {
                // Same placeholder part and height as the empty-file design written by
                // SaveToDesignFile.
                labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber("4136842", true).Clone();
                labelPartInfo.Height = 120000;

                design = UdfObjectCreationHelper.CreateNewDesign(labelPartInfo, string.Empty);
            }

            _editorControl.DisplayLabel(design, labelPartInfo);
            _editorControl.EditorSurfaceInstance.ShowLabelInSingleView(0);

            var partHeightInInches = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Height;
            // The scale compares the requested width with the side height, because pipe markers
            // are drawn landscape. A requested width of 2 on a side 8 tall gives a factor of 0.25
            // and a width of 8 × 96 × 0.25 = 192.
            var scaleFactor = thumbnailWidthInInches / partHeightInInches;

            double width, height;
            bool landscape = true;

            width = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Height * 96 * scaleFactor;
            height = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Width * 96 * scaleFactor;

            // Only the first model's type matters here.
            if (_arrowAndPipeInstanceModels.FirstOrDefault() is ArrowTapeInstanceModel) // Set landscape for arrow tape, leave it default to true for pipemarker.
            {
                // Arrow tapes are drawn upright at three times that scale, using the side's own
                // width and height.
                scaleFactor *= 3.0;
                landscape = false;
                width = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Width * 96 * scaleFactor;
                height = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.Height * 96 * scaleFactor;
            }

            return new MemoryStream(_editorControl.EditorSurfaceInstance.MakeThumbnail(width, height, landscape, true));
        }

        /// <summary>
        /// Turns a pipe marker into header strings that HeaderDataToPipeInstanceModel reads back.
        /// Numbers use the invariant culture and the kind key is "Pipemarker".
        /// </summary>
        private static Dictionary<string, string> PipeInstanceModelToHeaderData(PipeInstanceModel instanceModel)
        {
            var appCulture = CultureInfo.GetCultureInfo(AppSettings.SelectedLanguage.CultureCode);
            var chemicalsResourceManager = Chemicals.ResourceManager;

            // The legend text is de-localized on save and localized again on load, both with the
            // Chemicals resources and the selected culture. Booleans are written as "true"/"false"
            // or "True"/"False", matching the parsers used on load. Image paths are joined with
            // commas.
            return new Dictionary<string, string>
                   {
                       {"PipemarkerOrArrowTape", "Pipemarker"},
                       {"PartInfo", instanceModel.PartInfo.GetBasicDataXmlString()},
                       {
                           "FirstLegendLine",
                           LocalizeResourcesHelper.DeLocalize(instanceModel.BuilderModel.FirstLegendLine, chemicalsResourceManager, appCulture)
                       },
                       {"SecondLegendLine", instanceModel.BuilderModel.SecondLegendLine},
                       {
                           "IncludeSecondLegendLine",
                           (!String.IsNullOrWhiteSpace(instanceModel.BuilderModel.SecondLegendLine)).ToString(CultureInfo.InvariantCulture)
                       },
                       {"SupplementalDataLine", instanceModel.BuilderModel.SupplementalDataLine},
                       {
                           "IncludeSupplementalDataLine",
                           (!String.IsNullOrWhiteSpace(instanceModel.BuilderModel.SupplementalDataLine)).ToString(CultureInfo.InvariantCulture)
                       },
                       {"HasLeftStart", instanceModel.BuilderModel.IncludeLeftArrow.ToString().ToLowerInvariant()},
                       {"HasLeftEnd", instanceModel.BuilderModel.IncludeRightArrow.ToString().ToLowerInvariant()},
                       {"ArrowsDirection", instanceModel.BuilderModel.ArrowDirection.ToString().ToLowerInvariant()},
                       {"TapeColor", instanceModel.BuilderModel.TapeColor.ToString()},
                       {"RibbonColor", instanceModel.BuilderModel.RibbonColor.ToString()},
                       {"PipemarkerWidth", instanceModel.BuilderModel.PipemarkerWidth.ToString(CultureInfo.InvariantCulture)},
                       {"PipemarkerLength", instanceModel.BuilderModel.PipemarkerLength.ToString(CultureInfo.InvariantCulture)},
                       {"ImagePathCollection", string.Join(",", instanceModel.BuilderModel.ImagePathCollection)},
                       {"TextHeight", instanceModel.BuilderModel.TextHeight.ToString(CultureInfo.InvariantCulture)},
                       {"PipemarkerHeight", instanceModel.BuilderModel.PipemarkerHeight.ToString(CultureInfo.InvariantCulture)},
                       {"LeftImageMargin", instanceModel.BuilderModel.LeftImageMargin.ToString(CultureInfo.InvariantCulture)},
                       {"ImageHeight", instanceModel.BuilderModel.ImageHeight.ToString(CultureInfo.InvariantCulture)},
                       {"NumberOfCopies", instanceModel.NumberOfCopies.ToString(CultureInfo.InvariantCulture)},
                       {"AppType", AppDefaults.AppType.UsPipemarker.ToString()}
                   };
        }

        /// <summary>
        /// Writes arrow tape headers under SymbolArrowmarker keys taken from the Pipemarker-named
        /// builder properties. It stores no legend lines or arrow settings, and the kind key is
        /// "ArrowTape".
        /// </summary>
        private static Dictionary<string, string> ArrowTapeInstanceModelToHeaderData(ArrowTapeInstanceModel instanceModel)
        {
            return new Dictionary<string, string>
                   {
                       {"PipemarkerOrArrowTape", "ArrowTape"},
                       {"PartInfo", instanceModel.PartInfo.GetBasicDataXmlString()},
                       {"TapeColor", instanceModel.BuilderModel.TapeColor.ToString()},
                       {"RibbonColor", instanceModel.BuilderModel.RibbonColor.ToString()},
                       {"SymbolArrowmarkerWidth", instanceModel.BuilderModel.PipemarkerWidth.ToString(NumberFormatInfo.InvariantInfo)},
                       {"SymbolArrowmarkerHeight", instanceModel.BuilderModel.PipemarkerHeight.ToString(NumberFormatInfo.InvariantInfo)},
                       {"SymbolArrowmarkerLength", instanceModel.BuilderModel.PipemarkerLength.ToString(NumberFormatInfo.InvariantInfo)},
                       {"ImageHeight", instanceModel.BuilderModel.ImageHeight.ToString(NumberFormatInfo.InvariantInfo)},
                       {"LeftImageMargin", instanceModel.BuilderModel.LeftImageMargin.ToString(CultureInfo.InvariantCulture)},
                       {"ImagePathCollection", string.Join(",", instanceModel.BuilderModel.ImagePathCollection.ToArray()) },
                       {"TextHeight", instanceModel.BuilderModel.TextHeight.ToString(NumberFormatInfo.InvariantInfo)},
                       {"NumberOfCopies", instanceModel.NumberOfCopies.ToString(NumberFormatInfo.InvariantInfo)},
                       {"AppType", AppDefaults.AppType.UsPipemarker.ToString()}
                   };
        }

        /// <summary>
        /// Rebuilds a pipe marker from a header. PartInfo is required, since indexing a missing key
        /// throws; every other key is optional and leaves the builder default in place when absent.
        /// </summary>
        private PipeInstanceModel HeaderDataToPipeInstanceModel(IReadOnlyDictionary<string, string> header)
        {
            var appCulture = CultureInfo.GetCultureInfo(AppSettings.SelectedLanguage.CultureCode);
            var chemicalsResourceManager = Chemicals.ResourceManager;

            var instanceModel = new PipeInstanceModel
            {
                BuilderModel = new PipemarkerBuilderUsStandard(),
                PartInfo = LabelPartInfo.CreateFromBasicData(header["PartInfo"])
            };

            // The part info read from the Label Design files don't have colors
            // attached or read from part db correctly.
            instanceModel.PartInfo.LoadTapeColors();

            // Each optional value is assigned only when its key is present, so headers with fewer
            // keys still load.
            if (header.ContainsKey("NumberOfCopies"))
                instanceModel.NumberOfCopies = Int32.Parse(header["NumberOfCopies"]);

            // FirstLegendLine
            if (header.ContainsKey("FirstLegendLine"))
                instanceModel.BuilderModel.FirstLegendLine = LocalizeResourcesHelper.Localize(header["FirstLegendLine"], chemicalsResourceManager, appCulture);

            // SecondLegendLine
            if (header.ContainsKey("IncludeSecondLegendLine") && Boolean.Parse(header["IncludeSecondLegendLine"])
                && header.ContainsKey("SecondLegendLine"))
                instanceModel.BuilderModel.SecondLegendLine = header["SecondLegendLine"];

            // SupplementalDataLine
            if (header.ContainsKey("IncludeSupplementalDataLine") && Boolean.Parse(header["IncludeSupplementalDataLine"])
                && header.ContainsKey("SupplementalDataLine"))
                instanceModel.BuilderModel.SupplementalDataLine = header["SupplementalDataLine"];

            // Arrows Direction
            if (header.ContainsKey("ArrowsDirection"))
            {
                // Only the lower-case words written on save are recognised. Any other value leaves
                // the builder's default direction.
                if (header["ArrowsDirection"] == "left")
                    instanceModel.BuilderModel.ArrowDirection = ArrowDirection.Left;
                else if (header["ArrowsDirection"] == "right")
                    instanceModel.BuilderModel.ArrowDirection = ArrowDirection.Right;
                else if (header["ArrowsDirection"] == "both")
                    instanceModel.BuilderModel.ArrowDirection = ArrowDirection.Both;
            }

            // HasLeftStart
            if (header.ContainsKey("HasLeftStart"))
                instanceModel.BuilderModel.IncludeLeftArrow = XmlConvert.ToBoolean(header["HasLeftStart"]);

            // HasLeftEnd
            if (header.ContainsKey("HasLeftEnd"))
                instanceModel.BuilderModel.IncludeRightArrow = XmlConvert.ToBoolean(header["HasLeftEnd"]);

            // Colors come back through the ParseColorFromString extension, which reads the
            // Color.ToString text written on save.
            if (header.ContainsKey("TapeColor"))
                instanceModel.BuilderModel.TapeColor = header["TapeColor"].ParseColorFromString();

            if (header.ContainsKey("RibbonColor"))
                instanceModel.BuilderModel.RibbonColor = header["RibbonColor"].ParseColorFromString();

            // Lengths and sizes use the invariant culture, matching how they were written.
            if (header.ContainsKey("PipemarkerWidth"))
                instanceModel.BuilderModel.PipemarkerWidth = Double.Parse(header["PipemarkerWidth"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("PipemarkerLength"))
                instanceModel.BuilderModel.PipemarkerLength = Double.Parse(header["PipemarkerLength"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("TextHeight"))
                instanceModel.BuilderModel.TextHeight = Double.Parse(header["TextHeight"], CultureInfo.InvariantCulture);

            // This property is read after PipemarkerLength so that the minimum-length copy below
            // uses the loaded length.
            if (header.ContainsKey("PipemarkerHeight"))
                instanceModel.BuilderModel.PipemarkerHeight = Double.Parse(header["PipemarkerHeight"], CultureInfo.InvariantCulture);

            // This is needed here because we never build the pipemarker/arrowtape prior to this
            instanceModel.BuilderModel.PipemarkerMinimumLength = instanceModel.BuilderModel.PipemarkerLength;

            if (header.ContainsKey("LeftImageMargin"))
                instanceModel.BuilderModel.LeftImageMargin = Double.Parse(header["LeftImageMargin"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("ImageHeight"))
                instanceModel.BuilderModel.ImageHeight = Double.Parse(header["ImageHeight"], CultureInfo.InvariantCulture);

            // Paths are split on commas with empty entries dropped, so an empty stored list comes
            // back empty, not as one blank path.
            if(header.ContainsKey("ImagePathCollection"))
            {
                instanceModel.BuilderModel.ImagePathCollection = header["ImagePathCollection"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The naming convention is not stored in the header, so it is deserialized again here.
            instanceModel.BuilderModel.PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames();

            return instanceModel;
        }

        /// <summary>
        /// Arrow tape counterpart that reads the SymbolArrowmarker keys back into the
        /// Pipemarker-named builder properties. Only PartInfo is required.
        /// </summary>
        private ArrowTapeInstanceModel HeaderDataToArrowTapeInstanceModel(IReadOnlyDictionary<string, string> header)
        {
            var instanceModel = new ArrowTapeInstanceModel
            {
                BuilderModel = new SymbolArrowmarkerBuilderUsStandard(),
                PartInfo = LabelPartInfo.CreateFromBasicData(header["PartInfo"])
            };

            // The part info read from the Label Design files don't have colors
            // attached or read from part db correctly.
            instanceModel.PartInfo.LoadTapeColors();

            if (header.ContainsKey("TapeColor"))
                instanceModel.BuilderModel.TapeColor = header["TapeColor"].ParseColorFromString();

            if (header.ContainsKey("RibbonColor"))
                instanceModel.BuilderModel.RibbonColor = header["RibbonColor"].ParseColorFromString();

            // Width, height and length use NumberFormatInfo.InvariantInfo, mirroring
            // ArrowTapeInstanceModelToHeaderData.
            if (header.ContainsKey("SymbolArrowmarkerWidth"))
                instanceModel.BuilderModel.PipemarkerWidth = Double.Parse(header["SymbolArrowmarkerWidth"], NumberFormatInfo.InvariantInfo);

            if (header.ContainsKey("SymbolArrowmarkerHeight"))
                instanceModel.BuilderModel.PipemarkerHeight = Double.Parse(header["SymbolArrowmarkerHeight"], NumberFormatInfo.InvariantInfo);

            if (header.ContainsKey("SymbolArrowmarkerLength"))
                instanceModel.BuilderModel.PipemarkerLength = Double.Parse(header["SymbolArrowmarkerLength"], NumberFormatInfo.InvariantInfo);

            if (header.ContainsKey("ImageHeight"))
                instanceModel.BuilderModel.ImageHeight = Double.Parse(header["ImageHeight"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("LeftImageMargin"))
                instanceModel.BuilderModel.LeftImageMargin = Double.Parse(header["LeftImageMargin"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("ImagePathCollection"))
            {
                instanceModel.BuilderModel.ImagePathCollection = header["ImagePathCollection"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (header.ContainsKey("TextHeight"))
                instanceModel.BuilderModel.TextHeight = Double.Parse(header["TextHeight"], CultureInfo.InvariantCulture);

            if (header.ContainsKey("NumberOfCopies"))
                instanceModel.NumberOfCopies = Int32.Parse(header["NumberOfCopies"]);

            instanceModel.BuilderModel.SymbolArrowmarkerNamingConvention = SymbolArrowmarkerEntitiesNames.DeserializeSymbolArrowmarkerEntitiesNames();

            return instanceModel;
        }
        /// <summary>
        /// Copies the size's dimensions into the builder, replaces the part with a clone of the
        /// size, re-applies colors, and then sets the part and zone height to the marker length. A
        /// null model or size leaves everything unchanged.
        /// </summary>
        private void SetPipeSizeOnModel(PipeInstanceModel pipeInstance, PipemarkerSize pipemarkerSize)
        {
            if (pipeInstance == null || pipemarkerSize == null) return;

            pipeInstance.BuilderModel.PipemarkerWidth = pipemarkerSize.PipemarkerWidth;
            // The builder height is taken from the size's width.
            pipeInstance.BuilderModel.PipemarkerHeight = pipemarkerSize.PipemarkerWidth;
            pipeInstance.BuilderModel.PipemarkerLength = pipemarkerSize.PipemarkerLength;
            pipeInstance.BuilderModel.PipemarkerMinimumLength = pipemarkerSize.PipemarkerLength;
            pipeInstance.BuilderModel.TextHeight = pipemarkerSize.TextHeight;
            pipeInstance.BuilderModel.ImageHeight = pipemarkerSize.ImageHeight;
            pipeInstance.BuilderModel.LeftImageMargin = pipemarkerSize.LeftImageMargin;
            // Cloning keeps later part edits from changing the catalog size object.
            pipeInstance.PartInfo = pipemarkerSize.Clone();

            // Colors are applied to the new part before its height is set.
            UpdatedPartRibbonColorBasedOnChemicalModel(pipeInstance);

            pipeInstance.PartInfo.SetPartAndZonesHeight(pipemarkerSize.PipemarkerLength);
        }
        /// <summary>
        /// Arrow tape counterpart. The nullable size fields are read through Value, so they must be
        /// set on the size passed in.
        /// </summary>
        private void SetArrowTapeSizeOnModel(ArrowTapeInstanceModel arrowTapeInstance, ArrowTapeSize arrowTapeSize)
        {
            if (arrowTapeInstance == null || arrowTapeSize == null) return;

            arrowTapeInstance.BuilderModel.PipemarkerWidth = arrowTapeSize.MarkerWidth.Value;
            arrowTapeInstance.BuilderModel.PipemarkerHeight = arrowTapeSize.MarkerHeight.Value;
            arrowTapeInstance.BuilderModel.PipemarkerLength = arrowTapeSize.MarkerLength.Value;
            arrowTapeInstance.BuilderModel.PipemarkerMinimumLength = arrowTapeSize.MinLength.Value;

            arrowTapeInstance.BuilderModel.TextHeight = arrowTapeSize.TextHeight;
            arrowTapeInstance.BuilderModel.ImageHeight = arrowTapeSize.ImageHeight;
            arrowTapeInstance.BuilderModel.LeftImageMargin = arrowTapeSize.LeftImageMargin;

            arrowTapeInstance.PartInfo = arrowTapeSize.Clone();

            UpdatedPartRibbonColorBasedOnChemicalModel(arrowTapeInstance);
            
            arrowTapeInstance.PartInfo.SetPartAndZonesHeight(arrowTapeSize.MarkerLength.Value);
        }

        /// <summary>
        /// Loads the model's tape colors, then publishes a clone of its part and its ribbon color
        /// to LabelDesignFile.Instance. When a design exists there, it also sets the design's
        /// background to the tape color and picks the related part with that color as the default Y
        /// number, or null when none matches.
        /// </summary>
        private void UpdatedPartRibbonColorBasedOnChemicalModel(ArrowAndPipeInstanceModelBase arrowAndPipeInstance)
        {
            arrowAndPipeInstance.PartInfo.LoadTapeColors();

            // Which colors can be changed via the Chemicals available?
            Color? tapeColor = null;
            Color? ribbonColor = null;
            // Models of any other type leave both colors null, so the shared ribbon color is
            // cleared.
            switch (arrowAndPipeInstance)
            {
                case ArrowTapeInstanceModel arrowTapeInstance:
                    tapeColor = arrowTapeInstance.BuilderModel.TapeColor;
                    ribbonColor = arrowTapeInstance.BuilderModel.RibbonColor;
                    break;
                case PipeInstanceModel pipeInstance:
                    tapeColor = pipeInstance.BuilderModel.TapeColor;
                    ribbonColor = pipeInstance.BuilderModel.RibbonColor;
                    break;
            }

            var design = LabelDesignFile.Instance;

            // The shared design file gets a clone, so changes there do not reach the model's own
            // part.
            design.PartInfo = arrowAndPipeInstance.PartInfo.Clone();
            design.SelectedRibbonColor = ribbonColor;

            if(tapeColor.HasValue && design.UdfDesign != null)
            {
                design.UdfDesign.FirstSide.BackColor = tapeColor.Value;
                design.PartInfo.DefaultYNumber = design.PartInfo.RelatedParts.FirstOrDefault(
                    (p) => ((AbstractColor)p.Color)?.Color == tapeColor.Value)?.YNumber;
            }
        }

        /// <summary>
        /// Groups the three arrow settings so one undo item can capture and restore them together.
        /// </summary>
        public struct PipeArrowData
        {
            public bool IncludeLeftArrow { get; set; }
            public bool IncludeRightArrow { get; set; }
            public ArrowDirection ArrowDirection { get; set; }
        }

        /// <summary>
        /// Finds a catalog size with exactly the same builder width and text height, then returns a
        /// new size built from the model's part, taking metadata from the catalog entry and
        /// dimensions from the part. Returns null when the model is null or no catalog size
        /// matches.
        /// </summary>
        private PipemarkerSize GetPipeSizeFromModel(PipeInstanceModel pipeInstance)
        {
            if (pipeInstance == null)
                return null;

            // Queries all printer types on every call, so each read of PipeSize walks the full
            // catalog.
            PipemarkerSize templateSize = GetSupportedPipemarkerSizes(null)?.FirstOrDefault(
                (s) => s.PipemarkerWidth == pipeInstance.BuilderModel.PipemarkerWidth &&
                       s.TextHeight == pipeInstance.BuilderModel.TextHeight);

            if (templateSize == null)
                return null;

            // Part dimensions are divided by 10000: a part height of 80000 becomes a
            // PipemarkerLength of 8.0. Width supplies both PipemarkerWidth and PipemarkerHeight.
            var size = new PipemarkerSize(pipeInstance.PartInfo)
            {
                Title = templateSize.Title,

                // values that need to be set manually on the new object.
                TextHeight = pipeInstance.BuilderModel.TextHeight,
                ImageHeight = pipeInstance.BuilderModel.ImageHeight,
                SizeGroup = templateSize.SizeGroup,
                IsAnsiCompliant = templateSize.IsAnsiCompliant,
                PipemarkerMaximumLength = templateSize.PipemarkerMaximumLength,
                PipemarkerMinimumLength = templateSize.PipemarkerMinimumLength,
                PipemarkerLength = pipeInstance.PartInfo.Height / 10000.0,
                PipemarkerWidth = pipeInstance.PartInfo.Width / 10000.0,
                PipemarkerHeight = pipeInstance.PartInfo.Width / 10000.0,
                PipemarkerMaterialSize = templateSize.PipemarkerMaterialSize,
                LeftImageMargin = pipeInstance.BuilderModel.LeftImageMargin,

                UnitOfMeasure = AppSettings.IsUnitOfMeasureInInches ? Enumeration.UnitOfMeasurement.Inches : Enumeration.UnitOfMeasurement.Millimeters,
                DecimalPlaces = templateSize.DecimalPlaces,
            };

            size.LoadTapeColors();

            return size;
        }
        /// <summary>
        /// Arrow tape counterpart, matched on MarkerWidth alone. Its unit is always inches, while
        /// pipe sizes follow the app setting.
        /// </summary>
        private ArrowTapeSize GetArrowTapeSizeFromModel(ArrowTapeInstanceModel arrowTapeInstance)
        {
            if (arrowTapeInstance == null)
                return null;

            ArrowTapeSize templateSize = GetSupportedArrowTapeSizes(null)?.FirstOrDefault(
                (s) => s.MarkerWidth == arrowTapeInstance.BuilderModel.PipemarkerWidth);

            if (templateSize == null)
                return null;

            // As with pipe sizes, MarkerWidth and MarkerHeight both come from the part width
            // divided by 10000, and MarkerLength comes from the part height.
            var size = new ArrowTapeSize(arrowTapeInstance.PartInfo)
            {
                Title = templateSize.Title,                
                TextHeight = arrowTapeInstance.BuilderModel.TextHeight,
                
                MaxLength = templateSize.MaxLength,
                MinLength = templateSize.MinLength,

                MarkerWidth = arrowTapeInstance.PartInfo.Width / 10000.0,
                MarkerHeight = arrowTapeInstance.PartInfo.Width / 10000.0,
                MarkerLength = arrowTapeInstance.PartInfo.Height / 10000.0,
                MarkerMaterialSize = templateSize.MarkerMaterialSize,
                LeftImageMargin = arrowTapeInstance.BuilderModel.LeftImageMargin,

                UnitOfMeasure = Enumeration.UnitOfMeasurement.Inches,
                DecimalPlaces =  templateSize.DecimalPlaces,
            };

            size.LoadTapeColors();
            return size;
        }

        /// <summary>
        /// Every property that raises change notification first regenerates the active design, so
        /// listeners are notified only after the rebuilt design and its event.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            Rebuild();

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Regenerates the active model's design from its builder: it resizes the part, refits the
        /// design, removes all entities, builds them again, marks the file as needing a save and
        /// raises the rebuilt event. It does nothing without an active pipe marker or arrow tape.
        /// </summary>
        private void Rebuild()
        {
            var activePipemarker = ActiveArrowOrPipemarker;

            if (activePipemarker is ArrowTapeInstanceModel arrowTapeInstance)
            {
                arrowTapeInstance.PartInfo.SetPartAndZonesHeight(arrowTapeInstance.BuilderModel.PipemarkerLength);
                // Builder values are multiplied by 10000 and truncated by the int cast: a width of
                // 1.23456 becomes 12345.
                arrowTapeInstance.PartInfo.Width = (int)(arrowTapeInstance.BuilderModel.PipemarkerWidth * 10000);
                arrowTapeInstance.PartInfo.Height = (int)(arrowTapeInstance.BuilderModel.PipemarkerLength * 10000);
                // The chained assignment makes both the tape's part and the shared design file's
                // part landscape.
                LabelDesignFile.Instance.PartInfo.OutputOrientation = arrowTapeInstance.PartInfo.OutputOrientation = LabelOutputOrientation.Landscape;

                UdfObjectOperations.UpdateDesignFromNewPart(ActiveArrowOrPipemarker.Design, ActiveArrowOrPipemarker.PartInfo, null);

                // Entities are copied with ToList before removal, so the collection being changed
                // is not the one being read.
                arrowTapeInstance.Design.FirstSide.RemoveLabelEntites(arrowTapeInstance.Design.FirstSide.LabelEntities.ToList(), true);

                arrowTapeInstance.BuilderModel.SymbolArrowmarkerNamingConvention = SymbolArrowmarkerEntitiesNames.DeserializeSymbolArrowmarkerEntitiesNames();
                arrowTapeInstance.BuilderModel.Build(arrowTapeInstance.Design.FirstSide);
                arrowTapeInstance.Design.FirstSide.LabelContents[0].OverrideLabelLength = arrowTapeInstance.PartInfo.Height;

                // Only the first entity with dynamic properties is tagged as the arrow tape
                // entity, and none is tagged if the build produced no such entity.
                var thumbnailEntity = arrowTapeInstance.Design.FirstSide.LabelEntities.OfType<EntityWithDynamicProperties>().FirstOrDefault();
                thumbnailEntity?.SetProperty("IsArrowTapeEntity", true);

                FileSaveNeeded = true;

                ArrowTapeOrPipemarkerRebuiltEvent?.Invoke(this, arrowTapeInstance);
            }
            else if (activePipemarker is PipeInstanceModel pipeInstance)
            {
                // Pipe markers take the zone height and width from the builder, but the part's
                // Height is not assigned from PipemarkerLength here.
                pipeInstance.PartInfo.SetPartAndZonesHeight(pipeInstance.BuilderModel.PipemarkerLength);
                pipeInstance.PartInfo.Width = (int)(pipeInstance.BuilderModel.PipemarkerWidth * 10000);

                UdfObjectOperations.UpdateDesignFromNewPart(ActiveArrowOrPipemarker.Design, ActiveArrowOrPipemarker.PartInfo, null);

                pipeInstance.Design.FirstSide.RemoveLabelEntites(pipeInstance.Design.FirstSide.LabelEntities.ToList(), true);

                pipeInstance.BuilderModel.Build(pipeInstance.Design.FirstSide);
                // The label length follows the part height after the design has been rebuilt.
                pipeInstance.Design.FirstSide.LabelContents[0].OverrideLabelLength = pipeInstance.PartInfo.Height;

                FileSaveNeeded = true;

                ArrowTapeOrPipemarkerRebuiltEvent?.Invoke(this, pipeInstance);
            }
        }

        /// <summary>
        /// Moves the chemical to the front of the saved recent list. Any equal entry already
        /// present is removed first, so a chemical appears at most once.
        /// </summary>
        private static void UpdateRecentPipeContentsList(ChemicalCategoriesInfoModel recentChemical)
        {
            var recentList = new List<ChemicalCategoriesInfoModel>(AppSettings.RecentUsPipemarkerChemicalsList);

            recentList.Remove(recentChemical);

            recentList.Insert(0, recentChemical);

            if (recentList.Count > _maximumNumberOfRecentContents)
            {
                // With 11 entries after the insert, this becomes RemoveRange(10, 1), which drops
                // the oldest and leaves ten.
                recentList.RemoveRange(recentList.Count - 1, recentList.Count - _maximumNumberOfRecentContents);
            }

            AppSettings.RecentUsPipemarkerChemicalsList = recentList;
        }

        /// <summary>
        /// Changes to the four persisted print settings mark the file as needing a save, unless
        /// saving is set to never.
        /// </summary>
        private void OnLabelDesignPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PersistedCutOption" ||
                e.PropertyName == "PersistedPrintAdjustment" ||
                e.PropertyName == "PersistedUsePrinterSettings" ||
                e.PropertyName == "PersistedCutAfterRowValue")
            {
                if (AppSettings.LabelSaveSetting != Enumeration.SaveSettingEnum.SaveSetting_Never)
                    FileSaveNeeded = true;
            }
        }

        #endregion // end of Private Methods

        /// <summary>
        /// Treats categories as equal when their runtime type, classification and both colors
        /// match, ignoring Content. GetUniqueChemicalCategories uses this to keep one entry per
        /// category.
        /// </summary>
        private class ChemicalCategoryComparer : IEqualityComparer<ChemicalCategoriesInfoModel>
        {
            public bool Equals(ChemicalCategoriesInfoModel x, ChemicalCategoriesInfoModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.Classification == y.Classification && x.BackgroundColor == y.BackgroundColor &&
                       x.ForegroundColor == y.ForegroundColor;
            }

            /// <summary>
            /// Hashes on Classification alone. Entries that this comparer considers equal always
            /// share a classification, so they also get the same hash.
            /// </summary>
            public int GetHashCode(ChemicalCategoriesInfoModel obj)
            {
                return obj.Classification.GetHashCode();
            }
        }
    }
}
