using System;
using CymeNia.UDF.Enumerations;

namespace CymeNia.UDF.Databinding.SerializedData
{
    /// <summary>
    /// One counter of a sequence: it runs from StartValue to EndValue in steps of StepValue, in the
    /// symbols of its base sequence, and starts over at the other end. Counters advance in order of
    /// Priority; a counter of priority 0 advances on its own every time.
    /// </summary>
    public class SerializedCounter : ICloneable, IUdfSerializable
    {
        public SerializedCounter()
        {
            StartValue = string.Empty;
            EndValue = string.Empty;
            BaseSequenceType = BaseSequenceType.Numeric;
        }

        public string StartValue { get; set; }

        public string EndValue { get; set; }

        public int? StepValue { get; set; }

        public BaseSequenceType BaseSequenceType { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// The most labels the counter is meant to fill.
        /// </summary>
        public int MaxLabels { get; set; }

        /// <summary>
        /// The value the counter shows next.
        /// </summary>
        public string CurrentValue { get; set; }

        public bool IsIndependent
        {
            get { return Priority == 0; }
        }

        public bool HasBounds
        {
            get { return !string.IsNullOrEmpty(StartValue) && !string.IsNullOrEmpty(EndValue); }
        }

        /// <summary>
        /// The symbols the counter counts in. Custom, constant and none counters count in the symbols of
        /// their own start and end values.
        /// </summary>
        public string GetBaseSequence()
        {
            if (BaseSequenceType == BaseSequenceType.Custom || BaseSequenceType == BaseSequenceType.Constant || BaseSequenceType == BaseSequenceType.None)
                return StringMath.TrimToBaseSequence(StartValue + EndValue);

            return StringMath.GetBaseSequenceByType(BaseSequenceType);
        }

        /// <summary>
        /// The step, negative when the counter counts down (its end is below its start). A
        /// constant or none counter never moves.
        /// </summary>
        public int GetSignedStep()
        {
            if (BaseSequenceType == BaseSequenceType.Constant || BaseSequenceType == BaseSequenceType.None)
                return 0;

            int step = StepValue ?? 1;
            return HasBounds && StringMath.LessThan(EndValue, StartValue, GetBaseSequence()) ? -step : step;
        }

        public string GetMinimum()
        {
            return StringMath.LessThan(EndValue, StartValue, GetBaseSequence()) ? EndValue : StartValue;
        }

        public string GetMaximum()
        {
            return StringMath.LessThan(EndValue, StartValue, GetBaseSequence()) ? StartValue : EndValue;
        }

        /// <summary>
        /// Values are padded with leading zeros to the length of the start value.
        /// </summary>
        public int GetMinimumLength()
        {
            return StartValue?.Length ?? 0;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public SerializedCounter Clone()
        {
            return (SerializedCounter)MemberwiseClone();
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            StartValue = reader.ReadString();
            EndValue = reader.ReadString();
            StepValue = reader.ReadBoolean() ? reader.ReadInt32() : (int?)null;
            BaseSequenceType = (BaseSequenceType)reader.ReadInt32();
            Priority = reader.ReadInt32();
            MaxLabels = reader.ReadInt32();
            CurrentValue = reader.ReadString();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(StartValue);
            writer.Write(EndValue);
            writer.Write(StepValue.HasValue);
            writer.Write(StepValue ?? 0);
            writer.Write((int)BaseSequenceType);
            writer.Write(Priority);
            writer.Write(MaxLabels);
            writer.Write(CurrentValue);
        }
    }
}
