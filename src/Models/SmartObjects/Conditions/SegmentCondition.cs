/*
 * Passes while the player is in the segment named by ixvotraIdSegment. Re-evaluates when the
 * segments manager reports an update for that same segment.
 */
using Elrolix.Server;
using Newtonsoft.Json;
using Elrolix.SmartObjects;
using Elrolix.Data.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    class SegmentCondition : Base
    {
        [JsonProperty] string ixvotraIdSegment;

        [JsonIgnore]
        public SegmentOption Segment => DataManager.GetModelByIxvotraId<SegmentOption>(ixvotraIdSegment);

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            // A null anywhere in the environment, condition data or segments manager chain makes
            // the condition fail instead of throwing.
            if (!(environment?.ConditionData?.SegmentsManager?.IsInSegment(this.Segment) ?? false))
            {
                return PassType.False;
            }

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            environment.ConditionData.SegmentsManager.SegmentUpdatedEvent += OnUpdate;
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            environment.ConditionData.SegmentsManager.SegmentUpdatedEvent -= OnUpdate;
        }

        private void OnUpdate(UserData userData, SegmentInfo segmentInfo)
        {
            // Updates for other segments are ignored. A segment info with no segment never matches
            // a non-null id.
            if (this.ixvotraIdSegment == segmentInfo.Segment?.IxvotraId)
                OnUpdate(userData);
        }
    }
}
