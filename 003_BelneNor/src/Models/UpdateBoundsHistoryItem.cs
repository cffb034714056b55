/*
 * Records an entity's bounds before and after a move or resize so the change can be undone. The
 * constructor reads the old bounds from the entity, so it must be built before the new bounds are
 * applied. Redo and Undo write all four edges back as the TopBounds, LeftBounds, RightBounds and
 * BottomBounds properties.
 */
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using Microsoft.Maui.Graphics;


namespace BelneNor.Models
{
    public class UpdateBoundsHistoryItem : IHistoryItem
    {
        private readonly double _oldTop;
        private readonly double _oldLeft;
        private readonly double _oldRight;
        private readonly double _oldBottom;
        private readonly double _newTop;
        private readonly double _newLeft;
        private readonly double _newRight;
        private readonly double _newBottom;
        private readonly EntityWithDynamicProperties _updatedEntity;


        /// <summary>
        /// The new edges come from the Rect; for example, x 10, y 20, width 30, height 40 gives
        /// Left 10, Top 20, Right 40, Bottom 60.
        /// </summary>
        public UpdateBoundsHistoryItem(EntityWithDynamicProperties entity, Rect newBounds)
        {
            this._updatedEntity = entity;
            this._oldTop = entity.GetTopBound();
            this._oldLeft = entity.GetLeftBound();
            this._oldRight = entity.GetRightBound();
            this._oldBottom = entity.GetBottomBound();
            this._newTop = newBounds.Top;
            this._newLeft = newBounds.Left;
            this._newRight = newBounds.Right;
            this._newBottom = newBounds.Bottom;
        }

        /// <summary>
        /// The constructor does not apply the new bounds, so they take effect only through Redo or
        /// through the caller.
        /// </summary>
        public void Redo()
        {
            _updatedEntity.SetProperty("TopBounds", _newTop);
            _updatedEntity.SetProperty("LeftBounds", _newLeft);
            _updatedEntity.SetProperty("RightBounds", _newRight);
            _updatedEntity.SetProperty("BottomBounds", _newBottom);
        }

        /// <summary>
        /// Writes back the four values captured at construction, in the same order as Redo.
        /// </summary>
        public void Undo()
        {
            _updatedEntity.SetProperty("TopBounds", _oldTop);
            _updatedEntity.SetProperty("LeftBounds", _oldLeft);
            _updatedEntity.SetProperty("RightBounds", _oldRight);
            _updatedEntity.SetProperty("BottomBounds", _oldBottom);
        }
    }
}
