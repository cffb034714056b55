/*
 * Abstract ContentView that holds an entity and its selection properties, and can swap its content
 * for a drawer view and back again. Subclasses may override Cleanup, whose default does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using BelneNor.Navigation;
using PE.LabelProperties;
using CymeNia.UDF;

namespace BelneNor.BaseClasses;

public abstract class PropertyViewBase : ContentView
{
    private View _originalView;

    protected PropertyViewBase(EntityBase entity, SelectionProperties selectionProperties)
    {
        Entity = entity;
        SelectionPropertiesInstance = selectionProperties;
    }

    public void AdvanceDrawerToView(object sender, AdvanceDrawerEventArgs e)
    {
        // Only one level is remembered: a second advance saves the first drawer view, so
        // ReturnDrawer then restores that view rather than the original content.
        _originalView = Content;
        Content = e.NewView;
    }

    public void ReturnDrawer(object sender, EventArgs eventArgs)
    {
        Content = _originalView;
    }

    public EntityBase Entity { get; protected set; }

  

    public SelectionProperties SelectionPropertiesInstance { get; private set; }
    public virtual void Cleanup(bool cleanViewModel = false)
    {
        
    }
}
