/*
 * Holds label placement settings for bound data: copies, sequence repeats, start number, step,
 * processing direction, vertical count and two flags. Clone copies all eight values, and Serialize
 * and Deserialize share one field order.
 */
using System;

namespace CymeNia.UDF.Databinding
{
    public class DataPlacementInfo: ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Counts and step default to 1 and direction to Horizontal; StartLabelNumber stays 0 and
        /// both flags stay false.
        /// </summary>
        public DataPlacementInfo()
        {
            NumberOfCopies = 1;
            SequenceRepeats = 1;
            ProcessingDirection = LabelProcessingDirection.Horizontal;
            LabelStep = 1;
            VerticalLabelsDown = 1;
        }

        public int NumberOfCopies { get; set; }
        public int SequenceRepeats { get; set; }
        public int StartLabelNumber { get; set; }
        public int LabelStep { get; set; }
        public LabelProcessingDirection ProcessingDirection { get; set; }
        public int VerticalLabelsDown { get; set; }
        public bool RowMode { get; set; }
        public bool DuplicateDataOnSecondSide { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Returns a new instance holding the same eight values; all are value types, so nothing is
        /// shared.
        /// </summary>
        public DataPlacementInfo Clone()
        {
            DataPlacementInfo instance = new DataPlacementInfo();
            instance.NumberOfCopies = NumberOfCopies;
            instance.SequenceRepeats = SequenceRepeats;
            instance.StartLabelNumber = StartLabelNumber;
            instance.LabelStep = LabelStep;
            instance.ProcessingDirection = ProcessingDirection;
            instance.VerticalLabelsDown = VerticalLabelsDown;
            instance.RowMode = RowMode;
            instance.DuplicateDataOnSecondSide = DuplicateDataOnSecondSide;
            return instance;
        }


        /// <summary>
        /// Reads in the order Serialize writes; any mismatch would shift every later field.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            NumberOfCopies = reader.ReadInt32();
            StartLabelNumber = reader.ReadInt32();
            LabelStep = reader.ReadInt32();
            ProcessingDirection = (LabelProcessingDirection)reader.ReadByte();
            VerticalLabelsDown = reader.ReadInt32();
            RowMode = reader.ReadBoolean();
            DuplicateDataOnSecondSide = reader.ReadBoolean();
            // SequenceRepeats is written last and exists from schema 57 on; older files keep the
            // constructor default of 1.
            if (context.UdfSchemaVersion >= 57)
                SequenceRepeats = reader.ReadInt32();            
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(NumberOfCopies);
            writer.Write(StartLabelNumber);
            writer.Write(LabelStep);
            // Direction is stored as one byte, so its enum values must stay within 0 to 255.
            writer.Write((byte)ProcessingDirection);
            writer.Write(VerticalLabelsDown);
            writer.Write(RowMode);
            writer.Write(DuplicateDataOnSecondSide);
            writer.Write(SequenceRepeats);
        } 
    }
}
