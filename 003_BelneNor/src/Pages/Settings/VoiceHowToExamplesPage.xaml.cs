using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using BelneNor.BaseClasses;
using BelneNor.Presentation.Services;

namespace BelneNor.Pages.Settings;

public partial class VoiceHowToExamplesPage : BaseContentPage
{
    /// <summary>
    /// Heading is looked up on every read from the localized voice strings.
    /// </summary>
    public string Title => VoiceI18n.Instance["VoiceHowToExamplesTitle"];
}
