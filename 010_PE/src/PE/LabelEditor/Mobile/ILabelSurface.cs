/*
 * Minimal contract for a surface that holds labels. It exposes the labels as a mutable IList
 * together with a number that identifies the surface.
 */
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using PE.LabelProperties;
using PE.PrinterServices;
using PE.Renderers;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Renderers;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Utility_Classes;
using PE.UDF;
using PE.LabelEditor.Mobile.Tools;

namespace PE.LabelEditor.Mobile
{
    public interface ILabelSurface
    {
        IList<Label> Labels { get; }

        int LabelSurfaceNumber { get; }
    }
}
