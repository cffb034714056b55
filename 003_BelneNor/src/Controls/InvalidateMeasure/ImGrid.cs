/*
 * Lets outside code call the Grid's protected InvalidateMeasure.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.Controls.InvalidateMeasure;

public class ImGrid : Grid
{
    public void DoInvalidateMeasure()
    {
        InvalidateMeasure();
    }
}
