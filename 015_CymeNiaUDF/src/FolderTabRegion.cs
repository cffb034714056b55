namespace CymeNia.UDF
{
    /// <summary>
    /// A region of a folder tab design: the front label, the backer or a tab, each belonging to the
    /// tab at <see cref="TabPosition"/>.
    /// </summary>
    public class FolderTabRegion : Region
    {
        public int TabPosition { get; set; }
    }
}
