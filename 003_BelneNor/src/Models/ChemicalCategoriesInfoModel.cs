/*
 * Holds one chemical category's colours, text, classification and custom flag, serialized by
 * Newtonsoft.Json through the JsonProperty attributes, with value equality over all five
 * properties. The copy constructor copies each property, so a copy equals its source until either
 * changes. The typed Equals is virtual so a subclass can add fields, and the object Equals
 * requires the exact runtime type before delegating to it.
 */
using System;
using System.Drawing;
using System.Text.Json;
using Newtonsoft.Json;
using Color = System.Drawing.Color;

namespace BelneNor.Models
{
    public class ChemicalCategoriesInfoModel : IEquatable<ChemicalCategoriesInfoModel>
    {
        [JsonProperty]
        public Color BackgroundColor { get; set; }

        [JsonProperty]
        public Color ForegroundColor { get; set; }

        [JsonProperty]
        public string Content { get; set; }

        [JsonProperty]
        public string Classification { get; set; }

        [JsonProperty]
        public bool IsCustom { get; set; }

        public ChemicalCategoriesInfoModel() { }

        public ChemicalCategoriesInfoModel(ChemicalCategoriesInfoModel copy)
            : this()
        {
            BackgroundColor = copy.BackgroundColor;
            ForegroundColor = copy.ForegroundColor;
            Content = copy.Content;
            Classification = copy.Classification;
            IsCustom = copy.IsCustom;
        }

        /// <summary>
        /// This overload does not check the runtime type, so comparing against a subclass instance
        /// looks only at these five properties.
        /// </summary>
        public virtual bool Equals(ChemicalCategoriesInfoModel other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Color.Equals also compares the colour's name state, so a named colour and the same
            // ARGB value built from numbers are not equal.
            return BackgroundColor.Equals(other.BackgroundColor)
                && ForegroundColor.Equals(other.ForegroundColor)
                && Content == other.Content
                && Classification == other.Classification
                && IsCustom == other.IsCustom;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the same runtime type keeps a base instance from equalling a subclass
            // instance through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ChemicalCategoriesInfoModel)obj);
        }

        public override int GetHashCode()
        {
            // The hash mixes the same five properties Equals compares, multiplying by 397 and
            // XOR-ing each in; unchecked lets the multiply wrap on overflow, and null strings add
            // 0.
            unchecked
            {
                var hashCode = BackgroundColor.GetHashCode();
                hashCode = (hashCode * 397) ^ ForegroundColor.GetHashCode();
                hashCode = (hashCode * 397) ^ (Content != null ? Content.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Classification != null ? Classification.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsCustom.GetHashCode();
                return hashCode;
            }
        }
    }
}
