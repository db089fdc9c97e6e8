/*
 * Writes an array of LocalizedString as a JSON array of its keys and reads such an array back,
 * wrapping each key in a new LocalizedString. Anything that is not a LocalizedString array, null
 * included, is written as JSON null.
 */
using System;
using Elrolix.Localization;
using Newtonsoft.Json;

namespace Elrolix.Localization
{
    [Preserve(AllMembers = true)]
    public class LocalizedListStringConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is LocalizedString[] arr))
                serializer.Serialize(writer, null);
            else
            {
                var keys = new string[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                    keys[i] = arr[i].Key;

                serializer.Serialize(writer, keys);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var keys = serializer.Deserialize<string[]>(reader);
            // A JSON null yields an empty array rather than null, so callers can iterate the
            // result without a check; e.g. null gives length 0, ["a","b"] gives two entries.
            var localizedStrings = new LocalizedString[keys?.Length ?? 0];
            if (keys != null)
            {
                for (int i = 0; i < keys.Length; i++)
                    localizedStrings[i] = new LocalizedString(keys[i]);
            }

            return localizedStrings;
        }

        public override bool CanConvert(Type objectType)
        {
            // Returns true for every type, so where this converter applies is decided by where it
            // is attached.
            return true;
        }
    }
}
