/*
 * Requires derived pages to expose a settable command that dismisses the page.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace BelneNor.Pages;

public abstract class ELMLiteUserProfessionBasePage : ContentPage
{
    public abstract ICommand DismissPageCommand { get; set; }
}
