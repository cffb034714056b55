/*
 * Resolves the device display once from the DI container and caches it for scale lookups.
 */
using SharedCommonUtilities;

namespace PE.LabelEditor.Mobile
{
    public static class DisplayProperties
    {
        private static IDisplay _display;
        public static IDisplay Display => _display ??= CymeNia.Common.DI.Container.GetInstance<IDevice>().Display;
    }
}
