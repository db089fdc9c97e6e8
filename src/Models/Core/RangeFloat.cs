/*
 * Float range read from JSON min and max. GetRandom uses Unity's float Random.Range, which can
 * return either bound.
 */
namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class RangeFloat : BaseModel
	{
		#region Vars

		[Newtonsoft.Json.JsonProperty(PropertyName = "min")]
		public float Min { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "max")]
		public float Max { get; private set; }

		#endregion

		#region Public methods

		public float GetRandom()
		{
			return UnityEngine.Random.Range(Min, Max);
		}

		public override string ToString()
		{
			return $"[{Min}, {Max}]";
		}

		#endregion
	}
}
