using Microsoft.Maui.Layouts;

namespace BelneNor.Controls
{
    /// <summary>
    /// Lays its children out left to right at their own sizes, starting a new row when the next child does
    /// not fit in the width.
    /// </summary>
    public class WrapLayout : FlexLayout
    {
        public WrapLayout()
        {
            Direction = FlexDirection.Row;
            Wrap = FlexWrap.Wrap;
            JustifyContent = FlexJustify.Start;
            AlignItems = FlexAlignItems.Start;
            AlignContent = FlexAlignContent.Start;
        }
    }
}
