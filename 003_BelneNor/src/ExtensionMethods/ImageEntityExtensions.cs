/*
 * Stores and reads an image entity's monochromization settings (mode, brightness, contrast and
 * binary threshold) as named properties on the entity. Each setter pairs with the getter that uses
 * the same key. The mode is kept as text and the three factors as doubles. Getters return null
 * when the key is absent rather than a default, so callers can tell a never-set value from a
 * stored zero. Every method throws ArgumentNullException on a null entity.
 */
using ImageProcessing;
using CymeNia.UDF;

namespace BelneNor.ExtensionMethods;

internal static class ImageEntityExtensions
{
    public static MonochromizationMode? GetImageMonoAlgorithm(this ImageEntity imageEntity)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        // Parsing ignores case and also accepts numeric text, as Enum.TryParse does. A missing key
        // and text that names no member both give null.
        return !imageEntity.ContainsStringPropertyKey("SelectedMonochromizationMode") || !Enum.TryParse<MonochromizationMode>(imageEntity.GetStringProperty("SelectedMonochromizationMode"), true, out MonochromizationMode result) ? new MonochromizationMode?() : new MonochromizationMode?(result);
    }

    public static void SetImageMonoAlgorithm(this ImageEntity imageEntity, MonochromizationMode monoMode)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        // The enum is saved by its ToString text, which is what GetImageMonoAlgorithm parses back.
        imageEntity.SetProperty("SelectedMonochromizationMode", monoMode.ToString());
    }

    public static double? GetImageMonoBrightness(this ImageEntity imageEntity)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        // Only the double-typed key check is consulted, so the value must have been written as a
        // double, as SetImageMonoBrightness does.
        return imageEntity.ContainsDoublePropertyKey("BrightnessFactor") ? new double?(imageEntity.GetDoubleProperty("BrightnessFactor")) : new double?();
    }

    public static void SetImageMonoBrightness(this ImageEntity imageEntity, double brightness)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        imageEntity.SetProperty("BrightnessFactor", brightness);
    }

    public static double? GetImageMonoContrast(this ImageEntity imageEntity)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        return imageEntity.ContainsDoublePropertyKey("ContrastFactor") ? new double?(imageEntity.GetDoubleProperty("ContrastFactor")) : new double?();
    }

    public static void SetImageMonoContrast(this ImageEntity imageEntity, double contrast)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        imageEntity.SetProperty("ContrastFactor", contrast);
    }

    public static double? GetImageMonoBinaryThreshold(this ImageEntity imageEntity)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        return imageEntity.ContainsDoublePropertyKey("BinaryThresholdFactor") ? new double?(imageEntity.GetDoubleProperty("BinaryThresholdFactor")) : new double?();
    }

    public static void SetImageMonoBinaryThreshold(this ImageEntity imageEntity, double binaryThreshold)
    {
        if (imageEntity == null)
            throw new ArgumentNullException(nameof (imageEntity));
        imageEntity.SetProperty("BinaryThresholdFactor", binaryThreshold);
    }
}
