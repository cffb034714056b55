using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using PE.BarcodeLibrary;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.UDF.Enumerations;
using PE.Renderers;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace PE.LabelEditor.Mobile
{
    using System;
    using System.Linq;


    /// <summary>
    /// The editor surface.
    /// </summary>
    public partial class EditorSurface : ContentView, IEditorSurface
    {
        #region Methods
        /// <summary>
        ///     Event handler for updating the editor design when the properties of an label entity are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="aea">The object that holds the change information.</param>
        private async void OnLabelEntityPropertyChanged(object sender, AppChangedPropertiesEventArgs aea)
        {
            ZoneContainerEntity? zce = null;
            RichTextProperties? newRichText = null;
            RichTextProperties? previousRichText = null;
            bool autoFitChanged = false;

            // An event with no new state changes nothing, so no undo step is recorded and nothing
            // is redrawn.
            if(aea.NewState.Any() == false)
            {
                return;
            }

            using (DeclareChangeBlock())
            {
                // The undo step is pushed before any shape is changed so it holds the state from
                // before this update.
                PushUndoItemsOnPropertyChanged(new PropertiesChangedHistoryItem(aea.Entities, aea.PreviousState, aea.NewState), aea.Entities);

                foreach (StackedTextShape shape in CurrentSelectedLabel!.SelectionGroup.Shapes.OfType<StackedTextShape>())
                {
                    zce = (ZoneContainerEntity)shape.LabelEntity;

                    if (!zce.IsWiremarked)
                    {
                        // Only the first entry of the previous and new state is compared, so with
                        // several changed entities the alignment and AutoFit checks use the first
                        // one alone.
                        CompositeLabelEntityProperties? oldProperties = aea.PreviousState.FirstOrDefault().Value as CompositeLabelEntityProperties;
                        CompositeLabelEntityProperties? newProperties = aea.NewState.FirstOrDefault().Value as CompositeLabelEntityProperties;
                        if (oldProperties is not null && newProperties is not null)
                        {
                            previousRichText = oldProperties.Get(typeof(RichTextProperties)) as RichTextProperties;
                            newRichText = newProperties.Get(typeof(RichTextProperties)) as RichTextProperties;

                            if (newRichText is not null && previousRichText is not null)
                            {
                                // Moving to None or Bottom alignment from another value
                                // repositions the stacked entities before the shapes are
                                // refreshed.
                                if (newRichText.VerticalAlignment == VerticalAlignment.Top && previousRichText.VerticalAlignment != VerticalAlignment.Top ||
                                    newRichText.VerticalAlignment == VerticalAlignment.Bottom && previousRichText.VerticalAlignment != VerticalAlignment.Bottom)
                                {
                                    zce.MoveEntitiesForBottomAndTopAlignment();
                                }

                                if (previousRichText.AutoFit != newRichText.AutoFit)
                                {
                                    autoFitChanged = true;
                                }
                            }
                        }
                    }
                }

                if (CurrentSelectedLabel?.SelectionGroup is not null)
                {
                    foreach (ShapeBase selection in CurrentSelectedLabel.SelectionGroup.Shapes.Cast<ShapeBase>())
                    {
                        selection.OnLabelEntityPropertyChanged(aea);

                        if (selection.GetParentStackedTextShape() is not null)
                        {
                            zce = selection.GetParentStackedTextShape()!.GetZoneContainer()!;
                            if (zce.IsWiremarked)
                            {
                                RichTextEntity? rte = selection.LabelEntity as RichTextEntity;
                                CymeNia.UDF.Extensions.ZoneContainerExtension.UpdateWiremarkLinkedEntitiesText(zce, rte);
                            }

                            foreach (ShapeBase? shape in selection.GetParentStackedTextShape()!.Shapes)
                            {
                                RichTextEntity? rte = shape.LabelEntity as RichTextEntity;

                                // Empty lines are passed the change too so they follow the new
                                // formatting, except when AutoFit changed in this event.
                                if (rte.Value.Text == string.Empty && (autoFitChanged == false))
                                {
                                    shape.OnLabelEntityPropertyChanged(aea);
                                }
                            }
                        }
                    }

                    // zce holds the last zone container seen in either loop above, so only that
                    // one stacked text is re-laid out here even when several are selected.
                    if (zce is not null)
                    {
                        bool areEntitiesChanged = false;

                        if (zce.IsWiremarked)
                        {
                            // Wire-marking is stopped and started again so its linked entities are
                            // rebuilt from the new properties; this always counts as an entity
                            // change.
                            zce.StopWireMark(true);
                            zce.StartWireMark();

                            areEntitiesChanged = true;

                            RichTextEntity? rte = CurrentSelectedLabel?.SelectionGroup?.Shapes.OfType<RichTextShape>().FirstOrDefault()?.LabelEntity as RichTextEntity;
                            if (rte != null)
                                zce.UpdateWiremarkLinkedEntitiesText(rte);
                        }

                        zce.ArrangeTextItems();

                        if (!IsRunningTemplate)
                        {
                            bool usedLineNumberChanged = false;

                            // Switching to Top alignment only asks for lines to be added or
                            // removed when GetLastUsedLineNumber returns -1; every other case
                            // always asks.
                            if (newRichText?.VerticalAlignment == VerticalAlignment.Top && previousRichText?.VerticalAlignment != VerticalAlignment.Top)
                            {
                                if (zce.GetLastUsedLineNumber() == -1)
                                    usedLineNumberChanged = true;
                            }
                            else
                            {
                                usedLineNumberChanged = true;
                            }

                            areEntitiesChanged |= zce.AddRemoveLinesToStackedText(usedLineNumberChanged);

                            if (areEntitiesChanged)
                            {
                                // Lines were added or removed, so the items are arranged again and
                                // the shapes rebuilt rather than only updated.
                                zce.ArrangeTextItems();
                                CurrentSelectedLabel.RefreshLabelShapes();
                            }
                            else
                            {
                                CurrentSelectedLabel.UpdateLabelAndShapesToMatchUDF();
                            }
                        }
                        else
                        {
                            CurrentSelectedLabel.RefreshLabelShapes();
                        }
                    }
                }

                #region Update Entities Using ALL/X
                // The handling for ALL/X updates starts here in EditorSurface.  The SelectionShape object actually propagates the
                // change event handlers to all children objects.  The EditorSurface takes the event and passes it to other objects that
                // need to be updated, eg, ALL/X-populated labels when another label changes, and auto-generated Range Population labels 
                // when an Asterisk element changes.
                // To make updating to ALL/X more efficient, we queue up the change events so that we only process them once per
                // update cycle.  Prior to this change, if there were 4 OnLabelEntityPropertyChanged events, each one would result in updating
                // ALL/X contents, resulting in what looks like updating ALL the ALL/X contents over and over.  Since this is a VERY slow process,
                // it's much more efficient to only do it once per update cycle, so that 4 rapidly-firing updates come to have a single ALL/X 
                // contents update by the time the last one is done.  The method this executes is the same as before, just the trigger
                // condition has been changed.

                _updateRelatedEventArgsList.Add(aea);
                // Above 50 entities in the active region the related-entity update runs off the UI
                // thread; at 50 or fewer it runs inline before the label is resized and redrawn.
                if (this.ActiveRegion.LabelEntities.Count > 50)
                {
                    if (_updateRelatedEntitiesRunning == false)
                    {
                        _updateRelatedEntitiesRunning = true;
                        // Only one background run is started at a time; events arriving while it
                        // runs are only added to _updateRelatedEventArgsList, so rapid changes are
                        // handled together. The flag is set before Task.Run so a second event
                        // cannot start another run.
                        Task.Run(() => this.UpdateRelatedEntities());
                    }
                }
                else
                {
                    this.UpdateRelatedEntities();
                }
                #endregion

                ResizeContinuousFitToContentLabelContents();
                CurrentSelectedLabel.UpdateLabelAndShapesToMatchUDF();
                if (IsLineMode)
                {
                    // In line mode every zone container on the current label is re-arranged, not
                    // only the one being edited.
                    foreach (ZoneContainerEntity lineZce in ActiveRegion.LabelContents[CurrentSelectedLabel.LabelNumber].LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        lineZce.ArrangeTextItems();
                        CurrentSelectedLabel.UpdateLabelAndShapesToMatchUDF();
                    }
                }
                // The frame is only updated outside line mode and when a frame is set.
                if (IsLineMode == false && Frame.HasValue == true)
                    UpdateFrame();

                IShape? first = CurrentSelectedLabel?.SelectionGroup?.Shapes.FirstOrDefault();
                // When the first selected entity is copied to ALL/X or is data bound, other labels
                // can change too, so -1 is sent to ask for every label to be redrawn instead of
                // only the current one.
                if (first is not null && (first.LabelEntity.IsEntityObjectCopiedToAllOrX() ||
                    ((first.LabelEntity as IDataBoundEntity)?.IsDataBound ?? false)))
                    WeakReferenceMessenger.Default.Send<EditorDesignChangedMessage>(new(-1));
                else
                    WeakReferenceMessenger.Default.Send<EditorDesignChangedMessage>(new(CurrentSelectedLabelNumber));
            }
        }
        #endregion
    }
}
