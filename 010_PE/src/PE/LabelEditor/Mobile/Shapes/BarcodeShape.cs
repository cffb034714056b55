/*
 * Keeps a barcode shape's entity sized to what its renderer measures for the current content.
 * Before each draw, and after each property change that passes the renderer's data check, the
 * static UpdateLabelEntitySize measures the entity with its rotation cleared. It sets the width
 * from that measurement at 96 dots per inch, also sets the height for two-dimensional types, and
 * re-centres template barcodes. The property handler also shifts rotated barcodes so their centre
 * holds, then pushes the new rotated bounds into the absolute layout. Handle creation and handle
 * sizing limit which handles exist and which of them may resize.
 */
using System.Windows;
using System.Collections.Generic;
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using Color = Microsoft.Maui.Graphics.Color;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Handles;
using System.Linq;
using PE.LabelEditor.Mobile.Tools;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.Renderers;
using PE.LabelProperties;
using CymeNia.Logging;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class BarcodeShape : ShapeBase
    {
        #region fields

        /// <summary>
        /// Null when the entity is not a BarcodeEntity; OnLabelEntityPropertyChanged then skips all
        /// barcode sizing and returns the base result.
        /// </summary>
        private readonly BarcodeEntity _entity;
        /// <summary>
        /// Chosen by the entity's TypeId. The instance UpdateLabelEntitySize passes it on as a
        /// BarcodeRenderer, and if that cast gives null the static method fetches a renderer again.
        /// </summary>
        private readonly IRenderer _renderer;

        #endregion

        public BarcodeShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            _entity = LabelEntity as BarcodeEntity;
            _renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
        }

        protected override IList<HandleBase> CreateHandles(Color handleColor, Color secondaryColor, HandleType desiredHandles = HandleType.All)
        {
            var barcode = (BarcodeEntity)LabelEntity;
            // Two-dimensional barcode types get only the four corner handles, replacing whatever
            // set the caller asked for; other types keep the requested set.
            if (BarcodeTypesInfo.Barcodes2D.Contains(barcode.BarcodeType)) 
                desiredHandles = HandleType.TopLeft | HandleType.TopRight | HandleType.BottomLeft | HandleType.BottomRight;
            return base.CreateHandles(handleColor, secondaryColor, desiredHandles);
        }


        /// <summary>
        /// Runs the base sizing first, then sets AllowResize per handle from ResizePattern. Edge
        /// handles are set both ways, but corner handles are only ever switched off here, so
        /// otherwise they keep what the base set. For example, with DownAndRightOnly, BottomCenter
        /// and CenterRight may resize, TopCenter and CenterLeft may not, and of the corners only
        /// BottomRight is left untouched.
        /// </summary>
        internal override void UpdateHandleSizing(IList<HandleBase> handles)
        {
            base.UpdateHandleSizing(handles);

            foreach (var handle in handles)
            {
                var barcode = LabelEntity as BarcodeEntity;

                switch (handle.HandleType)
                {
                    case HandleType.BottomCenter:
                        if (ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.HorizontalOnly)
                            handle.AllowResize = false;
                        else handle.AllowResize = true;
                        break;
                    case HandleType.TopCenter:
                        if (ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.HorizontalOnly || ResizePattern == ResizeHandleType.DownAndRightOnly)
                            handle.AllowResize = false;
                        else handle.AllowResize = true;
                        break;
                    case HandleType.CenterLeft:
                        if (ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.VerticalOnly || ResizePattern == ResizeHandleType.DownAndRightOnly)
                            handle.AllowResize = false;
                        else handle.AllowResize = true;
                        break;
                    case HandleType.CenterRight:
                        if (ResizePattern == ResizeHandleType.None || ResizePattern == ResizeHandleType.VerticalOnly)
                            handle.AllowResize = false;
                        else handle.AllowResize = true;
                        break;
                    case HandleType.TopLeft:
                        if (ResizePattern != ResizeHandleType.Both || ResizePattern == ResizeHandleType.DownAndRightOnly)
                            handle.AllowResize = false;
                        break;
                    case HandleType.TopRight:
                        if (ResizePattern != ResizeHandleType.Both)
                            handle.AllowResize = false;
                        break;
                    case HandleType.BottomLeft:
                        if (ResizePattern != ResizeHandleType.Both)
                            handle.AllowResize = false;
                        break;
                    case HandleType.BottomRight:
                        if (ResizePattern != ResizeHandleType.Both && ResizePattern != ResizeHandleType.DownAndRightOnly)
                            handle.AllowResize = false;
                        break;
                }
            }
        }

        #region OnLabelEntityPropertyChanged

        public override bool OnLabelEntityPropertyChanged(AppChangedPropertiesEventArgs e)
        {
            //Need to reflect the property changes in the label poco object
            var rv = base.OnLabelEntityPropertyChanged(e);

            // Without a barcode entity the base result is returned as is.
            if (_entity == null)
                return rv;

            // Invalid content stops the update and reports false; this method then changes neither
            // size nor position.
            if (!_renderer.IsDataValid(_entity))
                return false;

            //The size of the barcode is always adjusted according to the barcode content

            var originalWidthInInches = _entity.Width;
            var originalHeightInInches = _entity.Height;
            // The old size was kept so the size change made here can be measured below.
            this.UpdateLabelEntitySize();

            // A rotated barcode is shifted back by half the size change on each axis, so its
            // centre stays fixed; for example, a width growing from 1.0 to 1.4 inches moves X left
            // by 0.2.
            if (_entity.Rotation != 0)
                _entity.Position = new System.Drawing.PointF((float)(_entity.Position.X - ((_entity.Width - originalWidthInInches) / 2)), (float)(_entity.Position.Y - ((_entity.Height - originalHeightInInches) / 2)));

            // The renderer's bounds, converted from dots to inches, decide the final width; the
            // height keeps the value set by UpdateLabelEntitySize.
            var boundConstraint = _renderer.CalculateBounds(_entity, false);
            var boundsInInches = boundConstraint.DotsToInches();

            _entity.Width = boundsInInches.Width;

            // The view's layout bounds are refreshed from the rotated screen bounds so the shape
            // moves and resizes on screen.
            Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this, this.RotatedBoundsInScreenDots.ToMauiRectangle());

            return true;
        }

        #endregion

        public override void Draw(bool forceDrawOniOs = false)
        {
            // The entity is resized to its content before each draw, so the base drawing sees the
            // measured size whenever the data is valid.
            UpdateLabelEntitySize();
            base.Draw(forceDrawOniOs);
        }

        public void UpdateLabelEntitySize()
        {
            BarcodeShape.UpdateLabelEntitySize(this.LabelEntity as BarcodeEntity, this._renderer as BarcodeRenderer);
        }

        /// <summary>
        /// Sizes the barcode entity to its measured content and re-centres template barcodes
        /// </summary>
        public static void UpdateLabelEntitySize(BarcodeEntity barcodeEntity, BarcodeRenderer renderer = null)
        {
            // Falls back to the factory renderer for the entity's TypeId; if that is not a
            // BarcodeRenderer, or the data is invalid, nothing changes.
            if (renderer == null)
                renderer = RendererFactory.GetRenderer(barcodeEntity.TypeId) as BarcodeRenderer;

            if (renderer == null)
                return;

            if (!renderer.IsDataValid(barcodeEntity))
                return;

            // The centre of the current bounds is taken before resizing; it is used only for
            // template barcodes below.
            System.Drawing.PointF center = new RectangleF(barcodeEntity.Position, new System.Drawing.SizeF((float)barcodeEntity.Width, (float)barcodeEntity.Height)).GetCenter();
            var originalRotation = barcodeEntity.Rotation;
            // Rotation is cleared during Measure so the unrotated size comes back, and it is
            // restored straight after.
            barcodeEntity.Rotation = 0;
            System.Drawing.SizeF barcodeSizeInDots = renderer.Measure(barcodeEntity);
            barcodeEntity.Rotation = originalRotation;
            // Converts at 96 dots per inch: a measured 192 dots gives 2.0 inches.
            barcodeEntity.Width = barcodeSizeInDots.Width / 96.0;

            // Only these two-dimensional types take their height from the measurement; other
            // barcodes keep their existing height.
            if (barcodeEntity.BarcodeType == BarcodeType.QR ||
                barcodeEntity.BarcodeType == BarcodeType.Aztec ||
                barcodeEntity.BarcodeType == BarcodeType.DataMatrix ||
                barcodeEntity.BarcodeType == BarcodeType.MicroPDF417 ||
                barcodeEntity.BarcodeType == BarcodeType.PDF417 ||
                barcodeEntity.BarcodeType == BarcodeType.GS1DataMatrix)
                barcodeEntity.Height = barcodeSizeInDots.Height / 96.0;

            if (barcodeEntity.IsTemplate)
            {
                // A template anchored at its centre keeps that centre. The prototype's bounds
                // supply it when a prototype exists, and otherwise the centre taken before
                // resizing is used. For example, centre (2, 1) with a new size of 1.0 x 0.5 puts
                // Position at (1.5, 0.75). Any other anchor only logs a warning and leaves
                // Position unchanged.
                if (barcodeEntity.RotationAnchor == PositionPoint.Center)
                {
                    var templateShapeInLabel = barcodeEntity.TemplatePrototype;
                    if (templateShapeInLabel != null)
                        center = (templateShapeInLabel.GetBounds()).GetCenter();

                    barcodeEntity.Position = new System.Drawing.PointF((float)(center.X - barcodeEntity.Width / 2), (float)(center.Y - barcodeEntity.Height / 2));
                }
                else ProxyLogger.Instance.Warn(typeof(BarcodeShape), "UpdateLabelEntitySize doesn't support RotationAnchor.", 
                    nameof(UpdateLabelEntitySize));
            }
        }
    }
}
