/*
 * Reacts to label design edits and adds multi-label objects in the editor page. OnDesignChanged
 * adjusts editable content, refreshes the footer page strip based on which label changed, flags
 * the file for saving, redraws label shapes on the main thread and reruns label checks.
 * OnAddNewMultiLabelObject reuses the shared add-object path, then switches on multi-label state
 * and repositions the first-time coaching bubbles.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Enumeration;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;


namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
	/// <summary>
	/// Updates the page strip, save state and label checks after the label design has changed.
	/// </summary>
	/// <param name="changedLabelNum">Index of the changed label, or -1 when all labels may have changed.</param>
	private async Task OnDesignChanged(int changedLabelNum)
	{
		try
		{
			bool hasObjectMovedOnePixel = false;

			if (!IsReadOnly)
			{
				if (_bottomSlideViewContentPresenter?.Content is TabbedPropertyView tabbedPropertyView)
				{
					hasObjectMovedOnePixel = tabbedPropertyView.ChildViews.OfType<ObjectPropertyView>().FirstOrDefault()?.HasObjectMovedOnePixel ?? false;
				}

				// A one-pixel move made from the object property view skips the automatic vertical
				// centering.
				if (!hasObjectMovedOnePixel)
				{
					VerticallyCenterSelectedTextObjectIfApplicable(changedLabelNum);
				}

				EditorControlInstance?.EditorSurfaceInstance?.ResizeContinuousFitToContentLabelContents(null);
			}

			// Casting the nullable count throws if the editor surface is missing; the catch below
			// logs that.
			int labelCount = (int)(EditorControlInstance?.EditorSurfaceInstance?.ActiveRegion.LabelContents.Count);

			// A full refresh happens when every label may have changed or the selection now lies
			// past the end, e.g. 3 labels with label 5 selected.
			if (changedLabelNum == -1 || labelCount < RibbonFooter?.PagesControl.CurrentSelectedLabelNumber)
			{
				if (labelCount < 1)
				{
					labelCount = 1;
				}

				// Selection numbers are 1-based: with 2 labels and label 4 selected, the strip
				// scrolls to the start and label 1 is selected.
				if (RibbonFooter?.PagesControl.CurrentSelectedLabelNumber > labelCount)
				{
					await RibbonFooter?.ScrlMain.ScrollToAsync(0, 0, false);
					RibbonFooter?.Refresh();
					RibbonFooter?.SelectLabel(1);
				}
				else
				{
					RibbonFooter?.Refresh();
				}
			}
			else
			{
				// The strip takes a 1-based number, so zero-based label 0 refreshes page 1.
				RibbonFooter?.Refresh(changedLabelNum + 1);
			}

			_savedRibbonUpdateNumber = null;

			if (!IsReadOnly && !LabelDesignFile.Instance.IsTemplate && AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
			{
				_userModifiedLabel = true;
				_fileSaveNeeded = true;
			}

			_printerStatusView.UpdatePrintOptionsBasedOnDesignChange();

			// Errors from the shape redraw are swallowed so the zoom and checks below still run.
			await DeviceHelper.RunOnMainThreadAsync(() =>
			{
				try
				{
					EditorControlInstance?.EditorSurfaceInstance?.CurrentSelectedLabel?.RefreshLabelShapes();
				}
				catch
				{
				}
			});

			if (changedLabelNum == -1)
			{
				OnZoomToFit();
			}

			// The out-of-zone check runs only when the validation check returns false.
			if (!IsReadOnly && !CheckLabelsForValidationErrors(changedLabelNum, false, null))
			{
				CheckLabelsForOutOfZoneErrors(changedLabelNum, !LabelDesignFile.Instance.IsTemplate);
			}

			OnPropertyChanged(nameof(LabelDimensions));
		}
		catch (Exception ex)
		{
			// Failures are logged and not rethrown, so callers awaiting this never see them.
			CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, "Error during a design change.");
		}
	}

	/// <summary>
	/// Adds a new object and switches the page into multi-label mode.
	/// </summary>
	private async Task OnAddNewMultiLabelObject()
	{
		await OnAddNewObject();

		_isLabelHasMultiLabel = true;
		OnPropertyChanged(nameof(IsLabelHasMultiLabel));

		// The coaching bubble is only rebuilt while the new-object view is showing.
		if (FirstTimeCoachingManager.ShowFirstTimeElmLiteMultiLabelButtonsArea)
		{
			if (_bottomSlideViewContentPresenter?.Content is NewObjectView)
			{
				FirstTimeCoachingManager.HideFirstTimeElmLiteMultiLabelButtonsArea(MainLayout, _firstTimeBubbleScrims, false);
				FirstTimeCoachingManager.SetUpFirstTimeElmLiteMultiLabelButtonsArea(MainLayout, MultiLabelButton, _firstTimeBubbleScrims);
			}
		}
	}
}
