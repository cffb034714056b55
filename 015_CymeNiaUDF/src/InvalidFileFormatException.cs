using System;

namespace CymeNia.UDF
{
    /// <summary>
    /// Thrown when a stream is not a UDF file, or is one whose content does not hold together.
    /// </summary>
    public class InvalidFileFormatException : Exception
    {
        public InvalidFileFormatException()
            : base("The file is not a valid UDF file.")
        {
        }

        public InvalidFileFormatException(string message)
            : base(message)
        {
        }
    }
}
