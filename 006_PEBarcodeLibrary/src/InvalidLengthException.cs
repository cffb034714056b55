/*
 * Argument exception that records the required and actual lengths of rejected input. GetObjectData
 * writes both under the names the protected constructor reads back, so the two must stay in step.
 * Constructors without lengths leave both at zero.
 */
using System;
using System.Runtime.Serialization;

namespace PE.BarcodeLibrary
{
    [Serializable]
    public class InvalidLengthException : ArgumentException
    {
        public int RequiredLength { get; private set; }

        public int ActualLength { get; private set; }

        public InvalidLengthException(int requiredLength, int actualLength)
            : base("Input has invalid length.")
        {
            RequiredLength = requiredLength;
            ActualLength = actualLength;
        }

        public InvalidLengthException(): base() {}

        public InvalidLengthException(string message) : base(message){}

        public InvalidLengthException(string message, Exception innerException): base(message, innerException){}

        public InvalidLengthException(string message, string paramName, int requiredLength, int actualLength)
            : base(message, paramName)
        {
            RequiredLength = requiredLength;
            ActualLength = actualLength;
        }

        protected InvalidLengthException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // GetValue throws SerializationException if a key written by GetObjectData is renamed
            // on one side only.
            RequiredLength = (int)info.GetValue("RequiredLength", typeof (int));
            ActualLength = (int)info.GetValue("ActualLength", typeof(int)); ;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The check comes before the base call, so nothing is written to a null info.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
            info.AddValue("RequiredLength", RequiredLength, typeof(int));
            info.AddValue("ActualLength", ActualLength, typeof(int));
        }
    }
}
