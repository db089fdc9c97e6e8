/*
 * Integer range read from JSON. GetRandom adds 1 to Max because Unity's integer Random.Range
 * excludes its upper bound, so min 1 and max 3 give 1, 2 or 3.
 */
using System;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class RangeInt : BaseModel
	{
		#region Vars

		[Newtonsoft.Json.JsonProperty(PropertyName = "min")]
		public int Min { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "max")]
		public int Max { get; private set; }

		#endregion

		#region Public methods

		public int GetRandom()
		{
			return UnityEngine.Random.Range(Min, Max + 1);
		}

		public override string ToString()
		{
			return $"[{Min}, {Max}]";
		}

		#endregion
	}
}
