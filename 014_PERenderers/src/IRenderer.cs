/*
 * Common renderer contract: draw an entity in a DrawMode with or without overrides, measure it,
 * compute its bounds with or without rotation, and check its data, with overloads taking variable
 * data.
 */
using CymeNia.UDF;
using System.Drawing;

namespace PE.Renderers;

public interface IRenderer
{
	void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides);
	void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode);
	SizeF Measure(EntityBase labelObject);
	SizeF Measure(EntityBase labelObject, object variableData);
	RectangleF CalculateBounds(EntityBase labelObject);
	RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation);

	RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation);
	bool IsDataValid(EntityBase labelObject);
	bool IsDataValid(EntityBase labelObject, object variableData);
}
