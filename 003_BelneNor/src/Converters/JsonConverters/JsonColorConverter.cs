/*
 * Read-only JSON converter for System.Drawing.Color. It accepts two forms: an object with R, G, B
 * and an optional A member, or a comma-separated string of three or four integers. Any parse error
 * is logged and rethrown.
 */
using System;
using Newtonsoft.Json;
using System.Drawing;
using Newtonsoft.Json.Linq;
using CymeNia.Logging;
using Color = System.Drawing.Color;

namespace BelneNor.Converters.JsonConverters
{
    // ReSharper disable once InconsistentNaming
    internal class JsonColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // A null reader value means the current token has no scalar value, as with the
                // start of an object. That case takes the object branch.
                if(reader.Value == null)
                {
                    var obj = JObject.Load(reader);
                    // Alpha is read only when an "A" key exists. Without it, the three-argument
                    // FromArgb gives a fully opaque color.
                    if(obj.ContainsKey("A"))
                        return Color.FromArgb(obj["A"].Value<int>(), // alpha
                            obj["R"].Value<int>(), // red
                            obj["G"].Value<int>(), // green
                            obj["B"].Value<int>()); // blue
                    return Color.FromArgb(obj["R"].Value<int>(), // red
                        obj["G"].Value<int>(), // green
                        obj["B"].Value<int>()); // blue
                }

                // Empty entries are removed, so "10,,20,30" yields three parts. Fewer than three
                // parts makes the indexing below throw into the catch block.
                var colorAsString = reader.Value.ToString().Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                var alpha         = 0;
                var index         = 0;

                // Four parts put alpha first. For "128,10,20,30": alpha=128, then index moves to
                // 1, so red=10, green=20, blue=30.
                if(colorAsString.Length == 4)
                {
                    alpha = int.Parse(colorAsString[0]);
                    index++;
                }

                var red   = int.Parse(colorAsString[index++]);
                var green = int.Parse(colorAsString[index++]);
                var blue  = int.Parse(colorAsString[index]);

                // For three parts, the alpha of 0 set above is ignored and FromArgb(r,g,b) returns
                // an opaque color. "10,20,30" gives A=255, R=10, G=20, B=30.
                return colorAsString.Length == 4 ?
                    Color.FromArgb(alpha, red, green, blue) :
                    Color.FromArgb(  red, green, blue);
            }
            catch(Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error when trying to deserialize JSON Color type.");
                throw;
            }
        }

        public override bool CanWrite
        {
            get { return false; }
        }
        public override bool CanRead
        {
            get { return true; }
        }
    }
}
