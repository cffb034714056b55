/*
 * Adds two alignment converter instances to the tablet popup menu frame, one configured for the
 * round menu and one for the square menu.
 */
namespace BelneNor.PartialViews;
using BelneNor.ViewModels;
using BelneNor.Helpers;
using BelneNor.Converters;
using BelneNor.Models;
using BelneNor.Messages;
using Microsoft.Maui.Controls.Xaml;

public partial class EditorPagePopupMenuTablet : Frame
{
    #pragma warning disable CS0219 // Variable is assigned but never used
    /// <summary>
    /// Differs from the next field only in its isRoundMenuTablet flag.
    /// </summary>
    BoolToAlignementConverter _roundnessMenuAlignmentTablet = new BoolToAlignementConverter(isRoundMenuTablet: true);
    BoolToAlignementConverter _squareMenuAlignmentTablet = new BoolToAlignementConverter(isRoundMenuTablet: false);
    #pragma warning restore CS0219 // Variable is assigned but never used
}
