/*
 * Exposes an orientation flag, a width and a DualEntity list marked JsonIgnore.
 */
using Newtonsoft.Json;

namespace BelneNor.Models
{
    public interface IDualEntityModel
    {
        public bool IsVertical { get; set; }

        [JsonIgnore]
        public List<DualEntity> DualEntities { get; set; }

        double Width { get; }
    }
}
