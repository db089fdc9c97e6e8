/*
 * Reads one component from JSON and picks its concrete class from the ixvotraType string, so one
 * Component array can hold mixed subclasses. ReadJson first loads the whole object into a JObject,
 * reads that string from it, and then deserializes the stored object again as the chosen type.
 * Writing needs no special handling, so the value goes straight back to the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;

namespace Elrolix.Models.SmartObjects.Components
{
    [Preserve(AllMembers = true)]
    public class ComponentConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // A second reader is needed because JObject.Load has already used up the tokens of the
            // original reader.
            var subReader = jsonObject.CreateReader();

            // Throws if ixvotraType is absent, since the indexer returns null and ToString is then
            // called on it.
            var ixvotraType = jsonObject["ixvotraType"].ToString();

            switch (ixvotraType)
            {
                case "SmartObjects.Components.Transform":
                    return Deserialize<Transform>(subReader, serializer);
                case "SmartObjects.Components.RectTransform":
                    return Deserialize<RectTransform>(subReader, serializer);
                case "SmartObjects.Components.Image":
                    return Deserialize<Image>(subReader, serializer);
                case "SmartObjects.Components.Text":
                    return Deserialize<Text>(subReader, serializer);
                case "SmartObjects.Components.Canvas":
                    return Deserialize<Canvas>(subReader, serializer);
                case "SmartObjects.Components.Button":
                    return Deserialize<Models.SmartObjects.Components.Button>(subReader, serializer);
            }
            
            // Any ixvotraType not listed falls back to Transform instead of failing, and the match
            // is case-sensitive; "SmartObjects.Components.Slider" yields a Transform with only its
            // position fields read.
            return Deserialize<Transform>(subReader, serializer);
        }

        private static T Deserialize<T>(JsonReader reader, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts every type; Entity attaches this converter per item through
            // ItemConverterType, so this check filters nothing there.
            return true;
        }
    }
}
