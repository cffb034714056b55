/*
 * A Label subclass that adds no behaviour and has an empty constructor.
 */
using Android.Content.Res;
using Microsoft.Maui.Controls;

namespace BelneNor.Controls;

public class StyledLabel : Label
{
    public StyledLabel()
    {
    }
}
