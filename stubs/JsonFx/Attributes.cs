// Stand-in for the JsonFx library's attributes (namespace JsonFx.Json): what the reader and writer
// honour when they pick the members of a class.
using System;

namespace JsonFx.Json
{
	/// <summary>The member is neither written nor read.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	/// <summary>The member is written and read even when it is not public.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonSerializeAttribute : Attribute
	{
	}

	public enum JsonSerializationModes
	{
		JsonFx
	}

	/// <summary>Names the member rules a class is written with; the only mode is the one above, so it
	/// changes nothing.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public sealed class JsonSerializationModeAttribute : Attribute
	{
		public readonly JsonSerializationModes Mode;

		public JsonSerializationModeAttribute(JsonSerializationModes mode)
		{
			Mode = mode;
		}
	}
}
