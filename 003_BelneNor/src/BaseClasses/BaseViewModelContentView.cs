/*
 * Uses the given view model as its binding context. Cleanup calls that view model's CleanUp while
 * BindingContext is still a ViewModel.
 */
using BelneNor.ViewModels;

using Microsoft.Maui.Controls;

namespace BelneNor.BaseClasses;

public class BaseViewModelContentView : ContentView
{
    public BaseViewModelContentView(ViewModel viewModel) : base()
    {
        BindingContext = viewModel;
    }

    public ViewModel ViewModel => BindingContext as ViewModel;

    public virtual void Cleanup()
    {
        ViewModel?.CleanUp();
    }
}
