namespace BelneNor.Enumeration
{
    /// <summary>
    /// The post-print accessory an i7500 reports as installed (its PICL "Post Print Accessory Type"
    /// property), in the printer's order of values.
    /// </summary>
    public enum I7500PostPrintAccessoryTypeInstalled
    {
        TearOffBar,
        AutoCut,
        PeelModuleWithDispatch,
        PeelModuleWithFixedPosition,
        PerfCutter
    }
}
