namespace CymeNia.UDF
{
    // Specifies the side of the label roll where entity should be shown
    public enum DataPlacementSide
    {
        /// <summary>
        /// Side1 is 0, the value of an unset field.
        /// </summary>
        Side1,
        Side2,
        Both
    }
}
