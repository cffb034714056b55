/*
 * Holds a patch panel's orientation, separator style, distance and per-port values, and Clone
 * copies them into a new instance; DualEntities is left out of JSON.
 */
using BelneNor.Controls;
using Newtonsoft.Json;

namespace BelneNor.Models.PatchPanel
{
    public class PatchPanelModel : ICloneable, IDualEntityModel
    {
        public const double DefaultDistanceInInches = 0.61;

        public bool IsVertical { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// Width has no setter and always equals Distance.
        /// </summary>
        public double Width => Distance;

        public PatchPanelSeparatorType Separator { get; set; } = PatchPanelSeparatorType.DashedLines;

        public List<double> PortConfiguration { get; set; } = new();

        [JsonIgnore]
        public List<DualEntity> DualEntities { get; set; } = new();

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// The copy gets new list objects, so adding or removing items on either model's lists
        /// leaves the other's unchanged.
        /// </summary>
        public virtual PatchPanelModel Clone()
        {
            return new PatchPanelModel
            {
                IsVertical = IsVertical,
                Separator = Separator,
                Distance = Distance,
                PortConfiguration = new(PortConfiguration),
                DualEntities = new(DualEntities)
            };
        }
    }
}
