/*
 * Holds one data row as a fixed-size array of RichTextDocument cells, read and written by column
 * index and serialized as a cell count followed by each cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CymeNia.UDF.Databinding
{
    public class UdfDataRow: ICloneable, IUdfSerializable
    {
        private RichTextDocument[] _colData;

        public UdfDataRow(int cols)
        {
            _colData = new RichTextDocument[cols];
        }

        /// <summary>
        /// Index must be within 0 to cols - 1, otherwise the array access throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetData(int index, RichTextDocument data)
        {
            _colData[index] = data;
        }

        public RichTextDocument GetData(int index)
        {
            return _colData[index];
        }

        public IEnumerable<RichTextDocument> ColumnData { get { return _colData; } }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies only the cell references, so the original and the clone share the same documents.
        /// </summary>
        public UdfDataRow Clone()
        {
            UdfDataRow instance = new UdfDataRow(_colData.Count());
            _colData.CopyTo(instance._colData, 0);

            return instance;
        }


        /// <summary>
        /// Replaces the array with one sized by the stored count, discarding the previous width.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            int count = reader.ReadInt32();
            _colData = new RichTextDocument[count];
            for (int i = 0; i < count; i++)
            {
                _colData[i] = new RichTextDocument();
                _colData[i].Deserialize(reader, context);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            int count = 0;
            if (_colData != null)
                count = _colData.Count();
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                // Every cell must be set before writing, since Serialize is called on each slot.
                _colData[i].Serialize(writer, context);
            }
        }
    }
}
