/*
 * Undoes and redoes switching rich-text entities into or out of reverse-colour display. Each
 * ReverseTextColorChangedEntity holds one text with its old and new flag and can apply either one,
 * taking the background colour as an argument. The history item applies all of them, using the
 * active region's background colour at the time of the call.
 */
using CymeNia.UDF;
using System.Drawing;
using PE.LabelEditor.Mobile;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Color = System.Drawing.Color;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ReverseTextColorChangedEntity
    {
        private readonly bool _previousIsReverseColor;
        private readonly bool _newIsReverseColor;

        public RichTextEntity Text { get; }

        public ReverseTextColorChangedEntity(RichTextEntity labelEntity, bool previousIsReverseColor, bool newIsReverseColor)
        {
            Text = labelEntity;
            _previousIsReverseColor = previousIsReverseColor;
            _newIsReverseColor = newIsReverseColor;
        }

        /// <summary>
        /// A reversed text gets the passed label colour as its background, otherwise a transparent
        /// one; the colour is not stored, so it reflects the region as it is when the method runs.
        /// </summary>
        public void SetNewReverseTextColor(Color labelColor)
        {
            Text.IsReverseColor = _newIsReverseColor;
            if (Text.IsReverseColor)
                Text.BackColor = labelColor;
            else
                Text.BackColor = Color.Transparent;
        }

        public void SetPreviousReverseTextColor(Color labelColor)
        {
            Text.IsReverseColor = _previousIsReverseColor;
            if (Text.IsReverseColor)
                Text.BackColor = labelColor;
            else
                Text.BackColor = Color.Transparent;
        }
    }

    public class ReverseTextColorChangedHistoryItem : IHistoryItemEx, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly IEnumerable<ReverseTextColorChangedEntity> _changedEntities;
        private readonly int[] _affectedLabels;

        /// <summary>
        /// Built afresh on every read from the current records, skipping any record without a text.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                IList<EntityBase> entityList = new List<EntityBase>(
                    _changedEntities
                    .Where(x => x.Text != null)
                    .Select(x => x.Text));

                return new ReadOnlyCollection<EntityBase>(entityList);
            }
        }
        public IEditorSurface EditorSurface { get; set; }

        public ReverseTextColorChangedHistoryItem(RichTextEntity text, bool previousIsReverseColor, bool newIsReverseColor)
            : this(new[] { new ReverseTextColorChangedEntity(text, previousIsReverseColor, newIsReverseColor) })
        { }

        public ReverseTextColorChangedHistoryItem(IEnumerable<ReverseTextColorChangedEntity> changedEntities)
        {
            _changedEntities = changedEntities;
            // Label numbers are computed once here; changedEntities itself is kept as given and
            // enumerated again on each Undo and Redo.
            _affectedLabels = changedEntities
                .Select(x => x.Text)
                .GetLabelNumbers()
                .ToArray();
        }

        /// <summary>
        /// Requires EditorSurface, with an active region, to be set before the call.
        /// </summary>
        public void Undo()
        {
            foreach (var entity in this._changedEntities)
            {
                entity.SetPreviousReverseTextColor(EditorSurface.ActiveRegion.BackColor);
            }
        }

        public void Redo()
        {
            foreach (var entity in this._changedEntities)
            {
                entity.SetNewReverseTextColor(EditorSurface.ActiveRegion.BackColor);
            }
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _affectedLabels;
        }
    }
}
