/*
 * JSON shape of global settings: version numbers for branches and products, plus time settings
 * choosing local time and an integer game-time offset.
 */
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
	internal class GlobalSettings
	{
		internal class GeneralsVersion
		{
			[JsonProperty("version")]
			public int Version;
		}

		internal class TimeSettings
		{
			[JsonProperty("useLocalTime")]
			public bool UseLocalTime;
			
			[JsonProperty("gameTimeOffset")]
			public int GameTimeOffset;
		}

		[JsonProperty("branches")]
		public readonly GeneralsVersion Branches;
		
		[JsonProperty("products")]
		public readonly GeneralsVersion Products;
		
		[JsonProperty("settings")]
		public readonly TimeSettings Settings;
	}
}
