/*
 * Override records pair a target document id and a path with a typed value. Override registers the
 * value with OverridesManager at the given priority, keyed by the record's own IxvotraId, and
 * CancelOverride removes it by the same id and path. Most subclasses only supply GetValue. The
 * single-document and document-list variants pass raw id strings instead, and rename the last path
 * segment to its "ixvotraId"-prefixed field name. OverrideDataEnum reuses the int variant
 * unchanged.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// Overrides the value at Path in the document named by ixvotraIdDocument. Its own IxvotraId is
    /// the key used for removal.
    /// </summary>
    internal abstract class OverrideData : BaseModel
    {
        [JsonProperty]
        private string ixvotraIdDocument;

        [JsonProperty("path")]
        public readonly string Path;
        
        /// <summary>
        /// Looked up on every access, so Override and CancelOverride each resolve the document
        /// again.
        /// </summary>
        [JsonIgnore]
        internal BaseModel Document => DataManager.GetModelByIxvotraId<BaseModel>(ixvotraIdDocument);

        public abstract object GetValue();

        /// <summary>
        /// Add and remove are matched by IxvotraId, so it must not change between Override and
        /// CancelOverride.
        /// </summary>
        public virtual void Override(OverridesManager overridesManager, int priority)
        {
            // GetValue is read when this call runs, so the value registered is the one at that
            // moment.
            overridesManager.AddOverride(Document, Path, GetValue(), IxvotraId, priority);
        }

        public virtual void CancelOverride(OverridesManager overridesManager)
        {
            overridesManager.RemoveOverride(Document, Path, IxvotraId);
        }
    }
    
    internal class OverrideDataAsset : OverrideData
    {
        [JsonProperty("value")]
        public readonly IxvotraAsset Value;

        public override object GetValue()
        {
            return Value;
        }
    }
    
    internal class OverrideDataBool : OverrideData
    {
        [JsonProperty("value")]
        public readonly bool Value;

        public override object GetValue()
        {
            return Value;
        }
    }

    /// <summary>
    /// The colour is read from JSON through ColorConverter.
    /// </summary>
    internal class OverrideDataColor : OverrideData
    {
        [JsonProperty("value")]
        [JsonConverter(typeof(ColorConverter))]
        public readonly Color Value;
        
        public override object GetValue()
        {
            return Value;
        }
    }

    internal class OverrideDataDateTime : OverrideData
    {
        [JsonProperty("value")]
        public readonly IxvotraDate Value;
        
        public override object GetValue()
        {
            return Value;
        }
    }

    /// <summary>
    /// Value resolves the referenced model, but Override registers the raw id string, which matches
    /// a target field that holds an id.
    /// </summary>
    internal class OverrideDataDocument : OverrideData
    {
        [JsonProperty]
        string ixvotraIdValue;
        
        [JsonIgnore]
        public BaseModel Value => DataManager.GetModelByIxvotraId<BaseModel>(ixvotraIdValue);
        public override object GetValue()
        {
            return Value;
        }

        public override void Override(OverridesManager overridesManager, int priority)
        {
            // Both methods rewrite the path the same way, so add and remove target the same key.
            var path = GetPathWithLastParamLowerCase(Path);
            overridesManager.AddOverride(Document, path, ixvotraIdValue, IxvotraId, priority);
        }
        
        public override void CancelOverride(OverridesManager overridesManager)
        {
            var path = GetPathWithLastParamLowerCase(Path);
            overridesManager.RemoveOverride(Document, path, IxvotraId);
        }

        /// <summary>
        /// For example, "a.b.Reward" becomes "a.b.ixvotraIdReward", "a.b.ixvotraIdReward" is kept,
        /// and "Reward" becomes "ixvotraIdReward". With no dot, the index is -1 and the whole path
        /// is the last segment.
        /// </summary>
        internal static string GetPathWithLastParamLowerCase(string path)
        {
            var index = path.LastIndexOf('.');
            var result = index >= 0 ? path.Substring(0, index + 1) : string.Empty;
            var last = path.Substring(index + 1);
            if (last.StartsWith("ixvotraId"))
                result += last;
            else
                result += "ixvotraId" + last;
            return result;
        }
    }
    
    /// <summary>
    /// Stores the duration as a plain int and hands it over unchanged.
    /// </summary>
    internal class OverrideDataDuration : OverrideData
    {
        [JsonProperty("value")]
        public readonly int Value;
        
        public override object GetValue()
        {
            return Value;
        }
    }
    
    /// <summary>
    /// Inherits the int value and GetValue, so the enum is overridden with its integer form.
    /// </summary>
    internal class OverrideDataEnum : OverrideDataInt
    {
        
    }
    
    internal class OverrideDataFloat : OverrideData
    {
        [JsonProperty("value")]
        public readonly float Value;
        
        public override object GetValue()
        {
            return Value;
        }
    }

    internal class OverrideDataImage : OverrideData
    {
        [JsonProperty("value")]
        public readonly IxvotraObject Value;
        public override object GetValue()
        {
            return Value;
        }
    }

    internal class OverrideDataInt : OverrideData
    {
        [JsonProperty("value")]
        public readonly int Value;
        public override object GetValue()
        {
            return Value;
        }
    }
    
    /// <summary>
    /// Overrides a list of document references by passing the id array itself, not the resolved
    /// models.
    /// </summary>
    internal class OverrideDataListDocument : OverrideData
    {
        [JsonProperty]
        string[] ixvotraIdValue;
        
        [JsonIgnore]
        public BaseModel[] Value => DataManager.GetModelsByIxvotraId<BaseModel>(ixvotraIdValue);

        public override object GetValue()
        {
            return Value;
        }
        
        public override void Override(OverridesManager overridesManager, int priority)
        {
            // Uses the instance helper, which always adds the prefix, in both Override and
            // CancelOverride, so the two paths agree.
            var path = GetPathWithLastParamLowerCase();
            overridesManager.AddOverride(Document, path, ixvotraIdValue, IxvotraId, priority);
        }
        
        public override void CancelOverride(OverridesManager overridesManager)
        {
            var path = GetPathWithLastParamLowerCase();
            overridesManager.RemoveOverride(Document, path, IxvotraId);
        }

        /// <summary>
        /// Always prepends the prefix, without the already-prefixed check that the static helper
        /// makes. For example, "a.Items" becomes "a.ixvotraIdItems".
        /// </summary>
        private string GetPathWithLastParamLowerCase()
        {
            var index = Path.LastIndexOf('.');
            var str = index >= 0 ? Path.Substring(0, index + 1) : string.Empty;
            return str + "ixvotraId" + Path.Substring(index + 1);
        }
    }
    
    internal class OverrideDataListFloat : OverrideData
    {
        [JsonProperty("value")]
        public readonly float[] Value;
        
        public override object GetValue()
        {
            return Value;
        }
    }
    
    internal class OverrideDataListInt : OverrideData
    {
        [JsonProperty("value")]
        public readonly int[] Value;

        public override object GetValue()
        {
            return Value;
        }
    }
    
    internal class OverrideDataListString : OverrideData
    {
        [JsonProperty("value")]
        public readonly string[] Value;

        public override object GetValue()
        {
            return Value;
        }
    }
}
