using System.Collections.ObjectModel;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// The wiremarked zones of one label as older files kept them.
    /// </summary>
    public class WiremarkInfoCollection : Collection<WiremarkInfo>
    {
    }
}
