/*
 * Exception for encoding failures, with the usual message, inner-exception and serialization
 * constructors, each passing straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace PE.BarcodeLibrary
{
    [Serializable]
    public class EncodingException : Exception
    {
        public EncodingException() : base() { }

        public EncodingException(string message) : base(message) { }

        public EncodingException(string message, Exception innerException) : base(message, innerException) { }

        protected EncodingException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
