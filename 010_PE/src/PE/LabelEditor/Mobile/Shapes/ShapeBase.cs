/*
 * Wraps one label entity in a MAUI view so the mobile label editor can show, select, move, resize,
 * rotate and edit it. Most properties read and write straight through to LabelEntity, so the
 * entity holds the geometry in inches and the view only mirrors it. SetShapeBounds and MoveShape
 * place the view with AbsoluteLayout.SetLayoutBounds, using the rotated bounds converted to screen
 * dots. Selection handles come from CreateShapeHandles, which stores the zoom, computes rotated
 * corner and edge points, and then turns resizing off according to ResizePattern. Changes to
 * printing, rotation, locking and position also raise the region's LastPrintableLabelNbr to this
 * shape's label number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Maui.Devices;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using PE.Renderers;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Handles;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelEditor.Mobile.Shapes.ShapeGroup;
using PE.LabelProperties;
using PointF = System.Drawing.PointF;
using Region = CymeNia.UDF.Region;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Shapes
{
    /// <summary>
    /// Base view for label shapes; it keeps no geometry of its own, and most members dereference
    /// LabelEntity without a null check, so they expect an entity to be set.
    /// </summary>
    public class ShapeBase : Microsoft.Maui.Controls.View, IShape
    {
        /// <summary>
        /// Selection group this shape belongs to, if any; it is only stored and returned here.
        /// </summary>
        private SelectionShape _selectionGroup;
        /// <summary>
        /// Zoom captured by CreateShapeHandles and handed to each handle by CreateHandle; it holds
        /// the last value given and is 0 until handles are first created.
        /// </summary>
        private double _zoom;
        #region Constructor
        /// <summary>
        /// Protected, so instances come from subclasses, such as those ShapeFactory builds;
        /// labelNumber is the value UpdateLastPrintableLabelNbr compares against the region's last
        /// printable label.
        /// </summary>
        protected ShapeBase(EntityBase labelEntity, int labelNumber)
        {
            LabelEntity = labelEntity;
            OwnerLabelNumber = labelNumber;
        }
        #endregion

        #region Properties

        public EntityBase LabelEntity { get; protected set; }
		/// <summary>
		/// Set by callers; Deselect clears it together with IsSelected.
		/// </summary>
		public bool IsDoubleTapped { get; set; }
        public bool IsSelected { get; protected set; }
        public int OwnerLabelNumber { get; protected set; }

        public virtual bool CanMove
        {
            get { return LabelEntity.CanMove; }
            set { LabelEntity.CanMove = value; }
        }

        /// <summary>
        /// The getter reads false when there is no entity, but the setter dereferences LabelEntity
        /// and then raises the region's last printable label number.
        /// </summary>
        public bool CanPrint
        {
            get { return this.LabelEntity?.CanPrint ?? false; }
            set 
			{
				this.LabelEntity.CanPrint = value;
				this.UpdateLastPrintableLabelNbr();
			}
        }

        public virtual bool CanSelect
        {
            get { return LabelEntity.CanSelect; }
            set { LabelEntity.CanSelect = value; }
        }

        public virtual ResizeHandleType ResizePattern
        {
            get { return LabelEntity.ResizePattern; }
            set { LabelEntity.ResizePattern = value; }
        }

        #region ----- MouseDown ------
        public Guid MouseDownTool { get; set; }

        #endregion


        /// <summary>
        /// Unrotated bounds; CalculateCornerHandlePositions uses them as the source rectangle that
        /// it rotates for the handles.
        /// </summary>
        public virtual RectangleF BoundsInScreenDots
        {
            get { return BoundsInInches.InchesToScreenDots(); }
        }

        /// <summary>Returns the bounding rectangle translated into inches.</summary>
        public virtual RectangleF BoundsInInches
        {
            // The entity's Position is taken as the top-left corner; width and height are narrowed
            // from double to float.
            get { return new RectangleF(LabelEntity.Position, new SizeF((float) LabelEntity.Width, (float) LabelEntity.Height)); }
        }

        /// <summary>Returns the bounding rectangle translated to screen dots and also rotated to 
        /// mirror the shapes rotation.</summary>
        /// <remarks>This rectangle will be potentially non-orthogonal.</remarks>
        public virtual RectangleF RotatedBoundsInScreenDots
        {
            get
            {
                return RotatedBoundsInInches.InchesToScreenDots();
            }
        }

        /// <summary>Returns the bounding rectangle translated to inches and also rotated to 
        /// mirror the shapes rotation.</summary>
        /// <remarks>This rectangle will be potentially non-orthogonal.</remarks>
        public virtual RectangleF RotatedBoundsInInches
        {
            get
            {
                // The pivot is the top-left corner or the centre, as RotationAnchor says;
                // CalculateCornerHandlePositions and Rotate pick their pivot by the same rule, so
                // the layout, the handles and the entity agree.
                var r = BoundsInInches;
                var pt = LabelEntity.RotationAnchor == PositionPoint.TopLeft ? r.Location : r.GetCenter();
                r = r.Rotate(pt, LabelEntity.Rotation);
                return r;
            }
        }

        /// <summary>
        /// ShapeFactory sets this after construction for most shape types.
        /// </summary>
        public Guid ConfigTypeId { get; internal set; }
        
        public virtual double ShapeRotation
        {
            get { return LabelEntity.Rotation; }
            set
            {
                // Writing the rotation also raises the last printable label number.
                LabelEntity.Rotation = value;
                UpdateLastPrintableLabelNbr();
            }
        }

        #region ----- Grouping ------

        private IShapeContainer m_parentGroup;

        public IShapeContainer ParentGroup
        {
            get { return m_parentGroup; }
            set { m_parentGroup = value; }
        }

        public SelectionShape SelectionGroup
        {
            get { return _selectionGroup; }
            set { _selectionGroup = value; }
        }
        #endregion

        /// <summary>
        /// Private setter: only OpenForEditing and CloseEditing change it.
        /// </summary>
        public virtual bool IsOpenForEditing { get; private set; }

        public bool CanOpenForEditing { get; set; }
        
        public bool CanRotate { get; set; }
        
        public bool CanGroupResize { get; set; }

        public virtual bool CanDataBind 
        { 
            get { return LabelEntity.SupportsDataBinding; }
        }

        public virtual bool IsLocked
        {
            get { return LabelEntity.IsLocked; }
            set
            {
                LabelEntity.IsLocked = value;
                UpdateLastPrintableLabelNbr();
            }
        }

        /// <summary>
        /// Read from the entity's parent region and possibly null, which
        /// UpdateLastPrintableLabelNbr checks; assigning throws NotSupportedException.
        /// </summary>
        public virtual Region Region
        {
            get { return LabelEntity.ParentRegion; }
            set { throw new NotSupportedException(); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// &amp; binds tighter than ||, so the event fires on every Android call but on iOS only
        /// when forceDrawOniOs is true, and never on other platforms. MoveAndDrawHandles and
        /// InvalidateSelectionOutline call this without the flag, so on iOS they raise nothing.
        /// </summary>
        public virtual void Draw(bool forceDrawOniOs = false)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android
                || DeviceInfo.Platform == DevicePlatform.iOS & forceDrawOniOs)
            {
                ForceDrawEvent?.Invoke(this, EventArgs.Empty);
            }
        }
		
		/// <summary>
		/// Only sets the flag; RaiseSelectionRequest is what notifies listeners.
		/// </summary>
		public void Select()
        {
            this.IsSelected = true;
        }
        
        public void Deselect() 
        {
            this.IsSelected = false;
            this.IsDoubleTapped = false;
        }

        /// <summary>
        /// Hook run by CloseEditing(true); it is empty here.
        /// </summary>
        public virtual void CommitEditingChanges()
        {
        }

        public virtual void OnResizeStarted() {}

        /// <summary>
        /// Converts the incoming screen-dot bounds to inches and turns the size change into factors
        /// for the entity's own Resize, so the entity scales itself rather than having its width
        /// and height assigned. The old position and size are saved first so they can be restored
        /// when the result is not finite.
        /// </summary>
        public virtual void SetShapeBounds(Microsoft.Maui.Graphics.Rect boundsInScreenDots)
        {
            var currentPosition = LabelEntity.Position;
            var currentWidth = LabelEntity.Width;
            var currentHeight = LabelEntity.Height;
            
            try
            {
                var pe_rect = boundsInScreenDots
                    .ScreenDotsToInches()
                    .ToCymeNiaRectangle();

                LabelEntity.Position = pe_rect.Location;
                var newWidth = pe_rect.Width;
                var newHeight = pe_rect.Height;
                // Example: a width of 2 in resized to 3 in gives a factor of 1.5. Zero over zero
                // gives NaN and skips the resize; a nonzero width over a zero width gives
                // infinity, which passes this check and is left to the check after Resize.
                var widthFactor = newWidth / LabelEntity.Width;
                var heightFactor = newHeight / LabelEntity.Height;

                if (!double.IsNaN(widthFactor) && !double.IsNaN(heightFactor))
                {
                    LabelEntity.Resize(widthFactor, heightFactor);

                    // Checks the entity after Resize: a NaN position, or a NaN or infinite width
                    // or height, restores the saved position, width and height and leaves the
                    // layout untouched.
                    if (double.IsNaN(LabelEntity.Position.X) || double.IsNaN(LabelEntity.Position.Y) ||
                        double.IsNaN(LabelEntity.Width) || LabelEntity.Width == double.PositiveInfinity ||
                        LabelEntity.Width == double.NegativeInfinity || double.IsNaN(LabelEntity.Height) ||
                        LabelEntity.Height == double.PositiveInfinity ||
                        LabelEntity.Height == double.NegativeInfinity)
                    {
                        ProxyLogger.Instance.Warn(this.GetType(),
                            $"Invalid entity bounds: ({LabelEntity.Position.X}, {LabelEntity.Position.Y}, {LabelEntity.Width}, {LabelEntity.Height}).");
                        LabelEntity.Position = currentPosition;
                        LabelEntity.Width = currentWidth;
                        LabelEntity.Height = currentHeight;
                        return;
                    }

                     // The view is laid out over the rotated bounds so that it covers the shape as
                     // it is drawn.
                     Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this, RotatedBoundsInScreenDots.ToMauiRectangle());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the current bounds and are not rethrown.
                ProxyLogger.Instance.Error(this.GetType(), ex,
                    $"Error when attempting to set the shape bounds: incoming rect {BoundsInScreenDots}.");
            }
        }

        /// <summary>
        /// A single shape answers every hit with itself; the point is not tested.
        /// </summary>
        public virtual IShape HitTestInShape(PointF hitPoint)
        {
            return this;
        }

        public virtual bool ContainsLabelEntity(EntityBase labelEntity)
        {
            return LabelEntity == labelEntity;
        }

        public virtual bool OnLabelEntityPropertyChanged(AppChangedPropertiesEventArgs e)
        {
            return false;
        }

        public virtual IEnumerable<EntityBase> GetLabelObjects()
        {
            // Builds a new one-item list on each call.
            return new List<EntityBase> {LabelEntity};
        }

        public virtual void ShapeAddedToLabel() {}

        public event EventHandler ForceDrawEvent;

        #endregion

        /// <summary>
        /// The zoom has to be stored before CreateHandles runs, because CreateHandle reads _zoom
        /// for each handle it creates.
        /// </summary>
        public IList<HandleBase> CreateShapeHandles(Microsoft.Maui.Graphics.Color handleColor,
            Microsoft.Maui.Graphics.Color secondaryColor, double zoom)
        {
            _zoom = zoom;
            return CreateHandles(handleColor, secondaryColor);
        }
        
        /// <summary>
        /// Only ever raises LastPrintableLabelNbr, never lowers it: with owner 3 and a current
        /// value of 1 it becomes 3, and with owner 0 and a current value of 2 it stays 2. It does
        /// nothing when the entity has no region.
        /// </summary>
        protected void UpdateLastPrintableLabelNbr()
        {
	        if (Region == null)
		        return;

	        if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
	        {
		        Region.LabelContents.LastPrintableLabelNbr = OwnerLabelNumber;
	        }
        }
		
		/// <summary>
		/// First refreshes the entity state for this label, then computes the corners, whose
		/// rectangle and transform also feed the edge midpoints. Each handle gets the opposite
		/// point as its anchor, for example TopLeft with BottomRight, and only the types flagged in
		/// desiredHandles are created. UpdateHandleSizing runs last and can only turn resizing off
		/// on top of what CreateHandle set.
		/// </summary>
		protected virtual IList<HandleBase> CreateHandles(Microsoft.Maui.Graphics.Color handleColor, Microsoft.Maui.Graphics.Color secondaryColor, HandleType desiredHandles = HandleType.All)
        {
	        var retVal = new List<HandleBase>();
            LabelEntity?.UpdateEntityState(OwnerLabelNumber);

            CalculateCornerHandlePositions(out var rcSelect, out var rotateTransform,
	            out var topLeft, out var bottomRight, out var topRight, out var bottomLeft);

            CalculateMiddleHandlePositions(rcSelect, rotateTransform, out var topMiddle, out var bottomMiddle, out var leftMiddle, out var rightMiddle);

            if(desiredHandles.HasFlag(HandleType.TopCenter)) retVal.Add(CreateHandle(topMiddle, bottomMiddle, HandleType.TopCenter, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.BottomCenter)) retVal.Add(CreateHandle(bottomMiddle, topMiddle, HandleType.BottomCenter, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.CenterLeft)) retVal.Add(CreateHandle(leftMiddle, rightMiddle, HandleType.CenterLeft, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.CenterRight)) retVal.Add(CreateHandle(rightMiddle, leftMiddle, HandleType.CenterRight, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.TopLeft)) retVal.Add(CreateHandle(topLeft, bottomRight, HandleType.TopLeft, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.BottomRight)) retVal.Add(CreateHandle(bottomRight, topLeft, HandleType.BottomRight, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.TopRight)) retVal.Add(CreateHandle(topRight, bottomLeft, HandleType.TopRight, handleColor, secondaryColor));
            if(desiredHandles.HasFlag(HandleType.BottomLeft)) retVal.Add(CreateHandle(bottomLeft, topRight, HandleType.BottomLeft, handleColor, secondaryColor));

	        UpdateHandleSizing(retVal);

            return retVal;
        }

        /// <summary>
        /// Get the four rotated points representing the center edge selection handles.
        /// </summary>
        internal void CalculateMiddleHandlePositions(RectangleF sourceRect, RotateTransform rotateTransform, out PointF topMiddle, out PointF bottomMiddle, out PointF leftMiddle, out PointF rightMiddle)
        {
	        // Rotation is bucketed into quarter turns centred on 0, 90, 180 and 270, and the edge
	        // midpoints are relabelled so that the names follow the rotated shape; for 45 up to
	        // 135, topMiddle is the rotated midpoint of the right edge. Any value below 45,
	        // negative values included, and any value from 315 up takes the first branch.
	        if (ShapeRotation >= 315 || ShapeRotation < 45)
	        {
		        topMiddle = rotateTransform.Transform(sourceRect.MiddleTop());
		        bottomMiddle = rotateTransform.Transform(sourceRect.MiddleBottom());
		        leftMiddle = rotateTransform.Transform(sourceRect.MiddleLeft());
		        rightMiddle = rotateTransform.Transform(sourceRect.MiddleRight());
	        }
	        else if (ShapeRotation >= 45 && ShapeRotation < 135)
	        {
		        topMiddle = rotateTransform.Transform(sourceRect.MiddleRight());
		        bottomMiddle = rotateTransform.Transform(sourceRect.MiddleLeft());
		        leftMiddle = rotateTransform.Transform(sourceRect.MiddleTop());
		        rightMiddle = rotateTransform.Transform(sourceRect.MiddleBottom());
	        }
	        else if (ShapeRotation >= 135 && ShapeRotation < 225)
	        {
		        topMiddle = rotateTransform.Transform(sourceRect.MiddleBottom());
		        bottomMiddle = rotateTransform.Transform(sourceRect.MiddleTop());
		        leftMiddle = rotateTransform.Transform(sourceRect.MiddleRight());
		        rightMiddle = rotateTransform.Transform(sourceRect.MiddleLeft());
	        }
	        else
	        {
		        topMiddle = rotateTransform.Transform(sourceRect.MiddleLeft());
		        bottomMiddle = rotateTransform.Transform(sourceRect.MiddleRight());
		        leftMiddle = rotateTransform.Transform(sourceRect.MiddleBottom());
		        rightMiddle = rotateTransform.Transform(sourceRect.MiddleTop());
	        }
        }

        /// <summary>
        /// Get the four rotated points representing the corner edge selection handles.
        /// </summary>
        internal void CalculateCornerHandlePositions(out RectangleF sourceRect, out RotateTransform rotateTransform, out PointF topLeft, out PointF bottomRight, out PointF topRight, out PointF bottomLeft)
        {
	        // The source rectangle is the unrotated screen-dot bounds. The pivot is its centre
	        // unless the entity anchors rotation at the top-left, as in RotatedBoundsInInches, and
	        // the same transform is returned for the edge midpoints.
	        sourceRect = new RectangleF(BoundsInScreenDots.X,
				        BoundsInScreenDots.Y,
				        BoundsInScreenDots.Width,
				        BoundsInScreenDots.Height);
            var prntCenter = sourceRect.GetCenter();
            
            if(LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
	            prntCenter = sourceRect.Location;
            
            rotateTransform = new RotateTransform(ShapeRotation,(double)prntCenter.X,(double)prntCenter.Y);

            // The corners keep their own names whatever the rotation, unlike the edge midpoints.
            topLeft = rotateTransform.Transform(sourceRect.Location);
            bottomRight = rotateTransform.Transform(sourceRect.BottomRight());
            topRight = rotateTransform.Transform(sourceRect.TopRight());
            bottomLeft = rotateTransform.Transform(sourceRect.BottomLeft());
        }

        protected virtual HandleBase CreateHandle(PointF handlePoint, PointF anchorPoint, HandleType handleTypeEnum, Microsoft.Maui.Graphics.Color handleColor, Microsoft.Maui.Graphics.Color secondaryHandleColor)
        {
	        // Uses the zoom that CreateShapeHandles stored.
	        var handle = HandleBase.CreateHandle(handleTypeEnum, this, handleColor, secondaryHandleColor, _zoom);
            handle.Location = handlePoint.ToMauiPoint();
            handle.AnchorPoint = anchorPoint.ToMauiPoint();

            handle.CornerRadius = 50;
            // A locked shape passes its lock on to every handle.
            handle.IsLocked = IsLocked;

            // If this is a LabelEntity (i.e. PictureShape), then do not allow 
            // resize if the source says CanResize = false.
            if (LabelEntity != null && (LabelEntity.CanResize == false || LabelEntity.Rotation != 0))
                handle.AllowResize = false;

            return handle;
        }

        /// <summary>
        /// The rules, read from the switch: None turns off all eight handles; HorizontalOnly turns
        /// off top and bottom centre and every corner; VerticalOnly turns off left and right centre
        /// and every corner; DownAndRightOnly turns off top centre, centre left and every corner
        /// except bottom right; Both leaves every handle as it was. This method only ever clears
        /// AllowResize.
        /// </summary>
        internal virtual void UpdateHandleSizing(IList<HandleBase> handles)
        {
	        foreach (var handle in handles)
	        {
		        switch (handle.HandleType)
		        {
                    case HandleType.BottomCenter:
                        if(ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.HorizontalOnly) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.TopCenter:
                        if(ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.HorizontalOnly || ResizePattern == ResizeHandleType.DownAndRightOnly) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.CenterLeft:
                        if(ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.VerticalOnly || ResizePattern == ResizeHandleType.DownAndRightOnly) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.CenterRight:
                        if(ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.VerticalOnly) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.TopLeft:
                        if(ResizePattern != ResizeHandleType.Both || ResizePattern == ResizeHandleType.DownAndRightOnly) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.TopRight:
                        if(ResizePattern != ResizeHandleType.Both) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.BottomLeft:
                        if(ResizePattern != ResizeHandleType.Both) 
                            handle.AllowResize = false;
                        break;
                    case HandleType.BottomRight:
                        if(ResizePattern != ResizeHandleType.Both && ResizePattern != ResizeHandleType.DownAndRightOnly) 
                            handle.AllowResize = false;
                        break;
		        }
            
	        }
        }

        #region Selection, editing and transform members of IShape

        public Microsoft.Maui.Graphics.Color SelectionPrimaryColor { get; set; }

        public Microsoft.Maui.Graphics.Color SelectionSecondaryColor { get; set; }

        public bool ShowBoundsHandles { get; set; }

        /// <summary>The point (in screen dots) at which the shape was last opened for editing.</summary>
        public PointF? SelectionPoint { get; set; }

        public bool AllowReselection { get; set; }

        public event EventHandler SelectionRequested;

        public event EventHandler DeselectionRequested;

        /// <summary>Redraws the shape so that its handles follow its bounds.</summary>
        public virtual void MoveAndDrawHandles()
        {
            Draw();
        }

        public virtual void InvalidateSelectionOutline()
        {
            Draw();
        }

        /// <summary>
        /// Refused when editing is not allowed or the shape is locked; opening a shape that is
        /// already open returns true again.
        /// </summary>
        public bool OpenForEditing()
        {
            if (!CanOpenForEditing || IsLocked)
                return false;

            IsOpenForEditing = true;
            return true;
        }

        public bool OpenForEditing(PointF openPosition)
        {
            // The point is stored even when opening is refused.
            SelectionPoint = openPosition;
            return OpenForEditing();
        }

        public void CloseEditing()
        {
            CloseEditing(true);
        }

        public void CloseEditing(bool commitChanges)
        {
            // Closing a shape that is not open does nothing, so neither the commit hook nor the
            // cancel hook runs.
            if (!IsOpenForEditing)
                return;

            if (commitChanges)
                CommitEditingChanges();
            else
                CancelEditingChanges();

            IsOpenForEditing = false;
        }

        public virtual void CancelEditingChanges()
        {
        }

        /// <summary>
        /// Moves the shape's entity to the given position in inches. A template entity stops being
        /// a template unless preserveIsTemplate is set.
        /// </summary>
        public virtual void MoveShape(PointF startPosition, bool preserveIsTemplate)
        {
            // The position is in inches and is taken as the top-left corner; the layout follows
            // using the rotated bounds.
            LabelEntity.Position = startPosition;
            if (!preserveIsTemplate)
                LabelEntity.IsTemplate = false;

            Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this, RotatedBoundsInScreenDots.ToMauiRectangle());
            UpdateLastPrintableLabelNbr();
        }

        /// <summary>Gives the shape a new size in inches, keeping its position.</summary>
        public virtual void SetShapeSize(SizeF size)
        {
            // Goes through SetShapeBounds, so the new size becomes Resize factors and a non-finite
            // result is rolled back.
            SetShapeBounds(new RectangleF(LabelEntity.Position, size).InchesToScreenDots().ToMauiRectangle());
        }

        public void ResizeShape(double horizontalFactor, double verticalFactor, PointF anchorPoint)
        {
            var bounds = BoundsInInches;
            // Scales the distance from the anchor, so the anchor stays fixed: an X of 2 with an
            // anchor X of 1 and a factor of 2 gives 1 + (2 - 1) × 2 = 3, and the width doubles.
            var x = anchorPoint.X + (bounds.X - anchorPoint.X) * horizontalFactor;
            var y = anchorPoint.Y + (bounds.Y - anchorPoint.Y) * verticalFactor;
            var newBounds = new RectangleF((float)x, (float)y, (float)(bounds.Width * horizontalFactor), (float)(bounds.Height * verticalFactor));
            SetShapeBounds(newBounds.InchesToScreenDots().ToMauiRectangle());
        }

        /// <summary>
        /// Resizes keeping the aspect ratio: sizeType names the factor that is applied both ways.
        /// </summary>
        public void ResizeShape(double horizontalFactor, double verticalFactor, PointF anchorPoint, ResizeType sizeType)
        {
            // Any sizeType other than UseHorizontal uses the vertical factor for both directions.
            var factor = sizeType == ResizeType.UseHorizontal ? horizontalFactor : verticalFactor;
            ResizeShape(factor, factor, anchorPoint);
        }

        public void ScaleShape(double scaleFactor)
        {
            // Anchors at the top-left corner, so that corner stays put while the width and height
            // grow or shrink.
            ResizeShape(scaleFactor, scaleFactor, BoundsInInches.Location);
        }

        public Microsoft.Maui.Graphics.Color GetDrawColor(Microsoft.Maui.Graphics.Color entityColor)
        {
            // Returns the entity colour unchanged.
            return entityColor;
        }

        /// <summary>Turns the shape by the given degrees about the point its rotation is anchored to.</summary>
        public virtual void Rotate(double degrees)
        {
            var r = BoundsInInches;
            // The pivot is chosen as in RotatedBoundsInInches: the top-left corner or the centre.
            var pt = LabelEntity.RotationAnchor == PositionPoint.TopLeft ? r.Location : r.GetCenter();
            LabelEntity.Rotate(pt, degrees);
            UpdateLastPrintableLabelNbr();
        }

        public virtual bool ContainsLabelEntityId(Guid labelEntityId)
        {
            // False when there is no entity, unlike most members here, which dereference
            // LabelEntity directly.
            return LabelEntity != null && LabelEntity.ID == labelEntityId;
        }

        public void SetOpacity(double opacity)
        {
            Opacity = opacity;
        }

        public virtual void ShapeRemovingFromLabel() {}

        public virtual void OnMovingStarted() {}

        public virtual void OnMovingFinished() {}

        /// <summary>
        /// Raises the event for listeners to act on; IsSelected is not changed here.
        /// </summary>
        public void RaiseSelectionRequest()
        {
            SelectionRequested?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseDeselectionRequest()
        {
            DeselectionRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
