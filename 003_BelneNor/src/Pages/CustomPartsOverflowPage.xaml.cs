/*
 * Displays a page of text either as a bound list of strings or as one description, chosen by a
 * flag passed to the constructor, with a back command that pops the navigation stack.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using CymeNia.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static BelneNor.Common;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CustomPartsOverflowPage : BaseContentPage
{
    /// <summary>
    /// Created once on first read; any exception from OnBack is logged instead of propagating.
    /// </summary>
    public ICommand BackCommand => _backCommand ?? (_backCommand = new AsyncCommand(OnBack, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back on custom parts overflow page.")));
    private ICommand _backCommand;

    public string TitleText { get; set; }
    public string DescriptionText { get; set; }
    public IEnumerable<string> ListItems { get; set; }
    public static readonly BindableProperty IsListViewProperty =
        BindableProperty.Create(nameof(IsListView), typeof(bool), typeof(CustomPartsOverflowPage), false, BindingMode.OneWay);

    public bool IsListView
    {
        get => (bool)GetValue(IsListViewProperty);
        set => SetValue(IsListViewProperty, value);
    }

    public CustomPartsOverflowPage(string titleText, IEnumerable<string> content, bool isListView)
    {
        // The page is its own binding source, and these plain properties are set before
        // InitializeComponent so the bindings read their final values.
        BindingContext = this;
        TitleText = titleText;
        IsListView = isListView;
        if (IsListView)
            ListItems = content;
        else if (content != null) DescriptionText = content.ElementAt(0);

        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    private async Task OnBack()
    {
        await CustomNavigation.PopAsync();
    }

}
