/*
 * Linked-data column keyed by label number: lists labels and their rich-text data, renumbers a
 * label, adjusts for a deleted label, and replaces one label's data.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;

namespace CymeNia.UDF.LinkedData
{
    public interface IDataboundColumn
    {
        Guid ColumnId { get; }

        IEnumerable<int> LabelNumbers { get; }

        IEnumerable<KeyValuePair<int, RichTextDocument>> LabelNumbersToData { get; }

        bool UpdateLabelNumber(int oldLabelNumberValue, int newLabelNumberValue);

        void AdjustDataForDeletedLabels(int labelNumber);

        bool ReplaceColumnData(int labelNumber, RichTextDocument data);
    }
}
