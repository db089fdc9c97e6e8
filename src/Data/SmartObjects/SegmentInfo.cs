/*
 * Stores membership of one segment option together with entry and exit times, keeping the option
 * as an id resolved through DataManager on each read.
 */
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// Membership of one segment option and the times of its latest entry and exit.
    /// </summary>
    public class SegmentInfo : BaseData
    {
        [JsonProperty] private string ixvotraIdSegment;
        [JsonProperty] private bool isIn;
        [JsonProperty] private int lastIn;
        [JsonProperty] private int lastInSession;
        [JsonProperty] private int lastOut;

        [JsonIgnore] public SegmentOption Segment => DataManager.GetModelByIxvotraId<SegmentOption>(ixvotraIdSegment);

        /// <summary>
        /// These setters only call UpdateValue; nothing is pushed to a storage cache, and this
        /// class registers nothing with one.
        /// </summary>
        [JsonIgnore] public bool IsIn
        {
            get => isIn;
            set => UpdateValue(ref isIn, value);
        }

        [JsonIgnore] public int LastIn
        {
            get => lastIn;
            set => UpdateValue(ref lastIn, value);
        }

        [JsonIgnore] public int LastInSession
        {
            get => lastInSession;
            set => UpdateValue(ref lastInSession, value);
        }

        [JsonIgnore] public int LastOut
        {
            get => lastOut;
            set => UpdateValue(ref lastOut, value);
        }

        /// <summary>
        /// Only the segment id is filled in; the flag and the times keep their defaults until their
        /// setters run.
        /// </summary>
        internal static SegmentInfo Instantiate(SegmentOption segmentOption)
        {
            var res = new SegmentInfo {ixvotraIdSegment = segmentOption.IxvotraId};
            res.Init();
            return res;
        }
    }
}
