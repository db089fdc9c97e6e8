/*
 * Keeps a user's segment membership in step with segment conditions. Each SegmentOption status
 * update is written into the profile's SegmentsInfo, and when that write reports a change the new
 * SegmentInfo is raised on SegmentUpdatedEvent and the internal channel. Init subscribes and Clear
 * unsubscribes.
 */
using System;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;

namespace Elrolix.SmartObjects
{
    class SegmentsManager
    {
        private const int MAX_SEGMENTS_TO_UPDATE = 100;
        
        private readonly Data.SmartObjects.IxvotraProfile _ixvotraProfile;
        private readonly UserData _userData;
        
        public event Action<UserData, Data.SmartObjects.SegmentInfo> SegmentUpdatedEvent;

        internal SegmentsManager(UserData userData)
        {
            _userData = userData;
            // Taken once here, while IsInSegment reads _userData.Profile again on each call.
            _ixvotraProfile = userData.Profile;
        }

        public void Init()
        {
            _userData.ConditionalTemplatesManager.Subscribe<SegmentOption>(OnStatusUpdated);
        }
        
        private void OnStatusUpdated(SegmentOption segment, bool passed)
        {
            var segmentsInfo = _ixvotraProfile.SegmentsInfo;
            // Events are raised only when SetSegmentValue returns true; a false result sends
            // nothing.
            if (segmentsInfo.SetSegmentValue(_userData, segment, passed, out var segmentInfo))
            {
                InvokeSegmentUpdate(segmentInfo);
            }
        }
        
        private void InvokeSegmentUpdate(Data.SmartObjects.SegmentInfo segmentInfo)
        {
            SegmentUpdatedEvent?.Invoke(_userData, segmentInfo);
            InternalEvents.SmartObjects.InvokeSegmentUpdated(segmentInfo);
        }
        public void Clear()
        {
            _userData.ConditionalTemplatesManager.Unsubscribe<SegmentOption>(OnStatusUpdated);
        }
        
        public bool IsInSegment(SegmentOption segment)
        {
            return _userData.Profile.SegmentsInfo.IsInSegment(segment);
        }
    }
}
