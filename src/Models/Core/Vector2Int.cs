/*
 * Two integer components read from JSON keys x and y. Value builds a new UnityEngine.Vector2Int on
 * each read, and ToString prints "(x,y)".
 */
using UnityEngine;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class Vector2Int : BaseModel
	{
		#region Consts

		[Newtonsoft.Json.JsonProperty(PropertyName = "x")]
		public int X { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "y")]
		public int Y { get; private set; }

		#endregion

		#region Vars

		public UnityEngine.Vector2Int Value => new UnityEngine.Vector2Int(X, Y);

		#endregion

		#region Public methods

		public override string ToString()
		{
			return $"({X},{Y})";
		}

		#endregion
	}
}
