/*
 * Adds to the renderer contract fitting text into a size, optionally with a results cache, and
 * computing an entity's whitespace thickness.
 */
using CymeNia.Common.Framework;
using CymeNia.UDF;
using System.Collections.Generic;
using System.Drawing;

namespace PE.Renderers;

public interface ITextRenderer : IRenderer
{
	AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds);
	AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds, IDictionary<string, IList<AutoFitData>> cache);

	Thickness CalculateWhitespace(EntityBase labelObject);
}
