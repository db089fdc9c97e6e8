/*
 * Language entry read from JSON: its name, localized name and code, fixed once deserialized.
 */
namespace Elrolix.Models.Core
{
	public class Language : BaseModel
	{
		[Newtonsoft.Json.JsonPropertyAttribute("name")]
		public readonly string Name;
		
		[Newtonsoft.Json.JsonPropertyAttribute("localizedName")]
		public readonly string LocalizedName;

		[Newtonsoft.Json.JsonPropertyAttribute("code")]
		public readonly string Code;
	}
}
