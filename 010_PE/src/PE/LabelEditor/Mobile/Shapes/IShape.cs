/*
 * Contract between the editor and one drawable shape bound to a label entity. It covers selection
 * state, bounds in screen dots and in inches (plain and rotated), grouping through a parent
 * container and a selection group, edit sessions, moving, resizing, rotating and hit testing.
 * Callers can query capability flags such as CanMove, CanRotate or CanOpenForEditing before
 * acting. Lifecycle hooks signal when a shape is added to or removed from a label, and when moves
 * and resizes start or finish.
 */
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelEditor.Mobile.Shapes.ShapeGroup;
using PE.LabelProperties;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.Shapes
{
    public interface IShape
    {
        //  Event to signal the mousedown event to the drawing/rendering level
        event EventHandler ForceDrawEvent;

        // The "document object" that this shape is associated with.
        EntityBase LabelEntity { get; }

        bool IsDoubleTapped { get; set; }

        bool IsSelected { get; }

        int OwnerLabelNumber { get; }

        bool CanMove { get; set; }

        bool CanPrint { get; }

        bool CanSelect { get; }

        ResizeHandleType ResizePattern { get; }

        Guid MouseDownTool { get; set; }

        // Bounds In Screen Dots
        RectangleF BoundsInScreenDots { get; }

        /// <summary>
        /// Bounds after ShapeRotation is applied, in the same screen-dot unit as
        /// BoundsInScreenDots.
        /// </summary>
        RectangleF RotatedBoundsInScreenDots { get; }

        // Bounds In Inches
        RectangleF BoundsInInches { get; }

        RectangleF RotatedBoundsInInches { get; }

        // The Parent Group
        IShapeContainer ParentGroup { get; set; }

        SelectionShape SelectionGroup { get; set; }

        Guid ConfigTypeId { get; }

        double ShapeRotation { get; set; }

        bool IsOpenForEditing { get; }

        bool CanOpenForEditing { get; set; }

        bool CanRotate { get; set; }

        bool CanGroupResize { get; set; }

        bool CanDataBind { get; }

        bool IsLocked { get; set; }

        Color SelectionPrimaryColor { get; set; }

        Color SelectionSecondaryColor { get; set; }

        bool ShowBoundsHandles { get; set; }

        PointF? SelectionPoint { get; set; }

        bool AllowReselection { get; set; }

        Region Region { get; set; }

        void Draw(bool forceDrawOniOs = false);

        void Select();

        void Deselect();

        void MoveAndDrawHandles();

        bool OpenForEditing();

        bool OpenForEditing(PointF openPosition);

        void CloseEditing();

        /// <summary>
        /// Overload that lets the caller choose whether changes are committed on close.
        /// </summary>
        void CloseEditing(bool commitChanges);

        void CommitEditingChanges();

        void CancelEditingChanges();

        /// <summary>
        /// Takes a MAUI Rect in screen dots, while the other bounds use System.Drawing types.
        /// </summary>
        void SetShapeBounds(Rect boundsInScreenDots);

        void MoveShape(PointF startPosition, bool preserveIsTemplate);

        void SetShapeSize(SizeF size);

        void ResizeShape(double horizontalFactor, double verticalFactor, PointF anchorPoint);

        /// <summary>
        /// The extra ResizeType picks whether the horizontal or the vertical factor is used.
        /// </summary>
        void ResizeShape(double horizontalFactor, double verticalFactor, PointF anchorPoint, ResizeType sizeType);

        void ScaleShape(double scaleFactor);

        Color GetDrawColor(Color entityColor);

        /// <summary>
        /// Returns an IShape rather than a bool, so a container can report which inner shape was
        /// hit.
        /// </summary>
        IShape HitTestInShape(PointF hitPoint);

        void Rotate(double degrees);

        /// <summary>
        /// Two lookups for the same entity, one by Guid id and one by object.
        /// </summary>
        bool ContainsLabelEntityId(Guid labelEntityId);

        bool ContainsLabelEntity(EntityBase labelEntity);

        bool OnLabelEntityPropertyChanged(AppChangedPropertiesEventArgs e);

        IEnumerable<EntityBase> GetLabelObjects();

        void ShapeAddedToLabel();

        void ShapeRemovingFromLabel();

        void SetOpacity(double opacity);

        void InvalidateSelectionOutline();

        void OnResizeStarted();

        void OnMovingStarted();

        void OnMovingFinished();

        void RaiseDeselectionRequest();

        void RaiseSelectionRequest();
    }
}
