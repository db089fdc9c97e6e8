/*
 * Declares two cache contracts addressed by field path strings, one plain get/set and one that
 * registers a value with a setter then updates it, plus a sync status enum.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    public interface IExternalStorageCache
    {
        void SetStorageValue(string fieldPath, object value);

        object GetStorageValue(string fieldPath);
    }

    internal enum SmartObjectStatus
    {
        Synched,
        Dirty,
        Synching,
        DirtyButCanWait,
    }
    
    public interface IInternalStorageCache
    {
        void InitStorageValue(string fieldPath, object value, Action<object> setter);
        void UpdateStorageValue(string fieldPath, object value);
    }
}
