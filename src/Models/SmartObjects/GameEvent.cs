/*
 * Describes a timed game event read from JSON and works out how many seconds remain before it
 * starts or ends for the current or a given user. The public methods fetch the current user data
 * and return int.MaxValue when there is none. The internal overloads then pick a rule by
 * FinishType: a fixed Duration counted from the user's recorded start, an end that never counts
 * down here, or the inherited Condition. A single id field links the event to a script node, an
 * offer and an offer group, and each is looked up again on every access.
 */
using System;

using Elrolix.Localization;
using Newtonsoft.Json;
using Elrolix.VisualScripting;
using Elrolix.Data.SmartObjects;

namespace Elrolix.Models.SmartObjects
{
    public class GameEvent : ConditionalTemplate
    {
        [JsonProperty] string ixvotraIdScript;
        [JsonProperty("name"), JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Name;
        [JsonProperty]
        public readonly EventFinishType FinishType;
        [JsonProperty]
        public readonly int Duration;
        [JsonProperty("ixvotraIcon")]
        public readonly IxvotraObject IxvotraIcon;
        [JsonProperty("ixvotraPriority")]
        public readonly int IxvotraPriority;

        /// <summary>
        /// All three lookups use the same ixvotraIdScript, each under a different model type.
        /// </summary>
        [JsonIgnore] internal ScriptNode Script => VisualScripting.Controller.GetScriptById(ixvotraIdScript);
        [JsonIgnore] internal GameOffer GameOffer => DataManager.GetModelByIxvotraId<GameOffer>(ixvotraIdScript);
        [JsonIgnore] internal GameOfferGroup GameOfferGroup => DataManager.GetModelByIxvotraId<GameOfferGroup>(ixvotraIdScript);

        public int GetSecondsLeftBeforeDeactivation()
        {
            var userData = DataManager.GetCurrentUserData();
            // No current user gives int.MaxValue, the same value used for "no end", so callers
            // cannot tell the two cases apart.
            return userData == null ? int.MaxValue : GetSecondsLeftBeforeDeactivation(userData);
        }

        public int GetSecondsBeforeActivation(bool ignoreTriggers = true)
        {
            var userData = DataManager.GetCurrentUserData();
            // A missing Condition gives -1, while a missing user gives int.MaxValue.
            return userData == null ? int.MaxValue : Condition?.GetSecondsBeforeActivation(userData, ignoreTriggers) ?? -1;
        }

        /// <summary>
        /// The admin date is passed in as dateTime, so the date adjustment in the Duration case
        /// stays near zero.
        /// </summary>
        internal int GetSecondsLeftBeforeDeactivation(Server.UserData userData) => GetSecondsLeftBeforeDeactivation(userData, IxvotraTime.GetAdminDate());
        internal int GetSecondsLeftBeforeDeactivation(Server.UserData userData, DateTime dateTime)
        {
            switch (FinishType)
            {
                case EventFinishType.Duration:
                {
                    // A zero Duration means the event has no fixed end.
                    if (Duration == 0) 
                        return int.MaxValue;
                    var eventInfo = userData.SmartManager.GetGameEventInfo(this);
                    // -1 means this user has no recorded start for the event, so no countdown
                    // exists.
                    if (eventInfo == null) 
                        return -1;
                    // Counts from the server time at dateTime. For example, StartTime 1000 plus
                    // Duration 300 at server time 1200 leaves 100. The result goes negative once
                    // the end has passed.
                    return eventInfo.StartTime + Duration - (int)IxvotraTime.GetServerTime() + (int)(IxvotraTime.GetAdminDate() - dateTime).TotalSeconds;
                }
            case EventFinishType.FromScript:
                return int.MaxValue;
            default:
                // Any other finish type defers to the inherited Condition, and a null Condition
                // counts as never ending.
                return Condition?.GetSecondsLeftBeforeDeactivation(userData, dateTime) ?? int.MaxValue;
            }
        }
    }
}
