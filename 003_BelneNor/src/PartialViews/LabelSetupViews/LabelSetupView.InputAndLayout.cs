using System.ComponentModel;
using CommunityToolkit.Maui.Views;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Services.Analytics;
using BelneNor.Templates;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using AsyncAwaitBestPractices;
using PE.LabelEditor.Mobile;
using CymeNia.LabelPartsDB;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelProperties;
using PE.PrinterServices;
using CymeNia.UDF;
using CymeNia.Logging;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using LabelPartInfo = CymeNia.LabelPartsDB.LabelPartInfo;
using static BelneNor.ExtensionMethods.DoubleExtensions;
using static BelneNor.ExtensionMethods.LabelPartInfoExtensions;
using static BelneNor.ExtensionMethods.StringExtensions;
using StringExtensions = BelneNor.ExtensionMethods.StringExtensions;

namespace BelneNor.PartialViews.LabelSetupViews;

public partial class LabelSetupView : LabelSetupViewBase
{
	#region private methods

	private async void OnPartSelectedEvent(object sender, PartListItemModel e)
	{
#if DEBUG
		AnalyticsService.Track($"OnPartSelectedEvent for PN {e?.LabelPartInfo?.DefaultYNumber} and PartName {e?.PartName}");
#endif 

		if (e == null)
		{
			return;
		}

		Model = (DefaultSettingsSupportsNumberOfRowsBaseModel)AppSettings.GetAppDefaultSettings(Model.ApplicationType, e.LabelPartInfo?.DefaultYNumber).Clone();
		if (!string.IsNullOrWhiteSpace(e.LabelPartInfo?.DefaultYNumber) && Model.YNumber != e.LabelPartInfo.DefaultYNumber)
		{
			Model.YNumber = e.LabelPartInfo.DefaultYNumber;
		}

		if (e.IsLoaded)
		{
			LabelSize = StringExtensions.Localize("PrinterSupply_UseInstalled");

			_isLabelSizeSpecialString = false;
		}
		else if (e.IsRecent)
		{
			LabelSize = StringExtensions.Localize("PrinterSupply_RecentlyUsed");

			_isLabelSizeSpecialString = true;
		}
		else
		{
			SupplyTwoLines.IsVisible = true;

			LabelSize = UpdateLabelSizeStringBasedOnPart();

			_isLabelSizeSpecialString = false;
		}

		if (e.LabelPartInfo != null)
		{
			if (e.LabelPartInfo.IsPrePrinted || e.LabelPartInfo.IsSelfLamWrapPart())
			{
				Model.Orientation = e.LabelPartInfo.OutputOrientation;
			}
		}

		IsFitToContent = e.LabelPartInfo != null && e.LabelPartInfo.IsContinuous && Model.Orientation == LabelOutputOrientation.Landscape;

		var (part, labelDesign) = Model.BuildLabel();

		_newPart = part; // needed for the check if the part is different -> recalculating the frame

		// when loading the part, there might be a supplied frame width, but it is possible if not compatible with the part we're readinig
		if (!ReferenceEquals(_newPart, _oldPart) &&
			(!(_newPart?.Zones.Count <= 0) || !Model.IsGraphicMode))
		{
			FrameType = null;
		}

		LabelPreview.ResetEditorControl();

		_oldPart = part;
		_oldFitToContent = Model.FitToContent;

		await LoadPrePrintPartHeader();

		LabelPreview.UpdateEditorSettingsBasedOnDesign(Model);
		LabelPreview.ShowLabelPreview(part, labelDesign, Model, FrameType, FrameWidth);

		PartInfo = _newPart;

		if (CanAddFrame)
		{
			OnFrameTypeTapped(FrameType);
		}

		SetSupplyColorIndicatorFromPart(e.LabelPartInfo);

		UpdateSizeString();

		OnPropertyChanged(nameof(CanChangePreprint));
		OnPropertyChanged(nameof(IsSizeSettingVisible));
		OnPropertyChanged(nameof(CanChangeFitToContentOption));
		OnPropertyChanged(nameof(IsFitToContent));
		OnPropertyChanged(nameof(LabelOrientation));
		OnPropertyChanged(nameof(LayoutString));
		OnPropertyChanged(nameof(CanAddFrame));
		OnPropertyChanged(nameof(FrameOption));
		OnPropertyChanged(nameof(IsFrameNone));
		OnPropertyChanged(nameof(CanChangeOrientation));
		OnPropertyChanged(nameof(IsOrientationPortrait));
		OnPropertyChanged(nameof(CanChooseColor));
		OnPropertyChanged(nameof(IsLayoutGraphicMode));
	}

	private string UpdateLabelSizeStringBasedOnPart()
	{
		if (Model?.YNumber == null)
		{
			return string.Empty;
		}

		var part = Common.GetPartsDb().GetLabelPartByYNumber(Model?.YNumber).Clone();

		if (part.IsContinuous && Model.LabelLength != 0)
		{
			part.Height = (int)(Model.LabelLength * 10000);
		}

		return part.IsContinuous
			? $"{part.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3, 2, false)} x {StringExtensions.Localize("PartFamily_Continuous")}"
			: part.ToPartDimensionsString();
	}

	private void OnFrameTypeTapped(FrameTypes? frameType)
	{
		// call when frame type selected ON the UI

		FrameType = frameType;

		OnPropertyChanged(nameof(IsFrameNone));
		OnPropertyChanged(nameof(IsFrameRect));
		OnPropertyChanged(nameof(IsFrameRoundedRect));
		OnPropertyChanged(nameof(FrameWidthString));

		var (part, labelDesign) = Model.BuildLabel();
		LabelPreview.ShowLabelPreview(part, labelDesign, Model, FrameType, FrameWidth);
	}

	private void OnOrientationPicked(bool isPortrait)
	{
		Model.Orientation = isPortrait ? LabelOutputOrientation.Portrait : LabelOutputOrientation.Landscape;

		if (Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber).IsContinuous)
		{
			IsFitToContent = Model.Orientation == LabelOutputOrientation.Landscape;
		}

		OnPropertyChanged(nameof(LabelOrientation));

		Model.NumberOfRows = Model.MaxNumberOfRows;

		OnPropertyChanged(nameof(CanChangeFitToContentOption));
	}

	/// <summary>
	/// Pre-fetch binary header needed for printing.
	/// </summary>
	private async Task LoadPrePrintPartHeader()
	{
		if (string.IsNullOrEmpty(Model?.YNumber))
		{
			return;
		}

		if (Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber).IsPrePrinted)
		{
			try
			{
				await PrePrintImageHelper.DownloadPrePrintAsync(Model.YNumber);
			}
			catch (Exception e)
			{
				ProxyLogger.Instance.Error(GetType(), e, $"Failed to download pre-print header for Y-number: {Model?.YNumber}.");

				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.");
				});
			}
		}
	}

	protected override void LayoutChildren(double x, double y, double width, double height)
	{
		base.LayoutChildren(x, y, width, height);

		LayoutEditButton();
	}

	/// <summary>
	/// Use this event to determine sizing and layout that must execute after the resize
	/// event.
	/// </summary>
	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		if (_prevWidth == width && _prevHeight == height)
		{
			return;
		}

		_prevWidth = width;
		_prevHeight = height;

		OnPropertyChanged("BottomViewHeight");
		OnPropertyChanged("LabelPreviewHeight");

		var CurrentPage = Common.CustomNavigation.NavigationStack.Last();

		if (CurrentPage.Width > CurrentPage.Height)
		{
			if (Height > 0 &&
				Height - (LabelPreview.Measure(double.PositiveInfinity, double.PositiveInfinity).Height + 236) - BottomViewHeight < 0)
			{
				ShowBottomViewHorizontallyStacked = true;
			}
		}
		else
		{
			ShowBottomViewHorizontallyStacked = false;
		}

		ShowLabelPreview().SafeFireAndForget(ex =>
		{
			ProxyLogger.Instance.Error(GetType(), ex, "Error when showing label preview.");
		});
	} // end of OnSizeAllocated

	private void LayoutEditButton()
	{
		if (EditButton == null)
		{
			return;
		}

		Task.Delay(10).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() =>
		{
			if (ShowBottomViewHorizontallyStacked)
			{
				AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.PositionProportional);
				AbsoluteLayout.SetLayoutBounds(EditButton, new Rect(0.9, 1, EditButton.Width, EditButton.Height));
			}
			else
			{
				var point = ((VisualElement)BottomView).GetPositionRelativeToAncestor(this);

				// the edit button is to the right of the bottom view, so we need to calculate
				// a new y bounds for the edit button based on the bottom view's updated y position
				var bounds = new Rect(Width - EditButton.Width - 20, point.Y - EditButton.Height / 2, EditButton.Width, EditButton.Height);

				AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
				AbsoluteLayout.SetLayoutBounds(EditButton, bounds);
			}
		}));
	}

	private void UpdateSizeString()
	{
		if (Device.RuntimePlatform == Device.iOS)
		{
			Task.Delay(500).Wait();
		}

		OnPropertyChanged("SizeString");
	}
	#endregion private methods

	#region public methods

	protected void SetSupplyColorIndicatorFromPart(LabelPartInfo labelPart)
	{
		if (labelPart == null)
		{
			return;
		}

		var colors = labelPart.GetSupplyColorsByPart()
			.Distinct()
			.OrderBy(c => c, new SpecificColorFirstComparer(System.Drawing.Color.FromArgb(255, 255, 255, 255)))
			.ToList();

		if (colors.Count == 1)
		{
			SupplyColorTop = colors[0].ToMauiColor();
		}
		else if (colors.Count == 2)
		{
			SupplyColorTop = colors[1].ToMauiColor();
		}

		SupplyColorBottom = colors.Count == 2
			? colors[0].ToMauiColor()
			: SupplyColorTop;
	} // end of SetSupplyColorIndicatorFromPart()

	#endregion // public methods


	#region Events Handling

	#region User Input Processing

	#region Part and Sizes

	private Task OnPreprintTapped() => ShowSubView(new PreprintSelectionView(OnPreprintPicked, Model.YNumber));

	private async Task OnPreprintPicked(string yNumber)
	{
		try
		{
			await ReturnFromSubView();

			Model.YNumber = yNumber;
		}
		catch (Exception exc)
		{
			ProxyLogger.Instance.Error(GetType(), exc, "Error when attempting to return from preprint selection sub view.");
		}
	}

	private void OnSizeUpTapped()
	{
		IsFitToContent = false;
		
		if (Model.LabelLength >= 1)
		{
			var maxLabelLength = Common.GetLabelLengthsDb().PrinterLengths.Max(p => p.MaxLength);

			if (Model.LabelLength + 1 <= maxLabelLength)
			{
				Model.LabelLength = (Model.LabelLength + GetDelta(1));
			}
		}
		else if(Model.LabelLength >= 0.5 && Model.LabelLength < 1)
		{
			Model.LabelLength = (Model.LabelLength + GetDelta(0.25));
		}
		else
		{
			Model.LabelLength = AppSettings.IsUnitOfMeasureInInches ? 0.5 : Model.LabelLength + 0.1968504;
		}

		UpdateSizeString();

		if (!_isLabelSizeSpecialString)
		{
			LabelSize = UpdateLabelSizeStringBasedOnPart();
		}
	}

	private void OnSizeDownTapped()
	{
		IsFitToContent = false;

		var minHeight = EditorSurface.GetMinLabelLength(Model.YNumber, AppSettings.SelectedPrinterInformation);
		var minUoM = AppSettings.IsUnitOfMeasureInInches
			? minHeight // minHeight is in inches
			: Math.Ceiling(minHeight.InchesToMM()).MMToInches(); // minHeight is know in inches but we need it in MM and in 1 MM increment.

		var newLength = minUoM;

		if (Model.LabelLength >= 2)
		{
			newLength = Model.LabelLength - GetDelta(1);
		}
		else if (Model.LabelLength > 0.5 && Model.LabelLength < 2)
		{
			newLength = Model.LabelLength - GetDelta(0.25);
		}

		if (newLength < minUoM)
		{
			newLength = minUoM; // don't let the length to go less than minimum length required for the current supply
		}

		Model.LabelLength = newLength;

		UpdateSizeString();

		if (!_isLabelSizeSpecialString)
		{
			LabelSize = UpdateLabelSizeStringBasedOnPart();
		}
	}

	private static double GetDelta(double defaultIncrement = 0)
	{
		return AppSettings.IsUnitOfMeasureInInches
			? defaultIncrement
			: 0.1968504;
	}

	private void OnLayoutPicked(bool isGraphicMode)
	{
		Model.IsGraphicMode = isGraphicMode;

		var part = Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber);

		IsFitToContent = part.IsContinuous && Model.Orientation == LabelOutputOrientation.Landscape;

		if (IsFitToContent)
		{
			Model.LabelLength = EditorSurface.GetMinLabelLength(Model.YNumber, AppSettings.SelectedPrinterInformation);

			if (!AppSettings.IsUnitOfMeasureInInches)
			{
				Model.LabelLength = Math.Ceiling(Model.LabelLength.InchesToMM()).MMToInches(); // minHeight is known in inches but we need it in MM and in 1 MM increment.
			}
		}

		UpdateSizeString();

		OnPropertyChanged(nameof(LayoutString));
		OnPropertyChanged(nameof(CanAddFrame));
		OnPropertyChanged(nameof(FrameOption));
		OnPropertyChanged(nameof(IsFrameNone));
		
		OnFrameTypeTapped(FrameType);
	}

	private async Task OnChangeSize()
	{
		Model.FitToContent = false;

		var printerInfo = AppSettings.SelectedPrinterInformation;
		var minHeight = EditorSurface.GetMinLabelLength(Model.YNumber, printerInfo);
		var maxHeight = EditorSurface.GetMaxLabelLength(printerInfo);

		var customLengthVm = new CustomLengthViewModel(minHeight, maxHeight, Model.LabelLength, StringExtensions.Localize("CustomLengthView_Length"), false, false, true);
		
		customLengthVm.SavedLengthEvent += SetCustomLengthEventHandler;
		customLengthVm.CancelEvent += CancelCustomLength;

		CustomLengthPopup popup = new CustomLengthPopup(customLengthVm);

		await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 100 , 25, 50));

		await MainThread.InvokeOnMainThreadAsync(customLengthVm.SetFocus);

		UpdateSizeString();

		if (!_isLabelSizeSpecialString)
		{
			LabelSize = UpdateLabelSizeStringBasedOnPart();
		}
	}

	private void CancelCustomLength(object sender, EventArgs e)
	{
		var vm = (sender as CustomLengthViewModel);
		if (vm != null)
		{
			vm.SavedLengthEvent -= SetCustomLengthEventHandler;
			vm.CancelEvent -= CancelCustomLength;
		}

		Common.CustomNavigation
			.ClosePopupAsync()
			.SafeFireAndForget(ex =>
			{
				ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling setting of custom length.");
			});
	}

	private void SetCustomLengthEventHandler(object sender, double length)
	{
		var vm = (sender as CustomLengthViewModel);
		if (vm != null)
		{
			vm.SavedLengthEvent -= SetCustomLengthEventHandler;
			vm.CancelEvent -= CancelCustomLength;
		}

		SetCustomLength(length)
			.SafeFireAndForget(ex =>
			{
				ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom length.");
			});
	}

	/// <summary>
	/// The customized length. (Used only for inch continuous supplies)
	/// </summary>
	/// <param name="length">(MM or Inches based on system configuration.)</param>
	private async Task SetCustomLength(double length)
	{
		Model.LabelLength = length;

		AppSettings.SavedContinuousLabelLength = length;

		UpdateSizeString();

		if (!_isLabelSizeSpecialString)
		{
			LabelSize = UpdateLabelSizeStringBasedOnPart();
		}

		await Common.CustomNavigation.ClosePopupAsync();
	}
	#endregion Part and Sizes

	#region Text Rows

	private void ChangeTextRowCount(bool increaseRowCount)
	{
		if (increaseRowCount)
		{
			if (Model.NumberOfRows < Model.MaxNumberOfRows)
			{
				Model.NumberOfRows++;
			}
		}
		else if (Model.NumberOfRows > 1)
		{
			Model.NumberOfRows--;
		}
	}

	private async Task OnRowsTapped()
	{
		_customIntegerEntryView = new CustomIntegerEntryViewModel(1, Model.MaxNumberOfRows, Model.NumberOfRows, StringExtensions.Localize("LabelSetupPage_Rows"));

		_customIntegerEntryView.SavedLengthEvent += OnUserSetCustomNumberOfRowsEventHandler;
		_customIntegerEntryView.CancelEvent += CustomIntegerValueCancelled;

		CustomIntegerEntryPopup popup = new CustomIntegerEntryPopup(_customIntegerEntryView);

		await Common.CustomNavigation.OpenPopup(popup);
		await MainThread.InvokeOnMainThreadAsync(_customIntegerEntryView.SetFocus);
	}

	private void OnUserSetCustomNumberOfRowsEventHandler(object sender, int numberOfRows)
	{
		_customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
		_customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfRowsEventHandler;

		OnUserSetCustomNumberOfRows(numberOfRows)
			.SafeFireAndForget(ex =>
			{
				ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom number of rows.");
			});
	}

	private async Task OnUserSetCustomNumberOfRows(int numberOfRows)
	{
		_customIntegerEntryView = null;

		Model.NumberOfRows = numberOfRows;

		await Common.CustomNavigation.ClosePopupAsync();
	}

	private void CustomIntegerValueCancelled(object sender, EventArgs e)
	{
		Common.CustomNavigation
			.ClosePopupAsync()
			.SafeFireAndForget(ex =>
			{
				ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling setting of custom integer value.");
			});

		_customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfRowsEventHandler;
		_customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;

		_customIntegerEntryView = null;
	}
	#endregion Text Rows

	#region Colors

	private Task OnChooseRibbonColor() => ShowSubView(new RibbonColorPickerContentView(OnRibbonColorPicked, Model.RibbonColor));

	private Task OnRibbonColorPicked(System.Drawing.Color selectedColor)
	{
		RibbonColor = selectedColor.ToMauiColor();
		return ReturnFromSubView();
	}

	private Task OnChooseSupplyColor()
	{
		var candidatePart = Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber)?.Clone();

		if (candidatePart == null)
		{
			return Task.CompletedTask;
		}

		candidatePart.DefaultYNumber = candidatePart.RelatedParts
			.FirstOrDefault(rp => string.Equals(rp.YNumber, Model.YNumber, StringComparison.OrdinalIgnoreCase))
			?.YNumber ?? candidatePart.RelatedParts.First().YNumber;

		return ShowSubView(new SupplyColorPickerContentView(OnSupplyColorPicked, candidatePart));
	}

	private Task OnSupplyColorPicked(CymeNia.LabelPartsDB.LabelPartInfo labelPart)
	{
		var defaultYNumber = labelPart.RelatedParts.First(rp => rp.YNumber == labelPart.DefaultYNumber);
		Model.YNumber = defaultYNumber.YNumber;

		SetSupplyColorIndicatorFromPart(labelPart);

		return ReturnFromSubView();
	}
	#endregion Colors

	#endregion User Input Processing
	private async void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		LabelPreviewCover.IsVisible = true;

		var (part, labelDesign) = Model.BuildLabel();

		_newPart = part; // needed for the check if the part is different -> recalculating the frame

		// when loading the part, there might be a supplied frame width, but it is possible if not compatible with the part we're readinig
		if (!ReferenceEquals(_newPart, _oldPart) &&
			(!(_newPart?.Zones.Count <= 0) || !Model.IsGraphicMode))
		{
			FrameType = null;
		}

		if (_newPart?.Width != _oldPart?.Width ||
			_newPart?.Height != _oldPart?.Height ||
			_newPart?.OutputOrientation != _oldPart?.OutputOrientation ||
			_oldFitToContent != Model.FitToContent)
		{
			LabelPreview.ResetEditorControl();
		}

		_oldPart = part;
		_oldFitToContent = Model.FitToContent;

		await LoadPrePrintPartHeader();

		LabelPreview.UpdateEditorSettingsBasedOnDesign(Model);
		LabelPreview.ShowLabelPreview(part, labelDesign, Model, FrameType, FrameWidth);

		PartInfo = _newPart;

		LabelPreviewCover.IsVisible = false;
	} // end of OnModelPropertyChanged
	#endregion // Events Handling
} // end of class LabelSetupView
