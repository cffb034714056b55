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
	/// Create New Label for Wrap parts
	/// </summary>
	/// <param name="labelSetupView"></param>
	private async Task ProcessLabelSetupCableWrapModelSelection(WrapSetupView labelSetupView, DefaultSettingsCableWrapModel wrapModel)
	{
		LabelPartInfo partInfo = LabelDesignFile.Instance.PartInfo;

		// flag for checking if part chosen from main setup dialog has changed
		bool definitelySaveSettings = false;

		// make sure we bind whatever was loaded from supply to the UI
		_yNumberFromLoadedSupplyChanged = labelSetupView.Model.YNumber;

		if (partInfo is not null && CurrentSettingsModel is not null)
		{
			// The result of this first call is not used. Only the comparison with wrapModel below
			// decides the path.
			CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(labelSetupView.Model);
			var currentWrapModel = (DefaultSettingsCableWrapModel)CurrentSettingsModel;

			//then compare with the new model
			var modelChangeType = CurrentSettingsModel.BreakingChangesMadeInLabelSetupPage(wrapModel);
			// A breaking change rebuilds the label. It returns before the per-setting updates
			// below, so those run only for non-breaking changes.
			if (modelChangeType == ModelChangeType.Breaking)
			{
				// Check the Label to see if it has any entities that can have text not just labels, 
				// only show prompt if there is text on the label.
				var nonContainerEntities = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities()
					.Where(r => r is RichTextEntity)
						.Select(r => r as RichTextEntity)
							.Where(r => r.Value.Text != string.Empty);
				// Only labels with non-empty rich text get a prompt. A label without text is
				// replaced at once.
				if (nonContainerEntities.Any())
				{
					if (wrapModel.WrapType != currentWrapModel.WrapType)
					{
						await ShowCreateNewLabelPopUp(ExtensionMethods.StringExtensions.Localize("CreateNewLabel_Title"), ExtensionMethods.StringExtensions.Localize("HomePage_CreateNewWrapLabelMessage"), wrapModel, allowNonLabelSetupEdits: true);
					}
					else
					{
						//Should be same wrap type so ask to replace label
						await ShowCreateNewLabelPopUp(ExtensionMethods.StringExtensions.Localize("CreateNewLabel_Title"), ExtensionMethods.StringExtensions.Localize("CreateNewLabel_Message"), wrapModel, allowNonLabelSetupEdits: true);
					}
					// The popup takes over the rest of the flow, so no settings are saved here.
					return;
				}
				else
				{
					//if there is nothing on the label
					CurrentSettingsModel = labelSetupView.Model;
					//create a new label
					await CreateNewLabel(CurrentSettingsModel, isAutoFit: true); 
				}

				// No prompt popup 
                RibbonFooter?.Refresh();
                // Only the breaking path with no text on the label reaches this point, and it
                // saves the setup model before the popup is dismissed.
                AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);
				//dismiss label setup
                await DismissLabelSetup();
				// Set after dismissal so the new label is fitted to the view.
				EditorControl.EditorSurfaceInstance.CanZoomToFit = true;
				return;
            }

			bool shouldAutoFit = false;
			
			// Supply change: the tape colour for the new Y number becomes the label background,
			// but only when the parts database has one.
			if (CurrentSettingsModel.YNumber != labelSetupView.Model.YNumber)
			{
				Debug.WriteLine($"ProcessLabelSetupCableWrapModelSelection, CurrentSettingsModel.YNumber = {labelSetupView.Model.YNumber}");
				definitelySaveSettings = true;

				CurrentSettingsModel.YNumber = labelSetupView.Model.YNumber;

				LabelDesignFile.Instance.PartInfo.DefaultYNumber = CurrentSettingsModel.YNumber;
				CymeNia.LabelPartsDB.TapeColor wrapColor = Common.GetPartsDb().GetTapeColorByYNumber(CurrentSettingsModel.YNumber);

				System.Drawing.Color? colorNullable = wrapColor?.Color;
				if(colorNullable is not null) LabelDesignFile.Instance.UdfDesign.FirstSide.BackColor = wrapColor.Color;

				EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign,
					LabelDesignFile.Instance.PartInfo);
			}

			// Ribbon colour is applied to the defaults for new objects, to every existing object,
			// and is stored as the last ribbon used for the selected printer.
			if (CurrentSettingsModel.RibbonColor != labelSetupView.Model.RibbonColor)
			{
				Debug.WriteLine($"ProcessLabelSetupCableWrapModelSelection, CurrentSettingsModel.LabelColor = {labelSetupView.Model.RibbonColor}");
				definitelySaveSettings = true;

				CurrentSettingsModel.RibbonColor = labelSetupView.Model.RibbonColor;

				LabelDesignFile.Instance.SelectedRibbonColor = CurrentSettingsModel.RibbonColor;
				EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.ForeColor =
					CurrentSettingsModel.RibbonColor;
				EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.BackColor =
					CurrentSettingsModel.RibbonColor;

				EditorSurface.ChangeAllObjectsToColor(EditorControlInstance.EditorSurfaceInstance.LabelDesign, CurrentSettingsModel.RibbonColor);
				EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
				LastUsedRibbonPerPrinterAppSettingsManager.SetLastUsedRibbonColorForPrinter(CurrentSettingsModel.RibbonColor.ToMauiColor(),
					AppSettings.SelectedPrinterInformation?.Name);
			}

			// we want to fit to content when:
			// - LabelLength has changed
			// - LabelLength is different from what fit to content yields (user sees and likes a printer message with fit to content )
			// - switching from continuous to Die-cut labels.
			if (CurrentSettingsModel.LabelLength != wrapModel.LabelLength || 
				CurrentSettingsModel.FitToContent != wrapModel.FitToContent)
			{
				_fileSaveNeeded = true;

				Debug.WriteLine($"ProcessLabelSetupCableWrapModelSelection, new labelLength = {labelSetupView.Model.LabelLength}");
				definitelySaveSettings = true;
				
				// shouldAutoFit is set only when fit-to-content turns off, so the out-of-zone
				// check below fits the content to the new fixed length.
				if (CurrentSettingsModel.FitToContent != wrapModel.FitToContent)
				{
					CurrentSettingsModel.FitToContent = wrapModel.FitToContent;
					
					if (CurrentSettingsModel.FitToContent)
					{
						CurrentSettingsModel.LabelLength = wrapModel.LabelLength;

						EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize =
							CurrentSettingsModel.FitToContent;
						EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();

						//give the label UDF size override
						if (!EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents
								.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber)
								.OverrideLabelLength.HasValue)
						{
							// An override length is set only when the label has none, so one
							// already set by the user is kept. Page length is scaled by 10000 to
							// the integer unit the design uses.
							EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.Region.LabelContents
								.Find(EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelNumber)
								.OverrideLabelLength = (int)(LabelDesignFile.Instance.PartInfo.LabelPageLength * 10000);
						}

						EditorControlInstance.EditorSurfaceInstance.UpdateLineModeLabelForPartChange(
							LabelDesignFile.Instance.UdfDesign, partInfo);
						// Fit-to-content just turned on: the fitted length is in ten-thousandths,
						// so 2.5 becomes 25000.
						EditorControlInstance.EditorSurfaceInstance.ResetPartToAutoSizeLength((int)(wrapModel.LabelLength * 10000));
					}
					else
					{
						shouldAutoFit = true;
					}
				}
				
				if (!CurrentSettingsModel.FitToContent)
				{

					CurrentSettingsModel.LabelLength = wrapModel.LabelLength;
					AppSettings.SavedContinuousLabelLength = wrapModel.LabelLength;

					EditorControlInstance.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;

					// Fixed length replaces any fit-to-content override on every label, or the old
					// override would keep ruling the size.
					foreach (var content in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
					{
						content.OverrideLabelLength = null;
					}

					if(partInfo.IsContinuous)
					{
                        // The unprintable top margin is taken once when no trailer is printed, or
                        // in wire-marker mode with Normal orientation, and twice otherwise.
                        int direction = (AppSettings.DontPrintTrailerKey || (CurrentSettingsModel.IsWiremarkMode && partInfo.OutputOrientation == LabelOutputOrientation.Landscape)) ? 1 : 2;

                        // Height is the label length in ten-thousandths less that margin. For
                        // example 20000 - 1000 * 2 = 18000.
                        partInfo.Height = CurrentSettingsModel.LabelLength.PartDimensionInTenThousandths() - (partInfo.UnPrintableTop * direction);

						// Every zone is given the part height so that no zone stays at the old
						// length.
						foreach (var zone in partInfo.Zones)
						{
							zone.Height = partInfo.Height;
						}
					}


					//carry over
					LabelDesignFile.Instance.PartInfo = partInfo;

					EditorControlInstance.UpdateLabel(LabelDesignFile.Instance.UdfDesign,
						LabelDesignFile.Instance.PartInfo);

					if (EditorControlInstance.EditorSurfaceInstance.Frame.HasValue)
					{
						EditorControlInstance.EditorSurfaceInstance.UpdateFrame(true);
					}
				}
			}

			// The orientation is stored on the part info before the redraw, so that UpdateLabel
			// uses it.
			if (CurrentSettingsModel.Orientation != labelSetupView.Model.Orientation)
			{
				Debug.WriteLine($"ProcessLabelSetupCableWrapModelSelection, new Orientation = {labelSetupView.Model.Orientation}");
				definitelySaveSettings = true;

				CurrentSettingsModel.Orientation = labelSetupView.Model.Orientation;

				// Save the orientation with the part info
				partInfo.OutputOrientation = CurrentSettingsModel.Orientation;
				LabelDesignFile.Instance.PartInfo = partInfo;

				OnOrientationChanged();

				EditorControlInstance.UpdateLabel(
					LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
			}

			
			if (CurrentSettingsModel.IsWiremarkMode != labelSetupView.Model.IsWiremarkMode)
			{
				Debug.WriteLine($"ProcessLabelSetupCableWrapModelSelection, new IsWiremarkMode = {labelSetupView.Model.IsWiremarkMode}");
				definitelySaveSettings = true;

				CurrentSettingsModel.IsWiremarkMode = labelSetupView.Model.IsWiremarkMode;

				// Zone containers are gathered from every region, not only the first side, so that
				// wire-marker mode toggles on all of them.
				var entitiesList = LabelDesignFile.Instance.UdfDesign.Regions.SelectMany(r => r.LabelEntities.OfType<ZoneContainerEntity>()).ToList();
				EditorControlInstance.EditorSurfaceInstance.ToggleWireMarkMode(entitiesList);
				EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.RefreshLabelShapes();
				
				EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
			}

			// The header part info is rewritten only when something changed, which enables the
			// header printer options.
			if (definitelySaveSettings)
			{
				// this enables the header printer options
				LabelDesignFile.Instance.HeaderData["PartInfo"] = partInfo.GetBasicDataXmlString();
				WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage());

				OnPropertyChanged(nameof(LabelDimensions));
			}

			// wrapModel replaces the current model only after every comparison above has used the
			// old values.
			CurrentSettingsModel = wrapModel;
			AppSettings.SaveAppDefaultSettings(CurrentSettingsModel);

			//this redraws the label
			CheckLabelsForOutOfZoneErrors(fitToContent: shouldAutoFit);

			await DismissLabelSetup();

			// With a selection, the text input loses focus and gets it back after 500 ms.
			// Otherwise the page goes back to edit mode.
			if (EditorControlInstance.EditorSurfaceInstance.SelectionPropertiesInstance.GetSelectedEntities().Any())
			{
				if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView inputview)
				{
					inputview.UnFocusToInput();
					await Task.Delay(500);
					inputview.SetFocusToInput();
				}
			}
			else
			{
				ShowEditMode();
			}
		}
	}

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

				// Vertical centring is skipped after a one-pixel nudge, or it would undo the
				// user's small move.
				if (!hasObjectMovedOnePixel)
				{
					VerticallyCenterSelectedTextObjectIfApplicable(changedLabelNum);
				}

				EditorControlInstance?.EditorSurfaceInstance?.ResizeContinuousFitToContentLabelContents(null);
			}

			// This cast throws when the editor surface is null. The outer catch then logs it.
			int labelCount = (int)(EditorControlInstance?.EditorSurfaceInstance?.ActiveRegion.LabelContents.Count);

			// With -1, or when the selected label no longer exists, the whole strip is refreshed.
			// Otherwise only the changed label is refreshed, using its 1-based number.
			if (changedLabelNum == -1 || labelCount < RibbonFooter?.PagesControl.CurrentSelectedLabelNumber)
			{
				if (labelCount < 1)
				{
					labelCount = 1;
				}

				// The selection fell off the end, for example label 3 of 2, so the strip scrolls
				// to the start and label 1 is selected.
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
				RibbonFooter?.Refresh(changedLabelNum + 1);
			}

			// Any saved ribbon update number is cleared on every design change.
			_savedRibbonUpdateNumber = null;

			// Templates, read-only designs and the "never save" setting do not mark the file as
			// needing a save.
			if (!IsReadOnly && !LabelDesignFile.Instance.IsTemplate && AppSettings.LabelSaveSetting != SaveSettingEnum.SaveSetting_Never)
			{
				_userModifiedLabel = true;
				_fileSaveNeeded = true;
			}

			_printerStatusView.UpdatePrintOptionsBasedOnDesignChange();

			await DeviceHelper.RunOnMainThreadAsync(() =>
			{
				try
				{
					// A failed shape refresh on the main thread is ignored, so it cannot stop the
					// checks below.
					EditorControlInstance?.EditorSurfaceInstance?.CurrentSelectedLabel?.RefreshLabelShapes();
				}
				catch
				{
				}
			});

			// Zoom-to-fit is done only when all labels may have changed.
			if (changedLabelNum == -1)
			{
				OnZoomToFit();
			}

			// Out-of-zone errors are checked only when there are no validation errors.
			if (!IsReadOnly && !CheckLabelsForValidationErrors(changedLabelNum, false, null))
			{
				CheckLabelsForOutOfZoneErrors(changedLabelNum, !LabelDesignFile.Instance.IsTemplate);
			}

			OnPropertyChanged(nameof(LabelDimensions));
		}
		catch (Exception ex)
		{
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

		// The multi-label coaching bubble is moved to the multi-label button only while the
		// new-object panel is showing.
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
