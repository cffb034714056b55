/*
 * Wraps a data-matrix shape for a list, building its translated display text once from a key
 * formatted with the shape. ToString returns that text, so later changes to Shape don't update it.
 */
using CymeNia.UDF;
using System.Net.Mime;
using System.Globalization;

namespace BelneNor.Models
{
    public class DataMatrixShapeListItem
    {
        public DmxShape Shape { get; set; }
        private readonly string _displayName;

        public DataMatrixShapeListItem(DmxShape shape)
        {
            Shape = shape;
            string localizedKey = "BarcodeProperties_DmxShape_{0}";
            var localizedText = string.Format(CultureInfo.InvariantCulture, localizedKey , Shape);
            _displayName = Translator.Localize(localizedText);
        }

        public override string ToString()
        {
            return _displayName;
        }
    }
}
