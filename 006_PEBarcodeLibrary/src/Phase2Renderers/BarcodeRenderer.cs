/*
 * Adapts barcode entities to the shared renderer interface by checking that the entity is a
 * BarcodeEntity and handing drawing, sizing and validation to a CommonBarcodeRenderer. Results
 * from that helper are in entity units and are multiplied by the base class's Density to give
 * screen sizes and positions. Overloads that take variable data write it into the entity's Value,
 * call the helper, then write the old Value back, so the entity is briefly mutated and calls on
 * the same entity should not overlap. Render turns the entity position into a screen point, picks
 * an opacity, and logs rather than propagates drawing errors.
 */
using System;
using System.Drawing;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Phase2Renderers;

/// <summary>
/// This class is responsible for rendering barcodes onto a given DrawingContext.
/// </summary>
public class BarcodeRenderer : RendererBase
{
    /// <summary>
    /// Created once per renderer and reused for every draw, measure and validity call.
    /// </summary>
    private readonly CommonBarcodeRenderer _commonBarcodeRenderer;

    public BarcodeRenderer(double density)
        : base(density)
    {
        _commonBarcodeRenderer = new CommonBarcodeRenderer();
    }
    public override void Render(DrawingContext drawingContext, Brush brush, Pen pen,
        EntityBase labelObject, DrawMode drawMode)
    {
        // Callers without overrides get a default RenderOverride, so both paths share one
        // implementation.
        var renderOverrides = new RenderOverride();
        Render(drawingContext, brush, pen, labelObject, drawMode, renderOverrides);
    }

    public override void Render(DrawingContext drawingContext, Brush brush, Pen pen,
        EntityBase labelObject, DrawMode drawMode,
        RenderOverride renderOverrides)
    {
        if (drawingContext == null)
        {
            throw new ArgumentException("DrawingContext cannot be null.");
        }

        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }

        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        // Don't render this object if it's hidden and we're in normal mode, but proceed if we're in design mod (so that the end user can still see the object position.)
        if (!barcodeEntity.CanShowOnScreen && drawMode == DrawMode.Design)
        {
            return;
        }

        // Entity position is scaled into screen units; for example, Position (2, 3) with Density
        // 10 gives (20, 30) before the override offset is added.
        var point = new PointF((float)(barcodeEntity.Position.X * Density), (float)(barcodeEntity.Position.Y * Density));
        point = point.Offset(renderOverrides.GetPositionOffset().X, renderOverrides.GetPositionOffset().Y);

        // Full opacity by default; in design mode, objects that won't print, or template objects
        // when the override asks for graying, are drawn at half opacity.
        double opacity = 1;
        if ((drawMode == DrawMode.Design || drawMode == DrawMode.Design) && 
            (!labelObject.CanPrint || 
            (labelObject.IsTemplate && renderOverrides.ShouldGrayTemplateObjects())))
        {
            opacity = 0.5;
        }

        // Any exception from the helper is logged and swallowed, so one bad barcode draws nothing
        // instead of aborting the caller's render pass.
        try
        {
            _commonBarcodeRenderer.Render(barcodeEntity, drawingContext, point,
                labelObject.ForeColor, opacity, drawMode);
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, string.Empty);
        }
    }

    public override SizeF Measure(EntityBase labelObject, object variableData)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }
        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        // A non-string or null variable data value is measured as an empty string.
        var variableDataString = string.Empty;
        if (variableData is string)
        {
            variableDataString = (string)variableData;
        }

        // temporarily use the variable data to calculate the bounds
        var backupText = barcodeEntity.Value;
        // Temporarily swap in the variable data because the helper measures from the entity's
        // Value; it is restored right after measuring.
        barcodeEntity.Value = variableDataString;

        var size = _commonBarcodeRenderer.CalculateBounds(barcodeEntity);

        var result = new SizeF((float)size.Width, (float)size.Height);

        // reset the original value
        barcodeEntity.Value = backupText;

        // scale the size by the density
        return new SizeF((float)(result.Width * Density), (float)(result.Height * Density));
    }

    public override SizeF Measure(EntityBase labelObject)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }
        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        // Measures with the entity's current Value, unlike the overload that takes variable data.
        var size = _commonBarcodeRenderer.CalculateBounds(barcodeEntity);

        var result = new SizeF((float)size.Width, (float)size.Height);

        return new SizeF((float)(result.Width * Density), (float)(result.Height * Density));
    }

    public override RectangleF CalculateBounds(EntityBase labelObject)
    {
        // Bounds include rotation by default.
        return CalculateBounds(labelObject, true);
    }

    public override RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }

        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        // Rotation is applied only when includeRotation asks for it.
        return CalculateBounds(barcodeEntity, barcodeEntity.Value, includeRotation);
    }

    public override RectangleF CalculateBounds(EntityBase labelObject,
        object variableData, bool includeRotation)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }
        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        var variableDataString = string.Empty;
        if (variableData is string)
        {
            variableDataString = (string)variableData;
        }

        var backupText = barcodeEntity.Value;
        barcodeEntity.Value = variableDataString;
        var size = _commonBarcodeRenderer.CalculateBounds(barcodeEntity);

        // reset the original value
        barcodeEntity.Value = backupText;

        // Now get the size in UDF
        var origin = new PointF((float)(barcodeEntity.Position.X * Density),
            (float)(barcodeEntity.Position.Y * Density));
        // Origin and size are both scaled by Density, so the rectangle is in screen units.
        var screenSize = new SizeF((float)(size.Width * Density), (float)(size.Height * Density));

        var returnBounds = new RectangleF(origin, screenSize);

        // Handle rotation
        if (includeRotation)
        {
            // Rotating about the rectangle's own centre keeps the box centred; TransformBounds
            // returns the axis-aligned box around the rotated rectangle, so a 100 by 20 box at 90
            // degrees becomes 20 by 100 with the same centre.
            var center = returnBounds.GetCenter();
            var rotateTransform = new RotateTransform(barcodeEntity.Rotation, center.X
                , center.Y);
            returnBounds = rotateTransform.TransformBounds(returnBounds);
        }

        return returnBounds;
    }

    public override bool IsDataValid(EntityBase labelObject)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }

        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        // Validates the entity's current Value.
        return _commonBarcodeRenderer.IsBarcodeValid(labelObject).IsValidBarcode();
    }

    public override bool IsDataValid(EntityBase labelObject, object variableData)
    {
        if (labelObject == null)
        {
            throw new ArgumentException("labelObject cannot be null.");
        }

        if (!(labelObject is BarcodeEntity))
        {
            throw new ArgumentException("labelObject must be a BarcodeEntity");
        }

        var barcodeEntity = (BarcodeEntity)labelObject;

        var backupText = barcodeEntity.Value;
        // Unlike the other variable-data overloads, this is a direct cast with no empty-string
        // fallback; the original Value is put back after validation.
        barcodeEntity.Value = (string)variableData;

        var result = _commonBarcodeRenderer.IsBarcodeValid(barcodeEntity).IsValidBarcode();
        barcodeEntity.Value = backupText;

        return result;
    }
}
