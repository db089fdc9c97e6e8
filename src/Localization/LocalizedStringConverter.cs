/*
 * Serializes a single LocalizedString as its key string and reads a JSON string back into a new
 * LocalizedString; CanConvert accepts every type, so attachment decides where it applies.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Localization
{
    [Preserve(AllMembers = true)]
    public class LocalizedStringConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((LocalizedString) value).Key);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A JSON null gives a LocalizedString with a null key, whose HasValue is false.
            return new LocalizedString(serializer.Deserialize<string>(reader));
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
