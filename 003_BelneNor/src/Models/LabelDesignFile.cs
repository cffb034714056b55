/*
 * Loads, edits and saves a label design file made of one or more UDF designs plus a string-keyed
 * header dictionary, all through one lazily created shared instance. Open deserializes a stream
 * and sorts the file by its header keys into single, multi-design or two-label-set layouts. It
 * then runs the static ProcessDesignAndPartsOnOpen pipeline on each design to normalise the part,
 * shapes, data schemes and text. Most properties read and write straight through GetHeaderValue
 * and SetHeaderValue, so HeaderData is the persisted state that Save serializes back with the
 * designs. Print options live in the header as a small XML string, parsed into a cached object
 * that is dropped whenever the active design switches. UpdateDesignForRunningTemplate and
 * UpdateThumbnail are static and work on a given design or file path rather than the shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using Newtonsoft.Json;
using PE.LabelEditor.Mobile.Shapes;
using PE.Printing;
using PE.Renderers.AutoFit;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.DataValidation;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using Region = CymeNia.UDF.Region;
using SizeF = System.Drawing.SizeF;

namespace BelneNor.Models
{
    /// <summary>
    /// Setters raise PropertyChanged only when the value really changes. Some pass the member name,
    /// while others (PartInfo, ShowThumbnails, WrapType, CopyObjectsToAllLabels, UsePrinterLength)
    /// pass their header key, so listeners must match either form.
    /// </summary>
    public class LabelDesignFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Instance. Reset swaps in a new object here, so any reference captured
        /// earlier keeps pointing at the old, now detached state.
        /// </summary>
        private static LabelDesignFile _instance;
        /// <summary>
        /// Filled lazily by the PartInfo getter from the PartInfo header, or directly by the
        /// setter; stays null while that header is missing or empty.
        /// </summary>
        private LabelPartInfo _partInfo;
        /// <summary>
        /// May still be null before the first HeaderData read; the IsBws* properties inspect this
        /// field directly and treat null as having no application id.
        /// </summary>
        private Dictionary<string, string> _headerData; // name-value pairs stored in the file header
        /// <summary>
        /// Value is the part XML produced by LabelPartInfo.GetBasicDataXmlString; the same string
        /// is the property name raised when PartInfo changes.
        /// </summary>
        public const string PartInfoHeaderKey = "PartInfo";
        /// <summary>
        /// Written only when the assigned part has a non-null PrinterLength, so an older value
        /// under this key survives when a later part has none.
        /// </summary>
        public const string PrinterInfoHeaderKey = "PrinterInfo";
        /// <summary>
        /// Only the presence of this key matters: Open sets IsElmCreatedFile from ContainsKey, and
        /// CreateNew and Save store the key as its own value.
        /// </summary>
        private const string ElmHeaderKey = "ExpressLabelsMobile";
        private const string _labelDesignFileIdHeaderKey = "LabelDesignFileId";
        private const string _mightyMateLabelNameHeaderKey = "MightyMateLabelName";
        private const string _mightyMateLabelCategoryTypeHeaderKey = "MightyMateLabelCategoryType";
        private const string _fileFormatHeaderKey = "FileFormat";
        private const string _fileNameHeaderKey = "Name";
        private string _frame;
        private string _fileName;
        private bool? _showThumbnails;
        private DefaultSettingsCableWrapModel.WrapTypes? _wrapType;
        private bool? _copyObjectsToAllLabels;
        private bool _isTemplate;
        private bool _isElmCreatedFile;
        private bool _isVoiceCreatedLabel;
        /// <summary>
        /// Fixed at construction; Instance and Reset both pass true, so every design assigned to
        /// UdfDesign on the shared object goes through ConvertToLatestDesign.
        /// </summary>
        private readonly bool _convertToLatestDesign;
        private bool _isBlankTemplate;
        private CymeNia.UDF.Design _design;
        private const string _appTypeHeaderKey = "AppType";
        private const string _appIdHeaderKey = "ApplicationId";
        private const string _lastSaveDateHeaderKey = "LastSaveDate";
        private const string _createdDateHeaderKey = "CreateDate";
        private const string _wireMarkerPartInfoHeaderKey = "WireMarkerPartInfo";
        private const string _printOptionsHeaderKey = "PrintOptions";
        private const string _autoSizeHeaderKey = "IsAutoSizeLabel";
        private const string _promptAtPrintHeaderKey = "IsPromptAtPrint";
        private const string _showThumbnailsHeaderKey = "ShowThumbnails";
        private const string _terminalBlockAppId = "TerminalBlock";
        private const string _copyObjectsToAllLabelsHeaderKey = "CopyObjectsToAllLabels";
        /// <summary>
        /// Its value is the JSON form of MultiPartFileInfo, written by Save through
        /// GetMultipartDataAsString and read back by Open and UpdateThumbnail.
        /// </summary>
        private const string _multiDesignHeaderKey = "MultiDesign";
        private const string _hasElmUpdatedThumbnailKey = "ElmHasUpdatedThumbnail";
        private const string _wrapTypeHeaderKey = "WrapType";

        private bool _hasMultipleLabelSets;
        private PrintOptions _persistedPrintOptions;
        private DateTime _createdDateTime;
        private string _fileFormat;
        /// <summary>
        /// A presence flag like ElmHeaderKey: Open sets UsePrinterLength true only when this key
        /// exists, and Save adds or removes it to match.
        /// </summary>
        private const string UsePrinterLengthHeaderKey = "UsePrinterLength";
        private const string IsVoiceCreatedLabelKey = "VoiceCreatedLabel";
        /// <summary>
        /// Starts true for a new object; Open overwrites it from the header, so a file saved
        /// without the key opens with false.
        /// </summary>
        private bool _usePrinterLength = true;

        /// <summary>
        /// The object is created on first access and is never disposed. Reset is the only path that
        /// replaces it.
        /// </summary>
        public static LabelDesignFile Instance => _instance ?? (_instance = new LabelDesignFile(true));
        public CymeNia.UDF.Design UdfDesign
        {
            get { return _design; }
            set
            {
                // IsLineMode is recomputed on every assignment, after any conversion: it is true
                // when any top-level entity of any region is a ZoneContainerEntity. For example, a
                // design whose only entity is one zone container becomes line mode.
                _design = value; if (_convertToLatestDesign)
                {
                    ConvertToLatestDesign(_design);
                }
                // UDF Label has zone containers?
                IsLineMode = _design.Regions.SelectMany(r => r.LabelEntities).Any(e => e is ZoneContainerEntity);
            }
        }

        /// <summary>
        /// Carries NumberOfDesigns and one header dictionary per design. AddMultiDesignAndHeader,
        /// DeleteMultiDesignAndHeader and Open keep its Headers list index-aligned with
        /// MultiPartDesigns.
        /// </summary>
        public MultiPartFileInfo MultiPartFileInfo { get; set; }

        /// <summary>
        /// Non-null marks the file as multipart. Index 0 is the design read first from the stream
        /// and the one serialized with the header on Save.
        /// </summary>
        public List<CymeNia.UDF.Design> MultiPartDesigns { get; set; }

        public Dictionary<string, string> HeaderData
        {
            // Never returns null: the first read installs an empty dictionary, which every
            // GetHeaderValue and SetHeaderValue call then uses. The private setter swaps the whole
            // dictionary when a file is opened or another design is activated.
            get => _headerData ?? (_headerData = new Dictionary<string, string>());
            private set => _headerData = value;
        }

        public LabelPartInfo PartInfo
        {
            get
            {
                // The parse is retried on each read while the cache is null, so a PartInfo header
                // added later is picked up. A missing header yields null.
                if (_partInfo == null)
                {
                    var xml = GetHeaderValue(PartInfoHeaderKey);
                    if (!string.IsNullOrEmpty(xml))
                        _partInfo = LabelPartInfo.CreateFromBasicData(xml);
                }
                return _partInfo;
            }
            set
            {
                // The comparison is by reference, so assigning a different object with equal
                // content still rewrites the header and raises the event. The header is written
                // before the cache is updated.
                if (_partInfo != value)
                {
                    SetHeaderValue(PartInfoHeaderKey, value.GetBasicDataXmlString());
                    if (value.PrinterLength != null)
                    {
                        SetHeaderValue(PrinterInfoHeaderKey, value.PrinterLength.GetBasicDataXmlString());
                    }
                    _partInfo = value;
                    OnPropertyChanged(PartInfoHeaderKey);
                }
            }
        }

        public string LabelDesignFileId
        {
            // A pure pass-through to the header; it returns null when the key is absent and keeps
            // no field of its own.
            get { return GetHeaderValue(_labelDesignFileIdHeaderKey); }
            set { SetHeaderValue(_labelDesignFileIdHeaderKey, value); }
        }

        public string Frame
        {
            get => _frame;
            set
            {
                // An equal value returns early without touching the header. Otherwise the value is
                // stored under the key "Frame" (from nameof). The getter reads only the field and
                // Open never assigns it, so a reopened file starts with a null Frame.
                if (_frame == value)
                {
                    return;
                }

                SetHeaderValue(nameof(Frame), value);
                _frame = value;
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                // Setting null stores the field and raises the event but leaves the Name and
                // FileFormat headers as they were; Open relies on this when it clears FileName
                // first.
                if (!string.Equals(value, _fileName))
                {
                    _fileName = value;
                    if (_fileName != null)
                    {
                        SetHeaderValue(_fileNameHeaderKey, value);
                        // The format comes from the extension. For "wire.lbx" it is "LBX"
                        // normally, but ".lbx" with its dot and original case when
                        // Common.IsELMLite. A name without an extension gives an empty string,
                        // which is stored too.
                        _fileFormat = Common.IsELMLite ? Path.GetExtension(_fileName) : Path.GetExtension(_fileName)?.TrimStart('.').ToUpper();

                        SetHeaderValue(_fileFormatHeaderKey, _fileFormat);
                    }

                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        /// <summary>
        /// The getter reads only the field and Open does not restore it from the header, so Save
        /// fills it from AppSettings while it is still null. Setting null later leaves the previous
        /// header text in place.
        /// </summary>
        public bool? ShowThumbnails
        {
            get => _showThumbnails;
            set
            {
                if (!Equals(value, _showThumbnails))
                {
                    _showThumbnails = value;
                    if (_showThumbnails != null)
                        SetHeaderValue(_showThumbnailsHeaderKey, _showThumbnails.ToString());
                    OnPropertyChanged(_showThumbnailsHeaderKey);
                }
            }
        }

        public DefaultSettingsCableWrapModel.WrapTypes? WrapType
        {
            get
            {
                // Parsed lazily from the header with Enum.Parse, which throws on a name the enum
                // does not define. Once cached, the header is not re-read.
                if (_wrapType == null)
                {
                    var persistedValue = GetHeaderValue(_wrapTypeHeaderKey);
                    if (!string.IsNullOrEmpty(persistedValue))
                        _wrapType =
                          (DefaultSettingsCableWrapModel.WrapTypes)Enum.Parse(
                            typeof(DefaultSettingsCableWrapModel.WrapTypes), persistedValue);
                }
                return _wrapType;
            }
            set
            {
                if (!Equals(value, _wrapType))
                {
                    _wrapType = value;
                    // Only non-null values reach the header; assigning null clears the cache, but
                    // the getter then re-parses the old header text on the next read.
                    if (_wrapType != null)
                        SetHeaderValue(_wrapTypeHeaderKey, _wrapType.ToString());
                    OnPropertyChanged(_wrapTypeHeaderKey);
                }
            }
        }

        public bool? CopyObjectsToAllLabels
        {
            get => _copyObjectsToAllLabels;
            set
            {
                if (!Equals(value, _copyObjectsToAllLabels))
                {
                    _copyObjectsToAllLabels = value;
                    // Stored as the bool's ToString text, "True" or "False". As with
                    // ShowThumbnails, nothing here reads it back from the header.
                    if (_copyObjectsToAllLabels != null)
                        SetHeaderValue(_copyObjectsToAllLabelsHeaderKey, _copyObjectsToAllLabels.ToString());
                    OnPropertyChanged(_copyObjectsToAllLabelsHeaderKey);
                }
            }
        }

        /// <summary>
        /// Only Open assigns this, from the family of the FileFormat header; CreateNew and
        /// CreateNewFromDesign leave the previous value.
        /// </summary>
        public bool IsTemplate
        {
            get => _isTemplate;
            private set
            {
                if (_isTemplate != value)
                {
                    _isTemplate = value;
                    OnPropertyChanged(nameof(IsTemplate));
                }
            }
        }
        /// <summary>
        /// Assigned by the UdfDesign setter and overridden explicitly by CreateNewFromDesign.
        /// </summary>
        public bool IsLineMode { get; private set; }
        /// <summary>
        /// Set by Open from the upper-cased FileFormat header via IsLabelMarkFile; it selects the
        /// LM6 branches in ProcessDesignAndPartsOnOpen.
        /// </summary>
        public bool IsLabelMarkFile { get; private set; }
        /// <summary>
        /// The terminal-block application id wins over any AppType header. Otherwise the header is
        /// parsed with Enum.Parse, which throws on an unknown name, and a missing or empty value
        /// gives AppType.Custom.
        /// </summary>
        public AppType ApplicationType
        {
            get
            {
                // BWS doesn't actually send this header value for their app. Special care needed.
                if (IsBwsTerminalBlockApp)
                {
                    return AppType.TerminalBlock;
                }

                var appType = GetHeaderValue(_appTypeHeaderKey);
                return !string.IsNullOrEmpty(appType) ? (AppType)Enum.Parse(typeof(AppType), appType) : AppType.Custom;
            }
        }

        /// <summary>
        /// Open makes this true when the header carries a non-empty WireMarkerPartInfo. Such a file
        /// holds two designs, and the second header is a copy whose PartInfo is the wire marker
        /// part.
        /// </summary>
        public bool HasMultipleLabelSets
        {
            get => _hasMultipleLabelSets;
            private set
            {
                if (_hasMultipleLabelSets != value)
                {
                    _hasMultipleLabelSets = value; OnPropertyChanged(nameof(HasMultipleLabelSets));
                }
            }
        }

        /// <summary>
        /// Open assigns this only when it strips a WireMarkerPartInfo entry from a terminal-block
        /// file. It is true when the stripped value was non-empty; a fresh object from Reset starts
        /// false.
        /// </summary>
        public bool WasMultipleLabelSetRemovedOnOpen { get; private set; }

        /// <summary>
        /// Still true after ClearMultiDesignsAndHeaders, because that method empties the list
        /// rather than setting it to null.
        /// </summary>
        public bool IsMultipartFile => MultiPartDesigns != null;

        /// <summary>
        /// Compares the ApplicationId header case-insensitively. It reads the field directly, so a
        /// never-initialised header gives false without creating a dictionary.
        /// </summary>
        public bool IsBwsDataCommPortIdApp => _headerData != null && _headerData.ContainsKey(_appIdHeaderKey) &&
                                              _headerData[_appIdHeaderKey].Equals("datacommportid", StringComparison.OrdinalIgnoreCase);
        public bool IsELmLiteLabel { get; set; }

        public bool IsBwsTerminalBlockApp => DoesHeaderContainBwsTerminalBlockAppId(_headerData);

        /// <summary>
        /// True only for a template whose header asks for prompt-at-print and whose regions contain
        /// a non-container entity with at least one validation. In every other case it returns
        /// false without walking the design.
        /// </summary>
        public bool HasDataValidationObjects
        {
            get
            {
                if (IsTemplate)
                {
                    if (IsPromptAtPrint())
                    {
                        foreach (var region in UdfDesign.Regions)
                        {
                            foreach (var entity in region.LabelEntities.GetNonContainerEntities())
                            {
                                if (entity.GetValidationsForEntity().Any())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Held only in memory; nothing in this class writes it to the header.
        /// </summary>
        public Color? SelectedRibbonColor { get; set; }

        /// <summary>
        /// Reading this property can change HeaderData. A missing options header is created with
        /// defaults, and a stored PostPrintUsePrinterSettings that differs from the connected
        /// accessory is overwritten and written back.
        /// </summary>
        private PrintOptions PersistedPrintOptions
        {
            get
            {
                // The cached object lives until this instance is replaced or
                // SetActiveMultiDesignAndHeader switches designs, which clears it.
                if (_persistedPrintOptions != null)
                {
                    return _persistedPrintOptions;
                }

                // True when a post-print accessory is reported and it is not SmartCutV1; this
                // value replaces whatever the file stored for PostPrintUsePrinterSettings.
                var isAdContact = Helpers.PrinterConnectionHelper.PiclBmpServiceInstance.PostPrintAccessoryType != null && Helpers.PrinterConnectionHelper.PiclBmpServiceInstance.PostPrintAccessoryType != Common.CutterAccessoryType.SmartCutV1;

                var persistedData = GetHeaderValue(_printOptionsHeaderKey);

                // With no stored options, the cut option falls back to 0 when the part has no
                // family info, or else to the family default. The defaults are persisted at once
                // so the header and cache agree.
                if (string.IsNullOrEmpty(persistedData))
                {
                    _persistedPrintOptions = new PrintOptions
                    {
                        EndOfJobCutOption = PartInfo?.FamilyInfo == null ? 0 : Common.GetDefaultCutOptionBasedOnLabelFamilyType(PartInfo.FamilyInfo),
                        PostPrintUsePrinterSettings = isAdContact
                    };

                    SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                }
                else
                {
                    // Parse failures never throw out of here: PrintOptionsStringToObject returns
                    // whatever it managed to read, defaults included.
                    _persistedPrintOptions = PrintOptionsStringToObject(persistedData, PartInfo);

                    // Certain older homemade ELM files didn't persist the post-print settings, so adjust as necessary
                    if (_persistedPrintOptions.PostPrintUsePrinterSettings != isAdContact)
                    {
                        _persistedPrintOptions.PostPrintUsePrinterSettings = isAdContact;
                        SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                    }
                }

                return _persistedPrintOptions;
            }
        }

        public EndOfJobCutOption PersistedCutOption
        {
            // Each Persisted* setter compares against the cached object, mutates it in place and
            // re-serializes the whole options XML into the header. The setter can use
            // _persistedPrintOptions directly because the getter call just above has filled it.
            get => PersistedPrintOptions.EndOfJobCutOption;
            set
            {
                if (PersistedPrintOptions.EndOfJobCutOption != value)
                {
                    PersistedPrintOptions.EndOfJobCutOption = value;
                    SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                    OnPropertyChanged(nameof(PersistedCutOption));
                }
            }
        }

        public int PersistedCutAfterRowValue
        {
            get => PersistedPrintOptions.PostPrintCutAfterRowValue;
            set
            {
                if (PersistedPrintOptions.PostPrintCutAfterRowValue != value)
                {
                    PersistedPrintOptions.PostPrintCutAfterRowValue = value;
                    SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                    OnPropertyChanged(nameof(PersistedCutAfterRowValue));
                }
            }
        }

        public bool PersistedUsePrinterSettings
        {
            get => PersistedPrintOptions.PostPrintUsePrinterSettings;
            set
            {
                if (PersistedPrintOptions.PostPrintUsePrinterSettings != value)
                {
                    PersistedPrintOptions.PostPrintUsePrinterSettings = value;
                    SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                    OnPropertyChanged(nameof(PersistedUsePrinterSettings));
                }
            }
        }

        public PointF PersistedPrintAdjustment
        {
            // The stored doubles are narrowed to float here. The setter compares the stored double
            // with the widened float, so a value that is not exactly representable as float counts
            // as a change.
            get => new((float)PersistedPrintOptions.PrintAdjustmentHorizontal, (float)PersistedPrintOptions.PrintAdjustmentVertical);
            set
            {
                if (PersistedPrintOptions.PrintAdjustmentHorizontal != value.X ||
                    PersistedPrintOptions.PrintAdjustmentVertical != value.Y)
                {
                    PersistedPrintOptions.PrintAdjustmentHorizontal = value.X;
                    PersistedPrintOptions.PrintAdjustmentVertical = value.Y;
                    SetHeaderValue(_printOptionsHeaderKey, PrintOptionsObjectToString(_persistedPrintOptions));
                    OnPropertyChanged(nameof(PersistedPrintAdjustment));
                }
            }
        }

        /// <summary>
        /// Open resets this to 1 and then, for prompt-at-print files, takes LabelCopies from the
        /// stored print options; it is not written back to the header.
        /// </summary>
        public int NumberLabelCopies { get; set; } = 1;

        public bool IsElmCreatedFile
        {
            get => _isElmCreatedFile;
            private set
            {
                if (_isElmCreatedFile != value)
                {
                    _isElmCreatedFile = value;
                    OnPropertyChanged(nameof(IsElmCreatedFile));
                }
            }
        }

        /// <summary>
        /// The event name is the header key string, not the property name. Save turns this flag
        /// into the presence or absence of that key.
        /// </summary>
        public bool UsePrinterLength
        {
            get => _usePrinterLength;
            set
            {
                if (_usePrinterLength != value)
                {
                    _usePrinterLength = value;
                    OnPropertyChanged(UsePrinterLengthHeaderKey);
                }
            }
        }

        /// <summary>
        /// Save adds the marker key when this is true; no code here removes the key.
        /// </summary>
        public bool IsVoiceCreatedLabel
        {
            get => _isVoiceCreatedLabel;
            set
            {
                if (_isVoiceCreatedLabel != value)
                {
                    _isVoiceCreatedLabel = value;
                    OnPropertyChanged(nameof(IsVoiceCreatedLabel));
                }
            }
        }

        public bool HasElmUpdatedThumbnail
        {
            // Convert.ToBoolean on a missing key (null) gives false, "True" or "false" parse in
            // any case, and any other text throws FormatException. Save sets this to true on every
            // save.
            get => Convert.ToBoolean(GetHeaderValue(_hasElmUpdatedThumbnailKey));
            private set => SetHeaderValue(_hasElmUpdatedThumbnailKey, value.ToString());
        }

        /// <summary>
        /// A plain in-memory flag, not stored in the header.
        /// </summary>
        public bool IsBlankTemplate
        {
            get => _isBlankTemplate;
            set => _isBlankTemplate = value;
        }

        /// <summary>
        /// Pass-through to its header key; it returns null when the key is absent.
        /// </summary>
        public string MightyMateUnTranslatedLabelName
        {
            get => GetHeaderValue(_mightyMateLabelNameHeaderKey);
            set => SetHeaderValue(_mightyMateLabelNameHeaderKey, value);
        }

        public string MightyMateLabelCategoryType
        {
            get => GetHeaderValue(_mightyMateLabelCategoryTypeHeaderKey);
            set => SetHeaderValue(_mightyMateLabelCategoryTypeHeaderKey, value);
        }

        /// <summary>
        /// Private: instances come only from Instance and Reset, both with conversion enabled; the
        /// default of false is never used by the shown callers.
        /// </summary>
        private LabelDesignFile(bool convertToLatestDesign = false)
        {
            _convertToLatestDesign = convertToLatestDesign;
        }

        /// <summary>
        /// The ApplicationId entry is removed only when it case-insensitively equals the
        /// terminal-block id. Afterwards IsBwsTerminalBlockApp is false and ApplicationType falls
        /// back to the AppType header.
        /// </summary>
        public void RemoveTerminalBlockAppId()
        {
            if (string.Equals(GetHeaderValue(_appIdHeaderKey), _terminalBlockAppId, StringComparison.OrdinalIgnoreCase))
            {
                RemoveHeaderValue(_appIdHeaderKey);
            }
        }

        /// <summary>
        /// Starts a fresh MultiPartFileInfo whose Headers may be null; AddMultiDesignAndHeader
        /// creates the list on demand. The active UdfDesign and HeaderData are left untouched.
        /// </summary>
        public void ClearMultiDesignsAndHeaders()
        {
            MultiPartFileInfo = new MultiPartFileInfo();
            MultiPartDesigns?.Clear();
        }

        /// <summary>
        /// Appends the design and its header at the same index and bumps NumberOfDesigns, keeping
        /// the three in step. For example, after a clear, two calls place designs at 0 and 1 with a
        /// count of 2.
        /// </summary>
        public void AddMultiDesignAndHeader(CymeNia.UDF.Design design, Dictionary<string, string> header)
        {
            if (MultiPartFileInfo == null)
            {
                MultiPartFileInfo = new MultiPartFileInfo();
            }

            if (MultiPartDesigns == null)
            {
                MultiPartDesigns = new List<CymeNia.UDF.Design>();
            }

            MultiPartDesigns.Add(design);

            if (MultiPartFileInfo.Headers == null)
            {
                MultiPartFileInfo.Headers = new List<Dictionary<string, string>>();
            }

            MultiPartFileInfo.Headers.Add(header);

            MultiPartFileInfo.NumberOfDesigns++;
        }

        /// <summary>
        /// The range check uses NumberOfDesigns, not the list counts. The header and design at that
        /// index are removed together; the currently loaded UdfDesign and HeaderData are not
        /// changed even when they came from that slot.
        /// </summary>
        public void DeleteMultiDesignAndHeader(int index)
        {
            if (!IsMultipartFile || MultiPartFileInfo == null)
            {
                throw new Exception("This label design is not configured for multiple designs.");
            }

            if (index < 0 || index >= MultiPartFileInfo.NumberOfDesigns)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            MultiPartFileInfo.Headers.RemoveAt(index);
            MultiPartFileInfo.NumberOfDesigns--;
            MultiPartDesigns.RemoveAt(index);
        }

        /// <summary>
        /// The order matters. The current design and header are first stored into slot
        /// indexOfDesignToSetFromCurrent, and only then is slot index loaded. For example, (1, 0)
        /// saves edits of design 0 and switches to design 1; passing null drops unsaved edits of
        /// the current design.
        /// </summary>
        public void SetActiveMultiDesignAndHeader(int index, int? indexOfDesignToSetFromCurrent = null)
        {
            if (!IsMultipartFile || MultiPartFileInfo == null)
            {
                throw new Exception("This label design is not configured for multiple designs.");
            }

            if (index < 0 || index >= MultiPartFileInfo.NumberOfDesigns)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (indexOfDesignToSetFromCurrent != null && (indexOfDesignToSetFromCurrent < 0 ||
                                                          indexOfDesignToSetFromCurrent >=
                                                          MultiPartFileInfo.NumberOfDesigns))
            {
                throw new ArgumentOutOfRangeException(nameof(indexOfDesignToSetFromCurrent));
            }

            if (indexOfDesignToSetFromCurrent != null)
            {
                MultiPartDesigns[indexOfDesignToSetFromCurrent.Value] = UdfDesign;

                // Writes the cached part's XML into the current header before that dictionary is
                // stored, so part edits made on the object reach the saved slot.
                SetHeaderValue(PartInfoHeaderKey, PartInfo.GetBasicDataXmlString());

                // The slot gets the same dictionary object, not a copy, so later writes to that
                // header object also change the stored slot.
                MultiPartFileInfo.Headers[indexOfDesignToSetFromCurrent.Value] = HeaderData;
            }

            // Goes through the UdfDesign setter, so the target design is converted and IsLineMode
            // is recomputed from it.
            UdfDesign = MultiPartDesigns[index];
            HeaderData = MultiPartFileInfo.Headers[index];
            // Clearing the cache must come after HeaderData is swapped and before
            // PersistedPrintOptions is read, or the options of the previous design would be
            // reused.
            _persistedPrintOptions = null;
            // The indexer throws KeyNotFoundException when the target header has no PartInfo. The
            // new part is a fresh object, so the setter always rewrites the header and raises the
            // event.
            PartInfo = LabelPartInfo.CreateFromBasicData(HeaderData[PartInfoHeaderKey]);
            PartInfo.LoadTapeColors();

            // The check is a case-insensitive substring search on the raw options XML. The default
            // is assigned on the cached object only, so the header text changes the next time a
            // Persisted* setter records a change.
            if (HeaderData.ContainsKey(_printOptionsHeaderKey) &&
                !HeaderData[_printOptionsHeaderKey].ContainsUsingStringComparison("CutOption", StringComparison.InvariantCultureIgnoreCase))
            {
                PersistedPrintOptions.EndOfJobCutOption =
                    Common.GetDefaultCutOptionBasedOnLabelFamilyType(PartInfo?.FamilyInfo);
            }

            // Number of label copies is adjusted when "Prompt at printing" is true.
            if (IsPromptAtPrint())
            {
                // When the options header is missing, the getter creates default options first, so
                // the copies come from those defaults.
                NumberLabelCopies = PersistedPrintOptions.LabelCopies;
            }
        }
        /// <summary>
        /// Replaces the shared instance; the object this is called on keeps its state, and callers
        /// must re-read Instance to see the new one.
        /// </summary>
        public void Reset()
        {
            _instance = new LabelDesignFile(true);
        }

        /// <summary>
        /// Open reads every design from the stream, fills the multipart lists, normalises each
        /// design and part, and sets the flags. Each step depends on values that earlier steps set.
        /// The stream must be seekable because it is rewound first, and
        /// loadPatchPanelWiremarkerDesignFile is not read in this body.
        /// </summary>
        public void Open(Stream stream, bool loadPatchPanelWiremarkerDesignFile = false)
        {
            // Clearing FileName first leaves the Name and FileFormat headers alone; the file's own
            // FileFormat header decides IsTemplate further down.
            FileName = null;
            var serializer = new UdfSerializer();
            NumberLabelCopies = 1;

            // whatever you did before to open the stream, do it again
            stream.Seek(0, SeekOrigin.Begin);

            // The first call returns the first design and its header; later Deserialize calls
            // without a header read the following designs from the current stream position.
            var design = serializer.Deserialize(stream, out var headerData);

            // A header that is missing or empty rejects the stream before any instance state
            // except FileName and NumberLabelCopies has changed.
            if (headerData == null || headerData.Count <= 0)
            {
                throw new InvalidFileFormatException("Invalid file format.");
            }

            // Special case for WAN Terminal Block App. Most should get their labelParts from BWS. If someone saves a terminal block file
            // using the current version of ELM (normal thermal printing), the wiremarkder part would get saved in the file. Since thermal 
            // printing doesn't need that for anything, and won't do anything with it, go ahead and remove that header value for these files
            // so that, if opened in PE-Lite, the wiremarker stuff doesn't get a chance to activate "Wire Mode".
            // If we didn't remove it, then PE-Lite would enter "Wire Mode" for those files saved by ELM thermal printing.
            // ... If someone sees these lines and wonders "Hmmm, why are we scrubbing out wiremarker info" before allowing a terminal block file to be saved,
            // ... it's because BWS may send the wiremarker data when they don't want us to patch panel things
            if (DoesHeaderContainBwsTerminalBlockAppId(headerData) && headerData.ContainsKey(_wireMarkerPartInfoHeaderKey))
            {
                string wiremarkerPartInfo = headerData[_wireMarkerPartInfoHeaderKey];
                headerData.Remove(_wireMarkerPartInfoHeaderKey);
                // The key is removed before HasMultipleLabelSets is evaluated below, so such a
                // file opens as a single design even when the value was present.
                WasMultipleLabelSetRemovedOnOpen = !string.IsNullOrEmpty(wiremarkerPartInfo);
            }

            // Requires a non-empty value. For example, an empty WireMarkerPartInfo entry keeps the
            // file on the single-design path.
            HasMultipleLabelSets = headerData.ContainsKey(_wireMarkerPartInfoHeaderKey) && !string.IsNullOrEmpty(headerData[_wireMarkerPartInfoHeaderKey]);
            var hasMultipleDesigns = headerData.ContainsKey(_multiDesignHeaderKey) && !string.IsNullOrEmpty(headerData[_multiDesignHeaderKey]);

            // Parsed with the invariant culture to match the full "F" pattern that CreateNew and
            // Save write. A missing key yields default(DateTime), which Save then writes back, and
            // unparseable text throws FormatException.
            _createdDateTime = headerData.ContainsKey(_createdDateHeaderKey) ? DateTime.Parse(headerData[_createdDateHeaderKey], CultureInfo.InvariantCulture) : default(DateTime);

            // These three flags come only from whether each key exists, whatever its value.
            IsElmCreatedFile = headerData.ContainsKey(ElmHeaderKey);
            UsePrinterLength = headerData.ContainsKey(UsePrinterLengthHeaderKey);
            IsVoiceCreatedLabel = headerData.ContainsKey(IsVoiceCreatedLabelKey);
            // The indexer requires the PartInfo key to exist. The InvalidFileFormatException
            // checks below only cover a key that is present but empty. The answer is taken before
            // ProcessDesignAndPartsOnOpen can add tags.
            var partInfoAlreadyHasTagsElement = DoesPartInfoContainTagsElement(headerData[PartInfoHeaderKey]);
            if (hasMultipleDesigns)
            {
                // Multi-design file: NumberOfDesigns comes from the JSON, and NumberOfDesigns
                // minus one further designs are read after the first. The per-design headers come
                // from the JSON, while HeaderData stays the header read with the first design.
                UdfDesign = design;
                this.MultiPartFileInfo = this.GetMultipartDataFromString(headerData[_multiDesignHeaderKey]);
                this.MultiPartDesigns = new List<CymeNia.UDF.Design> { design };
                for (int i = 1; i < this.MultiPartFileInfo.NumberOfDesigns; i++)
                {
                    this.MultiPartDesigns.Add(serializer.Deserialize(stream));
                }

                HeaderData = headerData;
                PartInfo = LabelPartInfo.CreateFromBasicData(HeaderData[PartInfoHeaderKey]);
            }
            else if (HasMultipleLabelSets)
            {
                // Two-label-set file: always exactly two designs. Headers[0] is the live header
                // object and Headers[1] a shallow copy made before the PartInfo swap below.
                UdfDesign = design; HeaderData = headerData;
                this.MultiPartDesigns = new List<CymeNia.UDF.Design> { design, serializer.Deserialize(stream) };
                this.MultiPartFileInfo = new MultiPartFileInfo
                {
                    NumberOfDesigns = 2,
                    Headers = new List<Dictionary<string, string>>
                        {
                            headerData,
                            headerData.ToDictionary(entry => entry.Key, entry => entry.Value)
                        }
                };

                if (string.IsNullOrEmpty(GetHeaderValue(PartInfoHeaderKey)))
                {
                    throw new InvalidFileFormatException("Invalid file. Unknown label part.");
                }
                PartInfo = LabelPartInfo.CreateFromBasicData(HeaderData[PartInfoHeaderKey]);

                // The wire marker part must be present, because the copied header for the second
                // design takes it as its own PartInfo.
                if (string.IsNullOrEmpty(GetHeaderValue(HeaderData, _wireMarkerPartInfoHeaderKey)))
                {
                    throw new InvalidFileFormatException("Invalid file. Unknown label part for wiremarker labels.");
                }

                // For example, a header with PartInfo A and WireMarkerPartInfo B ends with
                // PartInfo A for design 0 and PartInfo B for design 1.
                SetHeaderValue(MultiPartFileInfo.Headers[1], LabelDesignFile.PartInfoHeaderKey, HeaderData[_wireMarkerPartInfoHeaderKey]);
            }
            else
            {
                // Single-design file: the design and header become active directly, and an empty
                // PartInfo is rejected.
                UdfDesign = design; HeaderData = headerData;

                if (string.IsNullOrEmpty(GetHeaderValue(PartInfoHeaderKey)))
                {
                    throw new InvalidFileFormatException("Invalid file. Unknown label part.");
                }
                PartInfo = LabelPartInfo.CreateFromBasicData(HeaderData[PartInfoHeaderKey]);
            }

            // This uses the PartInfo current at this point. In multipart files the loop below
            // replaces PartInfo with a fresh object parsed from header 0.
            PartInfo.PrinterLength = Helpers.PartDefinitionHelper.GetPrinterLength(PartInfo, UsePrinterLength);

            if (IsPromptAtPrint())
            {
                // The options getter creates and stores default options when the header has none,
                // so this read can add a PrintOptions entry to HeaderData.
                NumberLabelCopies = PersistedPrintOptions?.LabelCopies ?? 1;
            }

            // A missing FileFormat becomes an empty string, which matches no template family and
            // no LabelMark format.
            var formatUpperCase = GetHeaderValue(_fileFormatHeaderKey)?.ToUpper() ?? string.Empty;
            IsTemplate = FileTypeHelper.FileExtensionToFileTypeFamily(formatUpperCase) == FileTypeFamilies.Template;
            IsLabelMarkFile = formatUpperCase.IsLabelMarkFile();

            // Files without an AppType get Custom written, so ApplicationType reads Custom for
            // them unless the terminal-block id overrides it.
            if (GetHeaderValue(_appTypeHeaderKey) == null)
            {
                SetHeaderValue(_appTypeHeaderKey, AppType.Custom.ToString());
            }

            // Each design is processed with its own header and a freshly parsed part, and the
            // normalised part XML is written back into that header. The flags passed in (line
            // mode, template, prompt, auto-size, app type) all come from the active design and
            // header.
            if (IsMultipartFile)
            {
                for (int i = 0; i < MultiPartFileInfo.NumberOfDesigns; i++)
                {
                    var partInfo = LabelPartInfo.CreateFromBasicData(MultiPartFileInfo.Headers[i][PartInfoHeaderKey]);
                    ProcessDesignAndPartsOnOpen(MultiPartDesigns[i], MultiPartFileInfo.Headers[i], partInfo, IsLineMode, IsTemplate, IsPromptAtPrint(), IsAutoSizeFromBWS(), ApplicationType, IsLabelMarkFile, partInfoAlreadyHasTagsElement);
                    SetHeaderValue(this.MultiPartFileInfo.Headers[i], PartInfoHeaderKey, partInfo.GetBasicDataXmlString());

                    // The part of design 0 becomes the active PartInfo, because index 0 is what
                    // UdfDesign and HeaderData hold after Open.
                    if (i == 0)
                        PartInfo = partInfo;
                }
            }
            else
            {
                // Single design: the cached PartInfo is normalised in place, so its header XML is
                // rewritten afterwards to hold the changes.
                ProcessDesignAndPartsOnOpen(UdfDesign, HeaderData, PartInfo, IsLineMode, IsTemplate, IsPromptAtPrint(), IsAutoSizeFromBWS(), ApplicationType, IsLabelMarkFile, partInfoAlreadyHasTagsElement);
                SetHeaderValue(PartInfoHeaderKey, PartInfo.GetBasicDataXmlString());
            }
        }

        /* Not sure why, but static seems to work better. Certain situations on Android (i.e. switching app drawer while on green screen)
         * would occasionally cause PartInfo to lose tape color values, so I changed it from instance to static and so far it's
         * worked better.
         */
        private static void ProcessDesignAndPartsOnOpen(
            CymeNia.UDF.Design design,
            Dictionary<string, string> headerData,
            LabelPartInfo partInfo,
            bool isLineMode,
            bool isTemplate,
            bool isPromptAtPrint,
            bool isAutoSizeFromBws,
            AppType applicationType,
            bool isLabelMarkFile,
            bool partInfoAlreadyHasTagsElement)
        {
            // Works in place on design and partInfo and only reads headerData. The part is settled
            // first (tape colours, tags, name cleanup, database lookup, related-part colours),
            // then the design: ungroup, split schemes, mode-specific updates, the multi-label
            // template check, per-entity fixes, label cleanup, databinding, template images,
            // auto-size and barcode ratios.
            partInfo.LoadTapeColors();

            // ELM could use patch panel parts. If we see sleeve or flag parts, add a tag (only if the part isn't custom) to facilitate displaying the to
            // the correct styled part applets. Tags aren't active in ELM, but they are cool to have
            if (!partInfoAlreadyHasTagsElement && !partInfo.IsCustom)
            {
                // These are plain substring tests run before the name cleanup below. A name can
                // match both lists and get both tags, and text after a "|" or ":" can also match.
                if (partInfo.Name.Contains("FP") ||
                    partInfo.Name.Contains("FT"))
                {
                    partInfo.Tags.Add("elm-flag");
                }

                if (partInfo.Name.Contains("PSPT") ||
                    partInfo.Name.Contains("PSHT") ||
                    partInfo.Name.Contains("PSFR") ||
                    partInfo.Name.Contains("PTS"))
                {
                    partInfo.Tags.Add("elm-sleeve");
                }
            }

            // ELM saves labels with part information in a slightly different format (there shouldn't be any | or : as of June 2017).
            // This handles any cases of messy name parsing, since we want to get our recognized name returned from the database
            if (partInfo.Name.Contains("|"))
                partInfo.Name = partInfo.Name.Split('|').First().Trim();
            // Each split keeps the trimmed text before the first separator. For example,
            // "ABC:12|red" becomes "ABC:12" and then "ABC".
            if (partInfo.Name.Contains(":"))
                partInfo.Name = partInfo.Name.Split(':').First().Trim();

            // try to find the part in our database
            var parseDataFond = Common.GetPartsDb().GetLabelPartByName(partInfo.Name);
            // When no part with this name is found, the file's part is kept as it is and none of
            // the database-driven corrections below run.
            if (parseDataFond != null && !string.IsNullOrEmpty(parseDataFond.Name))
            {
                partInfo.Name = parseDataFond.Name; // use our version, since it should contain color names / codes
            }

            // Only a blank DefaultYNumber is filled, using the back colour of the design's first
            // side to pick the matching number.
            if (parseDataFond != null && string.IsNullOrWhiteSpace(partInfo.DefaultYNumber))
            {
                partInfo.DefaultYNumber = parseDataFond.GetYNumberFromColor(design.FirstSide.BackColor);
            }

            // If file hits the db, replace the colors in the file based on the part in the db.
            if (parseDataFond != null)
            {
                // ELM only uses relatedparts with names populated as such
                foreach (var relatedPart in parseDataFond.RelatedParts)
                {
                    // Related parts are matched by PartName, ignoring case. File entries with no
                    // database match are left alone, and database entries missing from the file
                    // are not added.
                    var relatedPartfile = partInfo.RelatedParts.FirstOrDefault(orp => orp.PartName.Equals(relatedPart.PartName, StringComparison.OrdinalIgnoreCase));

                    if (relatedPartfile != null)
                    {
                        // The colour object is replaced only when the ARGB values differ. The zone
                        // colour list is always rebuilt from the database entry, whether or not
                        // the colour changed.
                        if (relatedPartfile.Color.Color.ToArgb() != relatedPart.Color.Color.ToArgb())
                        {
                            relatedPartfile.Color = new TapeColor(relatedPart.Color)
                            {
                                Name = relatedPart.Color.Name
                            };
                        }

                        relatedPartfile.ZoneColors.Clear();

                        foreach (var zoneColorEntry in relatedPart.ZoneColors)
                        {
                            relatedPartfile.ZoneColors.Add(zoneColorEntry);
                        }
                    }
                }
            }

            // Do this BEFORE converting shapes that use the lineObject (or fail to do so)
            UngroupGroupShapes(design);

            // Convert any schemes with multiple columns to the appropriate number of single column schemes.
            CreateDataSchemesForSchemesWithMultipleColumns(design);

            // Assigned only on the line-mode path; text and graphic designs never read it.
            bool isBwsAutoSizeTerminalBlockOverLimit;
            // Re-write in offsets in the entire design when necessary (based on mode and orientation)
            if (isLineMode)
            {
                // true when auto size AND terminal block AND current length is over printer limit
                isBwsAutoSizeTerminalBlockOverLimit = headerData.TryGetValue(_autoSizeHeaderKey, out var autoSize) && bool.TryParse(autoSize, out bool sizePropertyTrue) && sizePropertyTrue;
                // Find(0) looks up label 0 and may return null, in which case the null-conditional
                // treats it as having no override length.
                var firstSideLabelContent = design.Regions[0].LabelContents.Find(0);
                // An override length on label 0, or an auto-size BWS label not oriented Landscape,
                // selects the update with flags (true, false). Every other line-mode design gets
                // (false, true).
                if ((!((firstSideLabelContent?.OverrideLabelLength) is null)) || (isBwsAutoSizeTerminalBlockOverLimit && partInfo.OutputOrientation != LabelOutputOrientation.Landscape))
                {
                    // An override length or an auto-size design that is not landscape goes here
                    // with flags (true, false). LabelMark files use the LM6 helper and all others
                    // the BWS helper.
                    if (isLabelMarkFile)
                    {
                        UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForLM6(design, partInfo, true, false);
                    }
                    else
                    {
                        UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForBWS(design, partInfo, true, false);
                    }
                }
                else
                {
                    // All other line-mode designs get the flags (false, true) with the same choice
                    // of helper.
                    if (isLabelMarkFile)
                    {
                        UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForLM6(design, partInfo, false, true);
                    }
                    else
                    {
                        UpdateZoneContainerEntitiesHelper.UpdateZoneContainerEntitiesForBWS(design, partInfo, false, true);
                    }
                }
            }
            else // text/graphic mode
            {
                // Text and graphic designs go through the object-copy helpers instead. Only the
                // BWS variant takes the part's multi-column setting.
                if (isLabelMarkFile)
                {
                    UpdateObjectCopiesGraphicsMode.ManipulateObjectCopiesEntitiesForLm6(design);
                }
                else
                {
                    UpdateObjectCopiesGraphicsMode.ManipulateObjectCopiesEntitiesForBws(design, partInfo.IsMultiColumn);
                }
            }

            // Only prompt-at-print templates with more than one label content are checked.
            // Zone-container designs fail when a later label holds just a zone container with a
            // placeholder. Other designs pass only with exactly two contents and an empty second
            // one, so three or more contents always throw.
            if (isPromptAtPrint && isTemplate && design.FirstSide?.LabelContents?.Count > 1)
            {
                if (design.FirstSide.LabelEntities.Any(x => x is ZoneContainerEntity))
                { // Labels with one or more Zone Container Entities do not support multiple labels.
                    if (design.FirstSide.LabelContents.Any(lc => lc.LabelNumber > 0 &&
                                                                 lc.LabelEntities.Count == 1 &&
                                                                 lc.LabelEntities.First() is ZoneContainerEntity lz &&
                                                                 lz.LabelEntities.Any(e => e.IsPlaceholder())))
                    {
                        throw new Exception(AppConstants.MultiLabelTemplateException);
                    }
                }
                else
                {
                    if (design.FirstSide.LabelContents?.Count == 2)
                    {
                        if (!design.FirstSide.LabelContents[1].IsEmpty())
                        {
                            throw new Exception(AppConstants.MultiLabelTemplateException);
                        }
                    }
                    else
                    {
                        throw new Exception(AppConstants.MultiLabelTemplateException);
                    }
                }
            }

            // A per-entity pass over every non-container entity in every region. Each entity
            // matches at most one branch, because the type checks form an else-if chain.
            foreach (var region in design.Regions)
            {
                // 1. Set a fixed string setting for RichTextEntities to false (BWS sets to true).
                // This makes bold (pickmode) text behave more like ELM (no internal kerning).
                foreach (var entity in region.LabelEntities.GetNonContainerEntities())
                {
                    if (entity is RichTextEntity eRtf)
                    {
                        // Super- and subscript runs are removed before any auto-fit, so the fit is
                        // measured on the flattened text.
                        eRtf.Value.RemoveSuperAndSubScript();

                        // Text is re-fitted with the bounds converted from inches to dots via
                        // Common.DPI. Example: a 1.0 in × 0.25 in box at 96 DPI becomes 96 × 24.
                        eRtf.TrimVerticalMargins = false; // match EL

                        // Text entities with AutoFit true come from LM6 or ELM which don't perform their own autofit at printing time.
                        if (eRtf.AutoFit)
                        {
                            var bounds = eRtf.GetBounds();

                            AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(eRtf, eRtf.Value, new SizeF((float)(bounds.Width * Common.DPI), (float)(bounds.Height * Common.DPI)), false, false);
                        }
                    }
                    else if (entity is ImageEntity eImg && !eImg.IsPreprintedGraphic())
                    {
                        //  1a. Set monochromized on images (based on current printer)
                        eImg.MonochormizeImage = AppSettings.SelectedPrinterInformation?.PrinterData.ColorType == CymeNia.Common.ColorType.Monochrome;
                    }
                    else if (entity is BarcodeEntity eBarcode && eBarcode.HasHumanReadableEntities())
                    {
                        // 2. Check barcode HRT value: BWS uses 61 (Free) while ELM 0 (None) to represent disabled HRT.
                        if (eBarcode.HumanReadableLocation == PositionPoint.Free)
                        {
                            // Only an enabled human-readable location of Free is mapped to None;
                            // every other position is kept.
                            eBarcode.HumanReadableLocation = PositionPoint.None;
                        }
                    }
                    else if (entity is GroupEntity eGroup)
                    {
                        // The fix runs when no printer is selected or the selected printer is
                        // monochrome; colour printers keep the grouped colours as stored.
                        if (AppSettings.SelectedPrinterInformation == null ||
                            AppSettings.SelectedPrinterInformation.PrinterData.ColorType == CymeNia.Common.ColorType.Monochrome)
                        {
                            // ELM for Android will incorrectly receive ArgbColor with full alpha set
                            // as invalid with every other platform. Solve this by setting the Grouped
                            // polypolyline's to have same argbColor as the group.
                            foreach (var polyPolyLine in eGroup.EntityList.OfType<PolyPolyLineEntity>())
                            {
                                // A polyline counts as fillable when its fill is neither opaque
                                // black nor opaque white as built by FromArgb. For example, three
                                // red polylines make the whole entity take the group's colours,
                                // while one black among them turns only the red ones black.
                                var fillableStraws = polyPolyLine.PolyLines.Where(p =>
                                    p.FillColor != Color.FromArgb(0, 0, 0) &&
                                    p.FillColor != Color.FromArgb(255, 255, 255)).ToList();

                                // Either all or none, same as it was previously
                                if (fillableStraws.Count == polyPolyLine.PolyLines.Count)
                                {
                                    polyPolyLine.ForeColor = eGroup.ForeColor;
                                    polyPolyLine.BackColor = eGroup.BackColor;
                                }
                                else
                                {
                                    foreach (var straw in fillableStraws)
                                    {
                                        straw.FillColor = Color.Black;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 3. Remove labels that only contain frames / preprinted graphics in non-template files.
            if (!isTemplate)
            {
                // Templates keep their trailing frame-only labels here;
                // UpdateDesignForRunningTemplate clears them later when the template is run.
                RemoveLabelContentsContainingOnlyFramesOrPreprintGraphics(design);
            }

            // Only custom-app files have labels whose shared data schemes get unbound; other
            // application types keep their databinding.
            if (applicationType == AppType.Custom)
            {
                // 4. Remove unsupported databinding (only pertains to custom applications -- Edison bws apps are fine).
                RemoveUnsupportedDatabinding(design);
            }

            // 5. Convert template ImageEntities to be GraphicEntities
            ConvertTemplateImageEntities(design);

            // 6. Functionality in ELM layout grid and below encapsulate jobs of Auto-size label on printing.
            // So ELM supporting BWS feature of Auto-size label will be lost, Therefore the output length of the
            // label calculated and applied to the design.
            HandleAutoSizeLabels(design, partInfo, isAutoSizeFromBws, isLineMode);

            // 7. Due to bogus magic numbers for BWS, there may be ImageEntities that are the wrong bounds on open. Correct that here.
            // North Star works on all platforms (even MacOS w / Skia since the barcode isn't an image, but is rendered as graphics on screen)
            foreach (var barcode in design.Regions[0].LabelEntities.OfType<BarcodeEntity>())
            {
                // Only top-level barcodes of the first region are checked. DataMatrix and
                // NorthStar barcodes are forced to a square X/Y ratio of 1.
                if (barcode.BarcodeType == BarcodeType.DataMatrix ||
                    barcode.BarcodeType == BarcodeType.NorthStar)
                {
                    if (barcode.XYRatio != 1)
                        barcode.XYRatio = 1;
                }
            }
        }

        /// <summary>
        /// Walks labels numbered above 0 from the last one backwards and stops at the first label
        /// that holds anything else. For labels 0 to 4 where 3 and 4 contain only frames, 4 and 3
        /// are deleted, and a frame-only label 1 before text in label 2 is kept.
        /// </summary>
        private static void RemoveLabelContentsContainingOnlyFramesOrPreprintGraphics(Design udfDesign)
        {
            List<int> labelNumbersToRemove = new List<int>();
            foreach (var labelContent in udfDesign.FirstSide.LabelContents.Where(lc => lc.LabelNumber > 0).Reverse())
            {
                // All is true for an empty entity list, so labels with no entities at all are
                // removed as well.
                if (labelContent.LabelEntities.All(x => x.IsFrame() || x.IsPreprintedGraphic()))
                {
                    labelNumbersToRemove.Add(labelContent.LabelNumber);
                }
                else
                {
                    break;
                }
            }

            // Deletion happens after the scan so the LabelContents sequence is not changed while
            // it is being enumerated, and it runs from the highest label number down.
            foreach (var labelNumber in labelNumbersToRemove)
            {
                udfDesign.FirstSide.DeleteLabel(labelNumber, true);
            }
        }

        /// <summary>
        /// A missing key gives false, "True" or "false" in any case parse normally, and any other
        /// text throws FormatException from Convert.ToBoolean.
        /// </summary>
        public bool IsPromptAtPrint()
        {
            return Convert.ToBoolean(GetHeaderValue(_promptAtPrintHeaderKey));
        }
        // loads library for new label
        public void CreateNew(string filename)
        {
            // FileName must be set first because its setter computes _fileFormat, which the new
            // header below copies. Both dates take the same creation instant.
            FileName = filename;
            _createdDateTime = DateTime.Now;
            NumberLabelCopies = 1;
            IsElmCreatedFile = true;
            UsePrinterLength = true;
            // Replaces the header wholesale. Keys set earlier on the old dictionary, including
            // PartInfo, are gone until a setter or Save writes them again. Both dates use the
            // invariant full "F" pattern that Open parses back.
            HeaderData = new Dictionary<string, string>
            {
                [ElmHeaderKey] = ElmHeaderKey,
                [_createdDateHeaderKey] = _createdDateTime.ToString("F", DateTimeFormatInfo.InvariantInfo),
                [_lastSaveDateHeaderKey] = _createdDateTime.ToString("F", DateTimeFormatInfo.InvariantInfo),
                [_fileFormatHeaderKey] = _fileFormat,
                [UsePrinterLengthHeaderKey] = UsePrinterLengthHeaderKey,
            };
        }

        /// <summary>
        /// CreateNew runs first so the design and part land in the fresh header. IsLineMode is
        /// assigned after UdfDesign to override the value the setter derived from the design.
        /// </summary>
        public void CreateNewFromDesign(string filename, CymeNia.UDF.Design design, LabelPartInfo partInfo, bool isLineMode)
        {
            CreateNew(filename);
            HasMultipleLabelSets = false;
            UdfDesign = design;
            IsLineMode = isLineMode;
            PartInfo = partInfo;
            // The PartInfo setter skips when the same object is already cached, so this explicit
            // write makes sure the new header always holds the part XML.
            SetHeaderValue(PartInfoHeaderKey, partInfo.GetBasicDataXmlString());
        }

        /// <summary>
        /// Prepares a template design for running. Every entity is locked in place, gaps in zone
        /// line numbers are filled, and placeholder and selection state is set. Each region is then
        /// cloned into TemplateRegions after its own edits, and finally the contents of regions 0
        /// and 1 are cleared.
        /// </summary>
        public static void UpdateDesignForRunningTemplate(CymeNia.UDF.Design templateDesign, bool isLabelMarkFile)
        {
            templateDesign.TemplateRegions.Clear();
            var toRemove = new Dictionary<EntityBase, Region>();

            foreach (var region in templateDesign.Regions)
            {
                // Each region is tied back to this design before its entities are edited and the
                // region is cloned.
                region.OwnerDesign = templateDesign;

                foreach (EntityBase entity in region.LabelEntities)
                {
                    entity.CanMove = false;
                    entity.ResizePattern = ResizeHandleType.None;

                    if (entity is ZoneContainerEntity zoneEntity)
                    {
                        // Collects the line numbers of rich text entities in this zone so gaps can
                        // be filled below; other entity types are locked but not counted.
                        int maxCreatedLineNumber = 0;
                        List<int> linesWithEntities = new List<int>();
                        // An empty zone container is queued for removal instead of being removed
                        // now, which would change LabelEntities during the enumeration.
                        if (zoneEntity.LabelEntities.Count == 0)
                        {
                            toRemove.Add(zoneEntity, region);
                            continue;
                        }

                        foreach (var zEntity in zoneEntity.LabelEntities)
                        {
                            if (zEntity is RichTextEntity rEntity)
                            {
                                maxCreatedLineNumber = Math.Max(maxCreatedLineNumber, rEntity.LineNumber);
                                linesWithEntities.Add(rEntity.LineNumber);
                            }

                            zEntity.CanMove = false;
                            zEntity.ResizePattern = ResizeHandleType.None;
                        }

                        for (int i = 0; i < maxCreatedLineNumber; i++)
                        {
                            if (!linesWithEntities.Any(x => x == i))
                            {
                                InsertBlankLineIntoZoneEntity(zoneEntity, i);
                            }
                        }

                        // ELM does not preserve trailing lines when a line range is specified. To ensure these lines remain preserved, we must manually add them.
                        if (zoneEntity.DefaultLineHeightHint != 0)
                        {
                            if (zoneEntity.LabelEntities.Where(x => x is RichTextEntity && ((RichTextEntity)x).LineNumber == maxCreatedLineNumber).FirstOrDefault() is RichTextEntity lastLabelEntity)
                            {
                                // if less than zone bounds remove one line
                                if (lastLabelEntity.GetBounds().Bottom + zoneEntity.DefaultLineHeightHint.DotsToInches() < zoneEntity.ZoneBounds.Height)
                                {
                                    // how many lines missing?
                                    for (int i = 0; i < (int)Math.Floor((zoneEntity.ZoneBounds.Height - lastLabelEntity.GetBounds().Bottom) / zoneEntity.DefaultLineHeightHint.DotsToInches()); i++)
                                    {
                                        // Appended lines continue the numbering after the current
                                        // maximum.
                                        InsertBlankLineIntoZoneEntity(zoneEntity, ++maxCreatedLineNumber);
                                    }
                                }
                            }
                        }
                    }
                }

                // Queued empty zone containers are removed after the loop, once the region's
                // entity list is no longer being enumerated.
                foreach (var pair in toRemove)
                {
                    pair.Value.RemoveLabelEntity(pair.Key);
                }

                // A snapshot is taken after the removals. The barcode and text passes below work
                // on this list, not on the live collection.
                var nonContainerEntities = region.LabelEntities.GetNonContainerEntities().ToList();
                List<Guid> humanReadableEntities = new List<Guid>();
                // Non-LabelMark files: only placeholder barcodes stay selectable, and the
                // human-readable text entities of each barcode copy its placeholder state. Their
                // IDs are recorded so the text pass below does not blank them.
                if (!isLabelMarkFile)
                {
                    foreach (var barcode in nonContainerEntities.OfType<BarcodeEntity>())
                    {
                        if (barcode.IsPlaceholder())
                        {
                            barcode.CanSelect = true;
                        }
                        else
                        {
                            barcode.CanSelect = false;
                        }

                        // Human-readable entities are found by ID among the snapshot and cast to
                        // RichTextEntity. Each keeps its own ID as TemplateObjectId, and only a
                        // placeholder barcode's text gets the localized value prompt.
                        if (barcode.HasHumanReadableEntities())
                        {
                            foreach (var id in barcode.HumanReadableEntities)
                            {
                                humanReadableEntities.Add(id);
                                foreach (var labelEntity in nonContainerEntities)
                                {
                                    if (labelEntity.ID == id)
                                    {
                                        var entityRtf = (RichTextEntity)labelEntity;
                                        entityRtf.TemplateObjectId = labelEntity.ID;
                                        if (barcode.IsPlaceholder())
                                        {
                                            entityRtf.SetIsPlaceholder(true);
                                            entityRtf.SetTemplatePrompt("TextPropertyView_ValueLabel".Localize());
                                        }
                                        else
                                        {
                                            entityRtf.SetIsPlaceholder(false);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (var richTextEntity in nonContainerEntities.OfType<RichTextEntity>())
                    {
                        // Placeholder and pick-list text gets a fixed size and keeps its full text
                        // in TemplateValueText. Except for date-time and human-readable entities,
                        // each paragraph is then cut to its first run and that run emptied. For
                        // example, runs "Cable " and "A1" become one empty run.
                        if (richTextEntity.IsPlaceholder() || richTextEntity.HasPickList())
                        {
                            richTextEntity.IsFixedSize = true;
                            richTextEntity.SetProperty("TemplateValueText", richTextEntity.Value.Text);
                            if (richTextEntity.IsDateTimeEntity(templateDesign))
                            {
                                continue;
                            }

                            EntityBase entity = richTextEntity;
                            if (humanReadableEntities.Contains(entity.ID) ||
                                humanReadableEntities.Contains(entity.TemplateObjectId))
                            {
                                continue;
                            }

                            var paragraphs = richTextEntity.Value.Paragraphs;
                            foreach (var paragraph in paragraphs)
                            {
                                while (paragraph.Runs.Count > 1)
                                {
                                    paragraph.Runs.RemoveAt(1);
                                }

                                if (paragraph.Runs.Count == 1)
                                {
                                    if (paragraph.Runs[0].Text == string.Empty &&
                                        !richTextEntity.IsPlaceholder() &&
                                        !richTextEntity.HasPickList())
                                    {
                                        richTextEntity.CanSelect = false;
                                    }

                                    paragraph.Runs[0].Text = string.Empty;
                                }
                            }
                        }
                        else if (!richTextEntity.IsPlaceholder() && !richTextEntity.HasPickList())
                        {
                            // Make sure that Non placeholder RTEs are unselectable (for instance, the SemistandardV1 PCPLUS label in < 2.x did not mark its value Entity as a placeholder)
                            richTextEntity.CanSelect = false;
                        }
                    }
                }
                else
                {
                    // LabelMark files: each dynamic entity is prompted by its Name. Selectable,
                    // unlocked text and barcodes become placeholders, and that text is blanked the
                    // same way, without the human-readable skip.
                    foreach (EntityWithDynamicProperties entity in nonContainerEntities.OfType<EntityWithDynamicProperties>())
                    {
                        entity.SetTemplatePrompt(entity.Name);
                    }

                    foreach (RichTextEntity richTextEntity in nonContainerEntities.OfType<RichTextEntity>())
                    {
                        if (richTextEntity.CanSelect && !richTextEntity.IsLocked)
                        {
                            if (richTextEntity is EntityWithDynamicProperties entityDynamicProperties)
                            {
                                entityDynamicProperties.SetProperty(DynamicPropertyConstants.Placeholder, true);
                            }
                            richTextEntity.IsFixedSize = true;
                            richTextEntity.SetProperty("TemplateValueText", richTextEntity.Value.Text);
                            if (richTextEntity.IsDateTimeEntity(templateDesign))
                            {
                                continue;
                            }
                            var paragraphs = richTextEntity.Value.Paragraphs;
                            foreach (var paragraph in paragraphs)
                            {
                                while (paragraph.Runs.Count > 1)
                                {
                                    paragraph.Runs.RemoveAt(1);
                                }

                                if (paragraph.Runs.Count == 1)
                                {
                                    paragraph.Runs[0].Text = string.Empty;
                                }
                            }
                        }
                    }

                    foreach (BarcodeEntity barcode in nonContainerEntities.OfType<BarcodeEntity>())
                    {
                        if (barcode.CanSelect && !barcode.IsLocked)
                        {
                            barcode.SetProperty(DynamicPropertyConstants.Placeholder, true);
                        }
                    }
                }

                // Date-time entities of the region are refreshed after placeholder text has been
                // blanked.
                templateDesign.UpdateDateTimeEntities(region, false);

                // Labels above 0 holding only frames or preprinted graphics are emptied, and so is
                // a label whose first zone container is empty when it has at most one label copy
                // and one row copy.
                foreach (var label in region.LabelContents.Where(lc => lc.LabelNumber > 0))
                {
                    if (label.LabelEntities.All(x => x.IsFrame() || x.IsPreprintedGraphic()))
                    {
                        label.LabelEntities.Clear();
                    }
                    else if (label.LabelEntities.Any(x => x is ZoneContainerEntity) &&
                        ((ZoneContainerEntity)label.LabelEntities.Where(x => x is ZoneContainerEntity).First()).LabelEntities.Count <= 0 &&
                        label.LabelCopies <= 1 &&
                        label.RowCopies <= 1)
                    {
                        //Bartender can only return 1 label content for image template with multi-label setting. Clearing label Entities in this instance to prevent crash
                        label.LabelEntities.Clear();
                    }
                }

                // The range spans every label index in the region, so any content left empty by
                // the steps above is dropped before the clone.
                region.RemoveEmptyLabelContents(Enumerable.Range(0, region.LabelContents.Count), false);

                // The clone captures the region after all of its edits; the later clearing of
                // Regions does not affect it.
                templateDesign.TemplateRegions.Add(region.Clone(true));
            }

            // Only regions 0 and 1 are cleared; further regions keep their content.
            templateDesign.Regions[0].LabelEntities.Clear();
            templateDesign.Regions[0].LabelContents.Clear();
            if (templateDesign.Regions.Count > 1)
            {
                templateDesign.Regions[1].LabelEntities.Clear();
                templateDesign.Regions[1].LabelContents.Clear();
            }
        }

        /// <summary>
        /// Refreshes every header the class manages and then serializes. The layout matches what
        /// Open reads back: the first design carries the header, and further designs follow without
        /// one.
        /// </summary>
        public void Save(Stream stream, AppType appType)
        {
            // AppName follows the current line mode, and the AppType header takes the caller's
            // appType rather than ApplicationType.
            SetHeaderValue("AppName", IsLineMode ? AppConstants.TextLabels : AppConstants.CustomProAppName);

            if (IsElmCreatedFile)
            {
                SetHeaderValue(ElmHeaderKey, ElmHeaderKey);
            }
            if (UsePrinterLength)
            {
                SetHeaderValue(UsePrinterLengthHeaderKey, UsePrinterLengthHeaderKey);
            }
            else
            {
                RemoveHeaderValue(UsePrinterLengthHeaderKey);
            }
            if (IsVoiceCreatedLabel)
            {
                SetHeaderValue(IsVoiceCreatedLabelKey, IsVoiceCreatedLabelKey);
            }
            SetHeaderValue(_appTypeHeaderKey, appType.ToString());
            // A file opened without a CreateDate header has default(DateTime) here, and that value
            // is written.
            SetHeaderValue(_createdDateHeaderKey, _createdDateTime.ToString("F", DateTimeFormatInfo.InvariantInfo));
            SetHeaderValue(_lastSaveDateHeaderKey, DateTime.Now.ToString("F", DateTimeFormatInfo.InvariantInfo));

            // The part XML is refreshed from the live object so edits made on PartInfo itself are
            // saved.
            SetHeaderValue(PartInfoHeaderKey, PartInfo.GetBasicDataXmlString());

            HasElmUpdatedThumbnail = true;

            // Only a null value is filled from the app setting; an explicit true or false stays as
            // set.
            if (ShowThumbnails == null)
            {
                var value = AppSettings.ShowThumbnails;
                ShowThumbnails = value;
            }

            if (MultiPartFileInfo != null)
            {
                // The multipart JSON is written into HeaderData before the first design is
                // serialized, so the header on disk holds the current design count.
                // MultiPartDesigns[0] is serialized, not UdfDesign.
                this.SetHeaderValue(_multiDesignHeaderKey, this.GetMultipartDataAsString());
                var serializer = new UdfSerializer();
                serializer.Serialize(stream, MultiPartDesigns[0], HeaderData);
                for (int i = 1; i < MultiPartDesigns.Count; i++)
                {
                    serializer.Serialize(stream, MultiPartDesigns[i]);
                }
            }
            else
            {
                var serializer = new UdfSerializer();
                serializer.Serialize(stream, UdfDesign, HeaderData);
            }
        }

        /// <summary>
        /// The same Convert.ToBoolean rules as IsPromptAtPrint: missing is false and non-boolean
        /// text throws.
        /// </summary>
        public bool IsAutoSizeFromBWS()
        {
            return Convert.ToBoolean(GetHeaderValue(_autoSizeHeaderKey));
        }

        /// <summary>
        /// Rewrites a file on disk with a new thumbnail and the updated-thumbnail flag, keeping
        /// every design in order. The design count follows the same rules Open uses: the multipart
        /// JSON count, else 2 for a non-empty wire marker part, else 1.
        /// </summary>
        public static void UpdateThumbnail(byte[] thumbnail, string fullFilePath)
        {
            var serializer = new UdfSerializer();
            Dictionary<string, string> headerData;

            Design design;
            var otherDesigns = new List<Design>();
            using (var inputStream = File.OpenRead(fullFilePath))
            {
                // The whole file is read into memory and the input stream closed before
                // File.Create truncates the same path.
                design = serializer.Deserialize(inputStream, out headerData);
                var designCount = headerData.TryGetValue(_multiDesignHeaderKey, out var multiDesign) && !string.IsNullOrEmpty(multiDesign)
                    ? JsonConvert.DeserializeObject<MultiPartFileInfo>(multiDesign).NumberOfDesigns
                    : (headerData.TryGetValue(_wireMarkerPartInfoHeaderKey, out var wireMarker) && !string.IsNullOrEmpty(wireMarker) ? 2 : 1);
                for (int i = 1; i < designCount; i++)
                {
                    otherDesigns.Add(serializer.Deserialize(inputStream));
                }
            }

            if (headerData.ContainsKey(_hasElmUpdatedThumbnailKey))
            {
                headerData[_hasElmUpdatedThumbnailKey] = true.ToString();
            }
            else
            {
                headerData.Add(_hasElmUpdatedThumbnailKey, true.ToString());
            }

            // Only the first design gets the thumbnail; the other designs are written back
            // unchanged.
            design.ThumbnailView = new MemoryStream(thumbnail);

            using (var outputStream = File.Create(fullFilePath))
            {
                serializer.Serialize(outputStream, design, headerData);
                foreach (var otherDesign in otherDesigns)
                {
                    serializer.Serialize(outputStream, otherDesign);
                }
            }
        }

        /// <summary>
        /// Json.NET output of the whole MultiPartFileInfo, including every per-design header
        /// dictionary.
        /// </summary>
        protected string GetMultipartDataAsString()
        {
            return JsonConvert.SerializeObject(this.MultiPartFileInfo);
        }

        /// <summary>
        /// Returns null for the JSON literal null and throws on malformed text; Open uses the
        /// result without a null check.
        /// </summary>
        protected MultiPartFileInfo GetMultipartDataFromString(string multipartData)
        {
            return JsonConvert.DeserializeObject<MultiPartFileInfo>(multipartData);
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value.
        /// </summary>
        public string GetHeaderValue(string key)
        {
            return GetHeaderValue(HeaderData, key);
        }

        protected string GetHeaderValue(Dictionary<string, string> headerData, string key)
        {
            // Does not guard against a null dictionary; the instance overload always passes the
            // non-null HeaderData.
            return headerData.TryGetValue(key, out var result) ? result : null;
        }

        public void SetHeaderValue(string key, string value)
        {
            SetHeaderValue(HeaderData, key, value);
        }

        /// <summary>
        /// Adds or overwrites, so it never throws on a duplicate key. A null value is stored as an
        /// entry, which GetHeaderValue cannot tell from a missing key.
        /// </summary>
        protected void SetHeaderValue(Dictionary<string, string> headerData, string key, string value)
        {
            if (!headerData.ContainsKey(key))
            {
                headerData.Add(key, value);
            }
            else
            {
                headerData[key] = value;
            }
        }

        /// <summary>
        /// Removing a missing key does nothing.
        /// </summary>
        protected void RemoveHeaderValue(string key)
        {
            if (HeaderData.ContainsKey(key))
            {
                HeaderData.Remove(key);
            }
        }

        /// <summary>
        /// Works on a snapshot of each region's entities because ungrouping removes and adds
        /// entities. Nested groups added back from a group are not in the snapshot, so only
        /// top-level groups are ungrouped in one call.
        /// </summary>
        private static void UngroupGroupShapes(CymeNia.UDF.Design design)
        {
            foreach (var region in design.Regions)
            {
                foreach (EntityBase e in region.LabelEntities.ToList())
                {
                    if (e is GroupEntity group)
                    {
                        // patch panel labels contain semantic meaning to internal grouped members. Do not ungroup grouped members in these label styles.
                        if (group.ShapeTypeId.ToString().Equals("006A4243-C44E-47D3-86E4-690ADD99A87E",
                                                               StringComparison.OrdinalIgnoreCase) ||
                            group.ShapeTypeId.ToString().Equals("A01C2EE7-92DC-4E37-B440-D677516414B1",
                                                               StringComparison.OrdinalIgnoreCase) ||
                            group.Name.Contains("Border"))
                        {
                            foreach (var child in group.EntityList)
                            {
                                child.Parent = group;
                            }
                            continue;
                        }
                        // This is super silly, but I have to store the label conents from where the group originally existed and explicitly set them
                        // on ungrouped-grouped-member shapes.
                        // Previously I tried to look at the group content's enclosing rect except a label could have the grouped entities, and the group entity
                        // itself wasn't even in the same label? Also, group.labelContents.Clear() doesn't do what said, so that didn't work either.
                        var labelNumbers = region.GetLabelEntityLabelContents(group);
                        region.RemoveLabelEntites(new[] { group }, true);

                        // rotating a group's bounds isn't a good way to calculate new position location, since it's not uniform.
                        // Use the group's raw height/width/rotation (not the bounds) and calculate new postiion from there
                        var groupCentre = new RectangleF(group.Position, new SizeF((float)group.Width, (float)group.Height)).GetCenter();
                        foreach (var entity in group.EntityList)
                        {
                            var centre = new RectangleF(entity.Position, new SizeF((float)entity.Width, (float)entity.Height)).GetCenter();
                            centre = centre.Rotate(groupCentre, group.Rotation);

                            // calculate the top left corner for the element so that the rotation target is at its centre
                            var rotatedPosition = new PointF((float)(centre.X - entity.Width / 2), (float)(centre.Y - entity.Height / 2));

                            // The child's rotation is replaced by the group's rotation, not added
                            // to its own.
                            entity.Rotation = group.Rotation;
                            entity.IsInGroup = false;
                            entity.Position = rotatedPosition;
                            region.AddLabelEntity(entity, labelNumbers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per region, top-level LineEntity objects become PolyPolyLineEntity objects in the same
        /// label. Lines inside groups are replaced at their original index, and zone text with
        /// HintText gets a fixed shape type. Top-level removals and additions wait until the
        /// enumeration ends.
        /// </summary>
        private static void ConvertToLatestDesign(CymeNia.UDF.Design design)
        {
            foreach (var region in design.Regions)
            {
                var localLines = new List<EntityBase>();
                var localTempLines = new List<KeyValuePair<int, EntityBase>>();

                foreach (var e in region.LabelEntities)
                {
                    // converts the legacy LineEntity object, which was previously used to render temporary bounding lines in the UI, into the more current PolyPolyLineEntity
                    if (e is LineEntity line)
                    {
                        // Find line number from entity
                        var labelNumber = region.LabelEntities.Where(x => x.Equals(line)).GetLabelNumbers().ToList().First();
                        // Create and configure temp line object for new design
                        var tempLine = ConvertLineObject(line);
                        // A fixed shape type id is given to every converted line, inside and
                        // outside groups alike.
                        tempLine.ShapeTypeId = new Guid("494F4483-C461-42DB-8E0E-29FAEB8DF3E9");

                        // Store for removal from legacy design and insertion into new design
                        localLines.Add(line);
                        localTempLines.Add(new KeyValuePair<int, EntityBase>(labelNumber, tempLine));
                    }

                    // converts the same legacy LineEntity object, but where it is contained within a group (which was sometimes used to define embedded-magnet boundry)
                    if (e is GroupEntity eG)
                    {
                        var localGroupLines = new List<EntityBase>();
                        var localGroupTempLines = new List<KeyValuePair<int, EntityBase>>();

                        foreach (var entity in eG.EntityList)
                        {
                            if (entity is LineEntity grLine)
                            {
                                // The original index is captured before any removal. Inserting in
                                // ascending order then restores positions. For example, entities
                                // A, L1, B, L2 become A, B, then A, P1, B, and finally A, P1, B,
                                // P2.
                                var index = eG.EntityList.IndexOf(grLine);
                                var tempLine = ConvertLineObject(grLine);

                                tempLine.ShapeTypeId = new Guid("494F4483-C461-42DB-8E0E-29FAEB8DF3E9");
                                tempLine.IsInGroup = true;

                                localGroupLines.Add(grLine);
                                localGroupTempLines.Add(new KeyValuePair<int, EntityBase>(index, tempLine));
                            }
                        }

                        // remove things from group separately so that entities in GroupEntity are not modified while being enumerated
                        foreach (var entity in localGroupLines)
                        {
                            eG.RemoveEntity(entity);
                        }

                        // now insert things in appropriate order into temporary lines
                        foreach (var tempEntity in localGroupTempLines)
                        {
                            eG.InsertEntity(tempEntity.Key, tempEntity.Value);
                        }
                    }

                    // retro-set ShapeTypeId on each RTE contained in a ZoneContainerEntity which contains a hintText property. 
                    // In the past, the ShapeTypeId was not retained on these particular types of Rich text entities, although they should have been of the "SingleLine RichText" type.
                    if (e is ZoneContainerEntity eZ)
                    {
                        // Every entity in the zone is iterated as RichTextEntity; only those with
                        // HintText get the shape type id.
                        foreach (RichTextEntity richTextEntity in eZ.LabelEntities)
                        {
                            if (richTextEntity != null && richTextEntity.HintText != null)
                            {
                                richTextEntity.ShapeTypeId = new Guid("F69D13A3-48FB-4ABB-97D5-64414CC15B2B");
                            }
                        }
                    }
                }

                // Remove old level entities and replace with new level entities
                foreach (var line in localLines)
                {
                    region.RemoveLabelEntity(line);
                }
                foreach (var locLine in localTempLines)
                {
                    // The replacement line goes into the first label that held the old line, as
                    // found during the scan.
                    region.AddLabelEntity(locLine.Value, (int)locLine.Key);
                }
            }
        }

        /// <summary>
        /// Builds an open, unfilled two-point polyline with the line's position, rotation, colours
        /// and thickness. The points are made relative to the position. For example, position (1,
        /// 2) with points (1, 2) and (3, 2) gives (0, 0) and (2, 0).
        /// </summary>
        private static PolyPolyLineEntity ConvertLineObject(LineEntity line)
        {
            // The entity comes from EntityFactory by a fixed type id and is cast to
            // PolyPolyLineEntity.
            var tempLine = (PolyPolyLineEntity)EntityFactory.GetLabelObject(Guid.Parse("3ED3AD31-8011-4D20-B127-51BC56A0BED3"));

            // define points relative to its position
            var point1 = line.Point1;
            var point2 = line.Point2;

            point1 = point1.Offset(-line.Position.X, -line.Position.Y);
            point2 = point2.Offset(-line.Position.X, -line.Position.Y);

            // Create polyline
            var tempPolyLine = new PolyLine();
            tempPolyLine.Points.Add(point1);
            tempPolyLine.Points.Add(point2);
            tempPolyLine.Closed = false;
            tempPolyLine.Filled = false;

            tempLine.AddPolyLine(tempPolyLine);
            tempLine.Rotation = line.Rotation;
            tempLine.Position = line.Position;
            tempLine.IsClosed = false;
            tempLine.IsFilled = false;
            tempLine.BackColor = line.BackColor;
            tempLine.ForeColor = line.ForeColor;
            tempLine.LineThickness = line.LineThickness;

            return tempLine;
        }

        private static void InsertBlankLineIntoZoneEntity(ZoneContainerEntity zoneEntity, int lineNumber)
        {
            // The first zone entity must exist and be a RichTextEntity. Callers only reach this
            // for non-empty zones, because empty ones were skipped earlier.
            var labelEntity = zoneEntity.LabelEntities.First();
            var cloneLabelEntity = labelEntity.Clone() as RichTextEntity;
            cloneLabelEntity.DataSchemeId = Guid.Empty;
            cloneLabelEntity.SetHasPickList(false);
            cloneLabelEntity.SetIsPlaceholder(false);
            cloneLabelEntity.SetTemplatePrompt("");
            // The blank clone keeps the template's styling but drops its binding, pick list,
            // placeholder and prompt. It is one line height tall and locked, and it is appended,
            // so entity order need not match line order.
            cloneLabelEntity.LineNumber = lineNumber;
            cloneLabelEntity.Value.Text = "";
            cloneLabelEntity.Height = zoneEntity.DefaultLineHeightHint.DotsToInches();
            cloneLabelEntity.CanSelect = false;
            cloneLabelEntity.CanMove = false;
            cloneLabelEntity.ResizePattern = ResizeHandleType.None;

            zoneEntity.AddLabelEntity(cloneLabelEntity);
        }

        // Custom pro does not support databinding to anything more than zero.
        private static void RemoveUnsupportedDatabinding(Design udfDesign)
        {
            // In each label, data-bound entities are grouped by scheme ID. Any scheme used by two
            // or more entities in that label is unbound from all of them. For example, three
            // entities on scheme S and one on scheme T leave the three with Guid.Empty and keep T.
            foreach (var labelContent in udfDesign.FirstSide.LabelContents)
            {
                var idsGrouped = labelContent.LabelEntities.OfType<IDataBoundEntity>().ToLookup(de => de.DataSchemeId);
                foreach (var schemeGroup in idsGrouped)
                {
                    if (schemeGroup.Count() > 1)
                    {
                        foreach (var dataBoundEntity in schemeGroup)
                        {
                            dataBoundEntity.DataSchemeId = Guid.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Placeholder images become a grey SVG group with the same bounds and labels, carrying
        /// name, template id, print flag, ratio flag, prompt and prompt order, marked as a centred
        /// placeholder. Static placeholders, and non-placeholders with a prompt, become
        /// unselectable.
        /// </summary>
        private static void ConvertTemplateImageEntities(Design udfDesign)
        {
            List<EntityBase> toRemove = new List<EntityBase>();
            foreach (var region in udfDesign.Regions)
            {
                // Iterates a copy because placeholder replacements are added to the region during
                // the loop, while originals are only queued.
                foreach (var labelEntity in region.LabelEntities.ToList())
                {
                    if (labelEntity is ImageEntity imageEntity)
                    {
                        if (imageEntity.IsPlaceholder())
                        {
                            // Duplicate placeholder and make it non-placeholder with blank (i.e. grey box).
                            var labelEntitiesBounds = imageEntity.GetBounds();
                            var labelEntitiesLabelNumbers = region.GetLabelEntityLabelContents(imageEntity);

                            GroupEntity entity;

                            // The grey box is read from an SVG embedded in this assembly and sized
                            // to the original image's bounds.
                            using (Stream stream = typeof(LabelDesignFile).GetTypeInfo().Assembly.GetManifestResourceStream("BelneNor.SVG.UI.placeholder_image.svg"))
                            {
                                // Decent size of the grey box.
                                entity = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(stream, string.Empty, System.Drawing.Color.LightGray, labelEntitiesBounds, Color.FromArgb(255, 255, 255, 255), true, true, true);
                            }
                            // Placed at the original bounds' top-left corner, and SaveBounds then
                            // records those bounds on the new group.
                            entity.Position = new PointF((float)labelEntitiesBounds.Left, (float)labelEntitiesBounds.Top);

                            TemplateImageShape.SaveBounds(labelEntitiesBounds, entity);

                            entity.ShapeTypeId = new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1");
                            entity.Name = imageEntity.Name;
                            entity.TemplateObjectId = imageEntity.TemplateObjectId;
                            entity.CanPrint = imageEntity.CanPrint;

                            entity.SetMainRatioImageFlag(imageEntity.GetMainRatioImageFlag());
                            entity.SetTemplatePrompt(imageEntity.GetTemplatePrompt());

                            // The prompt order is copied only when the image has one; it is stored
                            // as an int dynamic property.
                            if (imageEntity.GetTemplatePromptOrder() is var order && order != null)
                            {
                                entity.SetProperty("TEMPLATE_PROMPT_ORDER", (int)order);
                            }

                            // Algorithm elsewhere needs this for things to work properly
                            entity.SetIsPlaceholder(true);
                            entity.SetCenterImageFlag(true);

                            toRemove.Add(imageEntity);
                            region.AddLabelEntity(entity, labelEntitiesLabelNumbers);
                        }

                        // This also runs for a placeholder image that was just queued for removal,
                        // so its original object gets the same selection rule.
                        if (imageEntity.IsStaticPlaceholder() || (!imageEntity.IsPlaceholder() && imageEntity.GetTemplatePrompt() != string.Empty))
                        {
                            imageEntity.CanSelect = false;
                        }
                    }
                }

                foreach (var label in toRemove)
                {
                    region.RemoveLabelEntites(toRemove, true);
                }
            }
        }

        // some labels (namely pump caps) are special and require this functionality when auto-size on. Templates don't support AutoSize for some reason.
        private static void HandleAutoSizeLabels(CymeNia.UDF.Design design, LabelPartInfo partInfo, bool isAutoSizeFromBws, bool isLineMode)
        {
            // Only auto-size files outside line mode are handled; everything else returns without
            // changes.
            if (!isAutoSizeFromBws || isLineMode)
            {
                return;
            }

            var newOverrideLen = 0.0;
            var hasLabelOverride = false;
            foreach (var region in design.Regions)
            {
                // Each region's last label decides the mode. Once any region sets
                // hasLabelOverride, it stays true for the remaining regions.
                var regionLabelContent = region.LabelContents.Last();
                if (regionLabelContent?.OverrideLabelLength != null)
                {
                    hasLabelOverride = true;  // bool flag to decide which value to consider while setting label output length.
                }

                foreach (var labelContent in region.LabelContents)
                {
                    // Without an override on the last label, existing override lengths are folded
                    // into the maximum and cleared, and that label is not measured.
                    if (!hasLabelOverride && labelContent.OverrideLabelLength != null)
                    {
                        newOverrideLen = Math.Max(newOverrideLen, labelContent.OverrideLabelLength.Value);
                        labelContent.OverrideLabelLength = null;
                    }
                    else
                    {
                        // AutoSizeFromBws - Recalculate the length of labels using their entities
                        var contentMaxBound = 0d;
                        var contentMinBound = double.PositiveInfinity;
                        // Find bound size of contents
                        if (partInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                        {
                            foreach (var labelEntity in labelContent.LabelEntities)
                            {
                                if (!labelEntity.IsFrame())
                                {
                                    contentMinBound = Math.Min(contentMinBound, labelEntity.Position.X);

                                    contentMaxBound = Math.Max(contentMaxBound, labelEntity.Position.X + labelEntity.Width);
                                }
                            }
                            if (contentMinBound < 0)
                            {
                                contentMinBound = 0;
                            }
                        }
                        else
                        {
                            foreach (var labelEntity in labelContent.LabelEntities)
                            {
                                if (!labelEntity.IsFrame())
                                {
                                    contentMinBound = Math.Min(contentMinBound, labelEntity.Position.Y);

                                    contentMaxBound = Math.Max(contentMaxBound, labelEntity.Position.Y + labelEntity.Height);
                                }
                            }
                            if (contentMinBound < 0) { contentMinBound = 0; }
                        }

                        // The length is start plus end, which mirrors the leading margin at the
                        // far end. For example, content spanning 0.2 to 1.5 gives 1.7, then the
                        // ceiling of 1.7 times PrinterUnitsToDots. A label with no non-frame
                        // entities keeps an infinite start and is skipped.
                        var smallestShapePossible = contentMinBound + contentMaxBound;
                        if (smallestShapePossible != double.PositiveInfinity && smallestShapePossible > 0)
                        {
                            // In override mode a label's own override is raised to at least the
                            // measured length, and a shorter override is lifted to it.
                            if (hasLabelOverride) // If the value already has the override length, it just set the minimum value for the final length.
                            {
                                // We seem to not convert to inches and back to dots here anymore... LabelPartInfo needs it in dots, returns in dots, etc.
                                labelContent.OverrideLabelLength = Math.Max(labelContent.OverrideLabelLength.HasValue ? labelContent.OverrideLabelLength.Value : 0, (int)Math.Ceiling(smallestShapePossible * LabelPartInfo.PrinterUnitsToDots));// 100 * 100 inch precission;
                            }
                            else
                            {
                                // method initial label length set as preferred label length.
                                newOverrideLen = Math.Max(newOverrideLen, (int)Math.Ceiling(smallestShapePossible * LabelPartInfo.PrinterUnitsToDots));// 100 * 100 inch precission
                            }
                        }
                    }
                }
            }

            // Only the non-override path changes the part. Its largest length, rounded up, becomes
            // the part Height, and a result of 0 leaves the height unchanged.
            if (newOverrideLen > 0)
            {
                partInfo.Height = (int)Math.Ceiling(newOverrideLen);
            }
        }

        /// <summary>
        /// Reads the XML written by PrintOptionsObjectToString with forward-only MoveToFollowing
        /// searches, so elements are expected in the order they are written. Any exception ends
        /// parsing and returns the values gathered so far, with defaults for the rest.
        /// </summary>
        private static PrintOptions PrintOptionsStringToObject(string persistedData, LabelPartInfo partInfo)
        {
            var po = new PrintOptions { LabelPartInfo = partInfo };
            if (string.IsNullOrEmpty(persistedData))
            {
                return po;
            }

            try
            {
                using (StringReader stringReader = new StringReader(persistedData))
                {
                    XPathDocument rDoc = new XPathDocument(stringReader);
                    XPathNavigator nav = rDoc.CreateNavigator();
                    if (nav.MoveToFollowing("SideToPrint", string.Empty)) // https://msdn.microsoft.com/en-us/library/system.xml.xmlnametable.get(v=vs.110).aspx - Current Label Side
                    {
                        // Enum.Parse throws on an unknown side name, which the catch below turns
                        // into a return of the partly filled options.
                        po.SideToPrint =
                            (SideToPrint)Enum.Parse(typeof(SideToPrint), nav.Value);
                    }

                    if (nav.MoveToFollowing("LabelCopies", string.Empty))
                    {
                        // Current Label Copies
                        var myLabelCopies = 0;
                        // Unparseable text leaves 0 copies.
                        int.TryParse(nav.Value, out myLabelCopies);
                        po.LabelCopies = myLabelCopies;
                    }

                    // CutOption, PostPrint and PrintAdjustments are only searched when a Ranges
                    // element is found.
                    if (nav.MoveToFollowing("Ranges", string.Empty))
                    {
                        if (nav.MoveToFollowing("CutOption", string.Empty))
                        {
                            // EndofJobCutOption
                            if (Enum.TryParse(nav.Value, out EndOfJobCutOption cutOption))
                            {
                                po.EndOfJobCutOption = cutOption;
                            }
                            else if (partInfo?.FamilyInfo != null)
                            {
                                po.EndOfJobCutOption = Common.GetDefaultCutOptionBasedOnLabelFamilyType(partInfo.FamilyInfo); // For PL300
                            }
                        }

                        if (nav.MoveToFollowing("PostPrint", string.Empty))
                        {
                            if (nav.MoveToAttribute("UsePrinterSettings", string.Empty))
                            {
                                // Use printer settings i.e. default/other
                                var usePrinterSettings = false;
                                if (bool.TryParse(nav.Value, out usePrinterSettings))
                                {
                                    po.PostPrintUsePrinterSettings = usePrinterSettings;
                                }
                            }

                            // MoveToParent steps from the attribute back to the PostPrint element
                            // before the second attribute is looked up.
                            nav.MoveToParent();

                            if (nav.MoveToAttribute("CutAfterRow", string.Empty))
                            {
                                // Cut after row value
                                var cutAfterRowValue = 0;
                                if (int.TryParse(nav.Value, out cutAfterRowValue))
                                {
                                    po.PostPrintCutAfterRowValue = cutAfterRowValue;
                                }
                            }
                        }

                        if (nav.MoveToFollowing("PrintAdjustments", string.Empty))
                        {
                            if (nav.MoveToAttribute("Horizontal", string.Empty))
                            {
                                var h = 0.0;
                                // Parsed with the invariant culture, which matches how the writer
                                // formats both adjustments.
                                if (double.TryParse(nav.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out h))
                                {
                                    po.PrintAdjustmentHorizontal = h;
                                }
                            }

                            nav.MoveToParent();
                            
                            if (nav.MoveToAttribute("Vertical", string.Empty))
                            {
                                var v = 0.0;
                                if (double.TryParse(nav.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                                {
                                    po.PrintAdjustmentVertical = v;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // don't crash if the header data is corrupted for some reason
            }

            return po;
        }

        /// <summary>
        /// Writes an Options element holding SideToPrint and LabelCopies as text elements, then a
        /// Ranges element with CutOption and a PostPrint element carrying UsePrinterSettings and
        /// CutAfterRow attributes. A PrintAdjustments element with Horizontal and Vertical
        /// attributes comes after Ranges. A null input returns an empty string, which the reader
        /// turns into defaults.
        /// </summary>
        private static string PrintOptionsObjectToString(PrintOptions po)
        {
            var s = string.Empty;
            if (po == null)
            {
                return s;
            }

            using (StringWriter stringWriter = new StringWriter())
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                // <Options>
                xmlWriter.WriteStartElement("Options");
                xmlWriter.WriteStartElement("SideToPrint");
                xmlWriter.WriteValue(po.SideToPrint.ToString());
                xmlWriter.WriteEndElement();
                // <LabelCopies>
                xmlWriter.WriteStartElement("LabelCopies");
                xmlWriter.WriteValue(po.LabelCopies.ToString());
                xmlWriter.WriteEndElement();
                // <Ranges>
                xmlWriter.WriteStartElement("Ranges");
                xmlWriter.WriteStartElement("CutOption");
                xmlWriter.WriteValue(po.EndOfJobCutOption.ToString());
                xmlWriter.WriteEndElement();
                // <PostPrint>
                xmlWriter.WriteStartElement("PostPrint");
                xmlWriter.WriteAttributeString("UsePrinterSettings",
                    po.PostPrintUsePrinterSettings.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("CutAfterRow", po.PostPrintCutAfterRowValue.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // <PrintAdjustments>
                xmlWriter.WriteStartElement("PrintAdjustments");
                xmlWriter.WriteAttributeString("Horizontal",
                    po.PrintAdjustmentHorizontal.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("Vertical", po.PrintAdjustmentVertical.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                // Closing the writer flushes it, so the StringWriter holds the complete XML before
                // it is read.
                xmlWriter.Close();

                s = stringWriter.ToString();
            }

            return s;
        }

        /// <summary>
        /// Splits each scheme with more than one column into single-column clones with new ids.
        /// Entities on the first side that were bound to a given column are rebound to that
        /// column's clone, and the original scheme is removed. For example, columns Name and Tag
        /// with rows (A, 1) and (B, 2) give a Name scheme with A and B and a Tag scheme with 1 and
        /// 2.
        /// </summary>
        private static void CreateDataSchemesForSchemesWithMultipleColumns(CymeNia.UDF.Design design)
        {
            // The matching schemes are copied to a list first because the loop adds and removes
            // schemes on the design.
            foreach (var scheme in design.GetDataSchemes(x => x.Columns.Count() > 1).ToList())
            {
                for (var columnNumber = 0; columnNumber < scheme.Columns.Count(); columnNumber++)
                {
                    // Determine which data binding entities bind to this particular column
                    var boundEntities = design.FirstSide.LabelEntities.GetNonContainerEntities()
                                                                  .OfType<IDataBoundEntity>()
                                                                  .Where(dbe => dbe.DataSchemeId == scheme.SchemeId &&
                                                                                dbe.DataColumn == columnNumber);

                    // Set up a columnSubScheme instance as a clone of the existing scheme with a new Id.
                    var columnSubScheme = scheme.Clone();
                    columnSubScheme.SchemeId = Guid.NewGuid();

                    // Remove all columns from columnSubScheme that aren't the scheme's columnNumber-index'd column
                    for (var i = 0; i < columnNumber; i++)
                    {
                        var columnName = scheme.Columns.ToList()[i].Name;
                        columnSubScheme.RemoveUdfDataColumnInfo(columnSubScheme.Columns.First(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)));
                        columnSubScheme.ResultTable.TableInfo.Columns.Remove(columnSubScheme.ResultTable.TableInfo.Columns.First(c => c.Name == columnName));
                        columnSubScheme.TableToUse.Columns.Remove(columnSubScheme.TableToUse.Columns.First(c => c.Name == columnName));
                    }

                    // Remove all columns from this new sub-scheme that aren't the scheme's columnNumber-index'd column
                    var startingRemoveIndex = columnNumber + 1;
                    // Columns after columnNumber are removed the same way, leaving only the chosen
                    // column in every part of the clone.
                    for (var i = startingRemoveIndex; i < scheme.Columns.Count(); i++)
                    {
                        var columnName = scheme.Columns.ToList()[i].Name;
                        columnSubScheme.RemoveUdfDataColumnInfo(columnSubScheme.Columns.First(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)));
                        columnSubScheme.ResultTable.TableInfo.Columns.Remove(columnSubScheme.ResultTable.TableInfo.Columns.First(c => c.Name == columnName));
                        columnSubScheme.TableToUse.Columns.Remove(columnSubScheme.TableToUse.Columns.First(c => c.Name == columnName));
                    }

                    // Set up a new list of data rows for the new table
                    var newRows = new List<UdfDataRow>(scheme.ResultTable.RowData.Count());
                    foreach (var row in scheme.ResultTable.RowData)
                    {
                        // Each new row holds one value, taken from position columnNumber of the
                        // original row.
                        var newRow = new UdfDataRow(1);
                        newRow.SetData(0, row.ColumnData.ToArray()[columnNumber]);
                        newRows.Add(newRow);
                    }

                    columnSubScheme.ResultTable.RowData = newRows;

                    // Add the new scheme we've created. This has already been set up with the appropriate columns as
                    // we only added the columnNumberth column to it.
                    design.AddDataScheme(columnSubScheme);

                    // Bind the given entities to the new scheme
                    foreach (var boundEntity in boundEntities)
                    {
                        boundEntity.DataSchemeId = columnSubScheme.SchemeId;
                    }
                }

                //Remove scheme from UDF once un-necessary.
                design.RemoveDataScheme(scheme.SchemeId);
            }
        }

        /// <summary>
        /// Null-safe, with a case-insensitive id comparison. Open calls it on the freshly read
        /// header before HeaderData is replaced.
        /// </summary>
        private static bool DoesHeaderContainBwsTerminalBlockAppId(Dictionary<string, string> headerData)
        {
            return headerData != null && headerData.ContainsKey(_appIdHeaderKey) && headerData[_appIdHeaderKey].Equals(_terminalBlockAppId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Follows Root, Parts, Part and Tags, taking the first matching child at each step. Null
        /// or malformed XML is caught and reported as having no tags.
        /// </summary>
        private static bool DoesPartInfoContainTagsElement(string partInfoXml)
        {
            bool containsTags = false;
            try
            {
                containsTags = XDocument.Parse(partInfoXml).Root?.Element("Parts")?.Element("Part")?.Element("Tags") != null;
            }
            catch
            {
                //For corrupt/malformed xml formats.
            }
            return containsTags;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name only when no argument is given; the
        /// header-key callers pass their key explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
