/*
 * ContentView base that gives subclasses an overridable, empty Cleanup hook.
 */
using BelneNor.ViewModels;

using Microsoft.Maui.Controls;

namespace BelneNor.BaseClasses;

public class BaseContentView : ContentView
{
    public BaseContentView() : base()
    {
        
    }

    public virtual void Cleanup()
    {

    }
}
