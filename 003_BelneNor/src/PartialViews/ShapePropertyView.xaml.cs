/*
 * Shows and edits the line width and fill of the selected shape in a property panel. Getters read
 * from SelectionPropertiesInstance.PolyLineProperties. Setters write there, call
 * ApplyChanges(false) and raise change notification. Each setter takes
 * EditorPage.SingleUiPropertyLockObject with a non-blocking TryEnter, so a change made while
 * another holder has the lock is dropped rather than queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using PE.LabelProperties;
using CymeNia.UDF;
using BelneNor.BaseClasses;
using BelneNor.Pages;
using PE.LabelProperties.PropertyHolders;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ShapePropertyView : PropertyViewBase
{
    /// <summary>
    /// Allowed widths, shared by every instance; the up/down buttons step to the next larger or
    /// smaller entry.
    /// </summary>
    private static readonly List<double> _lineWidthValues = new List<double> { 1, 2, 3, 4, 5, 6 };
    private System.Windows.Input.ICommand _isFilledCommand;

    public ShapePropertyView(EntityBase entity, SelectionProperties selectionPropertiesInstance)
        : base(entity, selectionPropertiesInstance)
    {
        InitializeComponent();
        // XAML bindings resolve against this view's own properties.
        BindingContext = this;
    }

    public System.Windows.Input.ICommand IsFilledCommand
    {
        get
        {
            if(_isFilledCommand == null)
            {
                // Created once on first read; each run flips IsFilled through its private setter,
                // so the lock and ApplyChanges path apply.
                _isFilledCommand = new Command(() => { IsFilled = !IsFilled; });
            }
            return _isFilledCommand;
        }
    }

    /// <summary>
    /// True when any polyline of a PolyPolyLineEntity is closed; false for other entity types.
    /// </summary>
    public new bool IsPolyClosed
    {
        get
        {
            bool result = false;
            PolyPolyLineEntity ppe = Entity as PolyPolyLineEntity;
            if (ppe != null)
            {
                foreach (PolyLine line in ppe.PolyLines)
                {
                    if (line.Closed)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
    }

    public List<double> LineWidthPickerList => _lineWidthValues;

    public double LineWidth
    {
        get
        {
            // Displayed width is thickness times 96, rounded: 0.02 gives 1.92, shown as 2; with no
            // PolyLineProperties it reads 1.
            double lineThickness = (SelectionPropertiesInstance.PolyLineProperties?.LineThickness * 96) ?? 1;
            return Math.Round(lineThickness, 0);
        }
        set
        {
            // Compares against the rounded getter, so setting the displayed value does nothing.
            if (LineWidth != value)
            {
                // If the lock is held elsewhere, the new value is discarded and no change
                // notification is raised.
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        SelectionPropertiesInstance.PolyLineProperties.LineThickness = value / 96;
                        SelectionPropertiesInstance.ApplyChanges(false);
                        OnPropertyChanged();
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }
        }
    }

    public bool IsFilled
    {
        get { return SelectionPropertiesInstance.PolyLineProperties.IsFilled ?? false; }
        private set
        {
            if (IsFilled != value)
            {
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        // Toggling fill raises a thinner line to 1/96, so the displayed width
                        // becomes at least 1.
                        if (SelectionPropertiesInstance.PolyLineProperties.LineThickness < 1d / 96)
                        {
                            SelectionPropertiesInstance.PolyLineProperties.LineThickness = 1d / 96;
                        }
                        SelectionPropertiesInstance.PolyLineProperties.IsFilled = value;
                        SelectionPropertiesInstance.ApplyChanges(false);
                        OnPropertyChanged();
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }
        }
    }

    void LineWidthUp_OnClicked(object sender, EventArgs e)
    {
        if (LineWidth < LineWidthPickerList.Max())
        {
            // From width 3 this picks 4, the smallest list value above the current one.
            LineWidth =
                (from value in LineWidthPickerList where value > LineWidth select value)
                .Min();
        }
    }

    void LineWidthDown_OnClicked(object sender, EventArgs e)
    {
        if (LineWidth > LineWidthPickerList.Min())
        {
            // From width 3 this picks 2; at 1 the guard stops any change.
            LineWidth =
                (from value in LineWidthPickerList where value < LineWidth select value)
                .Max();
        }
    }
}
