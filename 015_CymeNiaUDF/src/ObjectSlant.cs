namespace CymeNia.UDF
{
    /// <summary>
    /// Provides values that indicate how to slant an object.
    /// "SlantNeeded" will use Skew to slant; will twist text.  
    /// "RotationNeeded" will rotate, which does not deform or twist text.
    /// </summary>
    public enum ObjectSlant
    {
        /// <summary>
        /// Will use Skew to slant; will twist text.
        /// </summary>
        SlantNeeded,

        /// <summary>
        /// Will rotate, which does not deform or twist text.
        /// </summary>
        RotationNeeded
    }
}
