/*
 * Keeps a user's segment membership records, one SegmentInfo per SegmentOption, creating a record
 * the first time an option is touched. SetSegmentValue gets or creates the record and flips IsIn.
 * It stamps LastIn together with the profile's current session on entry, and LastOut on exit, both
 * from server time. Lookups scan the list and match options with ==.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
	public class SegmentsInfo : BaseData
	{
		[ JsonProperty ]
		[ JsonConverter (typeof (SmartListConverter<SegmentInfo>)) ]
		private SmartList<SegmentInfo> segments;
		
		[ JsonIgnore ] 
		public SmartList<SegmentInfo> Segments => segments;

		protected override void InitParams ()
		{
			base.InitParams ();
			ValidateData (ref segments);
		}

		public static SegmentsInfo Instantiate()
		{
			var res = new SegmentsInfo ();
			res.Init ();
			return res;
		}
		
		protected override void AddAllParamsToCache (string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache (path, cache);
		}
		
		internal bool SetSegmentValue (UserData userData, SegmentOption segmentOption, bool active, out SegmentInfo segmentInfo)
		{
			segmentInfo = GetOrCreateSegmentInfo (segmentOption);	

			var changed = segmentInfo.IsIn != active;
			if (changed)
			{
				// A member of a CantLeave segment is kept in: false is returned and neither IsIn
				// nor any timestamp changes.
				if (segmentInfo.IsIn && segmentInfo.Segment != null && segmentInfo.Segment.Type == SegmentType.CantLeave)
					return false;
				
				if (active)
				{
					segmentInfo.LastIn = (int) IxvotraTime.GetServerTime ();
					segmentInfo.LastInSession = userData.Profile.GeneralInfo.Session;
				}
				else 
					segmentInfo.LastOut = (int) IxvotraTime.GetServerTime ();
				
				segmentInfo.IsIn = active;
			}

			// True only when IsIn actually flipped; asking for the current value returns false.
			return changed;
		}
		
		internal SegmentInfo GetOrCreateSegmentInfo (SegmentOption segmentOption)
		{
			var segmentInfo = GetSegmentInfo (segmentOption);	

			if (segmentInfo == null)
			{
				segmentInfo = SegmentInfo.Instantiate (segmentOption);
				Segments.Add (segmentInfo);
			}

			return segmentInfo;
		}
		
		internal bool IsInSegment(SegmentOption segmentOption)
		{
			var segmentInfo = GetSegmentInfo(segmentOption);
			// A missing record counts as not in the segment.
			return segmentInfo?.IsIn == true;
		}
		
		internal SegmentInfo GetSegmentInfo (SegmentOption segmentOption)
		{
			// Linear scan in list order; the first matching record wins.
			foreach (var info in Segments) 
				if (info.Segment == segmentOption)
					return info;

			return null;
		}
	}
}
