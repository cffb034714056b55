/*
 * Supplies fixed solid-color brushes as static properties. Every getter builds a new
 * SolidColorBrush on each read, so two reads of the same property give separate instances rather
 * than one cached brush.
 */
using System.Drawing;
using Microsoft.Maui.Controls;

namespace PE.Renderers
{
    public static class Brushes
    {
        public static SolidColorBrush Black
        {
            get
            {
                // Alpha 255 with red, green and blue at 0 gives opaque black.
                return new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
        }         
        public static SolidColorBrush White
        {
            get
            {
                // Alpha 255 with every channel at 255 gives opaque white.
                return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }
        public static SolidColorBrush Gray
        {
            get
            {
                return new SolidColorBrush(Color.Gray);
            }
        }
        public static SolidColorBrush Tomato
        {
            get
            {
                return new SolidColorBrush(Color.Tomato);
            }
        }
        public static SolidColorBrush Transparent
        {
            get
            {
                return new SolidColorBrush(Color.Transparent);
            }
        }
    }
}
