/*
 * Declares one static list of line width values on the partial ObjectPropertyView class, so every
 * instance of the view shares the same six entries.
 */
using CloudFileProvider.UI.Mobile;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelneNor.Controls;
using BelneNor.ELM.Internal;
using BelneNor.Views;
using BelneNor.Views.Flyouts;
using LocalizationResourceManager.Maui;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Nager.Country.Currencies;
using PE.LabelProperties;
using PE.MonitoringEngine;
using CymeNia.Common;
using CymeNia.UDF;
using SkiaSharp.Extended.Svg;
using static BelneNor.ELM.ObjectProperties.ObjectPropertiesHelper;
using Binding = Microsoft.Maui.Controls.Binding;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using Point = Microsoft.Maui.Graphics.Point;
using CymeNia.Drawing;
using Microsoft.Maui;
using static BelneNor.Services.LocalizationService.ELMResources;


namespace BelneNor.PartialViews;

public partial class ObjectPropertyView : ContentView
{
    /// <summary>
    /// The list is built once for the type and shared by all instances. Its values ascend in steps
    /// of 1, so index 0 holds 1, index 5 holds 6, and each value equals its index plus one.
    /// </summary>
    static readonly List<double> _lineWidthValues = [1d, 2d, 3d, 4d, 5d, 6d];
}
