//Resources/Enums/HandleType.cs

using System;

namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Bit flags, so handles combine with |; All is 1+2+4+...+128 = 255, the eight resize handles,
    /// and leaves out Move (256) and MoveVertex (512).
    /// </summary>
    [Flags]
    public enum HandleType
    {
        None =          0,
        TopLeft =       1,
        TopCenter =     2,
        TopRight =      4,
        BottomLeft =    8,
        BottomCenter =  16,
        BottomRight =   32,
        CenterLeft =    64,
        CenterRight =   128,
        Move =          256,
        MoveVertex =    512,
        All =           TopLeft | TopCenter | TopRight | BottomLeft | BottomCenter 
                            | BottomRight | CenterLeft | CenterRight
    }
}
