using System;
using System.Drawing;

namespace CymeNia.UDF.LinkedData.SchemeObjects
{
    /// <summary>
    /// Where older files placed the value of a data column: which kind of entity, on which side,
    /// label, zone and line, with which look.
    /// </summary>
    public interface IColumnEntity : ICloneable
    {
        VisualElementType ElementType { get; set; }

        int SideIndex { get; set; }

        int? LineNumber { get; set; }

        int LabelIndex { get; set; }

        Guid? ZoneId { get; set; }

        IPropertiesStorage LabelEntityProperties { get; set; }

        Guid TemplateObjectId { get; set; }

        RectangleF? ShapeRectangle { get; set; }
    }
}
