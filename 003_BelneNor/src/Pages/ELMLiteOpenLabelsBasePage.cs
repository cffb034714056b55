/*
 * Declares the page contract for loading the list of recently opened files.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.Pages;

public abstract class ELMLiteOpenLabelsBasePage : ContentPage
{
    public abstract void LoadRecentFiles();
}
