// Stand-in for the JsonFx library's member and value rules, as settings for Newtonsoft.Json: which
// members of a class are written and read, enums by name, dates as ISO-8601 round-trip text, and
// untyped values as plain dictionaries and lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	internal static class JsonFxSettings
	{
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			Converters = new List<JsonConverter>
			{
				new StringEnumConverter { AllowIntegerValues = true },
				new RoundTripDateTimeConverter(),
				new PlainObjectConverter(),
			},
			// A list or dictionary the constructor made is replaced, not added to.
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			// Text that looks like a date stays text unless the member is a DateTime.
			DateParseHandling = DateParseHandling.None,
			FloatParseHandling = FloatParseHandling.Double,
			NullValueHandling = NullValueHandling.Include,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			TypeNameHandling = TypeNameHandling.None,
			Formatting = Formatting.None,
			Culture = CultureInfo.InvariantCulture,
		};
	}

	/// <summary>
	/// The members of a class: public instance fields, public properties with a public getter and
	/// setter, and any field or property marked [JsonSerialize]; never one marked [JsonIgnore] or
	/// [NonSerialized]. Written under their own names.
	/// </summary>
	internal sealed class JsonFxContractResolver : DefaultContractResolver
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			// A member hidden by one of the same name further down the hierarchy is left out.
			var seen = new HashSet<string>();
			var levels = new List<List<MemberInfo>>();
			for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
			{
				var level = new List<MemberInfo>();
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.Name.IndexOf('<') >= 0 || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(JsonIgnoreAttribute), true))
					{
						continue;
					}
					if ((f.IsPublic || f.IsDefined(typeof(JsonSerializeAttribute), true)) && seen.Add(f.Name))
					{
						level.Add(f);
					}
				}
				foreach (PropertyInfo p in t.GetProperties(Flags))
				{
					if (p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(JsonIgnoreAttribute), true))
					{
						continue;
					}
					MethodInfo get = p.GetGetMethod(true);
					MethodInfo set = p.GetSetMethod(true);
					if (get == null || get.IsStatic)
					{
						continue;
					}
					bool open = get.IsPublic && set != null && set.IsPublic;
					if ((open || p.IsDefined(typeof(JsonSerializeAttribute), true)) && seen.Add(p.Name))
					{
						level.Add(p);
					}
				}
				levels.Add(level);
			}
			var members = new List<MemberInfo>();
			for (int i = levels.Count - 1; i >= 0; i--)
			{
				members.AddRange(levels[i]);
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.PropertyName = member.Name;
			property.Ignored = false;
			if (member is FieldInfo field)
			{
				property.Readable = true;
				property.Writable = !field.IsInitOnly;
			}
			else if (member is PropertyInfo prop)
			{
				property.Readable = prop.GetGetMethod(true) != null;
				property.Writable = prop.GetSetMethod(true) != null;
			}
			return property;
		}
	}

	/// <summary>DateTime written as ISO-8601 round-trip text ("o"), read back with its kind, so the
	/// ticks and kind come back equal.</summary>
	internal sealed class RoundTripDateTimeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case JsonToken.Null:
					if (objectType == typeof(DateTime?))
					{
						return null;
					}
					throw new JsonSerializationException("null can't be a DateTime (at " + reader.Path + ")");
				case JsonToken.String:
					string text = (string)reader.Value;
					if (text.Length == 0 && objectType == typeof(DateTime?))
					{
						return null;
					}
					return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind | DateTimeStyles.AllowWhiteSpaces);
				case JsonToken.Date:
					return (DateTime)reader.Value;
				default:
					throw new JsonSerializationException("unexpected " + reader.TokenType + " for a DateTime (at " + reader.Path + ")");
			}
		}
	}

	/// <summary>A member typed object gets plain values: Dictionary&lt;string, object&gt; for an
	/// object, List&lt;object&gt; for an array, and string, long, double, bool or null.</summary>
	internal sealed class PlainObjectConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ReadValue(reader);
		}

		static object ReadValue(Newtonsoft.Json.JsonReader reader)
		{
			while (reader.TokenType == JsonToken.Comment)
			{
				reader.Read();
			}
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					var dict = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject)
					{
						if (reader.TokenType == JsonToken.Comment)
						{
							continue;
						}
						string key = (string)reader.Value;
						reader.Read();
						dict[key] = ReadValue(reader);
					}
					return dict;
				case JsonToken.StartArray:
					var list = new List<object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray)
					{
						if (reader.TokenType == JsonToken.Comment)
						{
							continue;
						}
						list.Add(ReadValue(reader));
					}
					return list;
				case JsonToken.Integer:
					return reader.Value is System.Numerics.BigInteger big ? (object)(double)big : Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					return reader.Value;
			}
		}
	}
}
