/*
 * Holds the label editor page's view state and exposes its user actions as bindable commands. Each
 * command property builds its command on first read with ??= and stores it in a private backing
 * field, so later reads return the same instance. Every AsyncCommand here reports failures through
 * ProxyLogger's onException callback, and all but ApplyTemplateCommand pass a message and the
 * command name. The three ContentView presenter fields hold the floating bar, preview area and
 * bottom drawer content that ShowInputTypesCommand and ShowBottomSlideViewCommand swap in and out.
 * Flags such as _isTextInputPreviewShowing and _isProcessingSingleUiAction feed the canExecute
 * checks of the undo, redo and label setup commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.Services;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;

namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
	private readonly EditorPageShapeTappedMessageHelper _editorPageShapeTappedMessageHelper;

	private readonly ISyranexVoiceService _syranexVoiceService;
	/// <summary>
	/// Entity that ShowBottomSlideViewCommand targets when it opens the scanner, preview or drawer
	/// for an input type. It starts as null, and the command passes it on unchanged when nothing is
	/// selected.
	/// </summary>
	private EntityBase _currentlySelectedEntity = null;
	private EntityBase _entityToPanTo = null;
	private ContentView _bottomSlideViewContentPresenter = null;
	private ContentView _previewAreaContentPresenter = null;
	private ContentView _floatingBarContentPresenter = null;
	/// <summary>
	/// While true, the canExecute checks of UndoCommand and RedoCommand return false whatever the
	/// editor surface's own undo or redo state is.
	/// </summary>
	private bool _isTextInputPreviewShowing = false;
	private bool _isPrinting = false;
	private SaveFileHelper _saveFileHelper;
	private bool _cancelToExit = false;
	private bool _hasEditorPageAppeared = false;
	private bool _isUpdatingStateDueToBlePrinterDiscoveryChange = false;
	private const string _bottomSlideViewStyleId = "BottomSlideView";
	private const string _previewAreaStyleId = "PreviewArea";
	private TopBarInputTypeView _topBarInputTypeViewInstance;
	private LabelRibbonViewVertical _ribbonFooterVertical;
	private LabelRibbonViewHorizontal _ribbonFooterHorizontal;
	private const double _newObjectHeight = 280;
	private readonly PrinterStatusView _printerStatusView;
	private const double WidthOfPrinterStatusView = 312;
	private const double DistanceOfExpandedControlFromRightEdge = 48;

	private bool _insufficientPermissionsMessageShown = false;
	private bool _insertDrawerShown = false;
	private string _templateFilepath;
	private bool _fileSaveNeeded = false;
	private int? _savedRibbonUpdateNumber = null;
	private bool _isShowingPatchPanelWiremarkLabels = false;
	private bool _readOnlyWarningMessageWasAlreadyDisplayed = false;
	private bool _printerNotSupportedWarningMessageWasAlreadyDisplayed = false;
	private bool _unsupportedDatasourceWarningMessageAlreadyDisplayed = false;
	private bool _promptToChooseAnotherPart = false;
	private bool _promptDoubleSidedPart = false;
	private bool? _oldIsPortraitOrientation = null;
	private bool _showLineModeEditModeAfterIncompatibleSupply = false;
	private bool _isAnimatingTopDrawer = false;
	private bool _copyNewObjectsToAllLabels = false;
	private bool _partNotFoundInPartsDb = false;
	private bool _launchCustomSetup = false; // used to indicate editor page should open with custom part setup page opened from PartInfoArea
	/// <summary>
	/// LabelSetupCommand's canExecute reads this flag, so label setup reports itself unavailable
	/// while it is set.
	/// </summary>
	private bool _isProcessingSingleUiAction = false;

	private bool _userModifiedLabel = false;

	private bool _doNotShowFirstTimeTapToEditBubble = false;

	/// <summary>
	/// Created on first read and cached in _closeCommand. The onException callback logs the
	/// exception with a message and "CloseCommand" as the final argument, the same shape the other
	/// async commands use.
	/// </summary>
	public ICommand CloseCommand => _closeCommand ??= new AsyncCommand(OnClose, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the editor.", "CloseCommand"));
	private ICommand _closeCommand;

	public ICommand PopupMenuCommand => _popupMenuCommand ??= new AsyncCommand(ShowPopupMenu, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to popup in the editor.", "PopupMenuCommand"));
	private ICommand _popupMenuCommand;

	public ICommand HamburgerMenuCommand => _hamburgerMenuCommand ??= new AsyncCommand(ShowHamburgerMenu, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to hamburger menu in the editor.", "HamburgerMenuCommand"));
	private ICommand _hamburgerMenuCommand;

	public ICommand AddObjectCommand => _addObjectCommand ??= new AsyncCommand(OnAddNewObject, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when Tapping to add new object", "AddObjectCommand"));
	private ICommand _addObjectCommand;

	/// <summary>
	/// OnLabelSetup is wrapped in a lambda here, and the canExecute delegate ignores its parameter
	/// and depends only on _isProcessingSingleUiAction.
	/// </summary>
	public ICommand LabelSetupCommand => _labelSetupCommand ??= new AsyncCommand(async () => await OnLabelSetup(), canExecute: _ => !_isProcessingSingleUiAction, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to go to label setup.", "LabelSetupCommand"));
	private ICommand _labelSetupCommand;

	/// <summary>
	/// Unlike the async commands, this is a plain synchronous Command with no exception callback,
	/// and its backing field name differs from the property name.
	/// </summary>
	public ICommand DismissBackgroundCommand => _dismissFullPageDarkScrim ??= new Command(OnDismissFullPageDarkScrim);
	private ICommand _dismissFullPageDarkScrim;

	public ICommand DismissPreviewAreaDarkScrimCommand => _dismissPreviewAreaDarkScrimCommand ??= new AsyncCommand(async () => await OnDismissPreviewAreaDarkScrim(), onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error dismissing scrim.", "DismissPreviewAreaDarkScrimCommand"));
	private ICommand _dismissPreviewAreaDarkScrimCommand;

	public ICommand ZoomActualSizeCommand => _zoomActualSizeCommand ??= new Command(OnZoomActualSize);
	private ICommand _zoomActualSizeCommand;

	/// <summary>
	/// CanZoomToFit is set to true before OnZoomToFit runs. Because of the null-conditional call,
	/// no analytics event is sent when Common.Analytics is null.
	/// </summary>
	public ICommand ZoomToFitCommand => _zoomToFitCommand ??= new Command(() =>
	{
		EditorControlInstance.EditorSurfaceInstance.CanZoomToFit = true;
		OnZoomToFit();
		AnalyticsHelper.TryLogAnalytics(() =>
		{
			Common.Analytics?.LogEvent("Editing",
				"Zoom Controls Used",
				"Zoom: Fit to Screen");
		});
	});
	private ICommand _zoomToFitCommand;

	public ICommand OpenFileCommand => _openFileCommand ??= new AsyncCommand(OnOpenFileTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to open the label file.", "OpenFileCommand"));
	private ICommand _openFileCommand;

	public ICommand DeleteSelectedCommand => _deleteSelectedCommandd ??= new Command(OnDeleteSelected);
	private ICommand _deleteSelectedCommandd;

	public ICommand SaveFileCommand => _saveFileCommand ??= new AsyncCommand(OnSaveLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to save the label file.", "SaveFileCommand"));
	private ICommand _saveFileCommand;

	public ICommand SaveFileAsCommand => _saveFileAsCommand ??= new AsyncCommand(OnSaveAsLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to save-as the label file.", "SaveFileAsCommand"));
	private ICommand _saveFileAsCommand;

	public ICommand RenameCommand => _renameCommand ??= new AsyncCommand(OnRenameLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rename the label file.", "RenameCommand"));
	private ICommand _renameCommand;

	/// <summary>
	/// Acts as a toggle. The floating bar counts as open exactly when its presenter is a child of
	/// MainLayout, and each branch then restores either text input focus or the bottom drawer.
	/// </summary>
	public ICommand ShowInputTypesCommand => _showInputTypesCommand ??= new AsyncCommand(async () =>
	{
		if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
		{
			MainLayout.Children.Remove(_floatingBarContentPresenter);
			if (_previewAreaContentPresenter != null && _previewAreaContentPresenter.IsVisible)
			{
				// When the preview shows a text input, focus goes back to its input box instead of
				// any drawer being reopened.
				if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView tipav)
				{
					tipav.SetFocusToInput();
				}
				else if (DeviceIsLandscape)
				{
					// In landscape with a non-text preview, the drawer reopens with its existing
					// content at a fixed height of 250.
					await DisplayBottomDrawerContent(_bottomSlideViewContentPresenter.Content, 250);
				}
			}
		}
		else
		{
			DisplayFloatingBarContent();
			// In landscape, the bottom drawer is hidden while the floating bar is shown. In
			// portrait, only text input focus is restored.
			if (DeviceIsLandscape)
			{
				await HideBottomDrawer();
			}
			else if (_previewAreaContentPresenter != null && _previewAreaContentPresenter.IsVisible)
			{
				if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView tipav)
				{
					tipav.SetFocusToInput();
				}
			}
		}
	}, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error showing the input types view.", "ShowInputTypesCommand"));
	private ICommand _showInputTypesCommand;

	public ICommand CloseLabelDeleteViewCommand => _closeLabelDeleteViewCommand ??= new AsyncCommand(HideDeleteLabelView, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the delete label view.", "CloseLabelDeleteViewCommand"));
	private ICommand _closeLabelDeleteViewCommand;

	/// <summary>
	/// The key of the pair selects the input type that decides the scanner, preview and drawer
	/// content.
	/// </summary>
	public ICommand ShowBottomSlideViewCommand => _showBottomSlideViewCommand ??= new AsyncCommand<KeyValuePair<InputDataType, double>>(async data =>
	{
		// The floating bar, preview and drawer are all cleared first, so the content built below
		// replaces any open panel.
		HideFloatingBar();
		HidePreviewArea();
		await HideBottomDrawer();
		// Copying the selection into a local keeps every later step on the same entity, even if
		// the field changes during the awaits.
		EntityBase entityToOperateOn = _currentlySelectedEntity;
		if (data.Key == InputDataType.Scanner)
		{
			// A true result ends the handler after the scanner page. A false result falls through
			// to the normal preview and drawer display.
			if (await ShowScannerPageForSelectedEntity(entityToOperateOn))
				return;
		}
		View previewAreaContent = null;
		// Spreadsheet input builds no preview, so null is passed to DisplayPreviewAreaContent.
		if (data.Key is not InputDataType.Spreadsheet)
		{
			previewAreaContent = CreatePreviewAreaContent(entityToOperateOn, data.Key);
		}
		View bottomSlideViewContent = CreateBottomDrawerContent(true, entityToOperateOn, data.Key);
		DisplayPreviewAreaContent(previewAreaContent);
		// The third argument is true only for Sequence input.
		double bottomDrawerHeight = CalculateBottomDrawerHeight(entityToOperateOn, false, data.Key == InputDataType.Sequence);
		await DisplayBottomDrawerContent(bottomSlideViewContent, bottomDrawerHeight);
	}, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show the bottom slide view.", "ShowBottomSlideViewCommand"));
	private ICommand _showBottomSlideViewCommand;

	public ICommand ClearContentsCommand => _clearContentsCommand ??= new Command(OnClearContents);
	private ICommand _clearContentsCommand;

	/// <summary>
	/// CanUndo is checked again inside execute rather than relying on canExecute alone. Exceptions
	/// are caught and logged here because a plain Command has no onException callback.
	/// </summary>
	public ICommand UndoCommand => _undoCommand ??= new Command(() =>
	{
		try
		{
			EditorSurface editorSurface = this.EditorControlInstance.EditorSurfaceInstance;
			if (editorSurface.CanUndo())
			{
				// The ClosePopups task is discarded rather than awaited, so Undo runs without
				// waiting for the popups to finish closing.
				_ = ClosePopups();
				editorSurface.Undo();
				AnalyticsHelper.TryLogAnalytics(() =>
				{
					Common.Analytics?.LogEvent("Editing",
						"Undo tapped", $"Undo tapped in {this.CurrentAppType}");
				});
			}
		}
		catch (Exception exception)
		{
			ProxyLogger.Instance.Error(GetType(), exception, "Error when attempting undo.", "UndoCommand");
		}
	}, () =>
	{
		// The null-conditional chain makes this false when the editor control or its surface is
		// null, as well as when CanUndo returns false.
		if (!_isTextInputPreviewShowing)
			return EditorControlInstance?.EditorSurfaceInstance?.CanUndo() == true;
		return false;
	});
	private ICommand _undoCommand;

	/// <summary>
	/// Mirrors UndoCommand step for step, using CanRedo and Redo.
	/// </summary>
	public ICommand RedoCommand => _redoCommand ??= new Command(() =>
	{
		try
		{
			EditorSurface editorSurface = this.EditorControlInstance.EditorSurfaceInstance;
			if (editorSurface.CanRedo())
			{
				_ = ClosePopups();
				editorSurface.Redo();
				AnalyticsHelper.TryLogAnalytics(() =>
				{
					Common.Analytics?.LogEvent("Editing",
						"Redo tapped", $"Redo tapped in {this.CurrentAppType}");
				});
			}
		}
		catch (Exception exception)
		{
			ProxyLogger.Instance.Error(GetType(), exception, "Error when attempting redo.", "RedoCommand");
		}
	}, () =>
	{
		if (!_isTextInputPreviewShowing)
			return EditorControlInstance?.EditorSurfaceInstance?.CanRedo() == true;
		return false;
	});
	private ICommand _redoCommand;

	public ICommand SwitchToAlternateLabelSetCommand => _switchToAlternateLabelSetCommand ??= new AsyncCommand(OnSwitchToAlternateLabelSet, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to switch to the alternate label set.", "SwitchToAlternateLabelSetCommand"));
	private ICommand _switchToAlternateLabelSetCommand;

	public ICommand EditorControlGridTappedCommand => _editorControlGridTappedCommand ??= new AsyncCommand(async () =>
	{
		// In the lite mode the tap is passed to OnEditorTapped. Otherwise popups are closed first
		// and every shape on the current label is deselected on the main thread.
		if (Common.IsELMLite)
		{
			this.OnEditorTapped(this.EditorControlInstance);
		}
		else
		{
			await ClosePopups();
			await DeviceHelper.RunOnMainThreadAsync(() => this.EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes());
		}
	}, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping editor control grid.", "EditorControlGridTappedCommand"));
	private ICommand _editorControlGridTappedCommand;

	public ICommand ShowRibbonFooterCommand => _showRibbonFooterCommand ??= new Command(OnShowRibbonFooter);
	private ICommand _showRibbonFooterCommand;

	public ICommand HideRibbonFooterCommand => _hideRibbonFooterCommand ??= new Command(OnHideRibbonFooter);
	private ICommand _hideRibbonFooterCommand;

	public ICommand PrintCommand => _printCommand ??= new AsyncCommand(OnPrintButtonTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error on print.", "PrintCommand"));
	private ICommand _printCommand;

	public ICommand ShareLabelCommand => _shareLabelCommand ??= new AsyncCommand<Microsoft.Maui.Controls.Label>(OnShareLabelTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error sharing label from editor.", "ShareLabelCommand"));
	private ICommand _shareLabelCommand;

	private bool IsCreatedWithSyranexVoice = false;

	/// <summary>
	/// Unlike the other async commands, the exception is logged with no message or command name.
	/// </summary>
	public ICommand ApplyTemplateCommand => _applyTemplateCommand ??= new AsyncCommand(OnApplyTemplateCommand, onException: ex => ProxyLogger.Instance.Error(ex));
	private ICommand _applyTemplateCommand;

	public bool IsELMLite => Common.IsELMLite;

	/// <summary>
	/// The cast relies on ImageSource's implicit conversion from a file name string. The file name
	/// is chosen by IsELMLite.
	/// </summary>
	public ImageSource PrinterImage => (ImageSource)(IsELMLite ? "ic_printer_enabled.png" : "fab_print.png");

	private bool _isReadOnly;

	private bool _isSupportedPrinterPart = true; //defaults to true

	private bool _showDeleteButton = false; //defaults false;
	private ICommand _deleteButtonTappedCommand;

	private bool _isLabelHasMultiLabel = false; //defaults false;

	private bool _labelCreatedOrFinishedLoading;

	private string _yNumberFromLoadedSupplyChanged = null;

	private bool _isLabelSetupPageOpen = false;

	private string _newDefaultFilename = null;

	private List<PrinterTypeInfo> _printerTypes;
	private bool _showFooterRibbon = default;
}
