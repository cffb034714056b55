/*
 * Content page that loads its markup, and when given a view model also passes it to the base and
 * binds to it.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;

namespace BelneNor.Pages.Settings;

public partial class EditorSettingsPage : BaseContentPage
{
    public EditorSettingsPage()
    {
        InitializeComponent();
    }

    public EditorSettingsPage(ViewModel model) : base(model)
    {
        InitializeComponent();
        BindingContext = model;
    }
}
