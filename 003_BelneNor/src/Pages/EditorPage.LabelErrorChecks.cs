/*
 * Checks the label design for two kinds of error and shows a multi-action error view for each:
 * entities lying outside every printable zone, and entities failing data-validation rules. Both
 * checks take either all labels of the first region or one label by number, set each entity's
 * HasError flag, and add one row per failing label to a LabelErrorHandlerViewModel whose actions
 * the user drives. The out-of-zone fix moves and shrinks flagged entities inside a surface change
 * block. It pushes an undo item for each move and resize, then re-runs the check, so the HasError
 * flags are both the checks' output and the fix's input. ExitEditorPage tears down page state
 * around popping navigation.
 */
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.DataValidation;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AbsoluteLayout = Microsoft.Maui.Controls.AbsoluteLayout;
using PointF = System.Drawing.PointF;
using Rect = Microsoft.Maui.Graphics.Rect;
using RectangleF = System.Drawing.RectangleF;
using Region = CymeNia.UDF.Region;
using SizeF = System.Drawing.SizeF;
using static BelneNor.Common;


namespace BelneNor.Pages;

public partial class EditorPage : BaseContentPage
{
    /// <summary>
    /// labelNum -1 checks every label of the first region; any other value checks only the label
    /// with that LabelNumber, and a number with no match leaves the collection empty, so no rows
    /// are built. With showErrorDialog false only the flags change, then finalAction runs and
    /// previews refresh; otherwise finalAction is handed to the view model.
    /// </summary>
    private void CheckLabelsForOutOfZoneErrors(int labelNum = -1, bool showErrorDialog = false, Action finalAction = null)
    {
        try
        {
            // With no design loaded, finalAction is not run either.
            if (LabelDesignFile.Instance.UdfDesign == null)
                return;

            LabelContentCollection labelContents = new LabelContentCollection();
            // Only the first region is examined; an empty Regions makes First throw, which the
            // outer catch logs.
            Region region = LabelDesignFile.Instance.UdfDesign.Regions.First();
            if (labelNum == -1)
            {
                labelContents = region.LabelContents;
            }
            else
            {
                var labelContent = region.LabelContents.FirstOrDefault(t => t.LabelNumber == labelNum);
                if (labelContent != null)
                {
                    labelContents.Add(labelContent);
                }
            }

            var viewModel = new LabelErrorHandlerViewModel();
            foreach (var labelContent in labelContents)
            {
                // The zone bounds are computed before the check and captured by the row's closure,
                // so clicking that row fixes against these bounds rather than recomputing them.
                var printableZoneBoundsInInches = LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(true, labelContent).ToList();
                // Besides returning the failing entities, this call sets each entity's HasError,
                // which FixErrorsForEntitiesOnLabel later uses to pick what to fix.
                if (LabelEntitiesWithOutOfZoneErrors(labelContent).Count > 0)
                {
                    // The row key is the one-based label number (LabelNumber 0 shows as "1"), and
                    // the row's Func returns true once that label has no entity left in error.
                    viewModel.ObjectCollection.Add(new KeyValuePair<string, Func<bool>>(
                        (labelContent.LabelNumber + 1).ToString(),
                        () => FixErrorsForEntitiesOnLabel(labelContent, printableZoneBoundsInInches)
                    ));
                }
            }

            // Without the dialog the rows are discarded; the flags set above stay on the entities
            // and show through the refreshed previews.
            if (!showErrorDialog)
            {
                finalAction?.Invoke();
                RibbonFooter?.RefreshPreviews();
                return;
            }

            // When nothing is out of zone, any error view still on screen is removed; finalAction
            // runs in its own try so its exception is logged and the method still returns.
            if (viewModel.ObjectCollection.Count == 0)
            {
                try
                {
                    finalAction?.Invoke();
                    HideLabelErrorHandlerView();
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
                }

                return;
            }

            // The spinner is hidden only on the path that goes on to show the error view.
            CustomNavigation.HideLoadingSpinner();

            // Unlike the row closures, this action recomputes each label's zone bounds when it
            // runs.
            viewModel.FixAndMoveNext = () =>
            {
                foreach (var labelContent in labelContents)
                {
                    var printableZoneBoundsInInches = LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(true, labelContent).ToList();
                    FixErrorsForEntitiesOnLabel(labelContent, printableZoneBoundsInInches);
                }

                RibbonFooter?.RefreshPreviews();
            };

            viewModel.DismissAction = HideLabelErrorHandlerView;
            viewModel.IgnoreSingleAction = () =>
            {
                // Only the first label of labelContents is cleared, which is the checked label
                // when labelNum was given; the collection is non-empty here because at least one
                // row exists.
                foreach (EntityBase entity in labelContents.First().LabelEntities.GetNonContainerEntities())
                {
                    entity.HasError = false;
                }

                _currentlySelectedEntity = EditorControl.EditorSurfaceInstance.GetCurrentlySelectedShape()?.LabelEntity;

                // The shapes are redrawn so the cleared error flags show.
                EditorControl.EditorSurfaceInstance.CurrentSelectedLabel?.RefreshLabelShapes();

                RibbonFooter?.RefreshPreviews();
            };
            // Re-runs the check over all labels without a dialog, so flags are recomputed from the
            // current geometry and no finalAction is passed.
            viewModel.IgnoreAllAction = () => CheckLabelsForOutOfZoneErrors();
            // Re-runs the check over every label and zooms to fit before refreshing previews.
            viewModel.FixAllAction = () =>
            {
                CheckLabelsForOutOfZoneErrors();
                OnZoomToFit();
                RibbonFooter?.RefreshPreviews();
            };
            viewModel.FinalAction = finalAction;

            // Both flags start true; with exactly one row, the first and third actions are hidden
            // again below.
            viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;

            if (viewModel.ObjectCollection.Count == 1)
            {
                viewModel.IsFirstActionVisible = false;
                viewModel.IsThirdActionVisible = false;
            }

            // The selection is captured after the view is added, so later handlers see the shape
            // selected when the errors were shown.
            ShowLabelErrorHandlerView(viewModel);

            _currentlySelectedEntity = EditorControl.EditorSurfaceInstance.GetCurrentlySelectedShape()?.LabelEntity;
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error caught when checking label for objects out of bounds.");
        }
    }

    /// <summary>
    /// Any earlier MultiActionView is removed first, so the main layout holds at most one; the view
    /// spans the full width (X 0, width 1 proportional), its Y is the absolute
    /// DistanceOfExpandedControlFromRightEdge and its height is auto-sized.
    /// </summary>
    private void ShowLabelErrorHandlerView(LabelErrorHandlerViewModel viewModel)
    {
        HideLabelErrorHandlerView();

        var multiActionView = new MultiActionView(viewModel);
        AbsoluteLayout.SetLayoutFlags(multiActionView, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(multiActionView, new Rect(0, DistanceOfExpandedControlFromRightEdge, 1, AbsoluteLayout.AutoSize));
        MainLayout.Children.Add(multiActionView);
    }

    private void HideLabelErrorHandlerView()
    {
        // The children are copied with ToList because removing items from Children while
        // enumerating it directly would break the enumeration.
        foreach (MultiActionView view in
                 MainLayout.Children.OfType<MultiActionView>().ToList())
        {
            MainLayout.Children.Remove(view);
        }
    }

    /// <summary>
    /// Zones are tried nearest-center first, and the loop stops at the first zone the entity fits,
    /// so an entity ends flagged only when every zone reports a bounds error; with no zones its
    /// flag is left as it was.
    /// </summary>
    private List<EntityBase> LabelEntitiesWithOutOfZoneErrors(LabelContent labelContent)
    {
        IList<RectangleF> printableZoneBoundsInInches = LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(true, labelContent);

        // Preprinted graphics and frames are not checked here, yet the returned list also reads
        // their HasError, so flags set on them elsewhere are still counted.
        foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities().Where(e => !e.IsPreprintedGraphic() && !e.IsFrame()))
        {
            foreach (RectangleF zone in entity.SortZonesByClosestCenterToEntityCenter(printableZoneBoundsInInches))
            {
                entity.CheckIfEntityHasBoundsError(EditorControlInstance.EditorSurfaceInstance, zone);

                if (!entity.HasError)
                {
                    break;
                }
            }
        }

        return labelContent.LabelEntities.GetNonContainerEntities().Where(t => t.HasError).ToList();
    }
    
    /// <summary>
    /// Returns whether any entity failed a validation rule; when the design has no data-validation
    /// objects, no flags are reset and the result is false.
    /// </summary>
    private bool CheckLabelsForValidationErrors(int labelNum = -1, bool showErrorDialog = false, Action finalAction = null)
    {
        if (LabelDesignFile.Instance.UdfDesign == null)
            return false;

        bool hasErrors = false;
        LabelContentCollection labelContents = new LabelContentCollection();
        Region region = LabelDesignFile.Instance.UdfDesign.Regions.First();
        if (labelNum == -1)
        {
            labelContents = region.LabelContents;
        }
        else
        {
            var labelContent = region.LabelContents.FirstOrDefault(t => t.LabelNumber == labelNum);
            if (labelContent != null)
            {
                labelContents.Add(labelContent);
            }
        }

        var viewModel = new LabelErrorHandlerViewModel();

        // Set of validation error types used to create the text to
        // display to the user about what errors are present.
        List<ValidationErrorType> validationErrorTypes = [];
        if (LabelDesignFile.Instance.HasDataValidationObjects)
        {
            foreach (var labelContent in labelContents)
            {
                foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities())
                {
                    // The flag is reset before validating, which also clears any out-of-zone flag,
                    // since both checks share HasError.
                    entity.HasError = false;

                    foreach (IDataValidation validation in entity.GetValidationsForEntity())
                    {
                        try
                        {
                            if (!validation.IsValid(out IList<ValidationErrorType> errors))
                            {
                                entity.HasError = true;
                                hasErrors = true;
                                
                                // Without the dialog the error types aren't needed, so the
                                // entity's remaining validations are skipped once one fails.
                                if (!showErrorDialog)
                                {
                                    break;
                                }
                                // Union keeps each error type once across all entities and labels.
                                validationErrorTypes = validationErrorTypes.Union(errors).ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A validation that throws is logged and treated as not failing, so on
                            // its own it neither flags the entity nor sets hasErrors.
                            ProxyLogger.Instance.Error(GetType(), ex, "An error was caught while attempting to perform data validation and will be ignored.");
                        }
                    }
                }

                // Only a label with an entity that failed a rule is added as a row.
                if(labelContent.LabelEntities.GetNonContainerEntities().Any(t => t.HasError))
                {
                    // A validation row only hides the preview area and returns false, so picking
                    // it never reports the label as fixed.
                    viewModel.ObjectCollection.Add(new KeyValuePair<string, Func<bool>>(
                        (labelContent.LabelNumber + 1).ToString(),
                        () =>
                        {
                            HidePreviewArea();
                            return false;
                        }
                    ));
                }
            }
        }

        // Without the dialog the method returns here with the flags set and previews refreshed.
        if (showErrorDialog)
        {
            CustomNavigation.HideLoadingSpinner();
        }
        else
        {
            finalAction?.Invoke();
            RibbonFooter?.RefreshPreviews();
            return hasErrors;
        }

        // No rows means no entity failed, because every failure also adds its label's row, so
        // hasErrors is false here.
        if (viewModel.ObjectCollection.Count == 0)
        {
            finalAction?.Invoke();
            return hasErrors;
        }

        // After SelectNextLabelWithError completes, error handling is turned on again on the same
        // view model.
        viewModel.FixAndMoveNext = async () =>
        {
            await SelectNextLabelWithError();

            viewModel.CanHandleError = true;
        };

        viewModel.DismissAction = HidePreviewArea;
        viewModel.FinalAction = finalAction;
        viewModel.CanHandleError = true;

        viewModel.ShowValidationErrorMessages = true;

        // Each distinct error type maps to one localized phrase, and types without a case add
        // nothing; for MinimumCharError and NumericError the text is the
        // DataValidation_InvalidEntry phrase, then the TooShort and NotNumeric phrases joined by
        // ", ", then a period.
        if (hasErrors && showErrorDialog)
        {
            var errorsStrings = new List<string>(validationErrorTypes.Count);
            foreach (var validationErrorType in validationErrorTypes.Distinct())
            {
                switch (validationErrorType)
                {
                    case ValidationErrorType.MinimumCharError:
                        errorsStrings.Add("DataValidation_TooShort".Localize());
                        break;
                    case ValidationErrorType.MaximumCharError:
                        errorsStrings.Add("DataValidation_TooLong".Localize());
                        break;
                    case ValidationErrorType.AlphaNumericError:
                        errorsStrings.Add("DataValidation_NotAlphaNumeric".Localize());
                        break;
                    case ValidationErrorType.NumericError:
                        errorsStrings.Add("DataValidation_NotNumeric".Localize());
                        break;
                    case ValidationErrorType.AlphabeticError:
                        errorsStrings.Add("DataValidation_NotAlphabetic".Localize());
                        break;
                    case ValidationErrorType.DoesNotMatchMaskError:
                    case ValidationErrorType.DoesNotMeetMaskLengthError:
                        errorsStrings.Add("DataValidation_NotMatchPattern".Localize());
                        break;
                }
            }

            viewModel.ValidationMessageText = "DataValidation_InvalidEntry".Localize() + " " + string.Join(", ", errorsStrings) + ".";
        }

        // Only the fourth action, labelled OK, stays visible in the validation dialog.
        viewModel.FourthActionText = "OK".Localize();
        viewModel.IsFirstActionVisible = false;
        viewModel.IsSecondActionVisible = false;
        viewModel.IsThirdActionVisible = false;

        var multiActionView = new MultiActionView(viewModel);
        // This view goes into the preview area rather than MainLayout, so
        // HideLabelErrorHandlerView does not remove it; its DismissAction hides the preview area
        // instead.
        DisplayPreviewAreaContent(multiActionView);

        _currentlySelectedEntity = EditorControl.EditorSurfaceInstance.GetCurrentlySelectedShape()?.LabelEntity;

        return hasErrors;
    }

    /// <returns>true if there are no more entities and navigating back to home is able to happen, otherwise false</returns>
    private bool FixErrorsForEntitiesOnLabel(LabelContent labelContent, IList<RectangleF> printableZoneBoundsInInches)
    {
        // Every move and resize for this label happens inside the surface's change block, which is
        // closed before the recheck and zoom below.
        using (EditorControlInstance.EditorSurfaceInstance.DeclareChangeBlock())
        {
            foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities().Where(e => e.HasError))
            {
                if (!entity.HasError)
                {
                    break;
                }

                // An entity inside a zone container may only be fitted to that container's zone;
                // the caller's list is left as it is for the other entities and later fixes.
                IList<RectangleF> entityZoneBoundsInInches = printableZoneBoundsInInches;
                if (entity.Parent is ZoneContainerEntity parentContainer)
                {
                    entityZoneBoundsInInches = [parentContainer.ZoneBounds];
                }

                // Per zone, nearest center first: a free entity is moved into the deflated zone,
                // resized, then moved again if still in error; an entity inside a zone container
                // is only resized. The loop stops at the first zone that clears the flag.
                foreach (var zone in entity.SortZonesByClosestCenterToEntityCenter(entityZoneBoundsInInches))
                {
                    var zoneDeflatedBounds = zone.DeflateEntityBounds();

                    if (!(entity.Parent is ZoneContainerEntity))
                    {
                        FixEntityPositionAndRunErrorCheck(entity, zoneDeflatedBounds);
                    }

                    FixEntityBoundsAndRunErrorCheck(entity, zoneDeflatedBounds);

                    if (entity.HasError && !(entity.Parent is ZoneContainerEntity))
                    {
                        FixEntityPositionAndRunErrorCheck(entity, zoneDeflatedBounds);
                    }

                    if (!entity.HasError)
                    {
                        break;
                    }
                }
            }
        } // EditorSurfaceInstance.DeclareChangeBlock()

        // The recheck recomputes the flags on every label, not just this one, and the result below
        // is read from those fresh flags.
        CheckLabelsForOutOfZoneErrors();
        OnZoomToFit();

        var result = !labelContent.LabelEntities.GetNonContainerEntities().Any(t => t.HasError);

        if (result)
        {
            // Once the label is error-free, its shapes are deselected and the bottom drawer is
            // hidden.
            EditorControlInstance.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();

            HideBottomDrawer();
        }

        return result;
    }

    /// <summary>
    /// Scales the entity down uniformly to fit the zone. Container children use rounded rotated
    /// bounds, barcodes the renderer's bounds converted from dots, and others their rotated bounds;
    /// with no renderer for the type, nothing changes.
    /// </summary>
    private void FixEntityBoundsAndRunErrorCheck(EntityBase entity, RectangleF printableZoneBoundsInInches)
    {
        RectangleF entityBoundsInInches;
        if (entity.Parent is ZoneContainerEntity)
        {
            entityBoundsInInches = entity.GetRotatedBoundsInInches().Round(4);
        }
        else
        {
            if (entity is BarcodeEntity barcodeEntity)
            {
                IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);
                if (renderer == null)
                    return;

                entityBoundsInInches = renderer.CalculateBounds(barcodeEntity).DotsToInches();
            }
            else
            {
                if (RendererFactory.GetRenderer(entity.TypeId) == null)
                    return;

                entityBoundsInInches = entity.GetRotatedBoundsInInches();
            }
        }

        EntityBase linkedEntity = null;
        PointF linkedInitialPoint = PointF.Empty;
        SizeF linkedInitialSize = SizeF.Empty;
        EditorSurface editorSurfaceInstance = EditorControlInstance.EditorSurfaceInstance;
        // Linked entities are looked up on the label currently shown on the canvas, not on the
        // labelContent being fixed, so one that is not there (another label is shown) is not
        // resized with the entity; when the loop finds several linked IDs, only the last one is
        // kept and resized.
        LabelContent canvasLabelContent = editorSurfaceInstance.ActiveRegion.LabelContents[editorSurfaceInstance.CurrentSelectedLabelNumber];
        if (entity.HasMirrorLinkedEntitiesKey())
        {
            foreach (var linkedEntityId in entity.GetMirrorLinkedEntityIds())
            {
                linkedEntity = canvasLabelContent.LabelEntities.FirstOrDefault(t => t.ID == linkedEntityId);
                if (linkedEntity == null)
                {
                    continue;
                }

                // linkedInitialPoint and linkedInitialSize are captured before any resize so the undo
                // item for the linked entity can restore its original position and size.
                linkedInitialPoint = linkedEntity.Position;
                linkedInitialSize = new SizeF((float)linkedEntity.Width, (float)linkedEntity.Height);
            }
        }

        // Inside a zone container the target becomes the container's rotated bounds, and an entity
        // already within them is just cleared. Elsewhere, an entity whose width and height both
        // fit the zone is left unscaled with its flag unchanged, since only its position is wrong.
        if (entity.Parent is ZoneContainerEntity parentContainer)
        {
            printableZoneBoundsInInches = parentContainer.GetRotatedBoundsInInches();

            if (printableZoneBoundsInInches.Contains(entityBoundsInInches))
            {
                entity.HasError = false;

                return;
            }
        }
        else
        {
            if (entityBoundsInInches.Width <= printableZoneBoundsInInches.Width && entityBoundsInInches.Height <= printableZoneBoundsInInches.Height)
            {
                return;
            }
        }

        PointF initialPoint = entity.Position;
        var initialSize = new SizeF((float)entity.Width, (float)entity.Height);

        // The smaller of the height and width ratios is used for both axes, keeping the aspect
        // ratio: for a 2 x 1 in zone and a 4 x 0.8 in entity, the ratios are 1.25 and 0.5, so the
        // entity is scaled by 0.5 to 2 x 0.4 in.
        double minRatio = printableZoneBoundsInInches.Height / entityBoundsInInches.Height,
            maxRatio = printableZoneBoundsInInches.Width / entityBoundsInInches.Width,
            finalRatio = Math.Min(minRatio, maxRatio);

        if (entity is RichTextEntity richText)
        {
            // Outside a container, wrapping and auto-fit are forced on for the resize and the
            // single-line fit to the new size in dots, then restored to the entity's own settings.
            if (richText.ParentZoneContainer == null)
            {
                bool isWrapTextEntityValue = richText.IsWrapText;
                bool isAutoFitEntityValue = richText.AutoFit;

                richText.IsWrapText = true;
                richText.AutoFit = true;

                richText.Resize(finalRatio, finalRatio);

                AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richText, richText.Value, 
                    new SizeF((float)richText.Width.InchesToDots(), (float)richText.Height.InchesToDots()), false);

                richText.IsWrapText = isWrapTextEntityValue;
                richText.AutoFit = isAutoFitEntityValue;
            }
            else
            {
                // Inside a container the text is laid out with auto-fit on; if the entity had it
                // off, it is switched back and the bounds and arrangement are computed a second
                // time.
                bool isAutoFitEntityValue = richText.AutoFit;

                richText.AutoFit = true;
                richText.SetRichTextBoundsForZoneContainer();
                richText.ParentZoneContainer.ArrangeTextItems();

                if (richText.AutoFit != isAutoFitEntityValue)
                {
                    richText.AutoFit = isAutoFitEntityValue;
                    richText.SetRichTextBoundsForZoneContainer();
                    richText.ParentZoneContainer.ArrangeTextItems();
                }
            }

            // Only the rich-text branch re-runs the bounds check here; for other types HasError
            // keeps its value until the position fix or the caller's next check.
            entity.CheckIfEntityHasBoundsError(editorSurfaceInstance, printableZoneBoundsInInches);
        }
        else
        {
            if (entity is BarcodeEntity barcodeEntity)
            {
                // A barcode's font is scaled by the same ratio, and a linked entity gets the same
                // treatment only when it is itself a barcode.
                barcodeEntity.Resize(finalRatio, finalRatio);
                barcodeEntity.Font.Size *= finalRatio;

                if (linkedEntity != null)
                {
                    if (linkedEntity is BarcodeEntity barcodeLinkedEntity)
                    {
                        barcodeLinkedEntity.Resize(finalRatio, finalRatio);
                        barcodeLinkedEntity.Font.Size *= finalRatio;
                    }
                }
            }
            else
            {
                entity.Resize(finalRatio, finalRatio);

                if (linkedEntity != null)
                {
                    linkedEntity.Resize(finalRatio, finalRatio);
                }
            }
        }

        // One undo item records the size and position both before and after the resize.
        editorSurfaceInstance.PushUndoItem(new ResizeSelectionHistoryItem(new List<ResizedEntity>
        {
            new ResizedEntity(entity, initialSize, new SizeF((float)entity.Width, (float)entity.Height), 
                initialPoint, entity.Position)
        }));

        if (linkedEntity != null)
        {
            initialPoint = linkedEntity.Position;
            editorSurfaceInstance.PushUndoItem(new ResizeSelectionHistoryItem(new List<ResizedEntity>
            {
                new ResizedEntity(linkedEntity, linkedInitialSize, new SizeF((float)linkedEntity.Width, (float)linkedEntity.Height), 
                    linkedInitialPoint, linkedEntity.Position)
            }));

            // The linked entity is checked against the same zone as the entity it follows.
            linkedEntity.CheckIfEntityHasBoundsError(editorSurfaceInstance, printableZoneBoundsInInches);
        }
    }

    /// <summary>
    /// Moves the entity by the least amount that brings its bounds inside the zone. Frames are
    /// skipped, and bounds are chosen as in FixEntityBoundsAndRunErrorCheck, returning unchanged
    /// when no renderer exists.
    /// </summary>
    private void FixEntityPositionAndRunErrorCheck(EntityBase entity, RectangleF printableZoneBoundsInInches)
    {
        if (entity.IsFrame())
            return;

        RectangleF entityBoundsInInches;
        if (entity.Parent is ZoneContainerEntity)
        {
            entityBoundsInInches = entity.GetRotatedBoundsInInches().Round(4);
        }
        else
        {
            if (entity is BarcodeEntity barcodeEntity)
            {
                IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);
                if (renderer == null)
                    return;

                entityBoundsInInches = renderer.CalculateBounds(barcodeEntity).DotsToInches();
            }
            else
            {
                if (RendererFactory.GetRenderer(entity.TypeId) == null)
                    return;

                entityBoundsInInches = entity.GetRotatedBoundsInInches();
            }
        }

        RectangleF finalBounds = entityBoundsInInches;

        var editorSurfaceInstance = EditorControlInstance.EditorSurfaceInstance;
        var canvasLabelContent = editorSurfaceInstance.ActiveRegion.LabelContents[editorSurfaceInstance.CurrentSelectedLabelNumber];

        // The left edge is tested first, so an entity wider than the zone is aligned to the zone's
        // left; e.g. zone left 0.1, right 2.1 and entity X 1.5, width 1 gives right 2.5, so X
        // becomes 1.1.
        if (finalBounds.Left <= printableZoneBoundsInInches.Left)
        {
            finalBounds.X = printableZoneBoundsInInches.Left;
        }
        else if (finalBounds.Right > printableZoneBoundsInInches.Right)
        {
            finalBounds.X = printableZoneBoundsInInches.Right - finalBounds.Width;
        }

        if (finalBounds.Top <= printableZoneBoundsInInches.Top)
        {
            finalBounds.Y = printableZoneBoundsInInches.Top;
        }
        else if (finalBounds.Bottom > printableZoneBoundsInInches.Bottom)
        {
            finalBounds.Y = printableZoneBoundsInInches.Bottom - finalBounds.Height;
        }

        var initialPoint = entity.Position;
        // Position is shifted by the change in the bounds' left and top rather than set to them,
        // because the rotated or rendered bounds need not start at Position; in the example
        // Position.X moves by -0.4.
        entity.Position = new PointF(entity.Position.X + finalBounds.Left - entityBoundsInInches.Left, entity.Position.Y + finalBounds.Top - entityBoundsInInches.Top);

        editorSurfaceInstance.PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(entity, initialPoint, entity.Position)));

        entity.CheckIfEntityHasBoundsError(editorSurfaceInstance, printableZoneBoundsInInches);
        if (entity.HasMirrorLinkedEntitiesKey())
        {
            foreach (var linkedEntityId in entity.GetMirrorLinkedEntityIds())
            {
                var linkedEntity = canvasLabelContent.LabelEntities.FirstOrDefault(t => t.ID == linkedEntityId);
                if (linkedEntity != null)
                {
                    initialPoint = linkedEntity.Position;
                    // Each linked entity found on the canvas label is placed at the point the
                    // current label derives from the moved entity, with its own undo item and
                    // bounds check.
                    linkedEntity.Position = editorSurfaceInstance.CurrentSelectedLabel.GetLinkedPoint(entity);

                    editorSurfaceInstance.PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(linkedEntity, initialPoint, linkedEntity.Position)));
                    linkedEntity.CheckIfEntityHasBoundsError(editorSurfaceInstance, printableZoneBoundsInInches);
                }
            }
        }
    }

    /// <summary>
    /// Stops the save timer and cancels the shape-tapped helper before resetting the design. The
    /// property handler is removed before Reset so any notifications Reset raises aren't handled by
    /// this page.
    /// </summary>
    private async Task ExitEditorPage()
    {
        _continueFileSaveTimer = false;
        _editorPageShapeTappedMessageHelperCancellationTokenSource.Cancel();
        CaptureEditorCloseAnalytics();
        LabelDesignFile.Instance.PropertyChanged -= OnLabelDesignPropertyChanged;
        LabelDesignFile.Instance.Reset();
        await CustomNavigation.PopAsync();
        // The image cache is cleared and the status view, ribbon footers and messages are
        // unsubscribed only after the page has been popped.
        DI.Container.GetInstance<IImageCache<IBitmapImage>>().Clear();

        _printerStatusView.ViewModel.UnsubscribeFromEvents();
        _ribbonFooterVertical.HandleMessageSubscriptions(false);
        _ribbonFooterHorizontal.HandleMessageSubscriptions(false);
        UnregisterMessages();
    }
}
