/*
 * Plain data classes for the component kinds ComponentConverter can produce, each field filled by
 * Json.NET from the key named in its JsonProperty. RectTransform extends Transform, so it carries
 * position plus size, while Canvas has size without position. Image and Text share the path field
 * through the abstract WithPath. All fields are readonly, so their values come only from
 * deserialization.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Components
{
    public class Transform : Component
    {
        [JsonProperty("posX")]
        public readonly float PosX;
        [JsonProperty("posY")]
        public readonly float PosY;
        [JsonProperty("posZ")]
        public readonly float PosZ;
    }
    
    public class RectTransform : Transform
    {
        [JsonProperty("width")]
        public readonly float Width;
        [JsonProperty("height")]
        public readonly float Height;
    }
    
    /// <summary>
    /// Abstract, so it never appears as a component on its own; only Image and Text reach it.
    /// </summary>
    public abstract class WithPath : Component
    {
        [JsonProperty("path")]
        public readonly string Path;
    }

    public class Image : WithPath
    {
        [JsonProperty("sprite")]
        public readonly IxvotraObject Sprite;
    }

    public class Text : WithPath
    {
        [JsonProperty("value")]
        public readonly string Value;
        [JsonProperty("size")]
        public readonly int Size;
        [JsonProperty("color")]
        public readonly string Color;
    }

    public class Canvas : Component
    {
        [JsonProperty("width")]
        public readonly float Width;
        [JsonProperty("height")]
        public readonly float Height;
    }
    
    public class Button : Component
    {
        [JsonProperty("actionId")]
        public readonly string ActionId;
        [JsonProperty("close")]
        public readonly bool Close;
        [JsonProperty("specialAction")]
        public readonly ButtonSpecialAction SpecialAction;
    }
}
