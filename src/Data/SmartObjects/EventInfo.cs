using System;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// An activated game event with its start, and the offer, offer group or script it launched.
    /// </summary>
    public class EventInfo : BaseData
    {
        [JsonProperty] private string ixvotraIdGameEvent;
        [JsonProperty] private int startTime;
        [JsonProperty] private int session;
        [JsonProperty] private string offerInstanceId;
        [JsonProperty] private string scriptInstance;

        [JsonIgnore] public GameEvent GameEvent
        {
            get => DataManager.GetModelByIxvotraId<GameEvent>(ixvotraIdGameEvent);
            set
            {
                if (GameEvent == value)
                    return;

                ixvotraIdGameEvent = value?.IxvotraId;
                SetDirty(false);
            }
        }

        /// <summary>
        /// Read from the stored id, so it still works when the event is gone from the content.
        /// </summary>
        [JsonIgnore] public int GameEventIntIxvotraId => Utils.GetIntIxvotraId(ixvotraIdGameEvent);

        [JsonIgnore] public int StartTime => startTime;

        [JsonIgnore] public string OfferInstanceId
        {
            get => offerInstanceId;
            set => UpdateValue(ref offerInstanceId, value);
        }

        [JsonIgnore] public string ScriptInstance
        {
            get => scriptInstance;
            set => UpdateValue(ref scriptInstance, value);
        }

        public static EventInfo Instantiate(int session)
        {
            var data = new EventInfo
            {
                startTime = (int) IxvotraTime.GetServerTime(),
                session = session
            };
            data.Init();
            return data;
        }

        /// <summary>
        /// The event's finish type decides, so this needs GameEvent to resolve to a model.
        /// </summary>
        internal int GetSecondsLeftBeforeDeactivation(UserData userData)
            => GameEvent.GetSecondsLeftBeforeDeactivation(userData);

        internal int GetSecondsLeftBeforeDeactivation(UserData userData, DateTime dateTime)
            => GameEvent.GetSecondsLeftBeforeDeactivation(userData, dateTime);

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(GameEvent), GameEvent, newValue => GameEvent = newValue as GameEvent, cache);
        }
    }
}
