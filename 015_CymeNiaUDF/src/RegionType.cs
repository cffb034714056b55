namespace CymeNia.UDF
{
    /// <summary>
    /// What a region of a design is: the label itself (Standard is 0, the value of an unset field),
    /// or, on folder tab designs, the front label, the backer or a tab.
    /// </summary>
    public enum RegionType
    {
        Standard,
        FrontLabel,
        Backer,
        Tab
    }
}
