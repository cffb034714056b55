/*
 * Exception carrying a rejected start or end character and the set it should have come from. The
 * two-argument constructor sets only these properties and leaves the message at the base default.
 * GetObjectData adds both properties after the base fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PE.BarcodeLibrary
{
    class InvalidStartEndCharactersException : Exception
    {
        public char InvalidCharacter { get; private set; }

        public IEnumerable<char> ValidStartEndCharacters { get; private set; }

        public InvalidStartEndCharactersException(char invalidCharacter, IEnumerable<char> validStartEndCharacters)
        {
            InvalidCharacter = invalidCharacter;
            // The set is stored by reference, so later changes to the caller's collection show
            // through.
            ValidStartEndCharacters = validStartEndCharacters;
        }

        public InvalidStartEndCharactersException(): base() { }

        public InvalidStartEndCharactersException(string message) : base(message) { }

        public InvalidStartEndCharactersException(string message, Exception innerException)
            : base(message, innerException) { }

        protected InvalidStartEndCharactersException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
            info.AddValue("InvalidCharacter", InvalidCharacter, typeof(char));
            info.AddValue("ValidStartEndCharacters", ValidStartEndCharacters, typeof(IEnumerable<char>));
        }
    }
}
