/*
 * Shows and removes the editor page's popup menu, connects messenger messages and the undo-history
 * event to page handlers, and places rulers and shape guide lines over the label being edited.
 * ShowPopupMenu fills a view model from the page's flags and commands, then picks phone or tablet
 * content and layout. Every message type registered in RegisterMessages is unregistered in
 * UnregisterMessages, so the two stay paired. A ShapeLocationUpdatedMessage leads to
 * OnShapeLocationUpdated, which calls DrawRulers and DrawShapeGuides. Both walk from an element up
 * the visual tree to MainLayout, adding up positions and correcting for scaled ancestors.
 */
using AsyncAwaitBestPractices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CymeNia.Logging;
using CymeNia.LabelEditor.CommandHistory;
using PE.LabelEditor.Mobile.Messages;
using CymeNia.Printing;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using CymeNia.UDF;
using BelneNor.Messages;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using BelneNor.Templates;
using BelneNor.PartialViews;
using System.Linq;
using System.Threading.Tasks;
using Mindscape.Raygun4Net;
using DateTime = System.DateTime;
using static PE.LabelEditor.Mobile.Label;
using System.Collections.Concurrent;
using System.Reflection.PortableExecutable;

namespace BelneNor.Pages
{
    public partial class EditorPage : BaseContentPage
    {
        #region Popup Menu / Hamburger Methods

        /// <summary>
        /// Builds the popup menu and displays it to the user.
        /// </summary>
        private async Task ShowPopupMenu()
        {
            // Shape selection is cleared before anything else, so no shape stays selected behind
            // the menu.
            EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

            // The slide views are awaited until hidden before the scrim and menu appear, so the
            // two never show together.
            await HideAllSlideViews();
            OnZoomToFit(); //make sure we're not zoomed in or out before displaying the popup menu

            //Need to show a dark overlay to obscure the rest of the page
            FullPageDarkScrim.IsVisible = true;

            //Set the current popup menu's data view model:
            EditorPagePopupMenuViewModel viewModel = new EditorPagePopupMenuViewModel()
            {
                FileName = FileName,
                CanSetupLabel = CanSetupLabel,
                CanSaveLabel = CanSaveLabelAs,
                CanShareLabel = CanShareLabel,
                CanShowThumbnailsOption = CanShowThumbnailsOption,
                CanHideThumbnailsOption = CanHideThumbnailsOption,

                SaveFileCommand = SaveFileCommand,
                OpenFileCommand = OpenFileCommand,
                SaveFileAsCommand = SaveFileAsCommand,
                LabelSetupCommand = LabelSetupCommand,

                ShowRibbonFooterCommand = ShowRibbonFooterCommand,
                HideRibbonFooterCommand = HideRibbonFooterCommand,

                ShareLabelCommand = ShareLabelCommand,

                RenameFileCommand = RenameCommand
            };

            //Show the popup menu and set its content based on the user's device (phone or tablet)
            PopupMenu.IsVisible = true;
            // The phone and tablet branches give the same view model different content types and
            // different layout rules.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone) //PHONE
            {
                PopupMenu.Content = new EditorPagePopupMenuPhone(viewModel);
                // With PositionProportional, (.95, .03) places the menu near the top-right corner
                // in proportional units. The width is a fixed 200, and AutoSize lets the height
                // follow the content.
                AbsoluteLayout.SetLayoutBounds(PopupMenu, new Microsoft.Maui.Graphics.Rect(.95, .03, 200, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(PopupMenu, AbsoluteLayoutFlags.PositionProportional);
            }
            else //TABLET
            {
                PopupMenu.Content = new EditorPagePopupMenuTablet(viewModel);
                // X and height are proportional while Y and width are absolute: x = 1 pins the
                // menu to the right edge, height 1 fills the layout, and Y comes from
                // DistanceOfExpandedControlFromRightEdge.
                AbsoluteLayout.SetLayoutFlags(PopupMenu, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);
                // The width is a third of the page in landscape and half in portrait. For example,
                // Width 1200 and Height 800 give 396; Width 800 and Height 1200 give 400.
                AbsoluteLayout.SetLayoutBounds(PopupMenu, Width > Height ?
                    new Microsoft.Maui.Graphics.Rect(1, DistanceOfExpandedControlFromRightEdge, Width * 0.33, 1) :
                    new Microsoft.Maui.Graphics.Rect(1, DistanceOfExpandedControlFromRightEdge, Width * 0.5, 1));

                if (IsELMLite)
                {
                    // In ELM Lite the menu is raised to the top of MainLayout's child order, so it
                    // draws above its siblings.
                    MainLayout.RaiseChild(PopupMenu);
                }
            }
        }

        /// <summary>
        /// Shows the hamburger menu.
        /// </summary>
        private async Task ShowHamburgerMenu()
        {
            ((FlyoutPage)Microsoft.Maui.Controls.Application.Current.MainPage).IsPresented = true; //show the hamburger
        }

        /// <summary>
        /// Removes the popup menu from the screen.
        /// </summary>
        private void RemovePopupMenu()
        {
            // Null content means no menu is showing, so extra calls return without changing
            // visibility.
            if (PopupMenu.Content == null)
            {
                return;
            }

            PopupMenu.IsVisible = false;
            PopupMenu.Content = null;
        }

        #endregion

        #region Message Registrations

        /// <summary>
        /// The messenger throws if the same recipient registers twice for one message type, and the
        /// += below would add a second handler. Call this only once between UnregisterMessages
        /// calls.
        /// </summary>
        private void RegisterMessages()
        {
            // Only ELM Lite subscribes to language changes, and UnregisterMessages does not remove
            // this handler.
            if (IsELMLite)
            {
                Translator.LanguageChangedEvent += OnCultureChanged;
            }

            //editor surface
            WeakReferenceMessenger.Default.Register<EditorControlTappedMessage>(this, async (recipient, message) =>
            {
                // A tap on the editor surface closes any open popups.
                await ClosePopups();
            });
            WeakReferenceMessenger.Default.Register<EditorDesignChangedMessage>(this, async (recipient, message) =>
            {
                await OnDesignChanged(message.Value);
            });

            //labels
            WeakReferenceMessenger.Default.Register<LabelTappedMessage>(this, (recipient, message) =>
            {
                // The tapped label and the touch gesture argument are passed straight to
                // OnLabelTapped.
                OnLabelTapped(message.Label, message.TouchGestureArg);
            });
            WeakReferenceMessenger.Default.Register<ShapeTappedMessage>(this, (recipient, message) =>
            {
                //add the message since tapping on properties and the spinner is used to determine the side of the labels of what to draw.
                _editorPageShapeTappedMessageHelper.AddMessage(message.Shape, message.Label);
            });
            // When the shape in this message is null, the handler hides the rulers and guides.
            WeakReferenceMessenger.Default.Register<ShapeLocationUpdatedMessage>(this, (recipient, message) =>
            {
                OnShapeLocationUpdated(message.Label, message.Shape);
            });

            //printer & label properties (bottom)
            WeakReferenceMessenger.Default.Register<SequenceCsvDateTimeAppliedMessage>(this, async (recipient, message) =>
            {
                // The entity that was applied becomes the page's selected entity inside
                // OnCsvSequenceDateTimeApplied.
                await OnCsvSequenceDateTimeApplied(message.Value);
            });


            //entity resizing events
            WeakReferenceMessenger.Default.Register<ShapeResizingMessage>(this, async (recipient, message) =>
            {
                // The message value is a flag: true shows the resizing spinner and false hides it.
                if (message.Value)
                {
                    await ShowSpinner("Spinner_Resizing");
                }
                else
                {
                    await HideSpinner();
                }
            });

            WeakReferenceMessenger.Default.Register<FailedToDisplayLabelMessage>(this, async (recipient, message) =>
            {
                // The snackbar is not awaited; any exception it raises is only logged.
                Common.CustomNavigation.ShowSnackbarMessage("DisplayLabelFailedErrorMessage".Localize()).SafeFireAndForget(ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Failed to show snackbar.");
                });
            });

            //output menu
            WeakReferenceMessenger.Default.Register<ResultScannedMessage>(this, async (recipient, message) =>
            {
                // The scanned result is handed to OnReturnFromScanner.
                OnReturnFromScanner(message.Value);
            });


            //expanded dialog messages
            WeakReferenceMessenger.Default.Register<InputCancelledMessage>(this, async (recipient, message) =>
            {
                // Cancelling input clears the preview area.
                await OnClearPreviewArea();
            });
            // This message and ResizeTextInputPreviewMessage both lead to the same preview-height
            // recalculation.
            WeakReferenceMessenger.Default.Register<ResizeDateTimePreviewMessage>(this, (recipient, message) =>
            {
                OnResizePreviewHeight();
            });
            WeakReferenceMessenger.Default.Register<NeedMoreDrawerHeightMessage>(this, (recipient, message) =>
            {
                // The value is the extra height in layout units that the bottom drawer must grow
                // by.
                OnIncreaseDrawerHeight(message.Value);
            });
            WeakReferenceMessenger.Default.Register<ShowOnEveryLabelToggledMessage>(this, (recipient, message) =>
            {
                OnShowOnEveryLabelToggled(message.Value);
            });
            WeakReferenceMessenger.Default.Register<SpreadsheetDataLoadedMessage>(this, async (recipient, message) =>
            {
                await OnSpreadsheetDataLoaded(message.Value);
            });
            WeakReferenceMessenger.Default.Register<ResizeTextInputPreviewMessage>(this, (recipient, message) =>
            {
                OnResizePreviewHeight();
            });

            // Any change to the input text hides the floating bar.
            WeakReferenceMessenger.Default.Register<InputTextChangedMessage>(this, (recipient, message) =>
            {
                HideFloatingBar();
            });

            // This event is subscribed without the messenger, so it needs the matching -= in
            // UnregisterMessages.
            EditorControl.EditorSurfaceInstance.UndoHistoryChangedEvent += OnUndoHistoryChanged;
        }

        /// <summary>
        /// iOS requires explicit de-registration of messages.
        /// </summary>
        private void UnregisterMessages()
        {
            //editor surface
            WeakReferenceMessenger.Default.Unregister<EditorControlTappedMessage>(this);
            // Each Unregister removes every handler of that message type for this page.
            WeakReferenceMessenger.Default.Unregister<EditorDesignChangedMessage>(this);

            //labels
            WeakReferenceMessenger.Default.Unregister<LabelTappedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ShapeTappedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ShapeLocationUpdatedMessage>(this);

            //bottom drawer
            WeakReferenceMessenger.Default.Unregister<SequenceCsvDateTimeAppliedMessage>(this);

            //text resizing
            WeakReferenceMessenger.Default.Unregister<ShapeResizingMessage>(this);

            // Unregistering only by type, not by handler, is enough because each type is
            // registered once.
            WeakReferenceMessenger.Default.Unregister<FailedToDisplayLabelMessage>(this);

            //printer connection scan results
            WeakReferenceMessenger.Default.Unregister<ResultScannedMessage>(this);

            //expanded dialog messages
            WeakReferenceMessenger.Default.Unregister<InputCancelledMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ResizeDateTimePreviewMessage>(this);
            WeakReferenceMessenger.Default.Unregister<NeedMoreDrawerHeightMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ShowOnEveryLabelToggledMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SpreadsheetDataLoadedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ResizeTextInputPreviewMessage>(this);
            WeakReferenceMessenger.Default.Unregister<InputTextChangedMessage>(this);

            // This removes the undo-history handler added at the end of RegisterMessages.
            EditorControl.EditorSurfaceInstance.UndoHistoryChangedEvent -= OnUndoHistoryChanged;
        }

        #endregion

        /// <summary>
        /// Raising PropertyChanged for LabelDimensions makes bindings read it again in the new
        /// unit.
        /// </summary>
        private void OnUnitOfMeasurementChanged()
        {
            OnPropertyChanged(nameof(LabelDimensions));
        }

        /// <summary>
        /// Updates the font settings when the printer or label changes
        /// </summary>
        private void OnFontChanged()
        {
            // The saved font name and size are written into the surface's default properties,
            // which are fetched again for each assignment.
            EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().FontProperties.FontFamily = AppSettings.SavedFontName;
            EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().FontProperties.FontSize = Convert.ToDouble(AppSettings.SavedFontSize);
        }

        /// <summary>
        /// The drawer grows by the requested amount and stays pinned to the bottom of the layout.
        /// </summary>
        private void OnIncreaseDrawerHeight(double extraHeightNeeded)
        {
            // Nothing happens while no bottom drawer presenter exists.
            if (_bottomSlideViewContentPresenter == null)
            {
                return;
            }

            //get the current height of the drawer and the amount of size it needs to increase by, then set the new size. 
            AbsoluteLayout.SetLayoutFlags(_bottomSlideViewContentPresenter, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);
            // x = 0, y = 1 and width = 1 are proportional and pin the drawer full-width to the
            // bottom; the height is absolute. The current rendered Height is used, so a 300-high
            // drawer asked for 50 more becomes 350, and repeated calls add up.
            AbsoluteLayout.SetLayoutBounds(_bottomSlideViewContentPresenter,
                    new Microsoft.Maui.Graphics.Rect(0, 1,
                        1, _bottomSlideViewContentPresenter.Height + extraHeightNeeded));
        }

        private void OnShapeLocationUpdated(PE.LabelEditor.Mobile.Label label, PE.LabelEditor.Mobile.Shapes.ShapeBase shape)
        {
            // Rulers are shown only while a shape is given.
            DrawRulers(label, shape != null);

            DrawShapeGuides(label, shape);
        }

        /// <summary>
        /// The top and side rulers get the label's on-screen origin as their zero point and the
        /// editor zoom as their scale.
        /// </summary>
        private void DrawRulers(PE.LabelEditor.Mobile.Label label, bool doShow)
        {
            // Both rulers always share the same visibility.
            RulerTop.IsVisible = RulerSide.IsVisible = doShow;
            if (!doShow)
            {
                return;
            }

            try
            {
                double zeroOffsetX = 0, zeroOffsetY = 0;

                // The walk starts at the label and stops at MainLayout, or at the first parent
                // that is not a VisualElement, so the sums are relative to MainLayout.
                VisualElement el = label;
                while (el != null && el != MainLayout)
                {
                    double scale = el.Scale;
                    // An unscaled element adds just its position plus translation.
                    if (scale == 1)
                    {
                        zeroOffsetX += el.X + el.TranslationX;
                        zeroOffsetY += el.Y + el.TranslationY;
                    }
                    else
                    {
                        // A scaled element is treated as growing around its bounds' centre, so its
                        // left edge moves by half its width times (scale - 1). For X = 10, width
                        // 200 and scale 1.5: 10 - 100 * 0.5 = -40, before translation.
                        zeroOffsetX += el.X - (el.Bounds.Center.X - el.X) * (scale - 1) + el.TranslationX;
                        zeroOffsetY += el.Y - (el.Bounds.Center.Y - el.Y) * (scale - 1) + el.TranslationY;
                        // The current label surface's LabelOffsetLeft/Top is also multiplied by
                        // (scale - 1) and added, so the offset counts at its enlarged size.
                        zeroOffsetX += EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelSurface.LabelOffsetLeft * (scale - 1);
                        zeroOffsetY += EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelSurface.LabelOffsetTop  * (scale - 1);

                    }
                    el = el.Parent as VisualElement;
                }

                // Subtracting each ruler's own position makes the zero offset relative to that
                // ruler.
                RulerTop.ZeroOffset = zeroOffsetX - RulerTop.X;
                RulerSide.ZeroOffset = zeroOffsetY - RulerSide.Y;
                RulerTop.RulerScale = RulerSide.RulerScale = EditorControlInstance.ZoomFactor;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, $"Error drawing the rulers: {ex.Message}.");
            }
        }

        /// <summary>
        /// Four 2-unit-thick lines mark the shape's on-screen edges and run across the whole layout
        /// past the rulers.
        /// </summary>
        private void DrawShapeGuides(PE.LabelEditor.Mobile.Label label, PE.LabelEditor.Mobile.Shapes.ShapeBase shape)
        {
            Microsoft.Maui.Controls.Shapes.Line left = ShapeGuideLeft, top = ShapeGuideTop;
            // All four guides are shown only when a shape is given.
            ShapeGuideRight.IsVisible = ShapeGuideBottom.IsVisible = shape != null;
            top.IsVisible = left.IsVisible = shape != null;

            if (shape == null)
            {
                return;
            }

            try
            {
                double shapeLeft = 0, shapeTop = 0;
                // The same upward walk as in DrawRulers, starting at the shape itself.
                VisualElement el = shape;
                while (el != null && el != MainLayout)
                {
                    double scale = el.Scale;
                    if (scale == 1)
                    {
                        shapeLeft += el.X + el.TranslationX;
                        shapeTop += el.Y + el.TranslationY;
                    }
                    else
                    {
                        shapeLeft += el.X - (el.Bounds.Center.X - el.X) * (scale - 1) + el.TranslationX;
                        shapeTop += el.Y - (el.Bounds.Center.Y - el.Y) * (scale - 1) + el.TranslationY;
                        // The shape's own X/Y times (scale - 1) is added as well, because its
                        // offset inside the scaled parent is enlarged too.
                        shapeLeft += shape.X * (scale - 1);
                        shapeTop += shape.Y * (scale - 1);
                        shapeLeft += EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelSurface.LabelOffsetLeft * (scale - 1);
                        shapeTop += EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabelSurface.LabelOffsetTop * (scale - 1);
                    }
                    el = el.Parent as VisualElement;
                }

                double right, bottom;
                // Both branches give the same result at zoom 1. For example, shapeLeft 50, width
                // 80 and zoom 2 give right = 210.
                if (EditorControlInstance.ZoomFactor == 1)
                {
                    right = shapeLeft + shape.Width;
                    bottom = shapeTop + shape.Height;
                }
                else
                {
                    right = shapeLeft + shape.Width * EditorControlInstance.ZoomFactor;
                    bottom = shapeTop + shape.Height * EditorControlInstance.ZoomFactor;
                }

                // The layout updates are queued to the main thread, so they run after this method
                // returns.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AbsoluteLayout.SetLayoutFlags(ShapeGuideLeft, AbsoluteLayoutFlags.None);
                    // The vertical guides start at the bottom of the top ruler and reach the
                    // bottom of MainLayout. The flags are set to None, so all values are absolute.
                    AbsoluteLayout.SetLayoutBounds(ShapeGuideLeft, 
                        new Microsoft.Maui.Graphics.Rect(shapeLeft, RulerTop.Bounds.Bottom, 2, MainLayout.Height - RulerTop.Bounds.Bottom));
                    AbsoluteLayout.SetLayoutFlags(ShapeGuideRight, AbsoluteLayoutFlags.None);
                    AbsoluteLayout.SetLayoutBounds(ShapeGuideRight, 
                        new Microsoft.Maui.Graphics.Rect(right, RulerTop.Bounds.Bottom, 2, MainLayout.Height - RulerTop.Bounds.Bottom));
                    AbsoluteLayout.SetLayoutFlags(ShapeGuideTop, AbsoluteLayoutFlags.None);
                    // The horizontal guides start at the right edge of the side ruler and reach
                    // the right side of MainLayout.
                    AbsoluteLayout.SetLayoutBounds(ShapeGuideTop, 
                        new Microsoft.Maui.Graphics.Rect(RulerSide.Bounds.Right, shapeTop, MainLayout.Width - RulerSide.Bounds.Right, 2));
                    AbsoluteLayout.SetLayoutFlags(ShapeGuideBottom, AbsoluteLayoutFlags.None);
                    AbsoluteLayout.SetLayoutBounds(ShapeGuideBottom, 
                        new Microsoft.Maui.Graphics.Rect(RulerSide.Bounds.Right, bottom, MainLayout.Width - RulerSide.Bounds.Right, 2));
                });
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, $"Error drawing the shape guides: {ex.Message}.");
            }
        }

        private async Task OnCsvSequenceDateTimeApplied(EntityBase entity)
        {
            // The stored entity is used again below to build the bottom drawer and its height.
            _currentlySelectedEntity = entity;

            // The templates' combined fields are brought up to date with the newly applied data.
            EditorControlInstance.EditorSurfaceInstance.UpdateCombinedFieldsForTemplates();

            // Two or more label contents on the first side switch the thumbnails on; fewer leave
            // the thumbnail setting unchanged.
            if (BelneNor.Models.LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents.Count >= 2)
            {//update thumbnail so that it reflects the amount of labels we have.
                AssignThumbnailPresenterContent(true);
                BelneNor.Models.LabelDesignFile.Instance.ShowThumbnails = true;
            }

            // Templates get their own drawer setup; other designs show the delete button and a
            // bottom drawer built for the entity.
            if (IsTemplate)
            {
                await SetupTemplateDrawers();
            }
            else
            {
                ShowDeleteButton = true;
                Microsoft.Maui.Controls.View bottomDrawerContent = CreateBottomDrawerContent(false, _currentlySelectedEntity, null, IsTemplate);
                double drawerHeight = CalculateBottomDrawerHeight(_currentlySelectedEntity, false);

                // The drawer's content and its height are both worked out from the same entity
                // before it is shown.
                await DisplayBottomDrawerContent(bottomDrawerContent, drawerHeight);
            }

            // The out-of-zone check is passed as the callback, so it runs after the validation
            // check rather than alongside it.
            CheckLabelsForValidationErrors(-1, false, () =>
            {
                CheckLabelsForOutOfZoneErrors(-1, false);
            });
        }
    }
}
