/*
 * Container shape for stacked text lines, exposing the selected line numbers, wiremark mode and
 * its zone container.
 */
using System.Collections.Generic;
using CymeNia.UDF;


namespace PE.LabelEditor.Mobile.Shapes.Interfaces
{
    public interface IStackedTextShape : IShapeContainer, IShape
    {
        IEnumerable<int> SelectedLineNumbers { get; }

        bool IsWiremarkMode { get; }

        ZoneContainerEntity GetZoneContainer();
    }
}
