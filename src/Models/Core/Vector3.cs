/*
 * Three float components read from JSON keys x, y and z. Value builds a new UnityEngine.Vector3 on
 * each read, and ToString prints "(x,y,z)" without spaces.
 */
using UnityEngine;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class Vector3 : BaseModel
	{
		#region Consts

		[Newtonsoft.Json.JsonProperty(PropertyName = "x")]
		public float X { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "y")]
		public float Y { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "z")]
		public float Z { get; private set; }

		#endregion

		#region Vars

		public UnityEngine.Vector3 Value => new UnityEngine.Vector3(X, Y, Z);

		#endregion

		#region Public methods

		public override string ToString()
		{
			return $"({X},{Y},{Z})";
		}

		#endregion
	}
}
