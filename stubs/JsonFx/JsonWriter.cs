// Stand-in for the JsonFx library's writer (JsonFx.Json.JsonWriter): turns an object into JSON text,
// handing the work to Newtonsoft.Json with the member rules in JsonFxSettings.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public static class JsonWriter
	{
		/// <summary>Compact JSON for the value: public fields and read/write properties, enums by name,
		/// dates as ISO-8601 round-trip text, null members kept.</summary>
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonFxSettings.Settings);
		}
	}
}
