using System;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// Common part of an activated offer or offer group: its instance id, start time and session,
    /// the game event that launched it, its status and attachments.
    /// </summary>
    public abstract class OfferBase : BaseData
    {
        [JsonProperty] private string instanceId;
        [JsonProperty] private int startTime;
        [JsonProperty] private int session;
        [JsonProperty] private string ixvotraIdGameEvent;
        [JsonProperty] private OfferStatus status;
        [JsonProperty("a")] private string[] attachments;

        [JsonIgnore] public string InstanceId => instanceId;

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

        [JsonIgnore] public OfferStatus Status
        {
            get => status;
            set => UpdateValue(ref status, value);
        }

        [JsonIgnore] public string[] AttachmentsRaw
        {
            get => attachments;
            set => UpdateValue(ref attachments, value);
        }

        /// <summary>
        /// Seconds of the offer's own lifetime; 0 means it never runs out.
        /// </summary>
        protected abstract int GetOfferDuration();

        /// <summary>
        /// Counts from the activation on server time and goes negative once the end has passed,
        /// as GameEvent does for duration events.
        /// </summary>
        internal int GetSecondsLeftBeforeDeactivation(UserData userData)
        {
            var duration = GetOfferDuration();
            if (duration == 0)
                return int.MaxValue;

            return startTime + duration - (int) IxvotraTime.GetServerTime();
        }

        /// <summary>
        /// Gives a new instance id and stamps the activation time. The caller runs Init.
        /// </summary>
        protected static T Instantiate<T>(int session) where T : OfferBase, new()
        {
            var data = new T();
            data.instanceId = Guid.NewGuid().ToString();
            data.startTime = (int) IxvotraTime.GetServerTime();
            data.session = session;
            return data;
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(GameEvent), GameEvent, newValue => GameEvent = newValue as GameEvent, cache);
        }
    }
}
