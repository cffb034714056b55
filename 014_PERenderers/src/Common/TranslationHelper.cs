namespace PE.Renderers.Common
{
    /// <summary>
    /// Converts label measures to drawing units: entity positions and sizes are stored in inches,
    /// renderers draw in device independent dots.
    /// </summary>
    public static class TranslationHelper
    {
        public const int DOTS_PER_INCH = 96;
    }
}
