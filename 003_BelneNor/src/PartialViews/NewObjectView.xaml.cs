/*
 * Lets the user add new objects to the label being edited. Some object types are added straight
 * onto the editor surface, while others swap this view's content for a sub-view, such as a shape,
 * barcode, line, symbol or border picker, or open a file page for images. Each command handler
 * first hides the bottom drawer when the insert panel is pinned, then creates or delegates
 * creation of the shape. Every new shape goes through EntityActionWrapper, which passes it,
 * together with the pending input purpose, to the callback supplied by the editor page.
 * _originalView and _purposeForEntityAdded are shared between the handlers and the back callback,
 * so a sub-view must be closed through OnBackFromNewObject to restore the menu and clear the
 * purpose.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using BelneNor.Services;
using ImageProcessing;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.Common;
using CymeNia.Logging;
using System;
using System.IO;
using Path = System.IO.Path;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;


namespace BelneNor.PartialViews;

public partial class NewObjectView : ContentView
{
    /// <summary>
    /// Holds the menu content while a sub-view replaces it, so OnBackFromNewObject can put it back;
    /// each opening handler overwrites it with the current Content.
    /// </summary>
    private View _originalView;
    private readonly Func<Task> _hideMenu;
    /// <summary>
    /// Called with every new shape and its input purpose; the editor page supplies it, and
    /// EntityActionWrapper runs it without awaiting it.
    /// </summary>
    private readonly Func<ShapeBase, InputDataType, Task> _shapeAddedAction;
    private readonly EditorPage _editorPage;

    /// <summary>
    /// Each command is built lazily on first read via ??= and then reused; an exception thrown by
    /// its handler goes to the onException logger instead of propagating to the caller.
    /// </summary>
    private ICommand _addTextCommand;
    public ICommand AddTextCommand =>
        _addTextCommand ??= new AsyncCommand(OnAddTextAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a text object.");
        });

    private ICommand _addShapeCommand;
    public ICommand AddShapeCommand =>
        _addShapeCommand ??= new AsyncCommand(OnAddShapeAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a shape object.");
        });

    private ICommand _addBorderCommand;
    public ICommand AddBorderCommand =>
        _addBorderCommand ??= new AsyncCommand(OnAddBorderAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a border.");
        });

    private ICommand _addBarcodeCommand;
    public ICommand AddBarcodeCommand =>
        _addBarcodeCommand ??= new AsyncCommand(OnAddBarcodeAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a barcode object.");
        });

    private ICommand _addDateTimeCommand;
    public ICommand AddDateTimeCommand =>
        _addDateTimeCommand ??= new AsyncCommand(OnAddDateTimeAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a date/time object.");
        });

    private ICommand _addSvgCommand;
    public ICommand AddSvgCommand =>
        _addSvgCommand ??= new AsyncCommand(OnAddSvgAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a symbol object.");
        });

    private ICommand _addLineCommand;
    public ICommand AddLineCommand =>
        _addLineCommand ??= new AsyncCommand(OnAddLineAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a line object.");
        });

    private ICommand _addImageCommand;
    public ICommand AddImageCommand =>
        _addImageCommand ??= new AsyncCommand(OnAddImageAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding an image object.");
        });

    private ICommand _sequenceCommand;
    public ICommand SequenceCommand =>
        _sequenceCommand ??= new AsyncCommand(OnSequenceAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a sequence object.");
        });

    private ICommand _spreadsheetCommand;
    public ICommand SpreadsheetCommand =>
        _spreadsheetCommand ??= new AsyncCommand(OnSpreadsheetAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding a spreadsheet object.");
        });

    private ICommand _scanDataCommand;
    public ICommand ScanDataCommand =>
        _scanDataCommand ??= new AsyncCommand(OnScanDataAsync, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "An error occurred when adding scan data.");
        });

    public bool IsELMLite => Common.IsELMLite;

    /// <summary>
    /// The string converts implicitly to an ImageSource, so ELM Lite shows one icon and every other
    /// build shows the other.
    /// </summary>
    public ImageSource SymbolImage => Common.IsELMLite ? "laptop.png" : "ic_not_interested_black_24dp.png";

    public EditorSurface EditorSurfaceInstance { get; }

    /// <summary>
    /// True when the editor page limits additions to a bound sub-part; the Enabled flags below then
    /// leave only text enabled in this view.
    /// </summary>
    public bool ShowOnlySymbolsAndText => _editorPage.IsObjectAdditionBounded;


    public bool AddLineEnabled => !ShowOnlySymbolsAndText;

    public bool AddTextEnabled => true;

    public bool AddShapeEnabled => !ShowOnlySymbolsAndText;

    public bool AddBarcodeEnabled => !ShowOnlySymbolsAndText;

    public bool AddDateTimeEnabled => !ShowOnlySymbolsAndText;

    public bool AddImageEnabled => !ShowOnlySymbolsAndText;

    /// <summary>
    /// Sequence is the one option also switched off in ELM Lite, even when additions are not
    /// bounded.
    /// </summary>
    public bool AddSequenceEnabled => !ShowOnlySymbolsAndText && !Common.IsELMLite;//PIP 370

    public bool AddSpreadsheetEnabled => !ShowOnlySymbolsAndText;

    public bool AddScanDataEnabled => !ShowOnlySymbolsAndText;

    /// <summary>
    /// True if the page pins the insert panel, or on an ELM Lite tablet; in that case each handler
    /// closes the bottom drawer before it adds or opens anything.
    /// </summary>
    public bool AlwaysShowInsertPanel => _editorPage.AlwaysShowInsertPanel || (IsELMLite && DeviceInfo.Idiom == DeviceIdiom.Tablet);

    public NewObjectView(EditorPage editorPage, EditorSurface editorSurfaceInstance, Func<Task> hideMenu, Func<ShapeBase, InputDataType, Task> shapeAddedAction)
    {
        _editorPage = editorPage;
        EditorSurfaceInstance = editorSurfaceInstance;
        _shapeAddedAction = shapeAddedAction;
        _hideMenu = hideMenu;

        // The fields are assigned before this call because the bound properties read _editorPage,
        // and BindingContext is set to this view afterwards so the XAML bindings resolve to its
        // commands and Enabled flags.
        InitializeComponent();

        BindingContext = this;
    }

    private async Task OnAddLineAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        // Content is saved before it is replaced so that the back callback given to the sub-view
        // can restore this menu.
        _originalView = Content;

        Content = new NewLineView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance, _hideMenu, EntityActionWrapper);
    }

    /// <summary>
    /// Set by the sequence, spreadsheet and scan handlers and read by EntityActionWrapper, so
    /// shapes created from those sub-views carry the matching purpose; plain additions get None.
    /// </summary>
    private InputDataType _purposeForEntityAdded = InputDataType.None;

    private async Task OnAddTextAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        // The menu is hidden before the lock is taken, so it closes even when the add is skipped.
        await _hideMenu();

        // Monitor.TryEnter skips the add entirely when another UI operation holds
        // SingleUiPropertyLockObject, so a double tap never adds two text objects. The lock is
        // released once the add completes.
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
            // Every change made to the surface inside this using belongs to one change block,
            // which ends when the block is disposed.
            using (EditorSurfaceInstance.DeclareChangeBlock())
            {
                ShapeBase newTextShape;

                // A die-cut label is recognised by its part family id, and that flag is forwarded
                // to the shape creation calls below.
                var isDieCut = EditorSurfaceInstance.PartInfo.FamilyInfo.Id ==
                               LabelFamilyInfo.DieCutPartFamilyId;

                if (isDieCut)
                {
                    var properties = EditorSurfaceInstance.GetDefaultProperties();
                    properties.RichTextProperties.HorizontalAlignment =
                        PE.UDF.Enumerations.HorizontalAlignment.Center;
                    properties.RichTextProperties.VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment.Center;
                }

                // Cable/flag settings add their DoDuplicateEnds and DoRotateEnds flags to the
                // creation call; every other model uses the shorter overload.
                if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
                {
                    //cable/flag
                    newTextShape = EditorSurfaceInstance.CreateNewShapeAndAddToSelectedLabel(
                        "CFBE4EB0-037B-11DE-8C30-0800200C9A66",
                        _editorPage.GetDefaultBoundsForNewShape(), "NewObject_Text".Localize(), true, isDieCut,
                        cableFlagModel.DoDuplicateEnds, cableFlagModel.DoRotateEnds);
                }
                else
                {
                    // With bounded additions and a dual-entity settings model, the text is added
                    // through that model's selected sub-part; any other bounded model falls back
                    // to the normal creation call.
                    if (_editorPage.IsObjectAdditionBounded)
                    {
                        if (_editorPage.CurrentSettingsModel is DualEntitySettingsBaseModel settingsModelBoundToSubpart)
                        {
                            // On die-cut labels the selected sub-part is first given the default
                            // new-shape bounds, so the text it receives is placed in that area.
                            if (isDieCut)
                            {
                                settingsModelBoundToSubpart.SelectedDualEntity.SetBounds(
                                    _editorPage.GetDefaultBoundsForNewShape());
                            }

                            newTextShape =
                                settingsModelBoundToSubpart.AddTextEntity(EditorSurfaceInstance);


                        }
                        else
                        {
                            newTextShape = EditorSurfaceInstance.CreateNewShapeAndAddToSelectedLabel(
                                "CFBE4EB0-037B-11DE-8C30-0800200C9A66",
                                _editorPage.GetDefaultBoundsForNewShape(), "NewObject_Text".Localize(), true, isDieCut);
                        }
                    }
                    else
                    {
                        newTextShape = EditorSurfaceInstance.CreateNewShapeAndAddToSelectedLabel(
                            "CFBE4EB0-037B-11DE-8C30-0800200C9A66",
                            _editorPage.GetDefaultBoundsForNewShape(), "NewObject_Text".Localize(), true, isDieCut);
                    }
                }

                // The callback is started inside the change block and before the format-linked
                // update, and it is not awaited here.
                EntityActionWrapper(newTextShape);

                // Breaker box, patch panel and terminal block models pass true to the
                // format-linked update; all other models pass false.
                if (_editorPage.CurrentSettingsModel is DefaultSettingsBreakerBoxModel
                    || _editorPage.CurrentSettingsModel is DefaultSettingsPatchPanelModel
                    || _editorPage.CurrentSettingsModel is DefaultSettingsTerminalBlockModel)
                {
                    EditorSurfaceInstance.UpdateFormatLinkedEntitiesFromSelectedShape(true);
                }
                else
                {
                    EditorSurfaceInstance.UpdateFormatLinkedEntitiesFromSelectedShape(false);
                }
            }
            }
            finally
            {
                // Runs on every path, including exceptions from shape creation, so the lock cannot
                // stay held and block later adds.
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }

    private async Task OnAddShapeAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        _originalView = Content;

        Content = new NewShapeView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance, _hideMenu, EntityActionWrapper);
    }

    private async Task OnAddBarcodeAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        _originalView = Content;

        // Barcode reuses the text-or-barcode sub-view with only the title changed, and no purpose
        // is set, so a barcode added from it is reported with the current purpose, which is None
        // after any back.
        Content = new NewTextOrBarcodeView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance,
            "NewObjectView_Barcode".Localize(), _hideMenu, EntityActionWrapper);
    }

    private async Task OnSequenceAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        // The purpose is stored in a field and read later by EntityActionWrapper. It is set back
        // to None when going back from the sub-view.
        _purposeForEntityAdded = InputDataType.Sequence;

        _originalView = Content;

        // The extra arguments give the sub-view OnAddTextAsync as its add action, so the text it
        // creates flows through EntityActionWrapper with the Sequence purpose set above.
        Content = new NewTextOrBarcodeView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance,
            "NewObjectView_InsertSequenceTitle".Localize(), _hideMenu,
            EntityActionWrapper, true, OnAddTextAsync);
    }

    private async Task OnSpreadsheetAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        _purposeForEntityAdded = InputDataType.Spreadsheet;

        _originalView = Content;

        Content =
            new NewTextOrBarcodeView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance,
                "NewObjectView_InsertSpreadsheetTitle".Localize(), _hideMenu, EntityActionWrapper, true,
                OnAddTextAsync);
    }

    private async Task OnScanDataAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        _purposeForEntityAdded = InputDataType.Scanner;

        _originalView = Content;

        Content =
            new NewTextOrBarcodeView(OnBackFromNewObject, _editorPage, EditorSurfaceInstance,
                "NewObjectView_InsertScanDataTitle".Localize(), _hideMenu, EntityActionWrapper, true,
                OnAddTextAsync);
    }

    private async Task OnAddSvgAsync()
    {
        // Content is saved before the ELM Lite drawer check; on other builds the drawer is never
        // hidden here.
        _originalView = Content;

        NewSvgView newSvgView;

        if (Common.IsELMLite)
        {
            if (AlwaysShowInsertPanel)
            {
                await _editorPage.HideBottomDrawer();
            }

            // The metadata resource name is built from the entry assembly name; for an assembly
            // named A it becomes "A.Data.graphicMetadata.xml".
            var xmlDataFileName = DI.Container.GetInstance<IAssemblyInterface>().GetAssemblyName().GetName()!
                                      .Name + ".Data.graphicMetadata.xml";
            newSvgView = new NewSvgView(OnBackFromNewObject, true, xmlDataFileName);
        }
        else
        {
            newSvgView = new NewSvgView(OnBackFromNewObject, true, AppConstants.SVGMetadataFileResourceName);
        }

        // A new NewSvgView is created on each call, so this handler is attached once per picker
        // instance.
        newSvgView.SvgSelectedEvent += NewSvgView_SvgSelectedEvent;


        Content = newSvgView;
    }

    private void NewSvgView_SvgSelectedEvent(object sender, Tuple<Stream, Stream, string, bool> args)
    {
        ShapeBase newShape;

        using (EditorSurfaceInstance.DeclareChangeBlock())
        {
            // Item1 is the first stream and Item4 the flag for every path; Item2 is passed only
            // for cable/flag labels, while the other paths pass null in that position.
            if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
            {
                newShape = EditorSurfaceInstance.CreateNewSvgShapeAndAddToSelectedLabel(
                    _editorPage.GetDefaultBoundsForNewShape(),
                    string.Empty, args.Item4, args.Item1, args.Item2,
                    cableFlagModel.DoDuplicateEnds,
                    cableFlagModel.DoRotateEnds);
            }
            else
            {
                if (_editorPage.IsObjectAdditionBounded)
                {
                    if (_editorPage.CurrentSettingsModel is DualEntitySettingsBaseModel settingsModelBoundToSubpart)
                    {
                        if (EditorSurfaceInstance.PartInfo.FamilyInfo.Id ==
                            LabelFamilyInfo.DieCutPartFamilyId)
                        {
                            settingsModelBoundToSubpart.SelectedDualEntity.SetBounds(
                                _editorPage.GetDefaultBoundsForNewShape());
                        }

                        // A bounded dual-entity model adds the symbol to its selected sub-part,
                        // after die-cut labels have set that sub-part's bounds just above.
                        newShape = settingsModelBoundToSubpart.AddSymbol(
                            EditorSurfaceInstance,
                            args.Item1,
                            args.Item4);
                    }
                    else
                    {
                        newShape = EditorSurfaceInstance.CreateNewSvgShapeAndAddToSelectedLabel(
                            _editorPage.GetDefaultBoundsForNewShape(),
                            string.Empty,
                            args.Item4,
                            args.Item1, null);
                    }
                }
                else
                {
                    newShape = EditorSurfaceInstance.CreateNewSvgShapeAndAddToSelectedLabel(
                        _editorPage.GetDefaultBoundsForNewShape(),
                        string.Empty,
                        args.Item4,
                        args.Item1, null);
                }
            }
        }

        EntityActionWrapper(newShape);

        // Unlike text, the symbol callback runs after the change block has closed, and the
        // format-linked update always receives false.
        EditorSurfaceInstance.UpdateFormatLinkedEntitiesFromSelectedShape(false);
    }

    private async Task OnAddDateTimeAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        await _hideMenu();

        ShapeBase newDateTimeShape;

        using (EditorSurfaceInstance.DeclareChangeBlock())
        {
            if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
            {
                // The shape starts with the current local time and takes its format and
                // refresh-on-open/print flags from AppSettings; cable/flag labels pass false
                // before the end flags.
                newDateTimeShape = EditorSurfaceInstance.CreateNewDateTimeShapeAndAddToSelectedLabel(DateTime.Now,
                    AppSettings.DateTimeFormatString, AppSettings.RefreshDateTimeOnOpen,
                    AppSettings.RefreshDateTimeOnPrint, _editorPage.GetDefaultBoundsForNewShape(), false,
                    cableFlagModel.DoDuplicateEnds, cableFlagModel.DoRotateEnds);
            }
            else
            {
                newDateTimeShape = EditorSurfaceInstance.CreateNewDateTimeShapeAndAddToSelectedLabel(DateTime.Now,
                    AppSettings.DateTimeFormatString, AppSettings.RefreshDateTimeOnOpen,
                    AppSettings.RefreshDateTimeOnPrint, _editorPage.GetDefaultBoundsForNewShape());
            }
        }

        EntityActionWrapper(newDateTimeShape);
    }

    private async Task OnAddImageAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        // The file page starts in the folder of the last image opened, and the chosen file comes
        // back through OnImageFileSelected.
        var imageNavigationPage = new FileLocationPage(OnImageFileSelected, FileTypeFamilies.Image)
        { DefaultFilePath = AppSettings.LastOpenedImagePath };

        await Common.CustomNavigation.PushAsync(imageNavigationPage);
    }

    private async Task OnImageFileSelected(FileModel fileModel)
    {
        // Returns to the editor page first, so the spinner and any error popup appear over the
        // editor rather than over the file page.
        await Common.CustomNavigation.PopToPageAsync(typeof(EditorPage));

        await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

        await _hideMenu();

        try
        {
            //for cloud file downloading when needed.
            IFileService fileService;

            string localFilePath;

            //If the user has chosen a cloud file we need to download the file
            //in any case we need to provide the GraphicsObjectImaging a local
            //file name that doesn't change to create the editing image object
            //For this reason we will, if a cloud file is selected, copy the cloud
            // file into a new local file then load the local file via the 
            //GraphicsObjectImaging.
            if (fileModel.IsCloudFile)
            {
                // A CloudFileModel brings its own picker service; any other cloud file uses the
                // registered ICloudFileService.
                if (fileModel is CloudFileModel cloudFileModel)
                {
                    fileService = new CloudFilePickerService(cloudFileModel);
                }
                else
                {
                    fileService = Common.GetInstance<ICloudFileService>();
                }

                // The code after this await resumes on the calling context; the shape creation
                // below is still marshalled to the main thread.
                using var fileStream =
                        await fileService.OpenFile(new PathRequest { Path = fileModel.Path });

                // The copy keeps only the file name under the user files directory; for example, a
                // cloud path "/a/b/logo.png" becomes "<user files dir>/logo.png".
                localFilePath = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath,
                    Path.GetFileName(fileModel.Path));

                await Common.GetInstance<ILocalFileService>().SaveFileAsync(localFilePath, fileStream);

                fileStream.Seek(0, SeekOrigin.Begin);

                // Both branches remember the source folder, "/a/b" in the example above, so the
                // next image picker opens there.
                AppSettings.LastOpenedImagePath = Path.GetDirectoryName(fileModel.Path);
            }
            else
            {
                localFilePath = fileModel.Path;

                AppSettings.LastOpenedImagePath = Path.GetDirectoryName(fileModel.Path);
            }

            //this will let us locally override the image when adding it at first time
            ImageShape newGraphicsImageShape = null;

            // newGraphicsImageShape starts as null and is assigned inside the main-thread lambda,
            // which is awaited, so it is set before EntityActionWrapper reads it.
            using (EditorSurfaceInstance.DeclareChangeBlock())
            {
                //Hack: create the image shape on the main thread since Android needs to execute this 
                //on that thread. This works for all platforms
                await DeviceHelper.RunOnMainThreadAsync(() =>
                {
                    if (_editorPage.CurrentSettingsModel is DefaultSettingsCableFlagModel cableFlagModel)
                    {
                        newGraphicsImageShape = EditorSurfaceInstance.CreateNewImageShapeAndAddToSelectedLabel(
                            _editorPage.GetDefaultBoundsForNewShape(),
                            localFilePath,
                            cableFlagModel.DoDuplicateEnds,
                            cableFlagModel.DoRotateEnds);
                    }
                    else
                    {
                        newGraphicsImageShape = EditorSurfaceInstance.CreateNewImageShapeAndAddToSelectedLabel(
                            _editorPage.GetDefaultBoundsForNewShape(),
                            localFilePath);
                    }

                    // If the created shape's entity is not an ImageEntity this cast throws, and
                    // the catch below shows the load-error popup.
                    var newImageEntity = (ImageEntity) newGraphicsImageShape.LabelEntity;
                    //By default, when placing a new image we need to set the 
                    //algorithm to Dither, Brightness to 100, Contrast to 150,
                    //and binary threshold to 50. 
                    newImageEntity.SetImageMonoAlgorithm(MonochromizationMode.OrderedDither);
                    // The setters take fractions of the percentages named above: 1 for 100, 1.5
                    // for 150 and 0.5 for 50.
                    newImageEntity.SetImageMonoBrightness(1);
                    newImageEntity.SetImageMonoContrast(1.5);
                    newImageEntity.SetImageMonoBinaryThreshold(.5);

                });
            }

            // The analytics text uses the lower-cased extension including its dot; for example,
            // "Logo.PNG" is logged as "Added Image: .png".
            EntityActionWrapper(newGraphicsImageShape);

            //log that we created an image shape.
            AnalyticsHelper.TryLogAnalytics(() =>
            {
                //include the image type in the analytics
                var event2Display =
                    $"Added Image: {Path.GetExtension(fileModel.Path).ToLower()}";

                Common.Analytics?.LogEvent("Editing",
                    "Graphic Object Added", event2Display, null);
            });
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error occurred in OnImageFileSelected.");

            // The spinner is hidden before the popup so it is not showing while the message is
            // open; finally hides it again on every path.
            await Common.CustomNavigation.HideLoadingSpinner();

            // The semaphore starts at zero and is released only by the popup's close callback, so
            // the error analytics and the finally block wait until the user dismisses the message.
            using var semaphore = new SemaphoreSlim(0);

            await Common.CustomNavigation!.OpenPopupMessage("Error".Localize(), "EditorPage_ErrorLoadingImage".Localize(), null, null, false, () =>
               {
                   semaphore.Release();
               });

            await semaphore.WaitAsync();

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Common.Analytics?.LogEvent("Error",
                    "Error loading image",
                    null, null);
            });
        }
        finally
        {
            // Runs after success or after the error popup has closed, so the spinner never stays
            // up after this method returns.
            await Common.CustomNavigation.HideLoadingSpinner();
        }
    }


    private async Task OnAddBorderAsync()
    {
        if (AlwaysShowInsertPanel)
        {
            await _editorPage.HideBottomDrawer();
        }

        _originalView = Content;

        // The border list comes from the container; its back event returns here, and border
        // choices go straight to the editor page.
        TemplateBordersBaseView templateBordersView = DI.Container.GetInstance<TemplateBordersBaseView>();
        templateBordersView.BackCommandSelectedEvent += OnBackCommandSelectedEvent;
        templateBordersView.BorderSelectedEvent += _editorPage.OnBorderSelectedEvent;
        // The list is loaded for the current surface before the view is shown.
        templateBordersView.LoadBordersList(EditorSurfaceInstance);
        Content = templateBordersView;
    }


    private void OnBackCommandSelectedEvent(object sender, EventArgs e)
    {
        OnBackFromNewObject();
    }

    /// <summary>
    /// Every sub-view opened from this menu receives this method as its back callback, so it also
    /// clears the pending purpose whichever sub-view was open.
    /// </summary>
    private void OnBackFromNewObject()
    {
        //If this UI is the ELM Lite UI then the border events
        //subscribed when the borders list was opened are removed.
        Content = _originalView;
        _purposeForEntityAdded = InputDataType.None;
        if (_editorPage.IsELMLite)
        {
            UnSubScribeBorderEvents();
        }
    }

    private void UnSubScribeBorderEvents()
    {
        // The handlers added in OnAddBorderAsync are removed here only if the container returns
        // the same TemplateBordersBaseView instance both times.
        TemplateBordersBaseView templateBordersView = DI.Container.GetInstance<TemplateBordersBaseView>();
        templateBordersView.BackCommandSelectedEvent -= OnBackCommandSelectedEvent;
        templateBordersView.BorderSelectedEvent -= _editorPage.OnBorderSelectedEvent;
    }

    private void EntityActionWrapper(ShapeBase newShape)
    {
        // The shape and the current purpose are handed to the editor page's callback without
        // awaiting it; a failure in that task is logged rather than rethrown to the caller.
        _shapeAddedAction?.Invoke(newShape, _purposeForEntityAdded).SafeFireAndForget(ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when adding new entity.");
        });
    }
}
