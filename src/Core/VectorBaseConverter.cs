/*
 * Base for the vector converters: ReadJson deserializes the current token directly as T, and
 * CanConvert accepts every type without comparing it to T.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Core
{
    [Preserve(AllMembers = true)]
    public abstract class VectorBaseConverter<T> : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
