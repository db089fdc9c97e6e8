/*
 * Four float components read from JSON keys x, y, z and w. Value builds a new UnityEngine.Vector4
 * on each read, and ToString prints "(x,y,z,w)", matching the layout of the other vector models.
 */
using UnityEngine;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class Vector4 : BaseModel
	{
		#region Consts

		[Newtonsoft.Json.JsonProperty(PropertyName = "x")]
		public float X { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "y")]
		public float Y { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "z")]
		public float Z { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "w")]
		public float W { get; private set; }

		#endregion

		#region Vars

		public UnityEngine.Vector4 Value => new UnityEngine.Vector4(X, Y, Z, W);

		#endregion

		#region Public methods

		public override string ToString()
		{
			return $"({X},{Y},{Z},{W})";
		}

		#endregion
	}
}
