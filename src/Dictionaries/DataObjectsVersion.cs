/*
 * JSON record of a data object set: its id, type, integer version and path.
 */
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
	internal class DataObjectsVersion
	{
		[JsonProperty("id")]
		public readonly string Id;

		[JsonProperty("type")]
		public readonly DataObjectType Type;
		
		[JsonProperty("version")]
		public readonly int Version;

		[JsonProperty("path")]
		public readonly string Path;
	}
}
