// Stand-in for the JsonFx library's reader (JsonFx.Json.JsonReader): fills an object of the asked type
// from JSON text, handing the work to Newtonsoft.Json with the member rules in JsonFxSettings.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public static class JsonReader
	{
		/// <summary>The value the text describes; members the text does not name keep the values the
		/// type's constructor gives them. Malformed text throws.</summary>
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Settings);
		}
	}
}
