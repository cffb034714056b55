/*
 * Exposes a shared Pbgra32 pixel format through a static read-only property backed by a static
 * field.
 */
namespace PE.Renderers
{
    public class PixelFormats
    {
        static PixelFormat pbgra32_format;

        public PixelFormats()
        {
        }

        public static PixelFormat Pbgra32
        {
            get
            {
                return pbgra32_format;
            }
        }

    }
}
