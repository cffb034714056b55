using CommunityToolkit.Mvvm.Messaging.Messages;
using BelneNor.Controls;
using BelneNor.ViewModels;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries the selected PreviewLabelView as its Value so receivers can act on that exact
    /// preview.
    /// </summary>
    internal sealed class LabelPreviewSelectedMessage : ValueChangedMessage<PreviewLabelView>
    {
        public LabelPreviewSelectedMessage(PreviewLabelView value) : base(value)
        {
        }
    }
}
