using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using AppDefaults = BelneNor.Models.AppDefaults;
using BelneNor.Models.Safety_App_Undo_Commands;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.Renderers.AutoFit;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using BelneNor.Messages;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Messages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Devices;
using PE.LabelProperties;

namespace BelneNor.ViewModels
{
    public class SafetyViewModel : ViewModel
    {
        #region Public Properties

        public string HeaderLanguage
        {
            get => _safetyModel.HeaderLanguage;
            set
            {
                // An unchanged value returns early, so the header value in the file is written
                // only when the language actually changes.
                if (_safetyModel.HeaderLanguage == value)
                {
                    return;
                }

                _safetyModel.HeaderLanguage = value;
                LabelDesignFile.Instance.SetHeaderValue("SafetyHeaderLanguageKey", value);
            }
        }

        public string HeaderImageFilePath
        {
            get => _safetyModel.HeaderImageFilePath;
            set => _safetyModel.HeaderImageFilePath = value;
        }

        public bool HeaderMonochrome
        {
            get => _safetyModel.HeaderMonochrome;

            set
            {
                if (_safetyModel.HeaderMonochrome == value)
                {
                    return;
                }

                _safetyModel.HeaderMonochrome = value;
                LabelDesignFile.Instance.SetHeaderValue("SafetyHeaderMonochromeKey", value.ToString());
            }
        }

        public string SVGImageFilePath
        {
            get => _safetyModel.SVGImageFilePath;
            set => _safetyModel.SVGImageFilePath = value;
        }

        public RichTextDocument FirstLineText
        {
            get => _safetyModel.FirstLineText;
            set => _safetyModel.FirstLineText = value;
        }

        public RichTextDocument SecondLineText
        {
            get => _safetyModel.SecondLineText;
            set => _safetyModel.SecondLineText = value;
        }

        public RichTextDocument ThirdLineText
        {
            get => _safetyModel.ThirdLineText;
            set => _safetyModel.ThirdLineText = value;
        }

        public RichTextDocument CustomHeaderText
        {
            get => _safetyModel.CustomHeaderText;
            set => _safetyModel.CustomHeaderText = value;
        }

        public string LayoutName
        {
            get => _safetyModel.LayoutName;
            set
            {
                _safetyModel.LayoutName = value;
                // The ?. covers the case where no design instance exists yet. The other header
                // setters assume one does.
                LabelDesignFile.Instance?.SetHeaderValue("SafetyLayoutNameKey", value);

                // set number of boxes for Legacy support
                if (value.EndsWith("1"))
                {
                    NumberOfTextBoxes = 1;
                }

                if (value.EndsWith("2"))
                {
                    NumberOfTextBoxes = 2;
                }

                if (value.EndsWith("3"))
                {
                    NumberOfTextBoxes = 3;
                }
            }
        }

        public int NumberOfTextBoxes
        {
            get => _safetyModel.NumberOfTextBoxes;
            set => _safetyModel.NumberOfTextBoxes = value;
        }

        public string GraphicHeaderID
        {
            get => _safetyModel.GraphicHeaderID;
            set => _safetyModel.GraphicHeaderID = value;
        }

        public string CustomHeaderID
        {
            get => _safetyModel.CustomHeaderID;
            set => _safetyModel.CustomHeaderID = value;
        }

        public string IconID
        {
            get => _safetyModel.IconID;
            set => _safetyModel.IconID = value;
        }

        public string TextBoxID1of1
        {
            get => _safetyModel.TextBoxID1of1;
            set => _safetyModel.TextBoxID1of1 = value;
        }

        public string TextBoxID1of2
        {
            get => _safetyModel.TextBoxID1of2;
            set => _safetyModel.TextBoxID1of2 = value;
        }

        public string TextBoxID1of3
        {
            get => _safetyModel.TextBoxID1of3;
            set => _safetyModel.TextBoxID1of3 = value;
        }

        public string TextBoxID2of2
        {
            get => _safetyModel.TextBoxID2of2;
            set => _safetyModel.TextBoxID2of2 = value;
        }

        public string TextBoxID2of3
        {
            get => _safetyModel.TextBoxID2of3;
            set => _safetyModel.TextBoxID2of3 = value;
        }

        public string TextBoxID3of3
        {
            get => _safetyModel.TextBoxID3of3;
            set => _safetyModel.TextBoxID3of3 = value;
        }

        public string YNumber
        {
            get => _safetyModel.YNumber;
            set
            {
                _safetyModel.YNumber = value;
                var tapeColor = Common.GetPartsDb().GetTapeColorByYNumber(value);

                // Only a known tape color changes the background of the label's first side.
                if (tapeColor?.Color != null)
                {
                    LabelDesignFile.Instance.UdfDesign.FirstSide.BackColor = tapeColor.Color;
                }

                OnPropertyChanged(nameof(YNumber));
            }
        }

        public System.Drawing.Color RibbonColor
        {
            get => _safetyModel.RibbonColor;
            set
            {
                if (_safetyModel.RibbonColor == value)
                {
                    return;
                }

                _safetyModel.RibbonColor = value;
                OnPropertyChanged("RibbonColor");
            }
        }

        public bool FileSaveNeeded { get; set; }

        public string FullLocalFilePath { get; private set; }

        public ObservableCollection<SafetyLayout> AllSafetyLayouts { get; private set; }

        public event EventHandler ViewModelSavedEvent;

        #endregion

        #region Private Members
        private static readonly SemaphoreSlim _fileSavingSemaphore = new SemaphoreSlim(1, 1);
        private readonly EditorControl _editorControl;
        private bool _insufficientPermissionsMessageShown;
        private readonly SafetyModel _safetyModel = new();
        private static readonly string _safetyTemplateJsonDataResourceName = $"{AppConstants.AssemblyName}.Data.SafetyLayoutData.json";
        private static SafetyLayoutData _safetyLayouts;
        #endregion

        #region Constructor

        public SafetyViewModel(EditorControl editorControl)
        {
            _editorControl = editorControl;

            HandleMessageSubscriptions(true);
            AllSafetyLayouts = GetSafetyLayouts().Layouts;
        }

        #endregion

        #region Public Methods

        public void HandleMessageSubscriptions(bool subscribe)
        {
            // The messenger is unregistered first in all cases, so calling this again with true
            // never registers twice. WeakReferenceMessenger throws if the same recipient registers
            // twice for one message type. Calling with false only unsubscribes.
            WeakReferenceMessenger.Default.Unregister<EditorDesignChangedMessage>(this);

            if (subscribe)
            {
                WeakReferenceMessenger.Default.Register<EditorDesignChangedMessage>(this, (recipient, message) =>
                {
                    OnDesignChanged();
                });
            }
        }

        public void Cleanup()
        {
            // This detaches the handler attached in CreateNewSafetyLabel and OpenLabel from the
            // shared LabelDesignFile instance.
            LabelDesignFile.Instance.PropertyChanged -= OnLabelDesignPropertyChanged;
        }

        public async Task CreateNewSafetyLabel(string superTemplateFileName, string yNumber)
        {
            // The shared design instance is reset before the template is opened, so nothing from
            // the previous label carries over.
            LabelDesignFile.Instance.Reset();

            LabelDesignFile.Instance.PropertyChanged += OnLabelDesignPropertyChanged;

            var labelDesignFile = LabelDesignFile.Instance;

            string newFileName;

            using (Stream stream = typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(AppConstants.AssemblyName + ".SafetyTemplates." + superTemplateFileName))
            {
                labelDesignFile.Open(stream, false);

                // The new label gets a unique localized default name with the .BWS extension.
                newFileName = labelDesignFile.FileName =
                    await Common.GetUniqueNewFilename("NewLabelFilename".Localize(), ".BWS");
            }

            // if we passed in a valid Y-number, try to set that up
            if (yNumber != null)
            {
                // When the template's part already lists this Y-number as related, only the
                // default Y-number changes. No part swap or pre-print download happens.
                if (labelDesignFile.PartInfo.HasRelatedYNumber(yNumber))
                {
                    // newFileName is reused here to carry the Y-number into YNumber. The design's
                    // FileName set above is not changed.
                    labelDesignFile.PartInfo.DefaultYNumber = newFileName = yNumber;
                    YNumber = newFileName;
                }
                else
                {
                    // The part is cloned before its height and default Y-number are changed, so
                    // the shared parts database entry is not modified.
                    var part = Common.GetPartFromPartsDbByNameAndYNumber(null, yNumber).Clone();
                    if (part.IsPrePrinted)
                    {
                        // download the PrePrint media for this Y-number during Edit
                        // in this case it will be a "best guess" based on current language, because
                        // DownloadPrePrintAsync() (really the EditorControl within) will reset it
                        // based on the current language's rendering of the content & PrintingViewModel

                        try
                        {
                            // this method will return an empty string if file isn't cached
                            var prePrintFilePath = PrePrintImageHelper.GetPrePrintImageFullPath(yNumber);

                            // make a request for the asset if we don't have it cached
                            if (string.IsNullOrEmpty(prePrintFilePath))
                            {
                                prePrintFilePath = await PrePrintImageHelper.DownloadPrePrintAsync(yNumber);
                            }

                            // do (almost) what PrintService_InitializeNonPrintedLabelFileCompleted() does

                            // Change the part to the new part, update entities visibility.
                            UdfObjectOperations.UpdateDesignFromNewPart(labelDesignFile.UdfDesign, part, null);

                            ////// UDF now supports multiple regions per side
                            ////// We'll use the first one
                            var region = labelDesignFile.UdfDesign.TemplateRegions.FirstOrDefault() ?? LabelDesignFile.Instance.UdfDesign.Regions[0].Clone(false);
                            region.LabelContents.Clear();
                            region.LabelEntities.Clear();
                            // One template region is made to exist with emptied contents and
                            // entities. UpdatePreprintedImage then places the pre-printed image
                            // into it.
                            if (!LabelDesignFile.Instance.UdfDesign.TemplateRegions.Contains(region))
                            {
                                LabelDesignFile.Instance.UdfDesign.TemplateRegions.Add(region);
                            }

                            // update Pictogram to new one (but don't refresh it on the surface, just yet)
                            // this is the PrePrint photo downloaded form the API backend (and cached locally afterwards)
                            EditorSurface.UpdatePreprintedImage(labelDesignFile.UdfDesign, prePrintFilePath);
                        }
                        catch (Exception ex)
                        {
                            // A failed download is logged and reported in a snackbar. Label
                            // creation then continues without the pre-printed image.
                            ProxyLogger.Instance.Error(GetType(), ex, $"Failed to download pre-print header for Y-number: {yNumber}.");

                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.", null, null, 4);
                            });
                        }
                    }
                    else
                    {
                        // update visible entities, if any (e.g. Laminate tape) for this part
                        UdfObjectOperations.UpdateDesignFromNewPart(labelDesignFile.UdfDesign, part, null);
                    }

                    // maintain label height across parts
                    part.Height = labelDesignFile.PartInfo.Height;

                    // Load the part.
                    labelDesignFile.PartInfo = part;

                    // set the default y-number for future purposes accordingly
                    labelDesignFile.PartInfo.DefaultYNumber = newFileName = yNumber;
                    YNumber = newFileName;
                }
            }
            else
            {
                // use default
                YNumber = labelDesignFile.PartInfo.DefaultYNumber;
            }

            //get the default setting for newly added shapes and change them to black
            DefaultProperties properties = _editorControl.EditorSurfaceInstance.GetDefaultProperties();
            // New shapes and the ribbon color recorded on the file both take the current ribbon
            // color.
            properties.LabelEntityProperties.ForeColor = RibbonColor;
            properties.LabelEntityProperties.BackColor = RibbonColor;
            labelDesignFile.SelectedRibbonColor = RibbonColor;

            // Load the label and make a copy for item last printed.
            _editorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

            // Change all objects to black after loading an object.
            EditorSurface.ChangeAllObjectsToColor(_editorControl.EditorSurfaceInstance.LabelDesign, RibbonColor);

            // Refresh the design.
            _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
            // Autofit runs after the shapes are refreshed, because it measures entity bounds.
            AutosizeTextObjects();

            // Get the currently selected layout
            var currentSafetyLayout = AllSafetyLayouts.First(l => l.Name == LayoutName);

            // Filter the graphics that will be displayed.
            UpdateLayoutElements(currentSafetyLayout);
            UpdateModelFromExistingDesign();
            UpdateHeaderPlaceholderImage();
            // A new label starts with the graphic header and no custom header.
            SetHeaderVisibilityAndSelection(false, false);

            // Setup changes above count as edits, so the dirty flag is cleared once setup ends.
            FileSaveNeeded = false;

            // Zoom-to-fit must wait until the surface has a width; see FinishSetup.
            this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => FinishSetup());
        }

        /// <summary>
        /// This replaces the graphic header with the placeholder image for the current app
        /// language. It falls back to en-US when that language has none, and First throws if en-US
        /// is also missing.
        /// </summary>
        public void UpdateHeaderPlaceholderImage()
        {
            // get correct header for language
            var safeHeader = SafetyHeaderHelper.HeaderPlaceholdersInAllCultures().FirstOrDefault(h =>
                string.Equals(h.Culture, AppSettings.SelectedLanguage.CultureCode,
                    StringComparison.OrdinalIgnoreCase));

            if (safeHeader == null)
            {
                safeHeader = SafetyHeaderHelper.HeaderPlaceholdersInAllCultures().First(h =>
                    h.Culture == "en-US");
            }

            string backgroundResourceFileName = safeHeader.PlaceholderImageFile;

            // Placeholder images are embedded resources under "<assembly>.SVG.UI.".
            backgroundResourceFileName = AppConstants.AssemblyName + ".SVG.UI." + backgroundResourceFileName;

            // We may have been passed a file with different language
            var graphicHeader = _editorControl.EditorSurfaceInstance.LabelDesign.FirstSide.LabelEntities.OfType<GroupEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == GraphicHeaderID);
            if (graphicHeader != null)
            {
                // save the current z-order
                var currentZOrder = graphicHeader.ZOrder;

                var graphicHeaderShape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(graphicHeader) as TemplateImageShape;

                using (Stream stream = typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(backgroundResourceFileName))
                {
                    UpdateHeader(graphicHeader, graphicHeaderShape.BoundsInInches, stream, backgroundResourceFileName, true);

                    // restore z-order
                    graphicHeader.ZOrder = currentZOrder;
                }

                // UpdateHeader sets HeaderImageFilePath to the placeholder resource. It is set
                // back to null so the placeholder is not taken as a header the user chose.
                // BuildDesignFromExistingModel checks for null or empty to decide whether to use
                // the placeholder again.
                HeaderImageFilePath = null;
            }
        }

        /// <summary>
        /// The two headers are shown one at a time, based on customHeaderIsVisible. A pre-printed
        /// Y-number hides both headers, because the pre-printed image takes their place.
        /// </summary>
        public void SetHeaderVisibilityAndSelection(bool customHeaderIsVisible, bool selectShape)
        {
            // The part is looked up by YNumber alone. A Y-number not found in the parts database
            // makes the next line throw.
            var printablePart =
                Common.GetPartFromPartsDbByNameAndYNumber(null, YNumber);

            bool yNumberIsPrePrint = printablePart.IsPrePrinted;

            var customHeader = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == CustomHeaderID);

            // If the custom header is missing, nothing changes, including the graphic header.
            if (customHeader == null)
            {
                return;
            }

            var customHeaderShape =
                _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(customHeader);

            if (customHeaderShape != null)
            {
                // set selected one to visible if YNumber supports it
                customHeaderShape.IsVisible = customHeaderIsVisible && !yNumberIsPrePrint;

            }

            var graphicHeader = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == GraphicHeaderID);

            if (graphicHeader == null)
            {
                return;
            }

            var graphicHeaderShape =
                _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(graphicHeader);

            if (graphicHeaderShape != null)
            {
                // set non-selected one to hidden or visible if YNumber doesn't support it
                graphicHeaderShape.IsVisible = graphicHeaderShape.CanPrint = !customHeaderIsVisible && !yNumberIsPrePrint;
            }


            // skip Z-order adjustments for Pre-Printed Y-numbers
            if (!yNumberIsPrePrint)
            {
                // The visible header gets z-order 1 and the hidden one gets 0. OnDesignChanged
                // relies on this when it treats the custom header as selectable.
                if (customHeaderIsVisible)
                {
                    customHeader.ZOrder = 1;

                    if (graphicHeader != null)
                    {
                        graphicHeader.ZOrder = 0;
                    }

                    if (selectShape && customHeaderShape != null)
                    {
                        _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(customHeaderShape);
                        _editorControl.EditorSurfaceInstance.SelectionPropertiesInstance.Reload();
                    }
                }
                else
                {
                    graphicHeader.ZOrder = 1;

                    if (customHeader != null)
                    {
                        customHeader.ZOrder = 0;
                    }

                    if (selectShape && graphicHeaderShape != null)
                    {
                        _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(graphicHeaderShape);
                    }
                }
            }
        }

        /// <summary>
        /// async void: callers cannot await this method or catch its exceptions, and the conversion
        /// save at the end finishes after the caller has returned.
        /// </summary>
        public async void OpenLabel(LabelDesignFile labelDesignFile, string localFilePath)
        {
            LabelDesignFile.Instance.PropertyChanged += OnLabelDesignPropertyChanged;

            FullLocalFilePath = localFilePath;

            if (labelDesignFile.PartInfo.IsPrePrinted)
            {
                // only download a pre-print file for this part if the design doesn't hold a pre-printed graphic yet
                if (!labelDesignFile.UdfDesign.TemplateRegions.Any() || !labelDesignFile.UdfDesign.TemplateRegions.First().LabelEntities.Any(e => e.IsPreprintedGraphic()))
                {
                    try
                    {
                        // regardless of whether we have this file cached, we must download a new one so we are sure
                        // it matches the current language's content
                        // download the PrePrint media for this Y-number
                        var prePrintFilePath = await PrePrintImageHelper.DownloadPrePrintAsync(labelDesignFile.PartInfo.DefaultYNumber);

                        // do (almost) what PrintService_InitializeNonPrintedLabelFileCompleted() does

                        // UDF now supports multiple regions per side
                        // We'll use the first one
                        if (labelDesignFile.UdfDesign.TemplateRegions.Count == 0)
                        {
                            var region = labelDesignFile.UdfDesign.Regions.First().Clone(false);
                            region.LabelEntities.Clear();
                            region.LabelContents.Clear();
                            labelDesignFile.UdfDesign.TemplateRegions.Add(region);
                        }

                        // update Pictogram to new one (but don't refresh it on the surface, just yet)
                        EditorSurface.UpdatePreprintedImage(labelDesignFile.UdfDesign, prePrintFilePath);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(typeof(OpenFileHelper), ex, $"Failed to download pre-print header for Y-number: {labelDesignFile.PartInfo.DefaultYNumber}.");

                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.", null, null, 4);
                        });
                    }
                }
            }
            // The label is displayed before conversion and layout setup, because those steps look
            // up shapes for entities on the current surface.
            _editorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

            var needsFileConversion = await CheckIfShouldConvertSafetyFile(labelDesignFile);

            // Converted files already had their layout and model set during conversion. Only
            // current-format files read the layout name from the header.
            if (!needsFileConversion)
            {
                LayoutName = labelDesignFile.GetHeaderValue("SafetyLayoutNameKey");

                UpdateLayoutElements(AllSafetyLayouts.First(l => l.Name == LayoutName));
                UpdateModelFromExistingDesign();
            }

            if (HeaderImageFilePath == null)
            {
                UpdateHeaderPlaceholderImage();
            }

            // Update YNumber in model
            YNumber = labelDesignFile.PartInfo.DefaultYNumber;

            // Select first drawable and set selected color button, if one exists.
            var drawableLabelEntity = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().FirstOrDefault(e => e.CanPrint);
            // The ribbon color is taken from the first printable non-container entity, with opaque
            // black when there is none.
            RibbonColor = drawableLabelEntity?.ForeColor ?? System.Drawing.Color.FromArgb(255, 0, 0, 0);
            labelDesignFile.SelectedRibbonColor = RibbonColor;

            // Change all objects to black if we're printing a label
            if (AppSettings.SelectedPrinterInformation == null || AppSettings.SelectedPrinterInformation.PrinterData.ColorType == ColorType.Monochrome)
            {
                EditorSurface.ChangeAllObjectsToColor(_editorControl.EditorSurfaceInstance.LabelDesign, RibbonColor);
            }

            // Deferred until layout in FinishSetup. The custom header is shown only when its text
            // is non-empty, otherwise the graphic header is shown.
            Action resized = () =>
            {
                // Display the graphic if it is not empty.
                if (string.IsNullOrEmpty(CustomHeaderText?.Text))
                {
                    // If the custom header is empty, hide its element.
                    SetHeaderVisibilityAndSelection(false, false);
                }
                else
                {
                    // If the custom header has text, show it and hide the graphic.
                    SetHeaderVisibilityAndSelection(true, false);
                }
            };

            AutosizeTextObjects();

            // The path is recorded as recent even if the conversion save below fails.
            AppSettings.LastOpenedLabelPath = localFilePath;
            Common.UpdateRecentFiles(localFilePath);

            // some code in here requires ease.ActualWidth > 0
            this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => FinishSetup(resized));

            // kick off a save for this converted file.
            if (needsFileConversion)
            {
                // The save writes the design with the legacy template key cleared, so the next
                // open does not convert the file again.
                await SaveLabel(localFilePath);
            }
        }

        public void UpdateLayoutElements(SafetyLayout safetyLayout)
        {
            // The count is written to the backing model directly, taken from the layout data. The
            // LayoutName setter on the next line may set it again from the name suffix.
            _safetyModel.NumberOfTextBoxes = safetyLayout.NumberOfTextBoxes;
            LayoutName = safetyLayout.Name;

            GraphicHeaderID = safetyLayout.AllLayoutElements.GraphicHeaderID;
            CustomHeaderID = safetyLayout.AllLayoutElements.CustomHeaderID;
            IconID = safetyLayout.AllLayoutElements.IconID;
            TextBoxID1of1 = safetyLayout.AllLayoutElements.TextBoxID1of1;
            TextBoxID1of2 = safetyLayout.AllLayoutElements.TextBoxID1of2;
            TextBoxID2of2 = safetyLayout.AllLayoutElements.TextBoxID2of2;
            TextBoxID1of3 = safetyLayout.AllLayoutElements.TextBoxID1of3;
            TextBoxID2of3 = safetyLayout.AllLayoutElements.TextBoxID2of3;
            TextBoxID3of3 = safetyLayout.AllLayoutElements.TextBoxID3of3;

            UpdateLayoutElementsVisibility(safetyLayout);
        }

        public void UpdateLayoutElementsVisibility(SafetyLayout safetyLayout)
        {
            // A null layout, as from FirstOrDefault lookups, leaves all shapes as they are.
            if (safetyLayout == null)
            {
                return;
            }

            var labelDesignFile = LabelDesignFile.Instance;

            bool isPrePrinted = false;
            var part = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
            if (part != null)
            {
                isPrePrinted = part.IsPrePrinted;
            }

            // update z-order of every Safety Template object
            foreach (var udfEntity in labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities())
            {
                var shape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(udfEntity);

                if (shape == null)
                {
                    continue;
                }

                // Preserve pictogram visibility
                if (udfEntity.IsPreprintedGraphic())
                {
                    shape.IsVisible = true;
                    udfEntity.ZOrder = 0;
                    continue;
                }

                if (isPrePrinted && !string.IsNullOrEmpty(udfEntity.Name))
                {
                    if (udfEntity.Name == GraphicHeaderID || udfEntity.Name == CustomHeaderID)
                    {
                        shape.IsVisible = false;
                        udfEntity.ZOrder = 0;
                        continue;
                    }
                }


                if (!string.IsNullOrEmpty(CustomHeaderText?.Text) && !string.IsNullOrEmpty(udfEntity.Name) && udfEntity.Name == GraphicHeaderID)
                {
                    shape.IsVisible = false;
                    udfEntity.ZOrder = 0;
                }
                else if (!string.IsNullOrEmpty(udfEntity.Name) && safetyLayout.ElementsList.Contains(udfEntity.Name) && udfEntity.Name != CustomHeaderID)
                {
                    shape.IsVisible = true;
                    udfEntity.ZOrder = 1;
                }
                else
                {
                    shape.IsVisible = false;
                    udfEntity.ZOrder = 0;
                }
            }
        }

        public void CopyExistingDesignToNewLayout()
        {
            BuildDesignFromExistingModel();
            this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => FinishSetup());
            OnDesignChanged();
        }

        public void SwitchLayoutToChangeNumberOfTextBoxes(string desiredTextBoxes)
        {
            UpdateModelFromExistingDesign();

            // The new layout name is made by swapping the current count digit for the requested
            // one. Example: count 2, desired "3", and a name ending in "2" gives the same name
            // ending in "3". The current model is first refreshed from the design so the text
            // carried into the new layout is current.
            var newLayoutName = LayoutName.Replace(NumberOfTextBoxes.ToString(), desiredTextBoxes);

            // FirstOrDefault gives null when no layout has that name. The undo item and
            // UpdateLayoutElements then receive null.
            var layout = AllSafetyLayouts.FirstOrDefault(l => l.Name == newLayoutName);

            // The undo item is pushed before LayoutName changes, while the model still describes
            // the old layout.
            _editorControl.EditorSurfaceInstance.PushUndoItem(new LayoutChangedHistoryItem(this, layout));

            BelneNor.Helpers.AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics.LogEvent("Editing", "Layout Changed", $"Layout Changed: {LayoutName} to {newLayoutName}");
            });

            LayoutName = newLayoutName;

            UpdateLayoutElements(layout);

            // The text and images cached in the model are written into the new layout's elements,
            // and then the view is refitted.
            CopyExistingDesignToNewLayout();
        }

        public void UpdateSVG(GroupEntity labelEntity, RectangleF boundsRect, Stream stream, string filePath, bool monochrome)
        {
            // The path is stored in the model before the entity is replaced. The same path is also
            // written onto the new entity as a property, and UpdateModelFromExistingDesign reads
            // that property back when a file is opened.
            SVGImageFilePath = filePath;

            labelEntity = UpdateImage(labelEntity, boundsRect, stream, monochrome, true);

            if (labelEntity != null)
            {
                // SetProperty in BOTH containers!
                labelEntity.SetProperty("SafetySVGFilePathProperty", filePath);
                TemplateObjectHelper.SetIsPlaceholder(labelEntity, false);
            }

            OnDesignChanged();
        }

        public void UpdateHeader(GroupEntity labelEntity, RectangleF boundsRect, Stream stream, string filePath, bool monochrome)
        {
            try
            {
                HeaderImageFilePath = filePath;

                // Headers are stretched to their bounds, with the aspect ratio not kept. Icons, in
                // UpdateSVG, keep their aspect ratio.
                labelEntity = UpdateImage(labelEntity, boundsRect, stream, monochrome, false);

                if (labelEntity != null)
                {
                    // SetProperty in BOTH containers!
                    labelEntity.SetProperty("SafetyHeaderFilePathProperty", filePath);
                    TemplateObjectHelper.SetIsPlaceholder(labelEntity, false);
                }

                OnDesignChanged();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when trying to set a safety header image.");
            }
        }

        /// <summary>
        /// The entity is replaced, not edited: a new SVG group entity is built with the old one's
        /// ID, name, z-order, dynamic properties, template ID and colors. The old one is removed by
        /// name. Callers must use the returned entity, because the one passed in is no longer in
        /// the region.
        /// </summary>
        public GroupEntity UpdateImage(GroupEntity labelEntity, RectangleF boundsRect, Stream imageStream, bool monochrome, bool maintainAspectRatio = true)
        {
            var region = _editorControl.EditorSurfaceInstance.ActiveRegion;

            // we will most likely receive a GroupEntity ("GraphicHeaderEntity", matching our GraphicHeaderID) the 1st time around because we pulled the
            // header from our DB ... but we need to serialize it to a Byte[] to be used in constructing a new GroupEntity, that holds an SVG
            // this is because GroupEntity.SVGContents has to be constructed from a Stream, not a GroupEntity
            var newGroupEntity = UdfObjectCreationHelper.CreateSVGGroupEntity(region, boundsRect, string.Empty, monochrome, imageStream, maintainAspectRatio);
            newGroupEntity.ID = labelEntity.ID;
            newGroupEntity.Name = labelEntity.Name;
            newGroupEntity.ZOrder = labelEntity.ZOrder;

            // These properties contains the eQueue color mapping.
            // This is a bit hidden but worked in the end
            labelEntity.CloneDynamicProperties(newGroupEntity);
            newGroupEntity.TemplateObjectId = labelEntity.TemplateObjectId;
            newGroupEntity.ShapeTypeId = new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1");

            // respect color selected from SafetyViewModel UI action
            newGroupEntity.ForeColor = labelEntity.ForeColor;
            newGroupEntity.BackColor = labelEntity.BackColor;

            // if we had to serialize to SVG the GroupEntity we matched from our DB, the ForeColor of this SVG object is Black, not Tan
            foreach (var entity in newGroupEntity.EntityList)
            {
                // poly-polylines keep their own colors unless the image is monochrome
                if (monochrome || !(entity is PolyPolyLineEntity))
                {
                    entity.ForeColor = labelEntity.ForeColor;
                    entity.BackColor = labelEntity.BackColor;
                }
            }

            // First throws if no entity in the active region has this name. The new entity is
            // added with the index list { 0 }.
            region.RemoveLabelEntity(region.LabelEntities.First(e => e.Name == labelEntity.Name));
            region.AddLabelEntity(newGroupEntity, new List<int> { 0 });

            _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

            var currentSafetyLayout = AllSafetyLayouts.First(l => l.Name == LayoutName);
            // The new entity's shape only exists after the refresh, so visibility and z-order are
            // applied again from the layout.
            UpdateLayoutElements(currentSafetyLayout);

            var groupEntityShape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(newGroupEntity);

            if (groupEntityShape != null)
            {
                groupEntityShape.Draw(false);
            }

            return newGroupEntity;
        }

        /// <summary>
        /// Handler for a part or printer change. It picks a template for the new combination and
        /// moves the current content into it.
        /// </summary>
        public async void UpdatePart(object sender, EventArgs eventArgs)
        {
            var templateFileName = GetTemplateBasedOnPrinterAndPart(AppSettings.SelectedPrinterInformation?.DriverName, YNumber);
            await CopyExistingDesignToNewTemplate(templateFileName);
            OnDesignChanged();
        }

        /// <summary>
        /// Printer-specific templates come first. A null printer name falls to the default branch.
        /// The width thresholds are in the parts database's units.
        /// </summary>
        public string GetTemplateBasedOnPrinterAndPart(string printerName, string yNumber)
        {
            // get part too
            var part = Common.GetPartsDb().GetLabelPartByYNumber(yNumber);

            // look for specific printer+Y-number selections
            switch (printerName)
            {
                case "BMP61":
                    {
                        switch (yNumber)
                        {
                            // this tape goes to the 2x3 template
                            case "4137112":
                                {
                                    return "BMP61SuperTemplate2x3.BWT";
                                }

                            // all other tapes go to the 2x4 template
                            default:
                                {
                                    return "BMP61SuperTemplate2x4.BWT";
                                }
                        }
                    }

                case "i5300":
                case "S3700":
                    {
                        if (string.IsNullOrWhiteSpace(yNumber) || part == null)
                        {
                            return "I5300S3700SuperTemplate4x6Cont.BWT";
                        }

                        // In this branch, the two named parts and any width below 30000 use the
                        // 2x3 template. The name checks come first, so those parts use it whatever
                        // their width.
                        if (part.Name.Equals("B30C-2250", StringComparison.InvariantCultureIgnoreCase) ||
                            part.Name.Equals("B30-241-PREPRINTED", StringComparison.InvariantCultureIgnoreCase) ||
                            part.Width < 30000)
                        {
                            return "I5300S3700SuperTemplate2x3Cont.BWT";
                        }

                        // && binds tighter than ||. This means: the named part, or a width from
                        // 30000 up to 39599. Example: width 35000 gives the 3x4 template; width
                        // 39600 or more gives the 4x6 template.
                        if (part.Name.Equals("B30C-3000", StringComparison.InvariantCultureIgnoreCase) ||
                            part.Width >= 30000 && part.Width < 39600)
                        {
                            return "I5300S3700SuperTemplate3x4Cont.BWT";
                        }

                        // default to print pre print relative
                        return "I5300S3700SuperTemplate4x6Cont.BWT";
                    }

                // remaining printers
                default:
                    {
                        // For other printers, a part name match decides before the fixed Y-number
                        // check, which runs only when no name matched.
                        if (!string.IsNullOrWhiteSpace(yNumber) && part != null)
                        {
                            switch (part.Name)
                            {
                                case "THTEL-161":
                                    {
                                        return "I7500SuperTemplate4x4Cont.BWT";
                                    }

                                case "THTEL-184":
                                    {
                                        return "I7500SuperTemplate3x3Cont.BWT";
                                    }

                                case "THTEL-25":
                                    {
                                        return "I7500SuperTemplate4x6Cont.BWT";
                                    }
                            }
                        }

                        // special case for a fixed part exception
                        if (yNumber == "4137112")
                        {
                            return "M611SuperTemplate2x3.BWT";
                        }

                        return "M611SuperTemplate2x4.BWT";
                    }
            }
        }

        /// <summary>
        /// The shared design is reset and the new template opened, but the label's file name is
        /// kept. Text, header and icon are then rebuilt from the cached model, not copied from the
        /// old design.
        /// </summary>
        public async Task CopyExistingDesignToNewTemplate(string templateFileName)
        {
            // handle events to treat form as dirty in event of changes
            var fileName = LabelDesignFile.Instance.FileName;

            // starting the new design, need to strap our file-setup mechanism
            LabelDesignFile.Instance.Reset();

            var labelDesignFile = LabelDesignFile.Instance;

            using (Stream stream = typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(AppConstants.AssemblyName + ".SafetyTemplates." + templateFileName))
            {
                labelDesignFile.Open(stream, false);
                labelDesignFile.FileName = fileName;
            }

            // the current Y-number must do the harvesting of a given part, because some parts are shared among multiple Y-numbers but have
            // differing titles, we cannot decipher the part from the design model!
            // Get the current part info
            var part = Common.GetPartFromPartsDbByNameAndYNumber(null, YNumber).Clone();

            // maintain label height across parts
            part.Height = labelDesignFile.PartInfo.Height;
            part.DefaultYNumber = YNumber;

            // update tape color (for safety graphic) before printing/saving
            var tapeColor = Common.GetPartsDb().GetTapeColorByYNumber(YNumber);

            // A tape color is applied only when the parts database has one for this Y-number.
            if (tapeColor?.Color != null)
            {
                labelDesignFile.UdfDesign.FirstSide.BackColor = tapeColor.Color;
            }

            if (part.IsPrePrinted)
            {
                // download the PrePrint media for this Y-number during Edit
                // in this case it will be a "best guess" based on current language, because
                // DownloadPrePrintAsync() (really the EditorControl within) will reset it
                // based on the current language's rendering of the content & PrintingViewModel
                try
                {
                    // this method will return an empty string if file isn't cached
                    var prePrintFilePath = PrePrintImageHelper.GetPrePrintImageFullPath(YNumber);

                    // make a request for the asset if we don't have it cached
                    if (string.IsNullOrEmpty(prePrintFilePath))
                    {
                        prePrintFilePath = await PrePrintImageHelper.DownloadPrePrintAsync(YNumber);
                    }

                    // do (almost) what PrintService_InitializeNonPrintedLabelFileCompleted() does

                    // Change the part to the new part, update entities visibility.
                    UdfObjectOperations.UpdateDesignFromNewPart(labelDesignFile.UdfDesign, part, null);

                    //// UDF now supports multiple regions per side
                    //// We'll use the first one
                    var region = labelDesignFile.UdfDesign.TemplateRegions.FirstOrDefault() ?? LabelDesignFile.Instance.UdfDesign.Regions[0].Clone(false);
                    region.LabelContents.Clear();
                    region.LabelEntities.Clear();
                    if (!LabelDesignFile.Instance.UdfDesign.TemplateRegions.Contains(region))
                    {
                        LabelDesignFile.Instance.UdfDesign.TemplateRegions.Add(region);
                    }

                    // update Pictogram to new one (but don't refresh it on the surface, just yet)
                    EditorSurface.UpdatePreprintedImage(labelDesignFile.UdfDesign, prePrintFilePath);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Failed to download pre-print header for Y-number: {YNumber}.");

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.", null, null, 4);
                    });
                }
            }
            else
            {
                // update visible entities, if any (e.g. Laminate tape) for this part
                UdfObjectOperations.UpdateDesignFromNewPart(labelDesignFile.UdfDesign, part, null);
            }

            // Load the part.

            labelDesignFile.PartInfo = part;

            // Load the label and make a copy for item last printed.
            _editorControl.DisplayLabel(labelDesignFile.UdfDesign, labelDesignFile.PartInfo);

            // Change all objects to black after loading an object.
            EditorSurface.ChangeAllObjectsToColor(_editorControl.EditorSurfaceInstance.LabelDesign, RibbonColor);

            // sadly, we cannot deal with CustomHeader text reliably from anything but the model since
            // various printers may then show different text, making it difficult to pull it out of the current/active file
            if (CustomHeaderText != null)
            {
                // apply font color
                CustomHeaderText.Font.Color = RibbonColor;

                foreach (var para in CustomHeaderText.Paragraphs)
                {
                    // apply font color
                    para.Font.Color = RibbonColor;

                    foreach (var run in para.Runs)
                    {
                        // apply font color
                        run.Font.Color = RibbonColor;
                    }
                }
            }

            // Filter the graphics that will be displayed.
            UpdateLayoutElements(AllSafetyLayouts.First(l => l.Name == LayoutName));
            // Layout IDs must be set first, because BuildDesignFromExistingModel finds its target
            // entities by those IDs.
            BuildDesignFromExistingModel();

            this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => FinishSetup());
            OnDesignChanged();
        }

        /// <summary>
        /// The Y-number is written onto the current part, and the design is marked changed.
        /// </summary>
        public void UpdateSupplyColor()
        {
            var part = LabelDesignFile.Instance.PartInfo;
            part.DefaultYNumber = YNumber;
            OnDesignChanged();
        }

        public async Task<bool> SaveLabel(string filename)
        {
            // One static semaphore with a count of 1 serializes every save across all instances,
            // so two saves never write the design or the thumbnail at the same time.
            // ConfigureAwait(false) means the rest of this method may run off the UI thread. That
            // is why the thumbnail and re-add steps below are sent to the main thread explicitly.
            await _fileSavingSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                try
                {
                    // save thumbnail to Design object
                    // ORDER IS IMPORTANT: DO NOT SAVE THE THUMBNAIL AFTER CALLING `Save(...)`!!!
                    var swapHeightWidth =
                        LabelDesignFile.Instance?.PartInfo?.OutputOrientation ==
                        LabelOutputOrientation.Landscape;

                    // first capture our Y-number bordering shapes
                    var entitiesRemovedForThumbnail = new List<EntityBase>();

                    // first make all Y-number bordering shapes invisible, so that margins will not be captured
                    // we won't have any shapes associates with printer-marking shapes
                    foreach (var entity in LabelDesignFile.Instance?.UdfDesign?.FirstSide?.LabelContents[0].LabelEntities)
                    {
                        // get the associated shape
                        var shape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(entity);

                        // don't show margins and we won't be respecting border width as they depend on shapes, as explained
                        // in a comment above
                        if (shape != null && !shape.IsVisible)
                        {
                            // track this entity
                            entitiesRemovedForThumbnail.Add(entity);
                        }
                    }

                    // now remove these entities from the design, so we can make a thumbnail without them
                    foreach (var removedEntities in entitiesRemovedForThumbnail)
                    {
                        // Removal happens in a second loop because changing LabelEntities while
                        // the first loop enumerates it would throw.
                        LabelDesignFile.Instance?.UdfDesign?.FirstSide?.LabelContents[0].LabelEntities.Remove(removedEntities);
                    }

                    // we will take responsibility for the border effect
                    string entityWithBorder = null;

                    // Border drawing is turned off only for the thumbnail capture. The entity's
                    // name is recorded so the flag can be found and set again after MakeThumbnail.
                    foreach (var entity in LabelDesignFile.Instance?.UdfDesign?.FirstSide?.LabelContents[0].LabelEntities)
                    {
                        if (entity.DrawBorder)
                        {
                            entityWithBorder = entity.Name;
                            entity.DrawBorder = false;
                        }
                    }

                    // the thumbnail-making process accesses the UI, which causes changes to System.IO.FileIO at Android platform
                    // so these codes should run on main thread (UI thread)
                    try
                    {
                        await DeviceHelper.RunOnMainThreadAsync(() =>
                        {
                            // The thumbnail is 128 by 128. swapHeightWidth is true only for
                            // Portrait_Rotated output, so that thumbnail matches the printed
                            // orientation.
                            _editorControl.EditorSurfaceInstance.MakeThumbnail(128, 128, swapHeightWidth, true);
                        });
                    }
                    finally
                    {
                        // now re-add these entities to the original design
                        if (entitiesRemovedForThumbnail.Any())
                        {
                            await DeviceHelper.RunOnMainThreadAsync(() =>
                            {
                                // Re-added entities go to the end of LabelEntities, not back to their
                                // old positions. Visibility and z-order are then recomputed from the
                                // layout rather than restored from the list order.
                                foreach (var removedEntity in entitiesRemovedForThumbnail)
                                {
                                    LabelDesignFile.Instance?.UdfDesign?.FirstSide?.LabelContents[0].LabelEntities.Add(removedEntity);
                                }

                                // FirstOrDefault may give null here; UpdateLayoutElementsVisibility
                                // returns early on null.
                                var safetyLayout = AllSafetyLayouts.FirstOrDefault(l => l.Name == LayoutName);
                                UpdateLayoutElementsVisibility(safetyLayout);
                            });
                        }

                        // restore border flag on shape, if need be
                        // handle above
                        if (entityWithBorder != null)
                        {
                            var borderedEntity = LabelDesignFile.Instance?.UdfDesign?.FirstSide
                                ?.LabelContents[0].LabelEntities.FirstOrDefault(e => e.Name == entityWithBorder);
                            // FirstOrDefault looks the entity up by name again after the remove and
                            // re-add, instead of keeping a reference across those steps.
                            borderedEntity.DrawBorder = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(this.GetType(), ex, "Error saving thumbnail to the design.");

                    // Just dispose if there is any ThumbnailView already
                    LabelDesignFile.Instance.UdfDesign.ThumbnailView?.Dispose();
                    // Ensure .Save() has something as input
                    LabelDesignFile.Instance.UdfDesign.ThumbnailView = new MemoryStream(0);
                }

                var memoryStream = new MemoryStream();

                try
                {
                    LabelDesignFile.Instance.Save(memoryStream, AppDefaults.AppType.Safety);
                    // Save leaves the stream positioned at its end. It is rewound so SaveFileAsync
                    // reads the whole content.
                    memoryStream.Position = 0;
                    await Common.GetInstance<ILocalFileService>().SaveFileAsync(filename, memoryStream);
                }
                finally
                {
                    memoryStream.Dispose();
                }

                // Saved state is updated only after the file service returns. A throw above leaves
                // FileSaveNeeded and the paths unchanged.
                FileSaveNeeded = false;
                FullLocalFilePath = filename;

                LabelDesignFile.Instance.FileName = filename;

                ViewModelSavedEvent?.Invoke(this, EventArgs.Empty);

                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred while attempting to to save the label.");

                // No need to display the dialog constantly
                if (_insufficientPermissionsMessageShown == false)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error occurred due to insufficient permissions.");
                    await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InsufficientPermissions".Localize());
                    _insufficientPermissionsMessageShown = true;
                }

                return false;
            }

            catch (Exception ex)
            {
                try
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred while attempting to to save the label.");

                    // The invalid-character check looks at the design's FileName, not at the
                    // filename argument that was used for the write.
                    if (LabelDesignFile.Instance.FileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error occurred due to invalid characters.");
                        await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InvalidChars".Localize());
                    }
                    else
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error occurred due to an unknown error.");
                        await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSavedError_UnknownError".Localize());

                        AnalyticsHelper.TryLogAnalytics(() =>
                        {
                            Common.Analytics?.LogEvent("Error", "Error saving file", null);
                        });
                    }
                }
                catch
                {
                }

                return false;
            }
            finally
            {
                // The release is in finally, so every return path, including both catch blocks,
                // frees the semaphore for the next save.
                _fileSavingSemaphore.Release();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Autofit works in pixels at 96 per inch. Example: bounds of 2 by 0.5 inches fit text into
        /// 192 by 48 pixels.
        /// </summary>
        private void AutosizeTextObjects()
        {
            // handle autofit
            foreach (var udfRichTextEntity in LabelDesignFile.Instance.UdfDesign.Regions[0].LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>())
            {
                // check if we need to autofit
                if (udfRichTextEntity.AutoFit)
                {
                    // An empty field that has hint text is fitted to the hint, so the placeholder
                    // text is sized as the field's content would be.
                    if (string.IsNullOrEmpty(udfRichTextEntity.Value.Text) && udfRichTextEntity.HintText != null)
                    {
                        var bounds = udfRichTextEntity.GetBounds();

                        // Inches to Pixel
                        AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(udfRichTextEntity, udfRichTextEntity.HintText, new System.Drawing.SizeF(bounds.Width * 96, bounds.Height * 96), false, false);
                    }
                    else
                    {
                        var bounds = udfRichTextEntity.GetBounds();

                        // Inches to Pixel
                        AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(udfRichTextEntity, udfRichTextEntity.Value, new System.Drawing.SizeF(bounds.Width * 96, bounds.Height * 96), false, false);
                    }
                }
            }

            // cache LineText effective text values
            if (GetFirstTextEntity()?.Value != null)
            {
                // if the user makes changes to this field, it is no longer going to corresponded to an item in the Y-number's Rule
                FirstLineText = GetFirstTextEntity()?.Value.Clone();
            }

            if (GetSecondTextEntity()?.Value != null)
            {
                // if the user makes changes to this field, it is no longer going to corresponded to an item in the Y-number's Rule
                SecondLineText = GetSecondTextEntity()?.Value.Clone();
            }

            if (GetThirdTextEntity()?.Value != null)
            {
                // if the user makes changes to this field, it is no longer going to corresponded to an item in the Y-number's Rule
                ThirdLineText = GetThirdTextEntity()?.Value.Clone();
            }
        }

        // This is entered when we switch templates as we apply a rule-based part-change migration
        // It is also entered when we attempt to open a legacy Smart Print file (previously known as Safety files)
        // In the latter case, we detect which template the .BWS file was saved against by looking at the embedded file name corresponding to the
        // custom property value with the key SafetyTemplateFileNameKey and then determine again which template this corresponds to by comparing with
        // the list of potential Safety templates in AllSafetyLayouts
        private async Task<bool> CheckIfShouldConvertSafetyFile(LabelDesignFile labelDesignFile)
        {
            var labelLayoutFileName = labelDesignFile.GetHeaderValue("SafetyTemplateFileNameKey");
            if (labelLayoutFileName == null)
            {
                return false;
            }

            // before we lose the current instance of 'LabelDesignFile' we have to record the color associated with
            // the Smart Print design, because the new template will have the List of TapeWidth option & TapeColor
            // same as the current printer, so we should purposely respect the Smart Print color
            var tonerColor = labelDesignFile.SelectedRibbonColor;

            // locate the Smart Print design's thumbnail file name, which we should be able to match with in our
            // list of templates
            var thumbnailFileName = Path.GetFileNameWithoutExtension(labelLayoutFileName);

            foreach (var safetyLayout in AllSafetyLayouts)
            {
                // find file name of template that we should migrate from, using the built-in thumbnail file-name
                if (thumbnailFileName.Equals(Path.GetFileNameWithoutExtension(safetyLayout.ThumbnailImageFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    // update layout name
                    LayoutName = safetyLayout.Name;

                    // update underlying Safety Template object properties
                    UpdateLayoutElements(safetyLayout);

                    // harvest properties from the layout design
                    UpdateModelFromExistingDesign(true);

                    // the model isn't necessarily valid yet, so complete a file load, which harvests the model from the design rather than the opposite
                    // *not* to call BuildDesignFromExistingModel(), which will end up wanting to update the img content of our GroupEntity

                    // make sure we have valid Y-number before trying to load the file into the Edit page
                    // we need to create a new label so that space will be assigned
                    var yNumber = labelDesignFile.PartInfo?.DefaultYNumber ?? "4757041";

                    // sanity check, guard against running CopyExistingDesignToNewTemplate(templateFileName) again
                    if (YNumber == null)
                    {
                        YNumber = yNumber;
                    }

                    // Migrate to a new template, copying existing design
                    await CopyExistingDesignToNewTemplate("M611SuperTemplate2x4.BWT");

                    // patch the color for the tape being used (and tape width as provided in the M611 2 x 4, the default for a TDR308-565)
                    if (tonerColor != null)
                    {
                        labelDesignFile.SelectedRibbonColor = RibbonColor = tonerColor.Value;

                        // Change all objects to black after loading an object.
                        EditorSurface.ChangeAllObjectsToColor(_editorControl.EditorSurfaceInstance.LabelDesign, RibbonColor);
                    }

                    // wipe legacy template name property, so we won't constantly migrate each subsequent time this Y-number loads
                    labelDesignFile.SetHeaderValue("SafetyTemplateFileNameKey", null);

                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads header, icon and text values from the design into the model. Legacy files use
        /// fixed element names instead of the layout IDs.
        /// </summary>
        public void UpdateModelFromExistingDesign(bool isLegacySavedFile = false)
        {
            var labelDesignFile = LabelDesignFile.Instance;

            // we don't need to pull anything out of our design model, just cache the field text

            var headerImage = !isLegacySavedFile
                ? labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == GraphicHeaderID)
                : labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "HeaderImage");

            if (headerImage != null)
            {
                var headerImageShape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(headerImage);

                // Entities within design, if loaded from legacy file,
                // contain wrong object type => after recent refactoring
                if (headerImageShape is TemplateImageShape templateImageShape)
                {
                    var templateImageShapeLabelEntity = (EntityWithDynamicProperties)templateImageShape?.LabelEntity;

                    if (templateImageShapeLabelEntity != null && templateImageShapeLabelEntity.ContainsStringPropertyKey("SafetyHeaderFilePathProperty"))
                    {
                        var headerImageForSafetyLayout = templateImageShapeLabelEntity.GetStringProperty("SafetyHeaderFilePathProperty");
                        HeaderImageFilePath = headerImageForSafetyLayout;

                        HeaderLanguage = labelDesignFile.GetHeaderValue("SafetyHeaderLanguageKey");
                    }
                }
            }

            var customHeader = !isLegacySavedFile
                ? labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == CustomHeaderID)
                : labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "CustomHeaderText");

            if (customHeader != null)
            {
                var richTextEntity = (RichTextEntity)customHeader;
                CustomHeaderText = richTextEntity?.Value?.Clone();
            }

            var iconImage = !isLegacySavedFile
                ? labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == IconID)
                : labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "PictogramArea1");

            if (iconImage != null)
            {
                var iconImageEntity = (EntityWithDynamicProperties)iconImage;

                if (iconImageEntity != null && iconImageEntity.ContainsStringPropertyKey("SafetySVGFilePathProperty"))
                {
                    var iconImageForSafetyLayout = iconImageEntity.GetStringProperty("SafetySVGFilePathProperty");
                    SVGImageFilePath = iconImageForSafetyLayout;
                }
            }

            var textBox1 = !isLegacySavedFile ? GetFirstTextEntity() : labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "LineText1");
            if (textBox1 != null)
            {
                FirstLineText = textBox1.Value.Clone();
            }

            var textBox2 = !isLegacySavedFile ? GetSecondTextEntity() : labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "LineText2");
            if (textBox2 != null)
            {
                SecondLineText = textBox2.Value.Clone();
            }

            var textBox3 = !isLegacySavedFile ? GetThirdTextEntity() : labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == "LineText3");
            if (textBox3 != null)
            {
                ThirdLineText = textBox3.Value.Clone();
            }

            AutosizeTextObjects();
            OnDesignChanged();
        }

        private void BuildDesignFromExistingModel()
        {
            var labelDesignFile = LabelDesignFile.Instance;

            // MODIFY GROUP ENTITY HEADER

            // if we have chosen a different part (so that LoadRuleBasedFile zero'd our HeaderImageFilePath) we will not perform the work to update the
            // content of the GroupEntity, on the basis that the rule wants a header graphic (RichText or GroupEntity),
            // which is why we must have a graceful fallback eventually
            if (string.IsNullOrEmpty(HeaderImageFilePath) && !string.IsNullOrEmpty(GraphicHeaderID))
            {
                // this should call .Draw() for us, if needed
                UpdateHeaderPlaceholderImage();
            }
            else
            {
                // get the existing safety header from the design, because it had entity ID's and a z-order provided in the rule definition (or from us if opened
                // as TDR
                var groupEntity = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<GroupEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == GraphicHeaderID);

                // guard against empty GroupEntity IDs
                if (groupEntity != null)
                {
                    // save the current z-order, as we don't want to lose that so that multiple files can have a graphic header, a custom header
                    // one, or neither, that we could apply z-ordering to initial header text things
                    var currentZOrder = groupEntity.ZOrder;

                    var headerGroupEntityShape =
                        _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(groupEntity) as TemplateImageShape;

                    if (headerGroupEntityShape != null)
                    {
                        using (Stream stream = typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(HeaderImageFilePath))
                        {
                            UpdateHeader(groupEntity, headerGroupEntityShape.BoundsInInches, stream, HeaderImageFilePath, true);

                            // restore z-order
                            groupEntity.ZOrder = currentZOrder;
                        }
                    }
                }
            }


            // MODIFY RICH TEXT HEADER, IF NEED BE
            if (!string.IsNullOrEmpty(CustomHeaderText?.Text))
            {
                var richTextCustomHeader = labelDesignFile.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == CustomHeaderID);

                if (richTextCustomHeader != null)
                {
                    // we save the IEntity Name value in the saved design
                    ((RichTextEntity)richTextCustomHeader).Value = CustomHeaderText;
                }

                // note we don't really need to call .Draw() here as it'll happen in code that invokes this method, when needed
                SetHeaderVisibilityAndSelection(true, false);
            }
            else
            {
                // hide SVG header since we have nothing to display in our RichTextEntity
                SetHeaderVisibilityAndSelection(false, false);
            }

            // MODIFY GROUP ENTITY ICON
            if (!string.IsNullOrEmpty(SVGImageFilePath))
            {
                var iconGroupEntity = labelDesignFile.UdfDesign.FirstSide.LabelEntities.OfType<GroupEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == IconID);

                if (iconGroupEntity != null)
                {
                    var iconGroupEntityShape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(iconGroupEntity) as TemplateImageShape;

                    // UpdateSVG replaces the icon entity, so the z-order is saved before the call
                    // and written back after it.
                    var boundsZOrder = iconGroupEntityShape.LabelEntity.ZOrder;

                    using (Stream stream = typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(SVGImageFilePath))
                    {
                        UpdateSVG(iconGroupEntity, iconGroupEntityShape.BoundsInInches, stream, SVGImageFilePath, true);
                    }

                    iconGroupEntityShape.LabelEntity.ZOrder = boundsZOrder;
                }
            }

            // MODIFY RICH TEXT
            // get 1st entity based upon layout type
            if (FirstLineText != null)
            {
                var firstTextBox = GetFirstTextEntity();

                if (firstTextBox != null)
                {
                    firstTextBox.Value = FirstLineText.Clone();
                }
            }

            // get 2nd entity based upon layout type
            if (SecondLineText != null && NumberOfTextBoxes >= 2)
            {
                var secondTextBox = GetSecondTextEntity();

                if (secondTextBox != null)
                {
                    secondTextBox.Value = SecondLineText.Clone();
                }
            }

            // get 3rd entity based upon layout type
            if (ThirdLineText != null && NumberOfTextBoxes == 3)
            {
                var thirdTextBox = GetThirdTextEntity();

                if (thirdTextBox != null)
                {
                    thirdTextBox.Value = ThirdLineText.Clone();
                }
            }

            AutosizeTextObjects();
        }

        /// <summary>
        /// Returns the text entity after the given one within the current layout. The last box, and
        /// any name that isn't a first or second box, gives null.
        /// </summary>
        public RichTextEntity GetNextTextEntity(string entity)
        {
            if (IsFirstTextEntity(entity))
            {
                return GetSecondTextEntity();
            }

            if (IsSecondTextEntity(entity))
            {
                return GetThirdTextEntity();
            }

            return null;
        }

        public RichTextEntity GetFirstTextEntity()
        {
            var labelDesignFile = LabelDesignFile.Instance;

            // The text box count picks which ID set is searched. Any count other than 1, 2 or 3
            // gives null.
            switch (_safetyModel.NumberOfTextBoxes)
            {
                case 1:
                    return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID1of1);

                case 2:
                    return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID1of2);

                case 3:
                    return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID1of3);

                default:
                    return null;
            }
        }

        public bool IsFirstTextEntity(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // && binds tighter than ||, so each text box count is paired only with its own ID.
                // Example: with NumberOfTextBoxes 2, only a match on TextBoxID1of2 returns true,
                // even if the name also equals TextBoxID1of3.
                if (NumberOfTextBoxes.Equals(1) && name.Equals(TextBoxID1of1, StringComparison.OrdinalIgnoreCase) || NumberOfTextBoxes.Equals(2) && name.Equals(TextBoxID1of2, StringComparison.OrdinalIgnoreCase) || NumberOfTextBoxes.Equals(3) && name.Equals(TextBoxID1of3, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public RichTextEntity GetSecondTextEntity()
        {
            var labelDesignFile = LabelDesignFile.Instance;

            switch (NumberOfTextBoxes)
            {
                case 2:
                    return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID2of2);
                case 3:
                    return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID2of3);

                default:
                    return null;
            }
        }

        public bool IsSecondTextEntity(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // As in IsFirstTextEntity, each count is paired with its own ID. With one text box
                // this always returns false.
                if (NumberOfTextBoxes.Equals(2) && name.Equals(TextBoxID2of2, StringComparison.OrdinalIgnoreCase) || NumberOfTextBoxes.Equals(3) && name.Equals(TextBoxID2of3, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public RichTextEntity GetThirdTextEntity()
        {
            var labelDesignFile = LabelDesignFile.Instance;

            if (NumberOfTextBoxes.Equals(3))
            {
                return labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == TextBoxID3of3);
            }

            return null;
        }

        public bool IsThirdTextEntity(string name)
        {
            if (NumberOfTextBoxes.Equals(3) && !string.IsNullOrEmpty(name) && name.Equals(TextBoxID3of3, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private void OnDesignChanged()
        {
            // Whether the custom header shape was selected is checked before RefreshLabelShapes,
            // which rebuilds the shapes.
            ShapeBase shape = null;

            // When we have both a graphic and custom header, we should only show the form user's selected
            var customHeader =
                LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == CustomHeaderID);

            // I believe custom header & graphic header are mutually-exclusively accessible from the shape level due to
            // z-ordering, so the non-zero z-order entity is selectable, but not the other
            if (customHeader != null)
            {
                shape = _editorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(customHeader);
            }

            // Custom Header shape was selected
            var customHeaderWasTheType = shape != null && shape == _editorControl.EditorSurfaceInstance.GetCurrentlySelectedShape();

            // Update the design and shapes.
            _editorControl.EditorSurfaceInstance?.CurrentSelectedLabel?.RefreshLabelShapes();

            // Check if we need to hide some graphics.
            var currentSafetyLayout = AllSafetyLayouts.FirstOrDefault(l => l.Name == LayoutName);
            UpdateLayoutElementsVisibility(currentSafetyLayout);

            // Update visibility of the headers.
            if (customHeaderWasTheType && shape != null)
            {
                SetHeaderVisibilityAndSelection(true, true);
            }

            // Update the shapes. This is required in android for the shape with border to
            // update.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                _editorControl.EditorSurfaceInstance?.CurrentSelectedLabel?.Draw(true);
            }

            // With the save setting Never, edits never mark the file dirty.
            if (AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
            {
                FileSaveNeeded = true;
            }
        }


        /// <summary>
        /// This is the callback for Dispatcher.StartTimer. Returning true keeps the timer running,
        /// so it polls every 5 ms until the editor surface has a width above 0. It then zooms to
        /// fit, runs the optional action once, and returns false to stop the timer.
        /// </summary>
        private bool FinishSetup(Action action = null)
        {
            // The zoom and the header visibility action need a laid-out surface. A width of 0
            // means layout has not happened yet.
            if (_editorControl.EditorSurfaceInstance.Width > 0)
            {
                // Adjust the zoom for the label.
                _editorControl.ZoomToFit(ZoomType.Both, new Microsoft.Maui.Graphics.Size(0, 0), 4);

                // Since the label resizing happens at after loading content, allow to a separate process that would
                // cause a problem when opening the safety label
                if (action != null)
                {
                    action();
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loaded once and cached in a static field shared by all instances, with no locking.
        /// ElementsList collects every element ID of a layout for the membership check in
        /// UpdateLayoutElementsVisibility.
        /// </summary>
        private static SafetyLayoutData GetSafetyLayouts()
        {
            if (_safetyLayouts == null)
            {
                using (var sr = new StreamReader(typeof(SafetyViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(_safetyTemplateJsonDataResourceName)))
                {
                    _safetyLayouts = SafetyLayoutData.FromJson(sr.ReadToEnd());
                }

                foreach (var layout in _safetyLayouts.Layouts)
                {
                    layout.ElementsList = new List<string>
                        {
                            layout.AllLayoutElements.GraphicHeaderID,
                            layout.AllLayoutElements.CustomHeaderID,
                            layout.AllLayoutElements.IconID,
                            layout.AllLayoutElements.TextBoxID1of1,
                            layout.AllLayoutElements.TextBoxID1of2,
                            layout.AllLayoutElements.TextBoxID2of2,
                            layout.AllLayoutElements.TextBoxID1of3,
                            layout.AllLayoutElements.TextBoxID2of3,
                            layout.AllLayoutElements.TextBoxID3of3,
                        };
                }
            }

            return _safetyLayouts;
        }

        private void OnLabelDesignPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to these persisted print settings mark the file dirty. Other property
            // changes on the design file are ignored here.
            if (e.PropertyName == nameof(LabelDesignFile.PersistedCutOption) || e.PropertyName == nameof(LabelDesignFile.PersistedPrintAdjustment)
                || e.PropertyName == nameof(LabelDesignFile.PersistedUsePrinterSettings) || e.PropertyName == nameof(LabelDesignFile.PersistedCutAfterRowValue))
            {
                if (AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
                {
                    FileSaveNeeded = true;
                }
            }
        }

        #endregion
    }
}
