/*
 * Settings page showing voice how-to examples, with its title text taken from the Localize
 * extension on a resource key.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;

namespace BelneNor.Pages.Settings;

public partial class VoiceHowToExamplesPage : BaseContentPage
{
    public new string Title => "VoiceHowToExamplesTitle".Localize();

    public VoiceHowToExamplesPage()
    {
        InitializeComponent();
        // The page is its own binding source, so its XAML bindings read this page's properties,
        // such as Title.
        BindingContext = this;
    }
}
