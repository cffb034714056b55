using System;

namespace CymeNia.UDF.LinkedData.SchemeObjects
{
    /// <summary>
    /// A counter of the data schemes of older files; current files use SerializedCounter.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class UdfCounter
    {
    }
}
