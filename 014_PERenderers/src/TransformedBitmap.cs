/*
 * Pairs a bitmap with a transform to apply to it; BeginInit and EndInit do nothing.
 */
using CymeNia.UDF;

namespace PE.Renderers
{
    public class TransformedBitmap
    {
        public IBitmapImage Source { get; set; }
        public Microsoft.Maui.Controls.Shapes.Transform Transform { get; set; }

        public void BeginInit()
        {

        }

        public void EndInit()
        {
            
        }
    }
}
