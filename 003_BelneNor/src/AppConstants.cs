/*
 * Holds app-wide limits, defaults, part tag strings and resource names as constants and static
 * values. The assembly name is computed on first access and cached, and the two graphic metadata
 * resource names are built from it each time they are read.
 */
using System;

namespace BelneNor;

public static class AppConstants
{
    /// <summary>
    /// Cache for AssemblyName; it stays null until the first read, and later reads return it
    /// without parsing again.
    /// </summary>
    private static string _assemblyName;

    public const int MaxNumberRecentPartsToShow = 5;
    /// <summary>
    /// 5 mm divided by 25.4 mm per inch gives 0.19685 inches.
    /// </summary>
    public const double FiveMMInInches = 0.1968504;
    public const int MaxNumberOfLinesInTextPreviewArea = 2; //old default was spanning 2 lines all the time, force it now.
    public const int MinimumBarcodeFontSize = 1; //anything smaller really does not work
    public const double MinimumBarcodeDensity = 0.001;  //anything smaller really does not work
    public const int MaximumRecentFilesToShow = 10;
    public const double SmallestFontSizeAllowedInPrinter = 3.0;
    public const int MaximumCharactersAllowedInAPrinterName = 25;
    public const int MaximumCharactersAllowedInACustomSupplyName = 25;
    public const double WidthOfControlShowingWhenCollapsed = 49.0;
    public const double DefaultImageMonoBrightness = 1.0;
    public const double DefaultImageMonoContrast = 1.5;
    public const double DefaultImageMonoBinaryThreshold = 0.5;

    //Not storing this globally because we need to map certain parts to check box sizes
    public const string PartTagFlag = "elm-flag";
    public const string PartTagSleeve = "elm-sleeve";
    public const string PartTagSelfLam = "elm-selflam";
    public const string PartTagSlide = "elm-slide";
    public const string PartTagVial = "elm-vial";
    public const string PartTagTube = "elm-tube";
    public const string PartTagSafety = "elm-safety";
    public const string PartTagBreakerbox = "elm-breakerbox";

    public static string AssemblyName
    {
        get
        {
            // An assembly-qualified name has the form "Namespace.AppConstants, AssemblyName,
            // Version=..., ..."; element [1] of the comma split is " AssemblyName", and Trim drops
            // the leading space.
            return _assemblyName ?? (_assemblyName = typeof(AppConstants).AssemblyQualifiedName.Split(',')[1].Trim());
        }
    }

    /// <summary>
    /// Returns 100 on every call, the same value as the tablet page size.
    /// </summary>
    public static int FileBrowserPageSizePhone
    {
        get
        {
            return 100;
        }
    }

    public static int FileBrowserPageSizeTablet
    {
        get
        {
            return 100;
        }
    }

    public static string RegistrationLink = "http://labelmaker.example/register";
    public static string RoundedRectangleFrame = "RoundedRectangleFrame";

    public static string MultiLabelTemplateException = "MultiLabelTemplateException";
    /// <summary>
    /// Built by prefixing AssemblyName, so for an assembly named X this yields
    /// "X.Data.graphicMetadata.xml"; the safety variant below follows the same pattern.
    /// </summary>
    public static string SVGMetadataFileResourceName
    {
        get
        {
            return AssemblyName + ".Data.graphicMetadata.xml";
        }
    }

    public static string SafetySVGMetadataFileResourceName
    {
        get
        {
            return AssemblyName + ".Data.safetyGraphicMetadata.xml";
        }
    }
    public static readonly string TextLabels = "TextLabels";
    public static readonly string CustomProAppName = "Custom";
    public static readonly string CustomPartsFile = "CustomPartsDB.xml";

    public static readonly Version NextMinimumAndroidVersion = new Version(8, 0);
    public static readonly Version NextMinimumIosVersion = new Version(12, 0);
    public const string UserChangedLeaderTrailerSettingMessage = "UserChangedLeaderTrailerSetting";
}
