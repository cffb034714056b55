/*
 * Declares a renderer that takes one label entity together with the DirectRenderData for the page
 * and returns nothing.
 */
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace CymeNia.Printing;

[CLSCompliant(false)]
public interface IDirectLabelObjectRenderer
{
  void Render(EntityBase labelEntity, DirectRenderData renderData);
}
