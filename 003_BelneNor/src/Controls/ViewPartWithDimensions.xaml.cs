/*
 * Shows a label part preview inside an editor control and positions height, width and zone-height
 * dimension markers around it. UpdateEditorSettingsBasedOnDesign is called first and sets line
 * mode, font and autofit on the editor surface. ShowLabelPreview then fills the dimension strings,
 * loads the design and starts a timer. FinishDisplay repeats until the surface has a width, then
 * zooms and pans. ResizeEditorControl turns part and zone sizes, divided by 10000 to get inches,
 * into on-screen lengths kept in private fields, and CalculateDimensions places the marker
 * elements from those fields.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models.AppDefaults;
using Microsoft.Maui.Controls.Xaml;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System.Diagnostics.CodeAnalysis;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewPartWithDimensions : ContentView
{
	// Private fields
	private bool _isLineMode;
	/// <summary>
	/// On-screen label size, the surface size times its scale; set by ResizeEditorControl and read
	/// by CalculateDimensions.
	/// </summary>
	private double _labelWidth;
	private double _labelHeight;
	/// <summary>
	/// On-screen length and offset of the right-hand zone bracket, scaled in proportion to the
	/// label's screen height.
	/// </summary>
	private double _zoneHeight;
	private double _zoneOffset;
	/// <summary>
	/// On-screen insets for an unprintable top and bottom, which shorten the bracket's middle line.
	/// </summary>
	private double _rightTop;
	private double _rightBottom;
	private string _partHeightDimension;
	private string _partWidthDimension;
	private string _zoneHeightDimension;
	private bool _showRightDimension;
	private bool _showBottomDimension;

	/// <summary>Gets or sets the part height dimension in inches.</summary>
	public string PartHeightDimension
	{
		get { return _partHeightDimension; }
		set
		{
			// Change notification fires only when the value actually differs, so assigning the
			// same value again triggers no rebinding; the other properties follow the same
			// pattern.
			if (_partHeightDimension != value)
			{
				_partHeightDimension = value;

				OnPropertyChanged();
			}
		}
	}

	/// <summary>Gets or sets the part width dimension in inches.</summary>
	public string PartWidthDimension
	{
		get { return _partWidthDimension; }
		set
		{
			if (_partWidthDimension != value)
			{
				_partWidthDimension = value;

				OnPropertyChanged();
			}
		}
	}

	/// <summary>Gets or sets the zone height dimension in inches.</summary>
	public string ZoneHeightDimension
	{
		get { return _zoneHeightDimension; }
		set
		{
			if (_zoneHeightDimension != value)
			{
				_zoneHeightDimension = value;

				OnPropertyChanged();
			}
		}
	}

	/// <summary>Gets or sets a value indicating whether the part is showing the right side dimension.</summary>
	public bool ShowRightDimension
	{
		get { return _showRightDimension; }
		set
		{
			if (_showRightDimension != value)
			{
				_showRightDimension = value;

				OnPropertyChanged();
			}
		}
	}

	/// <summary>Gets or sets a value indicating whether the part is showing the bottom dimension.</summary>
	public bool ShowBottomDimension
	{
		get { return _showBottomDimension; }
		set
		{
			if (_showBottomDimension != value)
			{
				_showBottomDimension = value;

				OnPropertyChanged();
			}
		}
	}

	/// <summary>Initializes a new instance of the <see cref="ViewPartWithDimensions" /> class.</summary>
	public ViewPartWithDimensions()
	{
		InitializeComponent();

		// Placeholder values shown before a part is loaded.
		PartHeightDimension = "1.00";
		PartWidthDimension = "1.00";
		ZoneHeightDimension = "1.00";
		ShowRightDimension = true;
		ShowBottomDimension = true;
		EditorControlInstance.ZoomAllMargin = 0;
		// The XAML bindings to the dimension properties resolve against this view itself.
		BindingContext = this;
	}

	/// <summary>Resets the editor control.</summary>
	public void ResetEditorControl()
	{
		EditorControlInstance.WidthRequest = editorCover.Width;
		EditorControlInstance.HeightRequest = editorCover.Height;
	}

	public void ResetEditorControlForNumberOfPortsChange()
	{
		// -1 is the unset value for a size request. An unset request takes the cover's size; a set
		// one can shrink but never grow. For example, a request of 500 with a cover of 420 becomes
		// 420, but with a cover of 600 it stays 500.
		if (EditorControlInstance.WidthRequest == -1)
		{
			EditorControlInstance.WidthRequest = editorCover.Width;
		}
		else
		{
			EditorControlInstance.WidthRequest = Math.Min(EditorControlInstance.WidthRequest, editorCover.Width);
		}

		if (EditorControlInstance.HeightRequest == -1)
		{
			EditorControlInstance.HeightRequest = editorCover.Height;
		}
		else
		{
			EditorControlInstance.HeightRequest = Math.Min(EditorControlInstance.HeightRequest, editorCover.Height);
		}
	}

	public void UpdateEditorSettingsBasedOnDesign(DefaultSettingsBaseModel settingsModel)
	{
		// Update the editor control settings
		_isLineMode = !settingsModel.IsGraphicMode;
		// Line mode is the opposite of graphic mode. Font and autofit are set only for models that
		// support a number of rows; other models keep the surface defaults.
		if (_isLineMode)
		{
			if (settingsModel is DefaultSettingsSupportsNumberOfRowsBaseModel model)
			{
				var (labelPartInfo, design) = settingsModel.BuildLabel();
				// The font height that lets the requested number of rows fit on the label in its
				// orientation.
				var fontHeight = labelPartInfo.GetFontHeightNeededToFitNumberOfRows(settingsModel.Orientation, AppSettings.SavedFontName, model.NumberOfRows);
				var defaultProperties = EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties(
					labelPartInfo.Zones?.FirstOrDefault()?.Id);
				// For example, a height of 48 gives 48 / 96 * 72 = 36. A rejected size is logged
				// rather than thrown, so the font family and autofit are still applied.
				try
				{
					// 96/72 is how PE handles resolution, conversion needed for linemode
					defaultProperties.FontProperties.FontSize = (fontHeight / 96) * 72;
				}
				catch (ArgumentOutOfRangeException ex)
				{
					ProxyLogger.Instance.Error(GetType(),
						ex,
						"Error when setting font size.",
						memberName: System.Reflection.MethodBase.GetCurrentMethod()?.Name);
				}
				defaultProperties.FontProperties.FontFamily = AppSettings.SavedFontName;
				// Continuous landscape parts that fit to content turn autofit off. Otherwise the
				// saved per-application preference decides.
				if (settingsModel is DefaultSettingsCableWrapSleeveModel or DefaultSettingsCustomModel)
				{
					// Use labelPartInfo.IsContinuous rather than `settingsModel.IsContinuous` since the settings
					// models have an incorrect default value for the `IsContinuous` property
					if (labelPartInfo.IsContinuous && labelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape && settingsModel.FitToContent)
					{
						defaultProperties.RichTextProperties.AutoFit = false;
					}
					else
					{
						defaultProperties.RichTextProperties.AutoFit = AppSettings.GetAutofitPreference(settingsModel.ApplicationType);
					}
				}
				else if (settingsModel is DefaultSettingsCableWrapModel)
				{
					// Autofit not user-controllable for cable wrap apps
					defaultProperties.RichTextProperties.AutoFit = true;
				}
			}
		}

		// ShowLabelPreview also reads this flag to hide the bottom dimension of continuous parts.
		EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = settingsModel.FitToContent;

		// Cable flag and Wireless apps handle this setting separately - handled there - this is for mainly custom app, could apply to
		// other continuous NIM and ModIR as well.
		EditorControlInstance.EditorSurfaceInstance.IsMatchZoneHeightForContinuousParts = !(settingsModel is DefaultSettingsCableFlagModel);
	}

	public void ShowLabelPreview(LabelPartInfo partInfo, Design design, DefaultSettingsBaseModel settingsModel, FrameTypes? frameType = null, double frameWidth = 1, bool isFrameCut = false)
	{
		MainGrid.IsVisible = true;

		// Both sizes are rounded to three decimals before formatting.
		var partWidthInInches = Math.Round(partInfo.MulitColumnDimensionWidth.PartDimensionInInches(), 3);
		var partHeightInInches = Math.Round(partInfo.LabelPageLength, 3);
		ShowRightDimension = false;

		// In landscape the two measures swap: the page length is shown as the width, the column
		// width as the height, and the first zone's width as the zone height.
		if (partInfo.OutputOrientation == LabelOutputOrientation.Portrait)
		{
			PartHeightDimension = partHeightInInches.InchesToUnitOfMeasurementString();
			PartWidthDimension = partWidthInInches.InchesToUnitOfMeasurementString();
			// Parts without zones keep the previous zone string here; ResizeEditorControl may set
			// it later.
			if (partInfo.Zones.Count > 0)
			{
				var zoneHeightInInches = Math.Round(partInfo.Zones[0].Height / 10000d, 3);
				ZoneHeightDimension = zoneHeightInInches.InchesToUnitOfMeasurementString();
			}
		}
		else
		{
			PartHeightDimension = partWidthInInches.InchesToUnitOfMeasurementString();
			PartWidthDimension = partHeightInInches.InchesToUnitOfMeasurementString();
			if (partInfo.Zones.Count > 0)
			{
				var zoneWidthInInches = Math.Round(partInfo.Zones[0].Width / 10000d, 3);
				ZoneHeightDimension = zoneWidthInInches.InchesToUnitOfMeasurementString();
			}
		}
		// A continuous part that the surface may resize has no fixed length, so its bottom
		// dimension is hidden.
		if (partInfo.IsContinuous && EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize)
		{
			ShowBottomDimension = false;
		}
		else
		{
			ShowBottomDimension = true;
		}

		// The surface must know the mode before SetupLinemodeLabel and DisplayLabel run.
		EditorControlInstance.EditorSurfaceInstance.IsLineMode = _isLineMode;
		if (_isLineMode)
		{
			EditorControlInstance.EditorSurfaceInstance.SetupLinemodeLabel(design, partInfo);
		}

		// Add any preprinted region to the preview.
		if (partInfo.IsPrePrinted && design.TemplateRegions.FirstOrDefault() == null)
		{
			// A throwaway design is built just to obtain the pre-print region. That region is
			// cloned and re-owned by the shown design.
			var design2 = UdfObjectCreationHelper.CreateNewDesign(partInfo, PrePrintImageHelper.GetPrePrintImageFullPath(settingsModel.YNumber));
			var prePrintRegion = design2.TemplateRegions.FirstOrDefault()?.Clone(true);

			if (prePrintRegion != null)
			{
				prePrintRegion.OwnerDesign = design;
				prePrintRegion.GenerateEmptyLabelContents = false;

				design.TemplateRegions.Add(prePrintRegion);
			}
		}

		EditorControlInstance.DisplayLabel(design, partInfo);

		// Frame settings and ribbon colour apply only in graphic mode.
		if (settingsModel.IsGraphicMode)
		{
			EditorControlInstance.EditorSurfaceInstance.Frame = frameType;
			EditorControlInstance.EditorSurfaceInstance.FrameWidth = frameWidth;
			EditorControlInstance.EditorSurfaceInstance.IsFrameCut = isFrameCut;
			EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign,
				settingsModel.RibbonColor,
				null,
				true);
		}
		if (settingsModel.IsWiremarkMode)
		{
			EditorControlInstance.EditorSurfaceInstance.SetInitialLabelWiremarkModeOn();
		}

		// FinishDisplay returns true to keep the timer running, so it retries every 500 ms until
		// layout has given the surface a width.
		Dispatcher.StartTimer(TimeSpan.FromMilliseconds(500), FinishDisplay);
	}

	/// <summary>
	/// Returns false, which stops the timer, once the surface has been laid out. Multi-column parts
	/// get an explicit zoom size built from the column width and page length; other parts pass a
	/// zero size.
	/// </summary>
	private bool FinishDisplay()
	{
		if (EditorControlInstance.EditorSurfaceInstance.Width > 0)
		{
			var partInfo = EditorControlInstance.EditorSurfaceInstance.PartInfo;
			var size = new Size(0, 0);
			if (partInfo.IsMultiColumn)
			{
				size = new Size(
					partInfo.MulitColumnDimensionWidth.PartDimensionInInches().InchesToScreenDots(),
					partInfo.LabelPageLength.InchesToScreenDots());
			}
			EditorControlInstance.ZoomToFit(ZoomType.Both, size, 4);
			EditorControlInstance.PanToUpperLeftCorner();

			// Dimensions are measured only once the surface has children and its content width is
			// no longer the unset value -1.
			if (EditorControlInstance.EditorSurfaceInstance.Children.Count > 0 && EditorControlInstance.EditorSurfaceInstance.Content.Width != -1)
			{
				ResizeEditorControl();
			}
			return false;
		}

		return true;
	}

	public void HideLabelPreview()
	{
		MainGrid.IsVisible = false;
	}

	/// <summary>Clean up editor control</summary>
	public void CleanupEditorControl()
	{
		// Passes false to message-subscription handling. Call this when the view is no longer in
		// use.
		EditorControlInstance.HandleMessageSubscriptions(false);
	}

	private void ResizeEditorControl()
	{
		var partInfo = EditorControlInstance.EditorSurfaceInstance.PartInfo;
		try
		{
			// grab the width and height from the design surface since its going to be a little different from the actual part.
			_labelWidth = EditorControlInstance.EditorSurfaceInstance.Width * EditorControlInstance.EditorSurfaceInstance.Scale;

			_labelHeight = EditorControlInstance.EditorSurfaceInstance.Height * EditorControlInstance.EditorSurfaceInstance.Scale;
			// These are reset so values from a previously shown part don't carry over.
			// ShowLabelPreview has already hidden the right dimension, and only an offset case
			// below turns it back on.
			_zoneHeight = 0;
			_zoneOffset = 0;
			_rightTop = 0;
			_rightBottom = 0;

			// The first printable zone. When zones exist but none is printable, only the reset
			// values above are used.
			var zone = partInfo.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.Printable);

			// With no zones, a full-part position is built and AdjustLabelPosition adjusts it; the
			// result stands in for the zone.
			if (partInfo.Zones.Count < 1)
			{
				var position = new LabelPosition
				{
					offsetY = 0,
					offsetX = 0,
					width = partInfo.MulitColumnDimensionWidth,
					height = partInfo.Height
				};

				partInfo.AdjustLabelPosition(ref position);

				if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
				{
					// Landscape parts map width to the screen's vertical axis. For example, a
					// position width of 8000 is 0.8 in, shown as the zone height. With a label
					// height of 200 and a part width of 10000 (1.0 in), the bracket is 0.8 * 200 /
					// 1.0 = 160 high.
					_zoneHeight = position.width / 10000d;
					ZoneHeightDimension = _zoneHeight.InchesToUnitOfMeasurementString();
					_zoneHeight = (_zoneHeight * _labelHeight) / (partInfo.Width / 10000d);

					// An offset is computed, and the right dimension shown, only when the adjusted
					// width differs from the part's width.
					if (partInfo.Width != position.width)
					{
						_zoneOffset = position.offsetX / 10000d;
						_zoneOffset = (_zoneOffset * _labelHeight) / (partInfo.Width / 10000d);
						ShowRightDimension = true;
					}
				}
				else
				{
					_zoneHeight = position.height / 10000d;
					ZoneHeightDimension = _zoneHeight.InchesToUnitOfMeasurementString();
					_zoneHeight = (_zoneHeight * _labelHeight) / (partInfo.Height / 10000d);

					if (partInfo.Height != position.height)
					{
						_zoneOffset = position.offsetY / 10000d;
						_zoneOffset = (_zoneOffset * _labelHeight) / (partInfo.Height / 10000d);
						ShowRightDimension = true;
					}
				}
			}
			else
			{
				if (zone != null)
				{
					if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
					{
						_zoneHeight = zone.Width / 10000d;
						_zoneHeight = (_zoneHeight * _labelHeight) / (partInfo.Width / 10000d);

						// The offset comes from the zone's own offset. If that is zero, the
						// printer length's first-dot location is used when present. Either value
						// is scaled like the height.
						if (zone.Width != partInfo.Width)
						{
							// Zone offset
							if (zone.OffsetX != 0)
							{
								_zoneOffset = zone.OffsetX / 10000d;
							}
							else
							{
								if (partInfo.PrinterLength != null)
								{
									// Use start location of cells for continuous parts.
									_zoneOffset = partInfo.PrinterLength.LocationOfFirstDotFromDatumEdge / 10000d;
								}
							}
							_zoneOffset = (_zoneOffset * _labelHeight) / (partInfo.Width / 10000d);
							ShowRightDimension = zone.ZoneType == ZoneType.Printable;
						}
					}
					else
					{
						_zoneHeight = zone.Height / 10000d;
						_zoneHeight = (_zoneHeight * _labelHeight) / (partInfo.Height / 10000d);

						// The vertical case for non-continuous parts will always have zone offset 0 and only have 1 zone that has the correct height.
						if (zone.Height != partInfo.Height)
						{
							// Zone offset
							if (zone.OffsetY != 0)
							{
								_zoneOffset = zone.OffsetY / 10000d;
							}
							else
							{
								if (partInfo.PrinterLength != null)
								{
									// Use start location of cells for continuous parts.
									_zoneOffset = partInfo.PrinterLength.LocationOfFirstDotFromDatumEdge / 10000d;
								}
							}
							_zoneOffset = (_zoneOffset * _labelHeight) / (partInfo.Height / 10000d);
							ShowRightDimension = zone.ZoneType == ZoneType.Printable;
						}


						// Unprintable Top and Bottom
						if (partInfo.UnPrintableTop > 0)
						{
							// For example, a height of 20000 and a page length of 2.0 give 20000 /
							// 2.0 / 10000 = 1. An unprintable top of 500 then gives 0.05, which is
							// scaled by label height over 2.0 in.
							var pixelsPerThousandth = (partInfo.Height / partInfo.LabelPageLength) / 10000;
							_rightTop = (partInfo.UnPrintableTop / 10000d) * pixelsPerThousandth;
							_rightTop = (_rightTop * _labelHeight) / (partInfo.Height / 10000d);
							// The bottom inset mirrors the top unless trailer printing is
							// explicitly switched off.
							if (!partInfo.DontPrintTrailer.HasValue || !partInfo.DontPrintTrailer.Value)
							{
								_rightBottom = _rightTop;
							}
						}
					}
				}
			}

			// On iOS there is a delay somewhere with custom preprinted parts that require waiting an additional amount of time to get the correct heights
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// The wait is 1000 ms for preprinted parts and 200 ms otherwise. The result is
				// marshalled back to the main thread because CalculateDimensions sets view
				// properties.
				Task.Delay(partInfo.IsPrePrinted ? 1000 : 200).ContinueWith(t => MainThread.BeginInvokeOnMainThread(CalculateDimensions));
			}
			else
			{
				CalculateDimensions();
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged with the part name, and the markers keep their earlier
			// positions.
			ProxyLogger.Instance.Error(
				GetType(),
				ex,
				$"Error when trying to show view part dimensions for part {partInfo.Name}.",
				memberName: System.Reflection.MethodBase.GetCurrentMethod()?.Name);
		}
	}

	private void CalculateDimensions()
	{
		try
		{
			var partInfo = EditorControlInstance.EditorSurfaceInstance.PartInfo;
			// A multi-column surface shifted more than 10 to the left is re-centred. For example,
			// an editor 600 wide with a label of 400 gives (600 - 400) / 2 = 100. An editor 900
			// wide instead gives 400 divided by the columns per sheet.
			if (partInfo.IsMultiColumn && EditorControlInstance.EditorSurfaceInstance.TranslationX < -10)
			{
				if (EditorControlInstance.Width < _labelWidth * 2)
				{
					EditorControlInstance.TranslationX = (EditorControlInstance.Width - _labelWidth) / 2;
				}
				else
				{
					EditorControlInstance.TranslationX = _labelWidth / partInfo.ColumnsPerSheet;
				}
			}
			else
			{
				EditorControlInstance.TranslationX = 0;
			}

			// Shifts the bracket by half the difference between the label and cover widths. For
			// example, a cover of 600 and a label of 400 give -300 + 200 = -100.
			RightDimension.TranslationX = -editorCover.Width / 2 + _labelWidth / 2;
			RightDimension.HeightRequest = _zoneHeight;
			RightDimension.TranslationY = _zoneOffset;
			// The top and middle lines start below the unprintable top. The middle line's height
			// excludes both insets, and the bottom line sits 2 above the zone's end minus the
			// bottom inset.
			RDtopLine.TranslationY = RDmiddleLine.TranslationY = _rightTop;
			RDbottomLine.TranslationY = _zoneHeight - 2 - _rightBottom;
			RDmiddleLine.HeightRequest = (_zoneHeight - (_rightTop + _rightBottom));
			// The text is centred on x = 40 and on the middle of the zone bracket.
			RightDimensionText.TranslationX = 40 - (RightDimensionText.Width / 2);
			RightDimensionText.TranslationY = _zoneHeight / 2 - RightDimensionText.Height / 2;
			RightDimensionText.FontSize = 14;

			// Mirrors the right bracket on the other side, spanning the full label height.
			LeftDimension.TranslationX = editorCover.Width / 2 - _labelWidth / 2;
			LeftDimension.HeightRequest = _labelHeight;
			LDbottomLine.TranslationY = _labelHeight - 2;
			LDmiddleLine.TranslationX = LeftDimension.Width * .2;
			LDmiddleLine.HeightRequest = _labelHeight;
			LeftDimensionText.TranslationX = (LeftDimension.Width * .2) - (LeftDimensionText.Width / 2);
			LeftDimensionText.TranslationY = _labelHeight / 2 - LeftDimensionText.Height / 2;
			LeftDimensionText.FontSize = 14;

			// When the label is shorter than the editor, the bar moves up by the difference so it
			// sits under the label. For example, 300 and 500 give -200.
			if (_labelHeight < EditorControlInstance.Height)
			{
				BottomDimension.TranslationY = _labelHeight - EditorControlInstance.Height;
			}
			else
			{
				BottomDimension.TranslationY = 0;
			}
			BottomDimension.WidthRequest = _labelWidth;
			BDrightLine.TranslationX = _labelWidth - 2;
			BDmiddleLine.TranslationY = BottomDimension.Height * .8;
			BDmiddleLine.WidthRequest = _labelWidth;
			BottomDimensionText.TranslationX = _labelWidth / 2 - BottomDimensionText.Width / 2;
			BottomDimensionText.TranslationY = BottomDimension.Height;
			BottomDimensionText.FontSize = 14;
			// When the text is wider than the label, its requested width is pinned to its measured
			// width.
			if (BottomDimensionText.Width > _labelWidth)
			{
				BottomDimensionText.WidthRequest = BottomDimensionText.Width;
			}
		}
		catch (Exception ex)
		{
			ProxyLogger.Instance.Error(
				GetType(),
				ex,
				"Error when calculating view part dimensions ",
				memberName: System.Reflection.MethodBase.GetCurrentMethod()?.Name);
		}
	}
}
