/*
 * Implements the safety label editor page's overlays: a text preview area and a bottom drawer,
 * each placed into MainLayout as a fresh ContentView, plus a popup menu and a printer status panel
 * shown over a full-page scrim. Text editing ends in OnDismissPreviewAreaDarkScrim, which pushes
 * an undo item, calls EndChange and reopens the format drawer. Entry that ends through a
 * TextChangedEventArgs then goes to ProcessBarcodeReading, which moves to the next text line or
 * auto-prints. Enter, delete and drawer count changes switch the layout between one, two and three
 * text boxes and then call SelectTextShape. The methods share _currentlySelectedEntity, the two
 * presenter fields and the scrim visibility, so a selection must be set before these handlers run.
 */
using System.Linq;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.Safety_App_Undo_Commands;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using PE.BarcodeLibrary;
using PE.Ble;
using PE.LabelEditor;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;
using PE.PrinterServices;
using CymeNia;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using SkiaSharp;
using SkiaSharp.Extended.UI.Controls;
using static PE.LabelEditor.Mobile.EditorControl;
using static PE.LabelEditor.Mobile.Shapes.TemplateImageShape;
using CommunityToolkit.Mvvm.Messaging;
using ZXing.Net.Maui;
using Microsoft.Maui.Layouts;

namespace BelneNor.Pages;

/// <summary>
/// This is the page used when a Safety .lab3lbl is opened. It relies on encapsulation where possible although the SafetyViewModel is 
/// responsible for filling the bottom sheet.
/// </summary>
public partial class SafetyEditorPage : BaseContentPage
{
	#region Functions

	// This assumes that the preview area will be content (texts, etc) and not templates.
	private void DisplayPreviewAreaContent(View contentOfPreviewArea)
	{
		// Null content returns at once, so the presenter already on screen stays as it is.
		if (contentOfPreviewArea is null)
			return;

		// Only one preview presenter is kept in MainLayout, and the Contains check skips the
		// removal when the old presenter is no longer in the layout.
		if (_previewAreaContentPresenter != null && MainLayout.Children.Contains(_previewAreaContentPresenter))
			MainLayout.Children.Remove(_previewAreaContentPresenter);

		// The presenter is created hidden and is shown only after its content has been set.
		_previewAreaContentPresenter = new ContentView() { BackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"], StyleId = _previewAreaStyleId, IsVisible = false };
		MainLayout.Children.Add(_previewAreaContentPresenter);
		AbsoluteLayout.SetLayoutFlags(_previewAreaContentPresenter, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
		// X is 0 and the width spans the whole layout, the top is a fixed 51 units, and the height
		// fits the content.
		AbsoluteLayout.SetLayoutBounds(_previewAreaContentPresenter, new Rect(0, 51, 1, AbsoluteLayout.AutoSize));

		_previewAreaContentPresenter.Content = contentOfPreviewArea;
		_previewAreaContentPresenter.IsVisible = true;

		if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView textEntry)
		{
			// The flag changes before undo and redo are told to re-query whether they can execute.
			_isEditingText = true;

			((Command)UndoCommand).ChangeCanExecute();
			((Command)RedoCommand).ChangeCanExecute();

			// Focus is set only when the first-time caps-lock check returns false.
			if (!textEntry.CheckFirstTimeCapsLock(MainLayout, FullPageDarkScrim))
				textEntry.SetFocusToInput();

			// Completing the entry commits the text through the scrim dismissal, and only args of
			// type TextChangedEventArgs go on to barcode processing.
			textEntry.EntryCompletedEvent += async (s, e) =>
			{
				await OnDismissPreviewAreaDarkScrim();
				if (e is TextChangedEventArgs) // Check if this is coming from a barcode VS hitting edit button or return key
					ProcessBarcodeReading();
			};

		}

		// Don't display checkmark over info modals.
		PreviewAreaDarkScrim.IsVisible = contentOfPreviewArea is not MultiActionView;
	}

	/// <summary>
	/// Finds the text entity after the current one by name and opens it for editing. On the last
	/// line it prints and restarts at the first line when AutoPrint is on, and does nothing when it
	/// is off.
	/// </summary>
	private async Task ProcessBarcodeReading()
	{
		var nextTextEntity = _safetyViewModel.GetNextTextEntity(_currentlySelectedEntity.Name);
		if (nextTextEntity != null)
		{
			StartEditMode(nextTextEntity); // To continue data entry with barcodes, etc
			return;
		}

		// If on last line of the entities, print automatically if setting is enabled
		if (nextTextEntity == null && _printerStatusView.PrintOptions.AutoPrint)
		{
			await OnPrint(null);
			StartEditMode(_safetyViewModel.GetFirstTextEntity());
		}
	}

	/// <summary>
	/// Looks up the shape by entity ID and selects it on the current label. It marks the shape
	/// double-tapped and posts it to the shape-tapped message helper, so edit mode starts through
	/// that message path.
	/// </summary>
	private void StartEditMode(EntityBase entity)
	{
		var shapeToEdit = EditorControl.EditorSurfaceInstance.GetShapeOnCurrentLabelByEntityId(entity.ID) as ShapeBase;
		EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(shapeToEdit);
		shapeToEdit.IsDoubleTapped = true;
		_editorPageShapeTappedMessageHelper.AddMessage(shapeToEdit, EditorControl.EditorSurfaceInstance.CurrentSelectedLabel);
	}

	/// <summary>
	/// Works like the preview area: any earlier drawer presenter is removed and a new hidden one is
	/// added, then it slides up from the bottom edge.
	/// </summary>
	private async Task DisplayBottomDrawerContent(View bottomDrawerContent, double height)
	{
		if (bottomDrawerContent is null)
			return;

		if (_bottomSlideViewContentPresenter != null && MainLayout.Children.Contains(_bottomSlideViewContentPresenter))
			MainLayout.Children.Remove(_bottomSlideViewContentPresenter);

		_bottomSlideViewContentPresenter = new ContentView() { BackgroundColor = Colors.White, StyleId = _bottomSlideViewStyleId, IsVisible = false };
		MainLayout.Children.Add(_bottomSlideViewContentPresenter);
		AbsoluteLayout.SetLayoutFlags(_bottomSlideViewContentPresenter, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.PositionProportional);
		// With proportional position, X 0 and Y 1 anchor the drawer to the bottom edge; the width
		// is proportional and the height is absolute.
		AbsoluteLayout.SetLayoutBounds(_bottomSlideViewContentPresenter, new Rect(0, 1, 1, height));

		_bottomSlideViewContentPresenter.Content = bottomDrawerContent;
		// A zero-length translate first moves the view down by its own height, so once visible it
		// starts out of view and slides up over 100 ms.
		await _bottomSlideViewContentPresenter.TranslateTo(0, height, 0);
		_bottomSlideViewContentPresenter.IsVisible = true;
		// IsAnimatingDrawer is true only while the slide-in runs.
		IsAnimatingDrawer = true;

		await MainThread.InvokeOnMainThreadAsync(async () => await _bottomSlideViewContentPresenter.TranslateTo(0, 0, 100, Easing.CubicOut));

		IsAnimatingDrawer = false;

		// A header view shown in this drawer has its back button hidden.
		if (bottomDrawerContent is SafetyHeaderView headerView)
			headerView.HideBackButton();
	}

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, the group test needs a polyline as the first
	/// child. Rich text, polylines and such groups get 250. Everything else gets 190 on Android and
	/// 230 elsewhere; for example, a group whose first child is rich text gets 230 on iOS.
	/// </summary>
	private double CalculateBottomDrawerHeight(EntityBase entity)
	{
		if (entity is RichTextEntity || entity is PolyPolyLineEntity || entity is GroupEntity groupEntity && groupEntity.EntityList.FirstOrDefault() is PolyPolyLineEntity)
			return 250;

		return DeviceInfo.Platform == DevicePlatform.Android ? 190 : 230;
	}

	#endregion

	#region User actions

	/// <summary>
	/// Item1 of the tuple is the SVG stream and Item2 its name; Item3 is passed on unchanged. The
	/// handler acts only when the selected shape is a template image backed by a group.
	/// </summary>
	private async void TemplateSVG_Selected(object sender, Tuple<Stream, string, bool> selectedSvg)
	{
		var selectedShape = EditorControl.EditorSurfaceInstance.GetCurrentlySelectedShape();
		if (selectedShape is TemplateImageShape shape && shape.LabelEntity is GroupEntity group)
		{
			// The group's Z order is saved before the update and written back afterwards, so it
			// keeps its stacking position.
			var originalZOrder = group.ZOrder;

			// The undo item is pushed before UpdateSVG runs.
			EditorControl.EditorSurfaceInstance.PushUndoItem(new IconChangedHistoryItem(_safetyViewModel, group, shape.BoundsInInches, selectedSvg.Item2, selectedSvg.Item3));
			_safetyViewModel.UpdateSVG(group, shape.BoundsInInches, selectedSvg.Item1, selectedSvg.Item2, selectedSvg.Item3); // 2nd item is the name
			group.ZOrder = originalZOrder;
		
			PreviewAreaDarkScrim.IsVisible = false;

			await HideAllSlideViews(true, true);
		}
	}

	/// <summary>
	/// Commits the text just edited and then restores the drawer. The custom header is handled
	/// apart from the numbered lines.
	/// </summary>
	private async Task OnDismissPreviewAreaDarkScrim()
	{
		PreviewAreaDarkScrim.IsVisible = false;

		HidePreviewArea();
		await HideBottomDrawer();

		var textEntity = (RichTextEntity)_currentlySelectedEntity;

		// An empty or whitespace-only custom header hides the header and returns, with no undo
		// item and no drawer.
		if (_currentlySelectedEntity.Name.Equals(_safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase))
		{
			// Remove custom header altogether if empty
			if (string.IsNullOrWhiteSpace(textEntity.Value.Text))
			{
				_safetyViewModel.SetHeaderVisibilityAndSelection(false, false);
				return;
			}
			else
			{
				// Finds the graphic header group on the first side by exact name, skipping groups
				// with no name.
				var relatedGraphicEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.OfType<GroupEntity>().FirstOrDefault(e => !string.IsNullOrEmpty(e.Name) && e.Name == _safetyViewModel.GraphicHeaderID);
				ShapeBase existingRelatedGraphicShape = null;
				// Keeps its default value when no graphic header shape exists.
				var relatedGraphicBounds = new System.Drawing.RectangleF();
				if (relatedGraphicEntity != null)
					existingRelatedGraphicShape = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(relatedGraphicEntity);

				if (existingRelatedGraphicShape != null)
					relatedGraphicBounds = existingRelatedGraphicShape.BoundsInInches;

				// The undo item gets CustomHeaderText before it is overwritten below, so it holds
				// the previous header.
				EditorControl.EditorSurfaceInstance.PushUndoItem(new CustomHeaderChangedHistoryItem(_safetyViewModel, _safetyViewModel.CustomHeaderText, textEntity, relatedGraphicEntity, relatedGraphicBounds));

				EditorControl.EditorSurfaceInstance.EndChange(this);
				
				// Save info into persistent drop-down 
				_safetyViewModel.CustomHeaderText = textEntity.Value.Clone(); // Keep state of these modifications
				// Uses a case-sensitive, exact string match, so a header that differs only in case
				// is added as a new entry.
				var headers = AppSettings.CustomSafetyHeaders.ToList();
				if (!headers.Contains(textEntity.Value.Text)) // No duplicates for now
				{
					headers.Add(textEntity.Value.Text);
					AppSettings.CustomSafetyHeaders = headers;
				}
				else
				{
					// Send a message to update bottom sheet header id - Text is same - Guid of entity is different
					WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));	// -1 will force an update to entities
				}
			}
		}
		else
		{
			// The original document is chosen by line position; for an entity that is none of the
			// three lines, null is passed.
			RichTextDocument originalTextDocument = null;
			string entityIdToFind = textEntity.Name;
			if (_safetyViewModel.IsFirstTextEntity(entityIdToFind))
				originalTextDocument = _firstLineText;
			else if (_safetyViewModel.IsSecondTextEntity(entityIdToFind))
				originalTextDocument = _secondLineText;
			else if (_safetyViewModel.IsThirdTextEntity(entityIdToFind))
				originalTextDocument = _thirdLineText;

			EditorControl.EditorSurfaceInstance.PushUndoItem(new TextChangedHistoryItem(_safetyViewModel, textEntity, originalTextDocument));
			EditorControl.EditorSurfaceInstance.EndChange(this);
		}
		
		// Don't display on Polylines
		if (_currentlySelectedEntity is not PolyPolyLineEntity)
		{
			// The model refresh is skipped for the custom header.
			if (!_currentlySelectedEntity.Name.Equals(_safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase))
				_safetyViewModel.UpdateModelFromExistingDesign(false);

			// Polylines get no drawer; their borders are removed instead.
			var bottomDrawerContentView =CreateBottomDrawerContent(false, _currentlySelectedEntity);
			var bottomHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity);
			await DisplayBottomDrawerContent(bottomDrawerContentView, bottomHeight);
		}
		else
			RemoveBorderOnAllEntities();
	}

	// When a new line is entered and editor is in edit mode
	private async void OnNewLineEntered(object sender, EventArgs e) => await OnEnterNewLine();

	private async Task OnEnterNewLine()
	{
		await HideAllSlideViews(true, true);
		EditorControl.EditorSurfaceInstance.EndChange(this);

		_safetyViewModel.UpdateModelFromExistingDesign(false);

		// We are going to show the next input box, so store these
		string nextTextBoxID = null;

		// If the user taps return/enter for first text box, move to second textbox
		if (_safetyViewModel.IsFirstTextEntity(_currentlySelectedEntity.Name))
		{
			if (_safetyViewModel.NumberOfTextBoxes == 1)
				_safetyViewModel.SwitchLayoutToChangeNumberOfTextBoxes("2");

			nextTextBoxID = "2";
		}
		else if (_safetyViewModel.IsSecondTextEntity(_currentlySelectedEntity.Name))
		{
			// If the user taps return/enter for second text box, and currently on "two" text blocks, add third text block
			if (_safetyViewModel.NumberOfTextBoxes == 2)
				_safetyViewModel.SwitchLayoutToChangeNumberOfTextBoxes("3");

			nextTextBoxID = "3";
		}
		else
			return;

		await SelectTextShape(nextTextBoxID, false);
	}

	/// <summary>
	/// The custom header is excluded, so deleting there never changes the layout.
	/// </summary>
	private async void OnTextBoxDeleted(object sender, EventArgs e)
	{
		// Return key triggers it on Android, fortunately not our use case
		if (_currentlySelectedEntity.Name != _safetyViewModel.CustomHeaderID)
			await OnDeleteTextBox();
	}

	private async Task OnDeleteTextBox()
	{
		await HideAllSlideViews(true, true);
		EditorControl.EditorSurfaceInstance.EndChange(this);

		_safetyViewModel.UpdateModelFromExistingDesign(false);

		// We are going to show the next input box, so store these
		string textBoxToSelect = null;
		if (_safetyViewModel.IsThirdTextEntity(_currentlySelectedEntity.Name))
		{
			_safetyViewModel.SwitchLayoutToChangeNumberOfTextBoxes("2");
			textBoxToSelect = "2";
		}
		else if (_safetyViewModel.IsSecondTextEntity(_currentlySelectedEntity.Name) && _safetyViewModel.NumberOfTextBoxes == 2)
		{
			_safetyViewModel.SwitchLayoutToChangeNumberOfTextBoxes("1");
			textBoxToSelect = "1";
		}
		else
			return;
		
		await SelectTextShape(textBoxToSelect, false);
	}

	private async void OnTextBoxesChangedInDrawer(object sender, Tuple<string, string> e)
	{
		var targetTextBoxCount = e.Item2;

		var textBoxToSelect = "1";

		_safetyViewModel.SwitchLayoutToChangeNumberOfTextBoxes(targetTextBoxCount);

		if (_safetyViewModel.IsFirstTextEntity(_currentlySelectedEntity.Name))
			textBoxToSelect = "1";
		else if (_safetyViewModel.IsSecondTextEntity(_currentlySelectedEntity.Name))
		{
			if (_safetyViewModel.NumberOfTextBoxes >= 2)
				textBoxToSelect = "2";
			else
				textBoxToSelect = "1";
		}
		else if (_safetyViewModel.IsThirdTextEntity(_currentlySelectedEntity.Name))
		{
			if (_safetyViewModel.NumberOfTextBoxes == 3)
				textBoxToSelect = "3";
			else
				textBoxToSelect = targetTextBoxCount;
		}

		await SelectTextShape(textBoxToSelect, true);
	}

	/// <summary>
	/// For "1", "2" or "3", it makes that entity current, shows its border, selects its shape and
	/// builds either the format drawer or a text preview. Only one of the two views is built; the
	/// other stays null, and the display methods return early on null. Any other string, or a
	/// missing entity, changes nothing. The drawer height is always 250.
	/// </summary>
	private async Task SelectTextShape(string textBoxToSelect, bool showFormatDrawer = false)
	{
		View selectedPreviewAreaContentPresenterContent = null;
		double bottomHeight = 250;
		View selectedBottomSheetDrawerContent = null;

		switch (textBoxToSelect)
		{
			case "1":
				var firstTextEntity = _safetyViewModel.GetFirstTextEntity();
				if (firstTextEntity is not null)
				{
					_currentlySelectedEntity = firstTextEntity;
					ShowBorderOnCurrentlySelectedEntity();

					ShapeBase selectedShapeInEditorControl = null;
					selectedShapeInEditorControl = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(firstTextEntity);

					if (selectedShapeInEditorControl != null)
						EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(selectedShapeInEditorControl);

					if (showFormatDrawer)
						selectedBottomSheetDrawerContent = CreateBottomDrawerContent(false, firstTextEntity);
					else
						selectedPreviewAreaContentPresenterContent = CreatePreviewAreaContent(firstTextEntity, InputDataType.Text);
				}

				break;
			case "2":
				var secondTextEntity = _safetyViewModel.GetSecondTextEntity();
				if (secondTextEntity is not null)
				{
					_currentlySelectedEntity = secondTextEntity;
					ShowBorderOnCurrentlySelectedEntity();

					ShapeBase selectedShapeInEditorControl = null;
					selectedShapeInEditorControl = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(secondTextEntity);

					if (selectedShapeInEditorControl != null)
						EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(selectedShapeInEditorControl);

					if (showFormatDrawer)
						selectedBottomSheetDrawerContent = CreateBottomDrawerContent(false, secondTextEntity);
					else
						selectedPreviewAreaContentPresenterContent = CreatePreviewAreaContent(secondTextEntity, InputDataType.Text);
				}

				break;
			case "3":
				var thirdTextEntity = _safetyViewModel.GetThirdTextEntity();
				if (thirdTextEntity is not null)
				{
					_currentlySelectedEntity = thirdTextEntity;
					ShowBorderOnCurrentlySelectedEntity();

					ShapeBase selectedShapeInEditorControl = null;
					selectedShapeInEditorControl = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.GetShapeFromEntity(thirdTextEntity);

					if (selectedShapeInEditorControl != null)
						EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.SelectShape(selectedShapeInEditorControl);

					if (showFormatDrawer)
						selectedBottomSheetDrawerContent = CreateBottomDrawerContent(false, thirdTextEntity);
					else
						selectedPreviewAreaContentPresenterContent = CreatePreviewAreaContent(thirdTextEntity, InputDataType.Text);
				}

				break;
		}

		DisplayPreviewAreaContent(selectedPreviewAreaContentPresenterContent);
		await DisplayBottomDrawerContent(selectedBottomSheetDrawerContent, bottomHeight);
	}

	/// <summary>
	/// Only rich text can count as empty, and only an exactly empty string does; whitespace is not
	/// empty here.
	/// </summary>
	private bool IsEmptyText(EntityBase labelEntity)
	{
		if (labelEntity is not RichTextEntity)
			return false;

		var textEntity = labelEntity as RichTextEntity;
		if (textEntity.Value.Text == string.Empty)
			return true;

		return false;
	}

	private async Task OnDeleteSelected()
	{
		// The selection is deleted before the preview and drawer are hidden.
		EditorControl.EditorSurfaceInstance.DeleteSelectedObjects();

		HidePreviewArea();
		await HideBottomDrawer();
	}

	#region Common code I'm eliminating because keeping XAML file tidy and to avoid bloat with popup menu code in all Editors (maybe move up to base...)
	/// <summary>
	/// Clears the selection, closes the slide views and zooms to fit before the scrim and menu
	/// appear. The menu view model enables setup, save and share.
	/// </summary>
	private async Task ShowPopupMenu()
	{
		EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
		await HideAllSlideViews(true, true);

		OnZoomToFit();

		FullPageDarkScrim.IsVisible = true;

		var popupMenuViewModel = new EditorPagePopupMenuViewModel
		{
			FileName = FileName,
			CanSetupLabel = true,
			CanSaveLabel = true,
			CanShareLabel = true,
			SaveFileCommand = SaveFileCommand,
			SaveFileAsCommand = SaveFileAsCommand,
			LabelSetupCommand = SafetySetupCommand,
			ShareLabelCommand = ShareLabelCommand,
			RenameFileCommand = RenameCommand
		};

		PopupMenu.IsVisible = true;
		if (DeviceInfo.Idiom == DeviceIdiom.Phone)
		{
			PopupMenu.Content = new EditorPagePopupMenuPhone(popupMenuViewModel);

			// On phones the menu is 200 wide with proportional position 0.95, 0.03, near the top
			// right.
			AbsoluteLayout.SetLayoutBounds(PopupMenu, new Rect(0.95, 0.03, 200, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(PopupMenu, AbsoluteLayoutFlags.PositionProportional);
		}
		else
		{
			PopupMenu.Content = new EditorPagePopupMenuTablet(popupMenuViewModel);

			// On tablets the menu sits at the right edge with full proportional height. It is a
			// third of the page width in landscape and half in portrait.
			AbsoluteLayout.SetLayoutFlags(PopupMenu, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);
			AbsoluteLayout.SetLayoutBounds(PopupMenu, Width > Height ?
			new Rect(1, DistanceOfExpandedControlFromRightEdge, Width * 0.33, 1) :
			new Rect(1, DistanceOfExpandedControlFromRightEdge, Width * 0.50, 1));
		}
	}

	private void RemovePopupMenu()
	{
		// Null content means the menu is already gone, so repeated calls do nothing.
		if (PopupMenu.Content is null)
			return;    // Already removed

		PopupMenu.IsVisible = false;
		PopupMenu.Content = null;
	}

	/// <summary>
	/// The popup menu is closed first, and the printer panel only when no menu is open. The tablet
	/// label setup dismissal runs in every case.
	/// </summary>
	private void OnDismissFullPageDarkScrim()
	{
		if (PopupMenu.IsVisible)
		{
			RemovePopupMenu();
			FullPageDarkScrim.IsVisible = false;
		}
		else if (_printerStatusView.IsVisible)
		{
			CollapsePrinterStatusView();
		}

		OnDismissTabletLabelSetupView();
	}

	/// <summary>
	/// The panel is reset, raised above the other children, placed one layout width to the right
	/// and slid in over 250 ms. A disconnected printer triggers the reconnect command. Any
	/// exception is logged and not rethrown.
	/// </summary>
	private async Task ExpandPrinterStatusView()
	{
		try
		{
			await HideAllSlideViews(true, true);

			CollapsePrinterStatusView();
			FullPageDarkScrim.IsVisible = false;

			_printerStatusView.IsVisible = false;

			MainLayout.RaiseChild(_printerStatusView);

			_printerStatusView.TranslationX = MainLayout.Width;
			FullPageDarkScrim.IsVisible = true;
			_printerStatusView.IsVisible = true;

			await _printerStatusView.TranslateTo(0, 0, 250);

			// Analytics are logged only when the printer reports a non-empty severity.
			AnalyticsHelper.TryLogAnalytics(() => {
				if (string.IsNullOrEmpty(_printerStatusView.ViewModel?.PrinterStatusDetails.RawSeverity))
				{
					return;
				}

				var category = $"Printer {_printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity}";
				var eventDescription = $"{_printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity}: {_printerStatusView.ViewModel.PrinterStatusDetails.MessageTitle}";

				Common.Analytics?.LogEvent(
				category: "Printer_Error",
				action: category,
				label: eventDescription);
			});


			if (_printerStatusView?.ViewModel?.PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Disconnected)
			{
				// Automatically attempt reconnection
				_printerStatusView.ReconnectPrinterTappedCommand.Execute(null);
			}
		}
		catch (Exception e)
		{
			ProxyLogger.Instance.Error(GetType(), e, "Error occurred while attempting to layout printer status view.");
		}
	}

	/// <summary>
	/// Hides the panel and scrim at once, with no animation.
	/// </summary>
	private void CollapsePrinterStatusView()
	{
		_printerStatusView.IsVisible = false;
		FullPageDarkScrim.IsVisible = false;
	}
		#endregion
		#endregion
}
