/*
 * Two float components read from JSON keys x and y. Value builds a new UnityEngine.Vector2 on each
 * read, and ToString prints "(x,y)".
 */
using UnityEngine;

namespace Elrolix.Models.Core
{
	[Preserve(AllMembers = true)]
	public class Vector2 : BaseModel
	{
		#region Consts

		[Newtonsoft.Json.JsonProperty(PropertyName = "x")]
		public float X { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "y")]
		public float Y { get; private set; }

		#endregion

		#region Vars

		public UnityEngine.Vector2 Value => new UnityEngine.Vector2(X, Y);

		#endregion

		#region Public methods

		public override string ToString()
		{
			return $"({X},{Y})";
		}

		#endregion
	}
}
