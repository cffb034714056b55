namespace CymeNia.UDF.Extensions
{
    /// <summary>
    /// The monochrome settings of an image, kept as dynamic properties of the entity.
    /// </summary>
    public static class ImageEntityExtensions
    {
        public const string CSelectedMonochromizationModePropertyKey = "SelectedMonochromizationMode";
        public const string CBrightnessFactorPropertyKey = "BrightnessFactor";
        public const string CContrastFactorPropertyKey = "ContrastFactor";
        public const string CBinaryThresholdFactorPropertyKey = "BinaryThresholdFactor";

        /// <summary>
        /// The name of the chosen monochromization mode. The key must be present.
        /// </summary>
        public static string GetSelectedAlgoForImage(this ImageEntity imageEntity)
        {
            return imageEntity.GetStringProperty(CSelectedMonochromizationModePropertyKey);
        }

        public static double GetBrightnessFactor(this ImageEntity imageEntity)
        {
            return imageEntity.GetDoubleProperty(CBrightnessFactorPropertyKey);
        }

        public static double GetContrastFactor(this ImageEntity imageEntity)
        {
            return imageEntity.GetDoubleProperty(CContrastFactorPropertyKey);
        }

        public static double GetBinaryThresholdFactor(this ImageEntity imageEntity)
        {
            return imageEntity.GetDoubleProperty(CBinaryThresholdFactorPropertyKey);
        }
    }
}
