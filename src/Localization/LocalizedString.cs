/*
 * Holds a translation key and resolves it through Manager.Get on every read of Value, so the text
 * follows the active language; a null or empty key comes back as it is.
 */
using System;
using UnityEngine;

namespace Elrolix.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public readonly string Key;
        
        public String Value => string.IsNullOrEmpty(Key) ? Key : Manager.Get(Key);

        public bool HasValue => !string.IsNullOrEmpty(Key);

        public LocalizedString() {}
        
        public LocalizedString(string localizedKey)
        {
            Key = localizedKey;
        }
        
        public override string ToString()
        {
            return Value;
        }
    }
}
