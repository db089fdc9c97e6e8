/*
 * Serializes Unity vector structs as JSON objects with one named member per component. Each
 * converter unboxes the value, copies its components into a JObject in x, y, z, w order as far as
 * the struct has them, and writes that object. Reading is inherited from VectorBaseConverter,
 * which deserializes the token straight as the struct type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrolix.Core
{
    [Preserve(AllMembers = true)]
    public class Vector4Converter : VectorBaseConverter<Vector4>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Unboxes the incoming value, so a boxed value of any other type makes this cast throw
            // InvalidCastException.
            var vector4 = (Vector4) value;

            JObject o = new JObject();
            o.Add("x", vector4.x);
            o.Add("y", vector4.y);
            o.Add("z", vector4.z);
            o.Add("w", vector4.w);
            // Writes the whole object in one step: a Vector4 of (1, 2, 3, 4) becomes an object
            // whose x, y, z and w members hold 1, 2, 3 and 4.
            o.WriteTo(writer);
        }
    }
    [Preserve(AllMembers = true)]
    public class Vector3Converter : VectorBaseConverter<Vector3>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector3 = (Vector3) value;

            JObject o = new JObject();
            o.Add("x", vector3.x);
            o.Add("y", vector3.y);
            o.Add("z", vector3.z);
            o.WriteTo(writer);
        }
    }
    [Preserve(AllMembers = true)]
    public class Vector2Converter : VectorBaseConverter<Vector2>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector2 = (Vector2)value;

            JObject o = new JObject();
            o.Add("x", vector2.x);
            o.Add("y", vector2.y);
            o.WriteTo(writer);
        }
    }
    [Preserve(AllMembers = true)]
    public class Vector3IntConverter : VectorBaseConverter<Vector3Int>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector3 = (Vector3Int)value;

            JObject o = new JObject();
            // The components are ints here, so they are written as JSON integers rather than as
            // floating point numbers.
            o.Add("x", vector3.x);
            o.Add("y", vector3.y);
            o.Add("z", vector3.z);
            o.WriteTo(writer);
        }
    }
    [Preserve(AllMembers = true)]
    public class Vector2IntConverter : VectorBaseConverter<Vector2Int>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector2 = (Vector2Int)value;

            JObject o = new JObject();
            // Same shape as the Vector2 output, but with the integer components of a Vector2Int.
            o.Add("x", vector2.x);
            o.Add("y", vector2.y);
            o.WriteTo(writer);
        }
    }
}
