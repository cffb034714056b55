/*
 * Describes a label's breaker box: orientation, separator style, breaker width in inches and a
 * list of pole values, plus dual entities. Clone copies both lists, so adding or removing items on
 * a clone leaves the original's lists unchanged, though DualEntity items are shared.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using BelneNor.Controls;

namespace BelneNor.Models.BreakerBox
{
    /// <summary>
    /// Model class for the breaker box information for a label.
    /// </summary>
    public class BreakerBoxModel : ICloneable, IDualEntityModel
    {
        public const double DefaultBreakerWidthEnglishInInches = 0.75;
        /// <summary>
        /// Still stored in inches: 0.6889764 in × 25.4 gives 17.5 mm.
        /// </summary>
        public const double DefaultBreakerWidthMetricInInches = 0.6889764;

        public bool IsVertical { get; set; }

        public BreakerSeparatorType Separator { get; set; }

        public List<double> PoleConfiguration { get; set; } = new();

        /// <summary>
        /// Device width in inches.
        /// </summary>
        public double BreakerWidth { get; set; } = DefaultBreakerWidthEnglishInInches;

        /// <summary>
        /// Read-only mirror of BreakerWidth.
        /// </summary>
        public double Width => BreakerWidth;

        /// <summary>
        /// JsonIgnore keeps dual entities out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public List<DualEntity> DualEntities { get; set; } = new List<DualEntity>();

        object ICloneable.Clone() => Clone();

        public virtual BreakerBoxModel Clone()
        {
            return new BreakerBoxModel
            {
                IsVertical = IsVertical,
                Separator = Separator,
                BreakerWidth = BreakerWidth,
                PoleConfiguration = new List<double>(PoleConfiguration),
                DualEntities = new List<DualEntity>(DualEntities)
            };
        }
    }
}
