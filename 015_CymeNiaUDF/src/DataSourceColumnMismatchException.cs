/*
 * Exception type with the three standard constructors: none, a message, or a message with an inner
 * exception.
 */
using System;

namespace CymeNia.UDF
{
    public class DataSourceColumnMismatchException : Exception
    {
        public DataSourceColumnMismatchException() : base() { }
        public DataSourceColumnMismatchException(string message) : base(message) { }
        public DataSourceColumnMismatchException(string message, Exception inner)
            : base(message, inner) { }
    }
}
