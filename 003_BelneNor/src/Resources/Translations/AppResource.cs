/*
 * Exposes the app's translated strings as static properties. Each property looks up its own name
 * as the key in one ResourceManager, which is created on first use. Culture is passed with every
 * lookup, so setting it changes all later reads; while it is null, the manager uses the current UI
 * culture. A key missing from the resources yields null.
 */
using System.Globalization;
using System.Resources;

namespace BelneNor.Resources.Translations
{
    /// <summary>
    /// The app's texts, read from AppResource.resx (embedded as BelneNor.Resources.Translations.AppResource.resources)
    /// in <see cref="Culture"/>, or in the current UI culture while that is null.
    /// </summary>
    public class AppResource
    {
        /// <summary>
        /// Created on first access to ResourceManager. The base name must match the embedded
        /// resource's name, or lookups throw instead of returning text.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("BelneNor.Resources.Translations.AppResource", typeof(AppResource).Assembly);

        /// <summary>
        /// Null by default, which leaves the choice of culture to the current UI culture on each
        /// read.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property uses nameof, so renaming a property also changes the resource key it
        /// reads.
        /// </summary>
        public static string ELMLite_PermissionsPage_LocationWarning => ResourceManager.GetString(nameof(ELMLite_PermissionsPage_LocationWarning), Culture);
        public static string Message_Close => ResourceManager.GetString(nameof(Message_Close), Culture);
        public static string Message_NotImplemented => ResourceManager.GetString(nameof(Message_NotImplemented), Culture);
        public static string Message_PrinterRenameNotImplemented => ResourceManager.GetString(nameof(Message_PrinterRenameNotImplemented), Culture);
        public static string NoInternetCaption => ResourceManager.GetString(nameof(NoInternetCaption), Culture);
        public static string NoInternetMessage => ResourceManager.GetString(nameof(NoInternetMessage), Culture);
        public static string OK => ResourceManager.GetString(nameof(OK), Culture);
        public static string PermissionsPage_LocationWarning => ResourceManager.GetString(nameof(PermissionsPage_LocationWarning), Culture);
        public static string Preset_All => ResourceManager.GetString(nameof(Preset_All), Culture);
        public static string Preset_CustomPresets => ResourceManager.GetString(nameof(Preset_CustomPresets), Culture);
        public static string PrinterModel => ResourceManager.GetString(nameof(PrinterModel), Culture);
        public static string PrinterSetup_ConnectPrinter => ResourceManager.GetString(nameof(PrinterSetup_ConnectPrinter), Culture);
        public static string PrinterSetup_PrinterModel => ResourceManager.GetString(nameof(PrinterSetup_PrinterModel), Culture);
        public static string Spinner_Loading => ResourceManager.GetString(nameof(Spinner_Loading), Culture);
    }
}
