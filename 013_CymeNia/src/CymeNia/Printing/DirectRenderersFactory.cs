/*
 * Picks a renderer for a label entity by comparing its TypeId with a fixed set of ids, and returns
 * a new renderer on each call. Any unmatched id gets a DirectBaseRenderer.
 */
using System;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public class DirectRenderersFactory
    {


        public static IDirectLabelObjectRenderer GetRenderer(EntityBase labelEntity)
        {
            // Each id here must equal the SupportedTypeId of the renderer it returns, because
            // those renderers throw NotSupportedException for any other id. A null labelEntity
            // causes a NullReferenceException when TypeId is read.
            if (labelEntity.TypeId == new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"))
            {
                return new DirectRichTextRenderer();
            }
            else if (labelEntity.TypeId == new Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6"))
            {
                return new DirectRectangleRenderer();
            }
            else if (labelEntity.TypeId == new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3"))
            {
                return new DirectLineRenderer();
            }
            else if (labelEntity.TypeId == new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3"))
            {
                return new DirectPolyPolyLineRenderer();
            }
            else if (labelEntity.TypeId == new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E"))
            {
                return new DirectImageRenderer();
            }
            else if (labelEntity.TypeId == new Guid("43186070-E858-4A40-AFBC-25245C4823F6"))
            {
                return new DirectZoneContainerEntityRenderer();
            }
            else return new DirectBaseRenderer();
        }
    }
}
