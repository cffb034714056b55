namespace PE.LabelEditor.Mobile
{
    /// <summary>
    /// Measures the label surfaces are drawn with.
    /// </summary>
    public static class RenderInstructions
    {
        /// <summary>
        /// Frame widths are given in points, 72 to the inch.
        /// </summary>
        public const double PointsPerInch = 72.0;
    }
}
