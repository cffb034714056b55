using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Enumeration;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties;
using CymeNia.Common;
using CymeNia.UDF;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.Maui.Platform;
using AppDefaults = BelneNor.Models.AppDefaults;

namespace BelneNor.Pages
{
    public partial class SafetyEditorPage
    {
        private void PositionTabletLabelSetupView()
        {
            var labelSetupView = MainLayout.Children.OfType<PartialViews.LabelSetupViews.LabelSetupViewBase>()
                .FirstOrDefault();
            if (labelSetupView is not null)
            {
                var width = labelSetupView.GetTabletViewWidth() + 80;
                AbsoluteLayout.SetLayoutFlags(labelSetupView, AbsoluteLayoutFlags.XProportional
                                                                  | AbsoluteLayoutFlags.HeightProportional);
                AbsoluteLayout.SetLayoutBounds(labelSetupView,
                    new Rect(0, BlueHeader.Bounds.Bottom, width, 1));
            }
        }

        private void OnDismissTabletLabelSetupView()
        {
            var labelSetupView = MainLayout.Children.OfType<PartialViews.LabelSetupViews.LabelSetupViewBase>()
                .FirstOrDefault();
            if (labelSetupView is not null)
            {
                MainLayout.Children.Remove(labelSetupView);
                FullPageDarkScrim.IsVisible = false;
            }
        }

        private void OnPartPicked(object sender, EventArgs eventArgs)
        {
            _safetyViewModel.UpdatePart(sender, eventArgs);
            OnPropertyChanged(nameof(PartInfo));
            EditorControl.EditorSurfaceInstance.ClearUndoHistory();
        }

        private async Task OnClose()
        {
            await ClosePopups();

            _continueFileSaveTimer = false;
            if (_safetyViewModel.FileSaveNeeded)
            {
                var result = await _saveFileHelper.GetSaveFileOnExitPreference();
                if (result is not null)
                {
                    switch (result)
                    {
                        case SaveSettingEnum.SaveSetting_Never:
                            await ExitSafetyEditorPage();
                            break;
                        case SaveSettingEnum.SaveSetting_Always:
                        {
                            var saveResult = await SaveLabel(true);
                            if (saveResult)
                                await ExitSafetyEditorPage();
                            else
                                ResumeFileSaveTimer();
                            break;
                        }
                        case SaveSettingEnum.SaveSetting_Ask:
                        {
                            var saveDialogResult = await _saveFileHelper.AskToSaveFile();
                            if (saveDialogResult is not null)
                                switch (saveDialogResult)
                                {
                                    case SaveFileHelper.AskToSaveFileResult.Discard:
                                        await ExitSafetyEditorPage();
                                        break;
                                    case SaveFileHelper.AskToSaveFileResult.Cancel:
                                        ResumeFileSaveTimer();
                                        break;
                                    case SaveFileHelper.AskToSaveFileResult.Save:
                                    {
                                        var saveDialogSaveResult = await SaveLabel(true);
                                        if (saveDialogSaveResult)
                                            await ExitSafetyEditorPage();
                                        else
                                            ResumeFileSaveTimer();
                                        break;
                                    }
                                }
                            else
                                ResumeFileSaveTimer();

                            break;
                        }
                    }
                }
                else
                {
                    ResumeFileSaveTimer();
                }
            }
            else
            {
                // Nothing has changed so no need to ask.
                await ExitSafetyEditorPage();
            }
        }

        private async Task ExitSafetyEditorPage()
        {
            // The auto-save timer ends at its next tick, even if another close that stayed on the
            // page resumed it.
            _continueFileSaveTimer = false;
            _editorPageShapeTappedMessageHelperCancellationTokenSource.Cancel();

            HandleMessageSubscriptions(false);
            EditorControl.HandleMessageSubscriptions(false);
            _safetyViewModel.HandleMessageSubscriptions(false);
            _safetyViewModel.Cleanup();

            PE.LabelEditor.Mobile.Shapes.TemplateTextShape.UseRichTextEntityColorForHintText = _oldUseRichTextEntityColorForHintText;
            PE.LabelEditor.Mobile.Shapes.TemplateImageShape.CopyImageEntityColor = _oldCopyImageEntityColor;

            LabelDesignFile.Instance.Reset();
            await Common.CustomNavigation.PopAsync(null, true);
            DI.Container.GetInstance<CymeNia.UDF.IImageCache<CymeNia.UDF.IBitmapImage>>().Clear();

            _printerStatusView.ViewModel.UnsubscribeFromEvents();
        }

        private async Task OnSaveLabelTapped()
        {
            await ClosePopups();

            var result = await SaveLabel(true);
            if (result && AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                    "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
            }
        }

        private async Task OnSaveAsLabelTapped()
        {
            await ClosePopups();

            var result = await _saveFileHelper.SaveFileAs(LabelDesignFile.Instance.FileName);
            if (result)
            {
                _safetyViewModel.FileSaveNeeded = false;
                OnPropertyChanged(nameof(FileName));
                if (AppSettings.ShowSaveConfirmationPopup)
                {
                    await SaveFileHelper.ShowSaveFileConfirmationPopup(
                        "SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                        "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
                }
            }
        }

        private async Task OnRenameLabelTapped()
        {
            await ClosePopups();

            var result = await _saveFileHelper.RenameFile(LabelDesignFile.Instance.FileName);
            if (result)
            {
                _safetyViewModel.FileSaveNeeded = false;
                OnPropertyChanged(nameof(FileName));
                Common.Analytics?.LogEvent("Files", "File Renamed", "Renamed_Editor", null);
                if (AppSettings.ShowSaveConfirmationPopup)
                {
                    await SaveFileHelper.ShowSaveFileConfirmationPopup(
                        "RenameFile_YourFileHasBeenRenamedTitle".Localize(),
                        "RenameFile_YourFileHasBeenRenamedMessage".Localize());
                }
            }
        }

        private async Task<bool> SaveLabel(bool promptForFilenameIfIsDefaultNewFilename)
        {
            var result = await _saveFileHelper.SaveFile(LabelDesignFile.Instance.FileName, promptForFilenameIfIsDefaultNewFilename);
            if (result)
            {
                _safetyViewModel.FileSaveNeeded = false;
                OnPropertyChanged(nameof(FileName));
            }

            return result;
        }

        private void HandleMessageSubscriptions(bool subscribe)
        {
            EditorControl.EditorSurfaceInstance.UndoHistoryChangedEvent -= OnUndoHistoryChanged;

            WeakReferenceMessenger.Default.Unregister<EditorControlTappedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ShapeTappedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SafetyCustomHeaderSelectedMessage>(this);

            if (subscribe)
            {

                EditorControl.EditorSurfaceInstance.UndoHistoryChangedEvent += OnUndoHistoryChanged;

                WeakReferenceMessenger.Default.Register<EditorControlTappedMessage>(this, async (recipient, message) =>
                {
                    await ClosePopups();
                });

                WeakReferenceMessenger.Default.Register<ShapeTappedMessage>(this, (recipient, message) =>
                {
                    _editorPageShapeTappedMessageHelper.AddMessage(message.Shape, message.Label);
                });

                WeakReferenceMessenger.Default.Register<SafetyCustomHeaderSelectedMessage>(this, async (recipient, message) =>
                {
                    if (message.IsNew)
                    {
                        await OnNewCustomHeaderTapped();
                    }
                    else
                    {
                        await OnExistingCustomHeaderTapped(message.CustomHeaderText);
                    }
                });
            }
        }

        private void OnUndoHistoryChanged(object sender, CymeNia.LabelEditor.CommandHistory.HistoryChangeArgs e)
        {
            ((Command)UndoCommand).ChangeCanExecute();
            ((Command)RedoCommand).ChangeCanExecute();
        }

        private async void OnShapeTapped(ShapeBase tappedShape, PE.LabelEditor.Mobile.Label sender)
        {
            if (tappedShape is null || sender is null) return;

            // Prevent multiple tap popups otherwise.
            if (Common.CustomNavigation.NavigationStack.LastOrDefault() is PrintOptionsPage)
                return;

            PE.LabelEditor.Mobile.Label.IsProcessingShapeTapped = true;
            try
            {
                _currentlySelectedEntity = tappedShape.LabelEntity;
                ShowBorderOnCurrentlySelectedEntity();
                await HideBottomDrawer();

                View previewAreaContent = null;
                View drawerContent = null;
                double drawerHeight = 0;
                var isHeaderVisible = !string.IsNullOrEmpty(tappedShape.LabelEntity.Name) && 
                                      (tappedShape.LabelEntity.Name.Equals(_safetyViewModel.GraphicHeaderID, StringComparison.OrdinalIgnoreCase) ||
                                      tappedShape.LabelEntity.Name.Equals(_safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase));

                if (tappedShape.IsVisible)
                {
                    if (tappedShape.IsDoubleTapped ||
                        tappedShape.LabelEntity.HasIsAppDefaultTextKey() ||
                        IsEmptyText(tappedShape.LabelEntity) ||
                        tappedShape is TemplateImageShape ||
                        isHeaderVisible)
                    {
                        if (tappedShape is TemplateImageShape || isHeaderVisible)
                        {
                            if (isHeaderVisible)
                            {
                                drawerHeight = 250;
                                drawerContent = new PartialViews.SafetyHeaderView(EditorControl, _safetyViewModel);
                            }
                            else
                            {
                                drawerHeight = CalculateBottomDrawerHeight(tappedShape.LabelEntity);
                                PreviewAreaDarkScrim.IsVisible = true;
                                var svgContentView = new PartialViews.NewSvgView(null,
                                    false,
                                    AppConstants.SafetySVGMetadataFileResourceName);
                                svgContentView.SafetySvgSelectedEvent += TemplateSVG_Selected;

                                drawerContent = svgContentView;
                            }
                        }
                        else if (tappedShape is not ImageShape)
                        {
                            drawerHeight = CalculateBottomDrawerHeight(tappedShape.LabelEntity);
                            previewAreaContent = CreatePreviewAreaContent(tappedShape.LabelEntity, InputDataType.Text);
                            drawerContent = CreateBottomDrawerContent(true, tappedShape.LabelEntity);
                        }
                    }
                    else
                    {
                        drawerHeight = CalculateBottomDrawerHeight(tappedShape.LabelEntity);
                        drawerContent = CreateBottomDrawerContent(false, tappedShape.LabelEntity);
                    }
                }

                DisplayPreviewAreaContent(previewAreaContent);
                await DisplayBottomDrawerContent(drawerContent, drawerHeight);

                PE.LabelEditor.Mobile.Label.IsProcessingShapeTapped = false;
            }
            catch (Exception e)
            {
#if DEBUG
                Debugger.Break();
#endif
                CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), e, "Shape tapped exception");
            }
            finally
            {
                PE.LabelEditor.Mobile.Label.IsProcessingShapeTapped = false;
                _editorPageShapeTappedMessageHelper.MessageProcessed();
            }
        }

        private void ShowBorderOnCurrentlySelectedEntity()
        {
            RemoveBorderOnAllEntities();
            if (_currentlySelectedEntity is null)
                return;
            _currentlySelectedEntity.DrawBorder = true;
            _currentlySelectedEntity.BorderColor = EditorControl.EditorSurfaceInstance.HandleColor.ToCymeNiaColor();

            var groupEntity = _currentlySelectedEntity as CymeNia.UDF.GroupEntity;

            if (groupEntity is not null && groupEntity.EntityList.Any())
            {
                groupEntity.EntityList[0].BorderColor = EditorControl.EditorSurfaceInstance.HandleColor.ToCymeNiaColor();
            }
            
            var shape = EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.GetShapeFromEntity(_currentlySelectedEntity);
            if (shape is null)
                return;
            shape.Draw(false);
        }

        private void RemoveBorderOnAllEntities()
        {
            foreach (var entity in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities)
            {
                entity.DrawBorder = false;
                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel
                    .GetShapeFromEntity(entity)?.Draw(false);
            }
        }

        private async Task OnNewCustomHeaderTapped()
        {
            await HideBottomDrawer();

            _currentlySelectedEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities
                .FirstOrDefault(e => string.Equals(e.Name, _safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase));

            ShowBorderOnCurrentlySelectedEntity();
            var drawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity);
            var previewAreaContent = CreatePreviewAreaContent(_currentlySelectedEntity, InputDataType.Text);
            var drawerContent = CreateBottomDrawerContent(true, _currentlySelectedEntity);

            DisplayPreviewAreaContent(previewAreaContent);
            await DisplayBottomDrawerContent(drawerContent, drawerHeight);
        }

        private async Task OnExistingCustomHeaderTapped(string customHeaderText)
        {
            await HideBottomDrawer();

            _currentlySelectedEntity = LabelDesignFile.Instance.UdfDesign.FirstSide.LabelEntities
                .FirstOrDefault(e => string.Equals(e.Name, _safetyViewModel.CustomHeaderID, StringComparison.OrdinalIgnoreCase));
            
            ShowBorderOnCurrentlySelectedEntity();
            var drawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity);
            var drawerContent = CreateBottomDrawerContent(false, _currentlySelectedEntity);
            
            await DisplayBottomDrawerContent(drawerContent, drawerHeight);

            WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
        }

        private async Task ClosePopups()
        {
            RemovePopupMenu();
            PreviewAreaDarkScrim.IsVisible = false;
            FullPageDarkScrim.IsVisible = false;
            await HideAllSlideViews();
        }

        internal async Task HideAllSlideViews(bool hideTopBar = true, bool showPrinterWidget = true)
        {
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
            RemoveBorderOnAllEntities();

            if (IsAnimatingDrawer) return;
            IsAnimatingDrawer = true;

            await HideBottomDrawer();
            HidePreviewArea();

            IsAnimatingDrawer = false;
        }

        private void HidePreviewArea()
        {
            PreviewAreaDarkScrim.IsVisible = false;
            if (_previewAreaContentPresenter is not null)
            {
                _previewAreaContentPresenter.IsVisible = false;

                if (_previewAreaContentPresenter.Content is PartialViews.TextInputPreviewAreaView textInputPreviewAreaView)
                {
                    textInputPreviewAreaView.UnFocusToInput();
                    textInputPreviewAreaView.NewLineEnteredEventHandler -= OnNewLineEntered;
                    textInputPreviewAreaView.BackspaceTappedOnEmptyEvent -= OnTextBoxDeleted;
                }

                (_previewAreaContentPresenter.Content as PartialViews.InputPreviewAreaBase)
                    ?.Cleanup(true);

                _previewAreaContentPresenter.Content = null;
                if (_previewAreaContentPresenter is not null &&
                    MainLayout.Children.Contains(_previewAreaContentPresenter))
                    MainLayout.Children.Remove(_previewAreaContentPresenter);

                _isEditingText = false;
                ((Command)UndoCommand).ChangeCanExecute();
                ((Command)RedoCommand).ChangeCanExecute();
            }
        }

        private async Task HideBottomDrawer()
        {
            //A bit of a hack for Tablet
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                var contentView = MainLayout.Children.OfType<Frame>()
                    .FirstOrDefault((f) => f.StyleId == _bottomSlideViewStyleId);
                if (contentView is not null)
                {
                    MainLayout.Children.Remove(contentView);
                }
            }

            if (_bottomSlideViewContentPresenter is not null)
            {
                var mainLayoutHeight = MainLayout.Height + MainLayout.Y;
                IsAnimatingDrawer = true;
                if (_bottomSlideViewContentPresenter is { } contentView)
                {
                    await contentView.TranslateTo(0, mainLayoutHeight, 100, Easing.CubicOut);
                }

                IsAnimatingDrawer = false;

                if (_bottomSlideViewContentPresenter?.Content is not null)
                {
                    if (_bottomSlideViewContentPresenter?.Content is PartialViews.TabbedPropertyView
                        compositeText)
                    {
                        var opticalCodeView = compositeText.ChildViews.OfType<PartialViews.OpticalCodeTabPropertyView>()
                            .FirstOrDefault();
                        opticalCodeView?.Cleanup();

                        var textView = compositeText.ChildViews.OfType<PartialViews.TextTabPropertyView>()
                            .FirstOrDefault();
                        if (textView is not null)
                        {
                            textView.TextBoxesChangedEventHandler -= OnTextBoxesChangedInDrawer;
                        }
                    }
                }

                if (_bottomSlideViewContentPresenter is not null &&
                    MainLayout.Children.Contains(_bottomSlideViewContentPresenter))
                    MainLayout.Children.Remove(_bottomSlideViewContentPresenter);
            }
        }

        private View CreatePreviewAreaContent(CymeNia.UDF.EntityBase entity, InputDataType? inputDataType)
        {
            if (!inputDataType.HasValue || entity is null)
                return null;

            EditorControl.EditorSurfaceInstance.BeginChange(this);
            SaveTextValuesForUndo();

            var textInputPreviewAreaView = new PartialViews.TextInputPreviewAreaView(entity,
                EditorControl.EditorSurfaceInstance, ShowInputTypesCommand, true);

            textInputPreviewAreaView.NewLineEnteredEventHandler += async (s, e) =>
            {
                await DeviceHelper.RunOnMainThreadAsync(() => OnNewLineEntered(s, e));
            };

            textInputPreviewAreaView.BackspaceTappedOnEmptyEvent += async (s, e) =>
            {
                await DeviceHelper.RunOnMainThreadAsync(() => OnTextBoxDeleted(s, e));
            };

            return textInputPreviewAreaView;
        }

        private void SaveTextValuesForUndo()
        {
            _firstLineText = _safetyViewModel.FirstLineText != null 
                ? _safetyViewModel.FirstLineText.Clone() 
                : new CymeNia.UDF.RichTextDocument();

            _secondLineText = _safetyViewModel.SecondLineText != null 
                ? _safetyViewModel.SecondLineText.Clone() 
                : new CymeNia.UDF.RichTextDocument();

            _thirdLineText = _safetyViewModel.ThirdLineText != null 
                ? _safetyViewModel.ThirdLineText.Clone() 
                : new CymeNia.UDF.RichTextDocument();
        }

        private View CreateBottomDrawerContent(bool doubleTap, CymeNia.UDF.EntityBase entity)
        {
            if (entity is null) 
                return null;

            var bindableEntity = entity as CymeNia.UDF.IDataBoundEntity;

            if (doubleTap && bindableEntity is not null)
            {
                return null;
            }

            if ((!doubleTap && bindableEntity is not null) && entity is not CymeNia.UDF.ImageEntity)
            {
                Func<View, View> replaceHomeContent = (e) =>
                {
                    var oldHomeContent = _bottomSlideViewContentPresenter.Content;
                    _bottomSlideViewContentPresenter.Content = e;
                    return oldHomeContent;
                };
                var result = PartialViews.PropertyViewFactory.CreatePropertyView(entity,
                    EditorControl.EditorSurfaceInstance, true,
                    AppDefaults.AppType.Safety, replaceHomeContent, InputDataType.Text);

                if (result is not null)
                {
                    if (result is PartialViews.TabbedPropertyView compositeText)
                    {
                        var textView = compositeText.ChildViews.OfType<PartialViews.TextTabPropertyView>()
                            .FirstOrDefault();
                        if (textView is not null)
                        {
                            textView.TextBoxes = _safetyViewModel.NumberOfTextBoxes;
                            textView.TextBoxesChangedEventHandler += OnTextBoxesChangedInDrawer;
                        }
                    }
                }

                return result;
            }

            return null;
        }
    }
}
