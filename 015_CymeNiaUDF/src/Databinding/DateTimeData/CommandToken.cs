using System;
using System.Globalization;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// A .NET date and time format (such as "d", "yyyy" or "HH:mm") applied to the token's date, or
    /// to the current time while <see cref="UseSystemDateTime"/> is set.
    /// </summary>
    public class CommandToken : DateTimeToken
    {
        public static readonly Guid TokenGuid = new Guid("B9C5E1D2-6A1F-4C3B-8E57-2D1F0A9C4E61");

        public CommandToken(string command, bool useSystemDateTime, int startIndex)
            : this(command, useSystemDateTime, DateTime.Now, startIndex)
        {
        }

        public CommandToken(string command, bool useSystemDateTime, DateTime date, int startIndex)
            : base(command, startIndex)
        {
            UseSystemDateTime = useSystemDateTime;
            Date = date;
        }

        public override Guid TypeId
        {
            get { return TokenGuid; }
        }

        public string Command
        {
            get { return Text; }
        }

        public bool UseSystemDateTime { get; set; }

        public DateTime Date { get; set; }

        public override string Value
        {
            get { return GetValue(UseSystemDateTime ? DateTime.Now : Date); }
        }

        /// <summary>
        /// The token's format applied to <paramref name="date"/>. A one-letter format is a standard
        /// pattern; longer ones are custom patterns.
        /// </summary>
        public string GetValue(DateTime date)
        {
            // A single letter other than a standard pattern letter would be refused by ToString, so
            // it is taken as a custom pattern.
            string format = Command.Length == 1 ? "%" + Command : Command;
            if (Command.Length == 1 && "dDfFgGmMoOrRstTuUyY".IndexOf(Command[0]) >= 0)
                format = Command;

            return date.ToString(format, CultureInfo.CurrentCulture);
        }

        public override DateTimeToken Clone()
        {
            return new CommandToken(Command, UseSystemDateTime, Date, StartIndex);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);
            UseSystemDateTime = reader.ReadBoolean();
            Date = reader.ReadBinaryDateTime();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);
            writer.Write(UseSystemDateTime);
            writer.Write(Date.ToBinary());
        }
    }
}
