/*
 * Keeps the active offers, offer groups and events as three SmartLists, each serialized with
 * SmartListConverter, validated on init and registered in the storage cache.
 */
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// The user's active offers, offer groups and game events, in activation order.
    /// </summary>
    internal class SmartInfo : BaseData
    {
        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<OfferInfo>))]
        private SmartList<OfferInfo> gameOffers;

        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<OfferGroupInfo>))]
        private SmartList<OfferGroupInfo> gameOfferGroups;

        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<EventInfo>))]
        private SmartList<EventInfo> gameEvents;

        /// <summary>
        /// These hand out the lists themselves, so callers change the contents in place and the
        /// lists stay the instances registered in the cache.
        /// </summary>
        [JsonIgnore] public SmartList<OfferInfo> GameOffers => gameOffers;
        [JsonIgnore] public SmartList<OfferGroupInfo> GameOfferGroups => gameOfferGroups;
        [JsonIgnore] public SmartList<EventInfo> GameEvents => gameEvents;

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref gameOffers);
            ValidateData(ref gameOfferGroups);
            ValidateData(ref gameEvents);
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            // Registered with no setter, so nothing from the cache ever replaces a list.
            AddCachedItem(path + nameof(GameOffers), gameOffers, null, cache);
            AddCachedItem(path + nameof(GameOfferGroups), gameOfferGroups, null, cache);
            AddCachedItem(path + nameof(GameEvents), gameEvents, null, cache);
        }
    }
}
