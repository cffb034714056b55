/*
 * Names a Collection of UdfCounter items with no added members; the class is marked obsolete.
 */
using System;
using System.Collections.ObjectModel;

namespace CymeNia.UDF.LinkedData.SchemeObjects
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class CountersCollection : Collection<UdfCounter>
    {
    }
}
