using System;

namespace CymeNia.UDF
{
    /// <summary>
    /// Text is 0, the value of an unset field.
    /// </summary>
    public enum VisualElementType
    {
        /// <summary>
        /// Indicates normal text, as defined by a group of lines.
        /// </summary>
        Text, 
        
        /// <summary>
        /// Single line barcode symbol.
        /// </summary>
        Barcode
    }
}
