/*
 * Looks up the validation messages by resource name. The ResourceManager is created on first use
 * and then kept in a static field. Each message property asks it for its string in Culture, so
 * setting Culture changes every later read. A name the resources lack makes GetString return null.
 */
using System.Globalization;
using System.Resources;

namespace PE.DataValidation.Properties
{
    /// <summary>
    /// The validation messages, read from Resources.resx (embedded as
    /// PE.DataValidation.Properties.Resources.resources) in the culture set here.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // The base name must match the embedded resource's name. Otherwise GetString
                    // throws MissingManifestResourceException rather than returning null.
                    _resourceManager = new ResourceManager("PE.DataValidation.Properties.Resources", typeof(Resources).Assembly);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// The culture the messages are read in; null reads them in the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string ValidationError_MustBeAlphabetic
        {
            // A null Culture makes GetString use the current UI culture, falling back to the
            // neutral resources when that culture has no entry.
            get { return ResourceManager.GetString("ValidationError_MustBeAlphabetic", Culture); }
        }

        internal static string ValidationError_MustBeAlphaNumeric
        {
            get { return ResourceManager.GetString("ValidationError_MustBeAlphaNumeric", Culture); }
        }

        internal static string ValidationError_MustBeNumeric
        {
            get { return ResourceManager.GetString("ValidationError_MustBeNumeric", Culture); }
        }

        internal static string ValidationError_ExceedsMax
        {
            get { return ResourceManager.GetString("ValidationError_ExceedsMax", Culture); }
        }

        internal static string ValidationError_DoesNotMeetMin
        {
            get { return ResourceManager.GetString("ValidationError_DoesNotMeetMin", Culture); }
        }

        internal static string ValidationError_DoesNotMatchMaskError
        {
            get { return ResourceManager.GetString("ValidationError_DoesNotMatchMaskError", Culture); }
        }

        internal static string ValidationError_MaskDoesNotMeetLength
        {
            get { return ResourceManager.GetString("ValidationError_MaskDoesNotMeetLength", Culture); }
        }
    }
}
