using System;
using Elrolix.Dictionaries;
using UnityEngine;

namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// Reference from content to a data object (an image); its ixvotraId is the data object's id.
    /// </summary>
    public class IxvotraObject : BaseModel
    {
        /// <summary>
        /// Loads the image, from the cache when it is kept there, and calls back with it (null for
        /// an id no data object list has).
        /// </summary>
        public AsyncLoadHandler LoadSprite(Action<Sprite> callback) => DataObjectsManager.GetObject(IxvotraId, callback);
    }
}
