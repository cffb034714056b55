/*
 * Lists preview rows for arrow tapes and pipemarkers, sized from a remembered list width and a
 * bindable zoom factor. Rows are added, removed and rebuilt by instance id. PipemarkerViewModel
 * must be set before rows are added, because it supplies thumbnails and is indexed by id whenever
 * a row is sized. A zoom change, a positive allocation or a rebuild resizes every row. A tap on a
 * row is reported through PreviewTappedEvent with that row's instance id.
 */
using BelneNor.Models;
using BelneNor.ViewModels;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using SharedCommonUtilities;

namespace BelneNor.Controls;

public partial class PipemarkerListView : ContentView
{
	/// <summary>
	/// Defaults to two-way binding; every change resizes all rows through OnZoomFactorChanged.
	/// </summary>
	public static readonly BindableProperty ZoomFactorProperty = BindableProperty.Create(
		propertyName: nameof(ZoomFactor),
		returnType: typeof(double),
		declaringType: typeof(PipemarkerListView),
		defaultValue: 1.0,
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: OnZoomFactorChanged);

	/// <summary>
	/// At zoom 1 a 12 inch pipemarker is as wide as the remembered list width.
	/// </summary>
	private const double _nominalPipeLengthInInches = 12;

	/// <summary>
	/// Taken at the first positive allocation and then kept, so later allocations do not change row
	/// sizes until the orientation flips.
	/// </summary>
	private double _originalListWidth;
	private bool _deviceIsPortrait;

	public event EventHandler<Guid> PreviewTappedEvent;

	public UsPipemarkerViewModel PipemarkerViewModel { get; set; }

	public double ZoomFactor
	{
		get => (double)GetValue(ZoomFactorProperty);
		set => SetValue(ZoomFactorProperty, value);
	}

	public PipemarkerListView()
	{
		InitializeComponent();

		// XAML bindings resolve against this control's own properties.
		BindingContext = this;
    }

	public async Task AddNewPipemarkerOrArrowTape(ArrowAndPipeInstanceModelBase arrowTapeOrPipemarkerModel, bool scrollIntoView)
	{
		var pipemarkerControl = new PipemarkerListViewItemControl(arrowTapeOrPipemarkerModel, PipemarkerViewModel.GetArrowTapeOrPipemarkerThumbnail);
		pipemarkerControl.TappedEvent += OnPreviewTapped;
		// The row is sized before it joins the layout.
		SetPreviewLengthOrWidthBasedOnZoom(pipemarkerControl);
		PipeLayout.Children.Add(pipemarkerControl);

		// The scroll is skipped on iOS even when requested.
		if (scrollIntoView && DeviceInfo.Platform != DevicePlatform.iOS)
		{
			await PipeLayoutScrollView.ScrollToAsync(pipemarkerControl, ScrollToPosition.Start, true);
        }
    }

	public void DeletePipemarker(ArrowAndPipeInstanceModelBase arrowOrPipeInstanceModel)
	{
		// Nothing happens if no row has this id.
		var pipeControl = PipeLayout.Children.OfType<PipemarkerListViewItemControl>()
			.FirstOrDefault(p => p.InstanceId == arrowOrPipeInstanceModel.Id);

		if (pipeControl is not null)
		{
			PipeLayout.Children.Remove(pipeControl);
		}
	}

	public void OnArrowTapeOrPipemarkerRebuilt(ArrowAndPipeInstanceModelBase arrowTapeOrPipeInstanceModel)
	{
		var existingPipePreviewControl = PipeLayout.Children.OfType<PipemarkerListViewItemControl>()
			.FirstOrDefault(p => p.InstanceId == arrowTapeOrPipeInstanceModel.Id);

		if (existingPipePreviewControl == null)
		{
			return;
		}

		var pipemarkerWidth = 0.0;
		var pipemarkerLength = 0.0;

		// Any model that is not an arrow tape is cast to PipeInstanceModel, which throws for other
		// types.
		if (arrowTapeOrPipeInstanceModel is ArrowTapeInstanceModel arrowTapeModel)
		{
			pipemarkerWidth = arrowTapeModel.BuilderModel.PipemarkerWidth;
			pipemarkerLength = arrowTapeModel.BuilderModel.PipemarkerLength;
		}
		else
		{
			var pipeInstanceModel = (PipeInstanceModel)arrowTapeOrPipeInstanceModel;
			pipemarkerWidth = pipeInstanceModel.BuilderModel.PipemarkerWidth;
			pipemarkerLength = pipeInstanceModel.BuilderModel.PipemarkerLength;
		}

		existingPipePreviewControl.NumberOfCopies = arrowTapeOrPipeInstanceModel.NumberOfCopies;
		existingPipePreviewControl.ArrowAndPipePreviewControl.UpdatePreview(pipemarkerWidth, pipemarkerLength);

		// All rows are resized, since the rebuilt length can change this row's width.
		UpdatePipePreviews();
	}

	private static void OnZoomFactorChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((PipemarkerListView)bindable).UpdatePipePreviews();
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// Orientation is read on every allocation, so _deviceIsPortrait stays current even when
		// the size is zero.
		var deviceIsPortrait = Common.GetInstance<IDevice>().IsPortraitOrientation;

		if (width > 0 && height > 0)
		{
			// After a flip the stored width is cleared so the new width is captured below.
			if (_deviceIsPortrait != deviceIsPortrait)
			{
				_originalListWidth = 0;
			}

			if (_originalListWidth == 0)
			{
				_originalListWidth = width;
			}

			UpdatePipePreviews();
		}

		_deviceIsPortrait = deviceIsPortrait;
	}

	private void OnPreviewTapped(object sender, EventArgs e)
	{
		var control = (PipemarkerListViewItemControl)sender;
		if (control != null)
		{
			PreviewTappedEvent?.Invoke(this, control.InstanceId);
		}
	}

	private void UpdatePipePreviews()
	{
		foreach (var previewControl in PipeLayout.Children.OfType<PipemarkerListViewItemControl>())
		{
			SetPreviewLengthOrWidthBasedOnZoom(previewControl);
		}
	}

	private void SetPreviewLengthOrWidthBasedOnZoom(PipemarkerListViewItemControl previewControl)
	{
		// Looks the model up by id.
		var pipemarkerModel = PipemarkerViewModel[previewControl.InstanceId];
		const double arrowTapeWidthToListWidthRatio = 0.33;
		const double arrowTapeHeightToWidthRatio = 0.45;
		const double heightFromWidthRatio = 2.0 / 3.0;

		if (previewControl.ArrowAndPipePreviewControl is ArrowTapePreviewControl &&
			pipemarkerModel is ArrowTapeInstanceModel)
		{
			// The arrow tape is drawn at a fixed aspect ratio relative to the list width, and the row
			// is widened so that the arrow head fits beside it.
			previewControl.HeightRequest = previewControl.ArrowAndPipePreviewControl.HeightRequest =
				arrowTapeWidthToListWidthRatio * arrowTapeHeightToWidthRatio * _originalListWidth * ZoomFactor;
            // Example with a 900 list width at zoom 1: preview 297 wide and 133.65 high; the row
            // adds 133.65 × 2/3 ÷ 2 = 44.55, giving 341.55.
            previewControl.ArrowAndPipePreviewControl.WidthRequest = arrowTapeWidthToListWidthRatio * _originalListWidth * ZoomFactor;

            previewControl.WidthRequest = previewControl.ArrowAndPipePreviewControl.WidthRequest + previewControl.HeightRequest * heightFromWidthRatio/2.0;
        }
		else if (previewControl.ArrowAndPipePreviewControl is PipemarkerPreviewControl && pipemarkerModel is PipeInstanceModel pipeInstanceModel)
		{
			// Our nominal pipemarker length is 12 inches; the preview width scales with the pipemarker length.
			previewControl.ArrowAndPipePreviewControl.WidthRequest = (pipeInstanceModel.BuilderModel.PipemarkerLength /
									  _nominalPipeLengthInInches) * _originalListWidth * ZoomFactor;
            // Example: an 18 inch marker with a 600 list width at zoom 1 gives 18 / 12 × 600 = 900
            // for both the preview and the row.
            previewControl.WidthRequest = previewControl.ArrowAndPipePreviewControl.WidthRequest;
        }
		else
		{
			// Cant bind against null. It wouldnt be as nice to put this into datatriggers either so just keep it in a one-off unknown preview control case.
			previewControl.WidthRequest = previewControl.HeightRequest = 1;
		}
	}
}
