/*
 * A Json.NET converter for SmartDict: it writes through the dictionary's own WriteToJson and reads
 * by deserializing a plain Dictionary<TK, TV> and wrapping it in a new SmartDict. CanConvert
 * returns true for any type, so it relies on being attached only where the value is a
 * SmartDict<TK, TV>.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    [Preserve(AllMembers = true)]
    public class SmartDictConverter<TK, TV> : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ((SmartDict<TK, TV>) value).WriteToJson(writer, serializer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new SmartDict<TK, TV>(serializer.Deserialize<System.Collections.Generic.Dictionary<TK, TV>>(reader));
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
