/*
 * Pairs a barcode text position with its translated display name. The constructor formats the
 * position into a localization key and translates it; DisplayName stays settable and isn't
 * recomputed when Position changes.
 */
using CymeNia.UDF;
using System.Globalization;

namespace BelneNor.Models
{
    public class HumanReadableLocationListItem
    {
        public PositionPoint Position { get; set; }
        public string DisplayName { get; set; }

        public HumanReadableLocationListItem(PositionPoint location)
        {
            Position = location;

            string localizedKey = "BarcodeProperties_PositionPoint_{0}";
            var localizedText = string.Format(CultureInfo.InvariantCulture, localizedKey, Position);
            DisplayName = Translator.Localize(localizedText);
        }
    }
}
