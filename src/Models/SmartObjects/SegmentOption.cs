/*
 * A segment option with a name and a type, plus the condition data inherited from
 * ConditionalTemplate.
 */
using System;

using Newtonsoft.Json;

using Elrolix.Data.SmartObjects;

namespace Elrolix.Models.SmartObjects
{
    public class SegmentOption : ConditionalTemplate
    {
        [JsonProperty("name")]
        public readonly string Name;
        [JsonProperty("type")]
        public readonly SegmentType Type;
    }
}
