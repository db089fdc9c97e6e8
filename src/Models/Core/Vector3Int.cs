/*
 * Three integer components read from JSON keys x, y and z. Value builds a new
 * UnityEngine.Vector3Int on each read, and ToString prints "(x,y,z)" without spaces.
 */
using UnityEngine;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class Vector3Int : BaseModel
	{
		#region Consts

		[Newtonsoft.Json.JsonProperty(PropertyName = "x")]
		public int X { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "y")]
		public int Y { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "z")]
		public int Z { get; private set; }

		#endregion

		#region Vars

		public UnityEngine.Vector3Int Value => new UnityEngine.Vector3Int(X, Y, Z);

		#endregion

		#region Public methods

		public override string ToString()
		{
			return $"({X},{Y},{Z})";
		}

		#endregion
	}
}
