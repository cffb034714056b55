/*
 * Exception type with a parameterless constructor and one taking a message.
 */
using System;

namespace PE.UDF.Exceptions
{
    public class ImageTooBigException : Exception
    {
        public ImageTooBigException()
        {
        }

        public ImageTooBigException(string msg) : base(msg)
        {
        }
    }
}
