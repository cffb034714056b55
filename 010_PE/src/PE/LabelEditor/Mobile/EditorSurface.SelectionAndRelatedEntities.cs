/*
 * Wires label-surface commands, rebuilds the selection model when a label's selection changes, and
 * carries property edits from one entity to entities linked to it by data binding, object copying
 * or format linking. UpdateRelatedEntities drains a queue of property-change arguments and passes
 * each one through the data-bound and object-copied paths. Either path can end in
 * UpdateRelatedEntitiesFromPropertyChange, which snapshots each target, applies the new state,
 * records one undo item and, in line mode, rebuilds stacked-text containers and restarts
 * wiremarking. The mirror-link and format-link updates run after the last queued item. The
 * remaining methods build print-preview label views lazily and compute child positions and total
 * height from label heights, spacing and the top margin.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CymeNia.BuildUDF;
using CymeNia.LabelEditor.CommandHistory;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using UDFExtensionMethods = CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers.AutoFit;
using PE.Renderers;
using CymeNia.Logging;

namespace PE.LabelEditor.Mobile
{
	using Application = Microsoft.Maui.Controls.Application;

	public partial class EditorSurface : ContentView, IEditorSurface
	{
		#region Protected Methods

		/// <summary>
		/// When a LabelSurfaceView is added, its main surface gets commands bound to this surface's
		/// pinch and selection handlers, so gestures and selection changes on each added label view
		/// come back here.
		/// </summary>
		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);

			if (child is LabelSurfaceView labelSurface)
			{
				labelSurface.MainSurface.LabelPinchGestureCommand = new Microsoft.Maui.Controls.Command<PinchGestureUpdatedEventArgs>(PinchGestureExecuted);
				labelSurface.MainSurface.LabelSelectionChangedCommand = new Microsoft.Maui.Controls.Command(OnSelectionChanged);
			}
		}

		/// <summary>
		/// Pinches are forwarded only in print preview, and only when the outer command accepts the
		/// arguments; in other display types the gesture is dropped.
		/// </summary>
		private void PinchGestureExecuted(PinchGestureUpdatedEventArgs e)
		{
			if (CurrentDisplayType ==
				Enums.DisplayType.PrintPreview && LabelPinchGestureCommand != null && LabelPinchGestureCommand.CanExecute(e))
				LabelPinchGestureCommand?.Execute(e);
		}

		/// <summary>
		/// Tapping an already selected shape marks it double-tapped rather than reselecting it, and
		/// tapping an unselected shape selects it through its parent label; while
		/// FirstTimeTapShapeDisabled is set, taps do nothing.
		/// </summary>
		private void OnShapeTapped(Shapes.ShapeBase shape, Label parentLabel)
		{
			if (FirstTimeTapShapeDisabled)
			{
				return;
			}

			if (shape.IsSelected)
			{
				shape.IsDoubleTapped = true;
			}
			else
			{
				parentLabel.SelectShape(shape);
			}
		}

		#endregion Protected Methods

		#region Event Handlers

		/// <summary>
		/// Builds the new selection from every region that has selected entities on the current
		/// label, then commits pending property edits before swapping the selection in.
		/// </summary>
		public void OnSelectionChanged()
		{
			var selectedLabels = new SelectedLabelCollection(ActiveRegion);

			foreach (var region in Regions)
			{
				// Regions with nothing selected add nothing; for example, selections in two
				// regions give two SelectedLabel entries that both carry
				// CurrentSelectedLabelNumber.
				if (SelectionManager.GetSelectionCountOnLabel(CurrentSelectedLabelNumber, region) != 0)
				{
					var selectedLabel = new SelectedLabel(CurrentSelectedLabelNumber);
					selectedLabels.Add(selectedLabel);

					foreach (var entity in SelectionManager.GetSelectedEntitiesOnLabel(CurrentSelectedLabelNumber, region))
					{
						selectedLabel.SelectedEntities.Add(entity);
					}
				}
			}

			// Changes made to the old selection are applied before SetSelection replaces it, so
			// they land on the entities that were selected when they were made.
			if (SelectionPropertiesInstance.IsChanged())
			{
				try
				{
					SelectionPropertiesInstance.ApplyChanges();
				}
				catch (Exception ex)
				{
					// The exception is logged and swallowed, so SetSelection below still runs and
					// the selection always updates.
					ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred in OnSelectionChanged");
				}
			}

			SelectionPropertiesInstance.SetSelection(selectedLabels);
		}

		#endregion Event Handlers

		#region Private Methods

		/// <summary>
		/// Normally copies font and rich-text formatting from the first selected entity to every
		/// other format-linked entity in the active region. With isNewLinkedEntity the direction
		/// reverses: the first linked entity is selected before the properties are cloned, the
		/// clones are applied only to the original target, and the target is then reselected.
		/// </summary>
		public void UpdateFormatLinkedEntitiesFromSelectedShape(bool isNewLinkedEntity = false)
		{
			var target = SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault();

			if (target == null) return;

			// An entity that holds no format-link key, or holds one but is not itself
			// format-linked, is left alone.
			if (!target.HasFormatLinkedEntityKey() || !target.IsFormatLinkedEntity()) return;

			var allFormatLinkedEntity = ActiveRegion.GetAllFormatLinkedEntities().OfType<EntityWithDynamicProperties>().ToList();

			// With fewer than two linked entities there is no other entity to take formatting
			// from, so the new-link request falls back to the normal path.
			if (allFormatLinkedEntity == null || allFormatLinkedEntity.Count() < 2)
			{ isNewLinkedEntity = false; }

			if (isNewLinkedEntity)
			{
				var formatLinkedEntityToBeUsed = allFormatLinkedEntity.FirstOrDefault();
				var shape = CurrentSelectedLabel.GetShapeFromEntity(formatLinkedEntityToBeUsed);
				CurrentSelectedLabel.SelectShape(shape);
			}

			// Only font and rich-text properties are propagated; position, size and other
			// properties of linked entities stay as they are.
			var props =
				new List<IEntityProperties>
				{
						( (FontProperties)SelectionPropertiesInstance.FontProperties).Clone(),
						((RichTextProperties)SelectionPropertiesInstance.RichTextProperties).Clone()
				};

			if (isNewLinkedEntity)
				allFormatLinkedEntity = new List<EntityWithDynamicProperties>() { target as EntityWithDynamicProperties };

			foreach (var found in allFormatLinkedEntity)
			{
				// In the normal path the target itself is skipped; in the new-link path the list
				// holds only the target, so the target is the one entity updated.
				if ((found != target) | isNewLinkedEntity)
				{
					foreach (var prop in props)
					{
						if (prop is RichTextProperties richTextProps)
						{
							if (found is RichTextEntity foundAsRte)
							{
								var firstEntity = foundAsRte;

								// Value is overwritten with the receiving entity's own text before
								// applying, so only formatting moves across, and autofit is then
								// recomputed for that entity.
								richTextProps.Value = firstEntity.Value.Text;
								richTextProps.ApplyTo(foundAsRte);
								UpdateRichtextEntityBasedOnAutofitProperties(foundAsRte);
							}
						}
						else
						{
							prop.ApplyTo(found);
						}
					}
				}
			}

			// Fit-to-content resizing and the design-changed message with -1 happen once, after
			// all linked entities are updated.
			if (allFormatLinkedEntity.Any())
			{
				ResizeContinuousFitToContentLabelContents();
				WeakReferenceMessenger.Default.Send(new EditorDesignChangedMessage(-1));
			}

			// Restores the target as the selection after the new-link path selected another
			// entity.
			if (isNewLinkedEntity)
			{
				var shape = CurrentSelectedLabel.GetShapeFromEntity(target);
				CurrentSelectedLabel.SelectShape(shape);
			}
		}

		#endregion Private Methods

		#region Realization of lazy allocated stuff...

		/// <summary>
		/// Updates the related databounded entities from property change.
		/// </summary>
		/// <param name="e">The <see cref="PE.LabelProperties.AppChangedPropertiesEventArgs"/> instance containing the event data.</param>
		private void UpdateRelatedDataboundEntitiesFromPropertyChange(AppChangedPropertiesEventArgs e)
		{
			// Only the first data-bound entity among the changed ones drives propagation; the
			// targets are the other entities bound to the same data scheme, excluding
			// wiremark-generated rich text.
			var firstEntity = e.Entities.OfType<IDataBoundEntity>().FirstOrDefault(x => x.IsDataBound);
			if (firstEntity == null)
				return;

			var allAffected =
				ActiveRegion
					.GetDataAllBoundEntites(firstEntity.DataSchemeId)
					.Where(x => x != firstEntity && !((x as RichTextEntity)?.IsWiremarkGenerated() ?? false))
					.ToList();

			var allUnaffected = allAffected.ToList();

			// Both the before and after state of the driving entity are needed; if either is
			// missing, nothing is propagated.
			if (e.PreviousState.ContainsKey((EntityBase)firstEntity) && e.NewState.ContainsKey((EntityBase)firstEntity))
			{
				UpdateRelatedEntitiesFromPropertyChange(allUnaffected, e.PreviousState[(EntityBase)firstEntity],
					e.NewState[(EntityBase)firstEntity]);
			}
		}

		/// <summary>
		/// Related object copies are looked up across the whole LabelDesign, not just the active
		/// region; unlike the data-bound path, the state lookups here index directly.
		/// </summary>
		private void UpdateRelatedObjectCopiedEntitiesFromPropertyChange(AppChangedPropertiesEventArgs e)
		{
			var firstEntity = e.Entities.OfType<EntityWithDynamicProperties>()
				.FirstOrDefault(i => i.IsEntityObjectCopied());

			if (firstEntity == null)
				return;

			var allAffected = ObjectCopiesHelper.GetRelatedEntities(LabelDesign, firstEntity).ToList();
			var objectCopyId = Guid.Empty;
			// This id is compared with each target's copy id later to decide whether that target's
			// text is replaced along with its formatting.
			firstEntity.GetObjectCopiedId(out objectCopyId);

			UpdateRelatedEntitiesFromPropertyChange(allAffected, e.PreviousState[firstEntity],
				e.NewState[firstEntity], objectCopyId);
		}

		/// <summary>
		/// Updates the related entities from property change.
		/// </summary>
		/// <param name="allEntities">Entities to update.</param>
		/// <param name="previousState">The entity properties before changes were applied.</param>
		/// <param name="newState">The entities properties with the changes applied.</param>
		/// <param name="objectCopyId">The object copy identifier.</param>
		private void UpdateRelatedEntitiesFromPropertyChange(List<EntityBase> allEntities,
			IEntityProperties previousState, IEntityProperties newState, Guid objectCopyId = default)
		{
			// Returning before the events keeps listeners from seeing an update cycle when there
			// is nothing to update.
			if (allEntities == null || allEntities.Count == 0)
			{
				return;
			}

			UpdateRelatedEntitiesEvent?.Invoke(this, EventArgs.Empty);

			List<ZoneContainerEntity> allStackText = new List<ZoneContainerEntity>();
			List<ZoneContainerEntity> wireMarkedContainer = new List<ZoneContainerEntity>();
			// In line mode every target is treated as a RichTextEntity whose parent is a
			// ZoneContainerEntity; the casts below depend on that.
			if (IsLineMode)
			{
				//Find if the related changes have done Stack new line or not.
				// AddRemoveLinesToStackedText to be called only if there is change in Vertical allignment.
				bool doVertAlignmentCheck = false;
				var firstTextLine = (RichTextEntity)allEntities.First();
				// doVertAlignmentCheck becomes true when autofit differs between the selection and
				// the first target, when the rich-text value changed, or when the new state has no
				// rich-text properties but the previous one did; it stays false if the previous
				// state had none.
				if (((RichTextProperties)SelectionPropertiesInstance.RichTextProperties).AutoFit == firstTextLine?.AutoFit)
				{
					if (previousState is CompositeLabelEntityProperties prev &&
						prev.Get(typeof(RichTextProperties)) is not null)
					{
						if (newState is CompositeLabelEntityProperties composite &&
							composite.Get(typeof(RichTextProperties)) is not null)
						{
							if (((RichTextProperties)prev.Get(typeof(RichTextProperties))).Value !=
								((RichTextProperties)composite.Get(typeof(RichTextProperties))).Value)
							{
								doVertAlignmentCheck = true;
							}
						}
						else
						{
							doVertAlignmentCheck = true;
						}
					}
				}
				else
				{
					doVertAlignmentCheck = true;
				}


				var allEntityLinesToAdd = new List<EntityBase>();

				foreach (var textLine in allEntities)
				{
					// Each container is gathered once; wiremarked ones have wiremarking stopped
					// and are remembered so it can be restarted after the update.
					var aStackText = (ZoneContainerEntity)textLine.Parent;

					if (!allStackText.Contains(aStackText))
					{
						allStackText.Add(aStackText);

						if (aStackText.IsWiremarked)
						{
							wireMarkedContainer.Add(aStackText);
							aStackText.StopWireMark(false);
						}
					}

					// Blank lines are added as extra targets only when doVertAlignmentCheck is
					// false; for example, with the same value before and after, a container with
					// lines "A", "" and "B" gets formatting on all three.
					foreach (var richTextEntity in aStackText.LabelEntities.Cast<RichTextEntity>())
					{
						if (richTextEntity.Value.Text == String.Empty
							&& doVertAlignmentCheck == false)
							allEntityLinesToAdd.Add(richTextEntity);
					}
				}

				allEntities.AddRange(allEntityLinesToAdd);
				// Distinct drops blank lines that were already targets, so no entity is updated or
				// recorded twice.
				allEntities = allEntities.Distinct().ToList();
			}

			// Before-states are captured for each entity before anything is applied, for the undo
			// item.
			var originalEntities = new Dictionary<EntityBase, IEntityProperties>(allEntities.Count);

			var newEntities = new Dictionary<EntityBase, IEntityProperties>(allEntities.Count);

			foreach (var entity in allEntities)
			{
				originalEntities.Add(entity, GetEntityProperties(entity));
				// A fresh clone of newState is taken for each entity, and its property holders are
				// adjusted to that entity before being applied and recorded in newEntities.
				var displayState = (CompositeLabelEntityProperties)((ICloneable)newState).Clone();

				foreach (var prop in displayState)
				{
					if (prop is RichTextProperties richTextProps)
					{
						if (entity is RichTextEntity richTextEntity)
						{
							// The receiving entity keeps its own text unless it is an object copy
							// with the same copy id as the edited entity; for example, editing
							// text on a copy with id G also changes the text of every related
							// entity carrying G.
							if (!richTextEntity.IsEntityObjectCopied() || !richTextEntity.GetObjectCopiedId(out var copyId) || !copyId.Equals((Guid)objectCopyId))
							{
								richTextProps.Value = richTextEntity.Value.Text;
							}
							
							richTextProps.ApplyTo(richTextEntity);
							if (IsLineMode)
							{
								// In line mode only autofit-enabled lines are refitted, against
								// the entity's own bounds scaled by 96; with autofit off nothing
								// is refitted here.
								if (richTextProps.AutoFit == true)
								{
									var bounds = richTextEntity.GetBounds();
									AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richTextEntity, richTextEntity.Value, new System.Drawing.SizeF(bounds.Width * 96f, bounds.Height * 96f), false, false);
								}
							}
							else
							{
								UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
							}
						}
					}
					else if (prop is BarcodeProperties barcodeProps && entity is BarcodeEntity barcodeEntity && barcodeEntity.IsDataBound)
					{
						// Only data-bound barcodes take barcode properties, and they keep their
						// own value; the clone lets the size be recalculated only when density,
						// value or font actually changed.
						var existingBarcode = (BarcodeEntity)barcodeEntity.Clone();

						barcodeProps.Value = barcodeEntity.Value;

						barcodeProps.ApplyTo(barcodeEntity);

						if (!(existingBarcode.Density == barcodeEntity.Density && existingBarcode.Value == barcodeEntity.Value && existingBarcode.Font == barcodeEntity.Font))
						{
							Shapes.BarcodeShape.UpdateLabelEntitySize(barcodeEntity);
						}
					}
					else if (prop is EntityProperties entityProps)
					{
						// Mirror-linked and fixed-data-set entities keep their own position and
						// rotation while the other entity properties are still applied.
						if (entity.HasMirrorLinkedEntitiesKey() || (entity.HasFixedDataSetKey()))
						{
							entityProps.Position = entity.Position;
							entityProps.Rotation = entity.Rotation;
						}
						prop.ApplyTo(entity);
					}
					else
					{
						prop.ApplyTo(entity);
						if (prop is FontProperties && entity is RichTextEntity rtEntity)
							UpdateRichtextEntityBasedOnAutofitProperties(rtEntity);
					}

					// Every applied holder is gathered into one composite per entity, forming the
					// after-state of the undo item.
					if (newEntities.ContainsKey(entity))
						((CompositeLabelEntityProperties)newEntities[entity]).Add(prop);
					else
						newEntities.Add(entity, new CompositeLabelEntityProperties() { prop });
				}

				if (IsLineMode)
				{
					((RichTextEntity)entity).SetRichTextBoundsForZoneContainer();
				}
			}

			// One history item covers all targets, so a single undo restores every related entity
			// together.
			PushUndoItemsOnPropertyChanged(new PropertiesChangedHistoryItem(allEntities, originalEntities, newEntities), allEntities);

			if (IsLineMode)
			{
				bool refreshSpacing = false;
				// Spacing is refreshed only when both states carry stacked-text properties and
				// their vertical alignment differs.
				if (previousState is CompositeLabelEntityProperties prev &&
					newState is CompositeLabelEntityProperties composite1)
				{
					if (prev.Get(typeof(StackedTextProperties)) is StackedTextProperties prevStkTextProps &&
						composite1.Get(typeof(StackedTextProperties)) is StackedTextProperties compStkTextProps)
					{
						if (prevStkTextProps.VerticalAlignment !=
							compStkTextProps.VerticalAlignment)
						{
							refreshSpacing = true;
						}
					}
				}

				foreach (var zoneContainerEntity in allStackText)
				{
					// A container takes its vertical alignment from its first line.
					if (zoneContainerEntity.LabelEntities.FirstOrDefault() is RichTextEntity repText) zoneContainerEntity.VerticalAlignment = repText.VerticalTextAlignment;

					// Top-aligned containers need no movement; other alignments move their
					// entities before lines are added or removed.
					if (refreshSpacing && zoneContainerEntity.VerticalAlignment != PE.UDF.Enumerations.VerticalAlignment.Top)
						zoneContainerEntity.MoveEntitiesForBottomAndTopAlignment(false);

					zoneContainerEntity.AddRemoveLinesToStackedText(!refreshSpacing);

					zoneContainerEntity.ArrangeTextItems();
				}

				foreach (var container in wireMarkedContainer)
				{
					container.StartWireMark();

					for (int lineNumber = 0; lineNumber <= container.LineNumberOfLastOriginalText; lineNumber++)
					{
						var rte = container.LabelEntities.OfType<RichTextEntity>()
							.FirstOrDefault(rte => rte.LineNumber == lineNumber);
						if (rte != null)
							container.UpdateWiremarkLinkedEntitiesText(rte);
					}
				}
			}

			ResizeContinuousFitToContentLabelContents();

			// Raised last, after resizing, so listeners see the finished state.
			DoneUpdatingRelatedEntitiesEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds a before-state snapshot by loading every property holder from the entity and
		/// adding a clone of each one's original state.
		/// </summary>
		private static IEntityProperties GetEntityProperties(EntityBase theEntity)
		{
			PropertiesStorage propStore = new PropertiesStorage();
			propStore.LoadFrom(theEntity);

			CompositeLabelEntityProperties result = new CompositeLabelEntityProperties();
			foreach (var propHolder in propStore.PropertyHolders)
			{
				result.Add(propHolder.CloneOriginalState());
			}
			return result;
		}

		/// <summary>
		/// Applies the default properties of whichever zone holds the entity.
		/// </summary>
		private void ApplyDefaultToText(EntityBase entity)
		{
			var zoneId = ActiveRegion.LabelContents.FindZoneIdByLabelEntity(entity);
			GetDefaultProperties(zoneId).Apply(entity);
		}

		/// <summary>
		/// Returns true when no container holds any entity, including when the sequence is empty.
		/// </summary>
		bool AreContainersEmpty(IEnumerable<ZoneContainerEntity> allStackText)
		{
			bool allContainersEmpty = true;

			foreach (var container in allStackText)
			{
				if (container is ZoneContainerEntity zoneContainer && zoneContainer.LabelEntities.Count != 0)
				{
					allContainersEmpty = false;
				}
			}

			return allContainersEmpty;
		}

		/// <summary>
		/// Remove entities marked for deletion. Called from OnEntityMarkedForDelete()
		/// </summary>
		/// <param name="entitiesToDelete">Entities that are marked for deletion.</param>
		private bool CleanupWiremarkEntities(IEnumerable<EntityBase> entitiesToDelete)
		{
			// Clears all entities of each wiremarked container that holds a rich-text entity being
			// deleted; the result is true if at least one such container was cleared.
			bool wirmarkChangedByDeleting = false;
			// This next foreach loop is only to "clean up" any "dangling" wiremarked entities.  Why doesn't this occur when EntityBase.RemovedFromContainer() runs?

			foreach (var entityOfInterest in entitiesToDelete.OfType<RichTextEntity>())
			{
				if (entityOfInterest != null)
				{
					if (entityOfInterest.Parent is ZoneContainerEntity container)
					{
						if (container.IsWiremarked)
						{
							container.LabelEntities.Clear();
							wirmarkChangedByDeleting = true;
						}
					}
				}
			}

			return wirmarkChangedByDeleting;
		}

		/// <summary>
		/// Returns the first child view showing the given label number, or null if none matches.
		/// </summary>
		private LabelSurfaceView FindLabelSurfaceInChildren(int labelNumber)
		{
			return EditorSurfaceChildren.OfType<LabelSurfaceView>()
				.FirstOrDefault(labelSurface => labelSurface.MainSurface.LabelSurfaceNumber == labelNumber);
		}

		/// <summary>
		///     Replaces and inflates any VisualPlaceHolders with the appropriate visual.
		/// </summary>
		/// <param name="scrollY">The Y screen position..</param>
		/// <param name="height">The current height.</param>
		private void RealizeLabelSurfaces(double scrollY, double height)
		{
			double labelTop = 0.0;
			int labelIndex = 0;

			bool layoutNeedsUpdate = false;

			// Single display has no per-label views, so nothing is realized.
			if (CurrentDisplayType == Enums.DisplayType.Single) return;

			try
			{
				// The print-preview layout is created once and becomes this view's content; later
				// calls reuse it.
				if (_printPreviewLayout == null)
				{
					_printPreviewLayout = new PrintPreviewLayout(this);

					Content = _printPreviewLayout;
				}

				foreach (var labelSurface in ActiveRegion.LabelContents.ToList())
				{
					var labelHeight = GetLabelHeight(labelIndex);

					if (labelSurface.HasVisual == false)
					{
						var newLabelSurfaceView = new LabelSurfaceView(LabelDesign, labelIndex, this, IsPrintPreview);

						// Portrait output turns each new view by 90 degrees, from its top-left on
						// iOS and around its centre elsewhere, then shifts it right by the label
						// surface width.
						if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
						{
							if (DeviceInfo.Platform == DevicePlatform.iOS)
							{
								newLabelSurfaceView.RotateFromTopLeft(90);
							}
							else
							{
								newLabelSurfaceView.RotateAroundCenter(90);
							}

							newLabelSurfaceView.TranslationX = LabelSurfaceSize.Width;
						}

						_printPreviewLayout.Children.Add(newLabelSurfaceView);

						layoutNeedsUpdate = true;
					}
					// Marks every content as realized so later calls create no second view for it.
					labelSurface.HasVisual = true;
					labelTop += labelHeight * Scale + LabelSurfaceVerticalSpacing;

					labelIndex++;
				}

				// A pending selection request is cleared only once its view exists; otherwise it
				// stays pending for a later call.
				if (_selectLabelSurfaceOnRealize)
				{
					var labelSurface = FindLabelSurfaceInChildren(_labelNumberToSelectOnRealize);

					if (labelSurface != null)
					{
						labelSurface.MainSurface.SelectLabelSurface();
						_selectLabelSurfaceOnRealize = false;
						_labelNumberToSelectOnRealize = 0;
					}
				}

				if (layoutNeedsUpdate)
				{
					this.InvalidateMeasure();
				}
			}
			catch
			{
				// Failures are logged and swallowed; views added before the failure stay in the
				// layout.
				ProxyLogger.Instance.Info(GetType(), "Failed to realize label surfaces.");
			}
		}

		// Use LabelSurfaceVerticalSpacing, the label heights and _topMargin to compute top of child placeholder.
		public double GetChildTopLocation(int labelNumber)
		{
			// assume that each child placeholder is the same as the given label
			double childTop = 0.0;
			// Sums the height of the last label in each full row before labelNumber; for example,
			// with 3 columns and label 7, indices 2 and 5 are added, each with one spacing, before
			// _topMargin.
			int labelsPerRow = PartInfo.IsMultiColumn ? PartInfo.ColumnsPerSheet : 1;
			for (int indx = labelsPerRow - 1; indx < labelNumber; indx = indx + labelsPerRow)
			{
				childTop += GetLabelHeight(indx) + LabelSurfaceVerticalSpacing;
			}
			childTop += _topMargin;
			return childTop;
		}
		/// <summary>
		/// Returns the left coordinate.
		/// </summary>
		/// <param name="labelNumber">The label number.</param>
		/// <returns></returns>
		public double GetChildLeftLocation(int labelNumber)
		{
			double Left = 0;

			// Calculate the horizontal position of the label, for Multi-column labels!
			if (PartInfo.IsMultiColumn)
			{
				// For example, label 7 with 3 columns sits in column 1, so its left is one column
				// width, the multi-column width in screen dots divided by 3; single-column labels
				// are always at 0.
				var labelInRow = labelNumber % PartInfo.ColumnsPerSheet;
				var labelWidth =
					PartInfo.MulitColumnDimensionWidth
						.PartDimensionInInches()
						.InchesToScreenDots(true) / PartInfo.ColumnsPerSheet;

				Left = (labelInRow) * labelWidth;
			}
			return Left;
		}

		/// <summary>
		/// Returns the label with all label heights. Replaces uses of LayoutLength
		/// </summary>
		/// <param name="height">Height of the label.</param>
		/// <returns></returns>
		public double GetTotalHeight(double height)
		{
			double totalHeight = 0.0;
			int numberOfLabel = 0;
			//handle fit-to-content
			//if this is true, possibly is a fit to content label
			var first = ActiveRegion.LabelContents.Find(0);
			// Without an override length on label 0, or without LabelHeights, every label is taken
			// as the given height; for example, height 100, spacing 10 and 3 labels give 330
			// before margins.
			if ((first?.OverrideLabelLength == null) || LabelHeights == null)
				totalHeight = (height + LabelSurfaceVerticalSpacing) * ActiveRegion.LabelContents.Count() + _topMargin;
			else
			{
				numberOfLabel = LabelHeights.Count();
				for (int indx = 0; indx < numberOfLabel; indx++)
				{
					totalHeight += LabelHeights[indx];
					totalHeight += LabelSurfaceVerticalSpacing;
				}
			}

			totalHeight += _topMargin;
			return totalHeight;
		}
		#endregion

		private void UpdateRelatedEntities()
		{
			// The head item is removed before processing, so items queued meanwhile are handled in
			// this same loop; mirror and format links update only once the queue is empty, which
			// runs them once after a burst.
			while (_updateRelatedEventArgsList.Count > 0)
			{
				var args = _updateRelatedEventArgsList[0];
				_updateRelatedEventArgsList.Remove(args);

				UpdateRelatedDataboundEntitiesFromPropertyChange(args);
				UpdateRelatedObjectCopiedEntitiesFromPropertyChange(args);

				if (_updateRelatedEventArgsList.Count == 0)
				{
					UpdateMirrorLinkedEntitiesFromSelectedShape();
					UpdateFormatLinkedEntitiesFromSelectedShape();
				}
			}
			// Cleared only after the queue is drained.
			_updateRelatedEntitiesRunning = false;
		}
	}
}
