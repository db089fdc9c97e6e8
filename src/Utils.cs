/*
 * Reads and writes model members by dotted paths through reflection, where a segment written as
 * [n] selects the nth element of an enumerable. The getters walk each segment, checking fields
 * before properties and climbing base types. The setters either parse text into the target
 * member's current runtime type, or, for overrides, clone any model that the path reaches through
 * an id member, so that the change lands on the clone and the old value is recorded. Around these
 * sit helpers for merging item prices, numeric and string comparisons, casting visual-script node
 * inputs, building and parsing smart object paths, and detecting the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.VisualScripting.Nodes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using Random = System.Random;

namespace Elrolix
{
    public static class Utils
    {
        /// <summary>
        /// Used by the member lookups so that private, public, static and instance members are all
        /// found on the type being searched.
        /// </summary>
        internal const BindingFlags ChildrenFlag = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        /// <summary>
        /// Merges entries that share an Item (compared with ==) into one ItemInstance per item,
        /// summing their counts in order of first appearance. For example, [A×2, B×1, A×3] becomes
        /// [A×5, B×1]. The check is a linear scan of the results built so far.
        /// </summary>
        public static List<ItemInstance> CreateUniqueItemsPrice(ItemWithAmount[] price)
        {
            List<ItemInstance> res = new List<ItemInstance>();
            foreach (var item in price)
            {
                ItemInstance newItem = null;
                foreach (var itm in res)
                    if (itm.Item == item.Item)
                    {
                        newItem = itm;
                        break;
                    }

                if (newItem == null)
                {
                    newItem = ItemInstance.Instantiate(item.Item, item.Count);
                    res.Add(newItem);
                }
                else
                    newItem.Amount += item.Count;
            }

            return res;
        }

        /// <summary>
        /// Private members declared on a base class are not returned by GetField or GetProperty on
        /// a derived type, so the lookup repeats on BaseType until it runs out. It returns null
        /// both when no type declares the name and when the member holds null.
        /// </summary>
        static object GetPropValue(object src, Type type, string propName)
        {
            if (type == null)
                return null;

            var F = type.GetField(propName, ChildrenFlag);
            if (F != null)
                return F.GetValue(src);

            var P = type.GetProperty(propName, ChildrenFlag);
            if (P != null)
                return P.GetValue(src);
            
            return GetPropValue(src, type.BaseType, propName);
        }

        static object GetPropValue(object src, string propName)
        {
            // A null object ends the walk, which lets callers stop at the first missing link.
            if (src == null) return null;

            // Bracketed segments are handled as indexes before any member lookup is tried.
            if (TryToGetArrayValue(src, propName, out object value))
                return value;

            return GetPropValue(src, src.GetType(), propName);
        }

        /// <summary>
        /// Returns true for every segment of the form [..], even when the index fails to parse or
        /// the source is not enumerable; value then stays null, so the caller does not fall back to
        /// a member lookup for such segments.
        /// </summary>
        static bool TryToGetArrayValue(object src, string propName, out object value)
        {
            value = null;
            
            if (propName.StartsWith("[") && propName.EndsWith("]"))
            {
                if (!(src is IEnumerable enumeratorSrc))
                {
                    IxvotraLogger.Critical($"Wrong Array type  {src.GetType()}", true);
                }
                else
                {
                    // Strips the brackets, for example "[12]" becomes "12". An index past the end
                    // gives null through GetElementAtIndex.
                    if (int.TryParse(propName.Substring(1, propName.Length - 2), out int index))
                        value = enumeratorSrc.GetElementAtIndex(index);
                    else
                        IxvotraLogger.Critical($"Failed To parse index {propName}", true);
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Resolves each segment against the previous result. For "a.[1].b" it reads member a,
        /// takes element 1 of that value, then reads member b of that element. Any null along the
        /// way returns null.
        /// </summary>
        public static object GetObjectParam(object model, string path)
        {
            string[] words = path.Split('.');
            for (var i = 0; i < words.Length; i++)
            {
                model = GetPropValue(model, words[i]);
                if (model == null) return null;
            }

            return model;
        }

        internal static bool OverrideObjectParam(OverridesManager overridesManager, BaseModel baseModel, string path, object newValue)
        {
            // The old value is recorded with the overrides manager only when the change succeeded,
            // and it is recorded under the path that ChangeObjectParam returns. That path may be
            // an id member path rather than the path given.
            string changedPath = ChangeObjectParam(baseModel, path, newValue, out object oldValue);
            if (changedPath != null)
            {
                overridesManager.SaveInitialDocumentParamValue(baseModel, changedPath, oldValue);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Sets the leaf of a dotted path and returns the path under which the old value should be
        /// recorded, or null if nothing was set. If an intermediate segment has a sibling member
        /// named "ixvotraId" + segment, that referenced model is cloned under a new id. The rest of
        /// the path is changed on the clone, and the parent is repointed to the clone's id. In that
        /// case curValue is the old id, not the old leaf value.
        /// </summary>
        internal static string ChangeObjectParam(BaseModel baseModel, string path, object newValue, out object curValue)
        {
            string[] words = path.Split('.');
            curValue = null;

            object model = baseModel;
            for (var i = 0; i < words.Length - 1; i++)
            {
                string param = words[i];
                string idParam = "ixvotraId" + param;
                
                // A non-null member named "ixvotraId" plus the segment marks this segment as a
                // reference to another model by its id.
                var idParamValue = GetPropValue(model, idParam);

                if (idParamValue != null)
                {
                    var oldModelIxvotraId = idParamValue as string;
                    // The clone's id is the root model's id followed by the segment, for example
                    // "42" and "Reward" give "42.Reward".
                    string newModelIxvotraId = baseModel.IxvotraId + "." + param;

                    var newModel = DataManager.CreateClone<BaseModel>(oldModelIxvotraId, newModelIxvotraId);
                    
                    // Rebuilds the remaining path after the cloned segment: for "a.b.c.d" with
                    // i = 1 this is "c.d".
                    string modelPath = words[i+1];
                    for (int nextPath = i + 2; nextPath < words.Length; nextPath++)
                        modelPath += "." + words[nextPath];
                    
                    // Applies the rest of the path to the clone. The old value found there is not
                    // used.
                    ChangeObjectParam(newModel, modelPath, newValue, out object outCurValue);
                    // Repoints the id member on the current object to the clone. The old id that
                    // this call stores in curValue is set again on the next line.
                    ChangeObjectParam(model, model.GetType(), idParam, newModelIxvotraId, ref curValue);
                    
                    curValue = oldModelIxvotraId;

                    // For a first-segment hit, the recorded path is just the id member name, e.g.
                    // "ixvotraIdReward".
                    if (i == 0)
                        return idParam;
                    
                    // Rebuilds the path up to the parent of the id member. For words a, b, c, d
                    // with the hit at i = 2, this gives "a.b.ixvotraIdc".
                    string newParamPath = words[0];
                    for (int j = 1; j < i; j++)
                        newParamPath += "." + words[j];
                    newParamPath += "." + idParam;

                    return newParamPath;
                }
                
                // With no id member, the walk descends normally, and a missing link returns null
                // so that nothing is recorded.
                model = GetPropValue(model, param);
                if (model == null)
                    return null;
            }


            if (model == null) return null;

            // On success the original path is returned unchanged, because the old leaf value
            // belongs at that path.
            return ChangeObjectParam(model, model.GetType(), words[words.Length - 1], newValue, ref curValue) ? path : null;
        }

        /// <summary>
        /// Sets lastPrm on parentModel, looking at fields first and then at public properties, and
        /// climbing base types when neither is found. The previous value is put into curValue. It
        /// returns false only when no type in the chain declares the member.
        /// </summary>
        static bool ChangeObjectParam(object parentModel, Type type, string lastPrm, object newValue, ref object curValue)
        {
            if (type == null)
                return false;

            var F = type.GetField(lastPrm, ChildrenFlag);
            if (F != null)
            {
                curValue = F.GetValue(parentModel);
                if (newValue != null)
                {
                    var oldType = type;
                    // This branch applies only when the object's own type and the field's type are
                    // both arrays. In that case a string[] newValue is copied element by element
                    // into a new array of the field's element type. If the element types are not
                    // assignable, nothing is written, but the method still returns true.
                    if (oldType.IsArray && F.FieldType.IsArray)
                    {
                        Type oldArrayType = oldType.GetElementType();
                        Type newArrayType = F.FieldType.GetElementType();
                        if (oldArrayType.IsAssignableFrom(newArrayType))
                        {
                            string[] oldValue = newValue as string[];
                            IList newValues = Array.CreateInstance(newArrayType, oldValue.Length);
                            for (int i = 0; i < oldValue.Length; i++)
                                newValues[i] = oldValue[i];
                        
                            F.SetValue(parentModel, newValues);
                        }
                    }
                    else
                        F.SetValue(parentModel, newValue);
                }
                else
                    F.SetValue(parentModel, newValue);
            }
            else
            {
                // The lookup uses the default binding, so only public properties are found here,
                // while fields are also matched when they are non-public.
                var P = type.GetProperty(lastPrm);
                if (P == null) return ChangeObjectParam(parentModel, type.BaseType, lastPrm, newValue, ref curValue);

                curValue = P.GetValue(parentModel);
                P.SetValue(parentModel, newValue);
            }
            
            return true;
        }

        /// <summary>
        /// Parses a string into the current runtime type of the target member and assigns it.
        /// Returns false when the path breaks or the current value is null, since the type is read
        /// from that value, or when the text gives no value of that type.
        /// </summary>
        public static bool SetObjectParam(object model, string path, string value)
        {
            string[] words = path.Split('.');
            for (var i = 0; i < words.Length - 1; i++)
            {
                model = GetPropValue(model, words[i]);
                if (model == null) return false;
            }

            if (model == null) return false;

            object parentModel = model;
            string propertyName = words[words.Length - 1];
            
            // The member's current value is read because its runtime type chooses the parse below.
            // A member that holds null therefore cannot be set this way.
            model = GetPropValue(model, propertyName);
            if (model == null) return false;

            var typeCode = Type.GetTypeCode(model.GetType());
            object setterValue = null;
            switch (typeCode)
            {
                case TypeCode.Int32:
                    if (int.TryParse(value, out int r))
                        setterValue = r;
                    break;
                case TypeCode.Int64:
                    if (long.TryParse(value, out long l))
                        setterValue = l;
                    break;
                case TypeCode.String:
                    setterValue = value;
                    break;
                case TypeCode.Boolean:
                    // Only the exact lowercase text "true" gives true, and any other text gives
                    // false. Because a bool is never null, this case always writes.
                    setterValue = value == "true";
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Parsed as a double and converted to the member's own type.
                    if (double.TryParse(value, out double f))
                        setterValue = Convert.ChangeType(f, typeCode);
                    break;
                case TypeCode.Object:
                    // For a LocalizedString, the text replaces its Key member instead of the
                    // object itself.
                    if (model is Localization.LocalizedString)
                    {
                        parentModel = model;
                        propertyName = "Key";
                        setterValue = value;
                    }
                    else
                    { 
                        // The text is taken as a model id. The model found for it is assigned to
                        // the member with a lowercased first letter, so "Reward" targets "reward".
                        // When the lookup gives null, nothing is written.
                        if (model is BaseModel)
                        {
                            propertyName = MakeVarLowerCase(propertyName);
                            setterValue = DataManager.GetModelByIxvotraId<BaseModel>(value);
                        }
                    }
                    break;
            }

            // When no case produced a value, for example a failed parse, nothing is written.
            if (setterValue == null) return false;
            // Unlike the getters, this lookup checks only the parent's own type and does not climb
            // to base types.
            var fieldInfo = parentModel.GetType().GetField(propertyName, ChildrenFlag);
            if (fieldInfo != null)
                fieldInfo.SetValue(parentModel, setterValue);
            else
            {
                var propertyInfo = parentModel.GetType().GetProperty(propertyName);
                if (propertyInfo == null) return false;

                propertyInfo.SetValue(parentModel, setterValue);
            }

            return true;
        }

        /// <summary>
        /// Lowercases only the first character: "Reward" becomes "reward". An empty name makes
        /// Substring throw.
        /// </summary>
        static string MakeVarLowerCase(string prm)
        {
            return prm.Substring(0, 1).ToLower() + prm.Substring(1);
        }
        
        /// <summary>
        /// Returns the declared type of a field or property on the object's own type, without
        /// climbing base types, or null when there is no such member.
        /// </summary>
        static Type GetType(object src, string propName)
        {
            if (src == null) return null;

            var F = src.GetType().GetField(propName, ChildrenFlag);
            if (F != null)
                return F.FieldType;

            var P = src.GetType().GetProperty(propName, ChildrenFlag);
            return P?.PropertyType;
        }

        /// <summary>
        /// Logs the public properties and public fields of the object. The counts go to the warning
        /// log and each name and value goes to the debug log.
        /// </summary>
        internal static void PrintProps(object src)
        {
            var props = src.GetType().GetProperties();
            IxvotraLogger.Warning("===>> SRC = " + src + " ; props count = " + props.Length);
            foreach (var p in props)
            {
                IxvotraLogger.Debug("* " + p.Name + " value = " + p.GetValue(src));
            }

            var fields = src.GetType().GetFields();
            IxvotraLogger.Warning("===>> FIELDS count = " + fields.Length);
            foreach (var p in fields)
            {
                IxvotraLogger.Debug("* " + p.Name + " value = " + p.GetValue(src));
            }
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so only values that are equal or one tiny
        /// step apart pass. A difference such as 1e-7 counts as unequal.
        /// </summary>
        public static bool IsFloatEqual(float a, float b)
        {
            return Math.Abs(a - b) <= float.Epsilon;
        }

        /// <summary>
        /// Integral values of a are compared as decimals, so int 5 equals long 5 or double 5.0.
        /// Fractional values are compared as floats. Everything else falls back to object.Equals.
        /// Convert turns a null b into zero, so an integer zero in a equals a null b.
        /// </summary>
        public static bool Equal(Object a, Object b)
        {
            if (a != null)
                switch (Type.GetTypeCode(a.GetType()))
                {
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.SByte:
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                        return Convert.ToDecimal(a) == Convert.ToDecimal(b);
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        return IsFloatEqual(Convert.ToSingle(a), Convert.ToSingle(b));
                }

            return Equals(a, b);
        }

        public static bool IsFloatGreaterOrEqual(float a, float b)
        {
            return a > b || Math.Abs(a - b) <= float.Epsilon;
        }

        /// <summary>
        /// The min check comes first, so Clamp(5, 1, 3) gives 3 and Clamp(0, 1, 3) gives 1. When
        /// min is greater than max, min wins for values at or below it.
        /// </summary>
        public static decimal Clamp(decimal value, decimal min, decimal max)
        {
            if (value <= min)
                return min;
            if (value >= max)
                return max;

            return value;
        }

        public static bool IsFloatLowerOrEqual(float a, float b)
        {
            return a < b || Math.Abs(a - b) <= float.Epsilon;
        }

        /// <summary>
        /// Goes through decimal, and Convert.ToInt32 then rounds halves to even: 2.5 gives 2 and
        /// 3.5 gives 4.
        /// </summary>
        public static int ToInt(Object obj)
        {
            return Convert.ToInt32(Convert.ToDecimal(obj));
        }

        /// <summary>
        /// Same decimal step as ToInt, with the same rounding of halves to even.
        /// </summary>
        public static long ToLong(Object obj)
        {
            return Convert.ToInt64(Convert.ToDecimal(obj));
        }

        public static float ToFloat(Object obj)
        {
            return Convert.ToSingle(obj);
        }

        public static decimal ToDecimal(Object obj)
        {
            return Convert.ToDecimal(obj);
        }

        public static double ToDouble(Object obj)
        {
            return Convert.ToDouble(obj);
        }

        /// <summary>
        /// The ordering cases compare character codes, so "Z" sorts below "a". IsNullOrEmpty looks
        /// only at value1, and any other comparison type throws.
        /// </summary>
        public static bool Compare(string value1, string value2, ComparisonType type)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    return string.Equals(value1, value2);
                case ComparisonType.Greater:
                    return string.CompareOrdinal(value1, value2) > 0;
                case ComparisonType.GreaterOrEqual:
                    return string.CompareOrdinal(value1, value2) >= 0;
                case ComparisonType.Lower:
                    return string.CompareOrdinal(value1, value2) < 0;
                case ComparisonType.LowerOrEqual:
                    return string.CompareOrdinal(value1, value2) <= 0;
                case ComparisonType.NotEqual:
                    return !string.Equals(value1, value2);
                case ComparisonType.IsNullOrEmpty:
                    return string.IsNullOrEmpty(value1);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The decimal overload has no IsNullOrEmpty case, so that comparison type throws here.
        /// </summary>
        public static bool Compare(decimal value1, decimal value2, ComparisonType type)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    return value1 == value2;
                case ComparisonType.Greater:
                    return value1 > value2;
                case ComparisonType.GreaterOrEqual:
                    return value1 >= value2;
                case ComparisonType.Lower:
                    return value1 < value2;
                case ComparisonType.LowerOrEqual:
                    return value1 <= value2;
                case ComparisonType.NotEqual:
                    return value1 != value2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Uses Version's own operators, under which "1.2" is lower than "1.2.0" because an unset
        /// build number counts as -1.
        /// </summary>
        public static bool Compare(Version value1, Version value2, ComparisonType type)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    return value1 == value2;
                case ComparisonType.Greater:
                    return value1 > value2;
                case ComparisonType.GreaterOrEqual:
                    return value1 >= value2;
                case ComparisonType.Lower:
                    return value1 < value2;
                case ComparisonType.LowerOrEqual:
                    return value1 <= value2;
                case ComparisonType.NotEqual:
                    return value1 != value2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Both "0" and any text that does not parse as an int give 0.
        /// </summary>
        internal static int GetIntIxvotraId(string ixvotraId)
        {
            if (!Int32.TryParse(ixvotraId, out var fullid))
                return 0;
            return fullid;
        }

        /// <summary>
        /// Enumerates from the start and counts until it reaches the index. A negative index or one
        /// past the end gives null, the same result as a null element.
        /// </summary>
        public static object GetElementAtIndex(this IEnumerable enm, int index)
        {
            int i = 0;
            foreach (var obj in enm)
            {
                if (i == index) return obj;

                i++;
            }

            return null;
        }

        /// <summary>
        /// Chooses the node input getter from the field's type code. All integer codes use the int
        /// getter and all fractional codes use the number getter. Object fields treat the input as
        /// a guid into the node's storage. SByte, DateTime and other codes are logged and then
        /// throw.
        /// </summary>
        internal static object GetCastedValue(INodeRun nodeRun, Type fieldType, string portName)
        {
            var typeCode = Type.GetTypeCode(fieldType);
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    // bool.Parse accepts "true" or "false" in any letter case and throws on any
                    // other text, and char.Parse needs exactly one character.
                    return bool.Parse(nodeRun.GetStringInputByPortName(portName));
                case TypeCode.Char:
                    return char.Parse(nodeRun.GetStringInputByPortName(portName));
                case TypeCode.Single:
                case TypeCode.Decimal:
                case TypeCode.Double:
                    return nodeRun.GetNumberInputByPortName(portName);
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return nodeRun.GetIntInputByPortName(portName);
                case TypeCode.Object:
                    var guid = nodeRun.GetStringInputByPortName(portName);
                    return nodeRun.GetStorageObjectByGuid<Object>(guid);
                case TypeCode.String:
                    return nodeRun.GetStringInputByPortName(portName);
                default:
                    IxvotraLogger.Critical("GetCastedValue: not supported field type => " + typeCode, true);
                    throw new ArgumentOutOfRangeException(nameof(fieldType), fieldType, null);
            }
        }

        /// <summary>
        /// Null counts as simple, and so do primitives such as bool, char and the numeric types,
        /// plus string, decimal and DateTime. Enums and structs like Vector3 are not simple.
        /// </summary>
        public static bool IsSimpleType(object obj)
        {
            if (obj == null) return true;

            var type = obj.GetType();
            if (type.IsPrimitive)
                return true;

            if (type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                return true;

            return false;
        }

        /// <summary>
        /// Both parts may contain only letters, digits and dots. For example,
        /// "&lt;42&gt;|&lt;a.b&gt;" gives id "42" and path "a.b".
        /// </summary>
        internal static readonly Regex SmartObjectFullPathRegex = new Regex("^<([a-zA-Z0-9\\.]+)>\\|<([a-zA-Z0-9\\.]+)>$");
        
        /// <summary>
        /// Builds the format that the regex parses. It round-trips only when the id and the path
        /// stay within those characters.
        /// </summary>
        public static string CreateSmartObjectFullPath(string id, string path) => $"<{id}>|<{path}>";

        /// <summary>
        /// Returns null for null input or for any text that does not match the pattern.
        /// </summary>
        public static ProfileFullPath GetSmartObjectPathsFromFullPath(string fullPath)
        {
            if (fullPath == null)
                return null;
            
            if (SmartObjectFullPathRegex.IsMatch(fullPath))
            {
                var match = SmartObjectFullPathRegex.Match(fullPath);
                if (match.Groups.Count != 3)
                {
                    IxvotraLogger.Critical($"GetSmartObjectPathsFromFullPath: fullPath is not a SmartObject path: {fullPath}", true);
                    return null;
                }

                string id = match.Groups[1].ToString();
                string path = match.Groups[2].ToString();
                return new ProfileFullPath(id, path);
            }

            return null;
        }

        /// <summary>
        /// Decided by Application.platform: the macOS, Windows and Linux editors give true, and
        /// every player platform gives false.
        /// </summary>
        public static bool IsEditor()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.LinuxEditor:
                    return true;
            }

            return false;
        }

        public interface IRequestInfo
        {
            string Url { get; }
            Dictionary<string, string> Headers { get; }
            Dictionary<string, object> Body { get; }
            bool IsMultipart { get; set; }
            string GetMethod();
        }
    }
}
