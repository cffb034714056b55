/*
 * Entity tied to a scheme cell by DataSchemeId, DataColumn and DataRow, with calls to take a
 * RichTextDocument value, hand its value back, and unbind.
 */
using System;

namespace CymeNia.UDF
{
    public interface IDataBoundEntity
    {
        bool IsDataBound { get; }

        void SetValueFromData(RichTextDocument data);

        void SetValueToData();

        void Unbind();

        Region ParentRegion { get; }

        int ColumnFormatIndex { get; set; }

        Guid DataSchemeId { get; set; }

        int DataColumn { get; set; }

        int DataRow { get; set; }

        bool IsUnique { get; set; }
    }
}
