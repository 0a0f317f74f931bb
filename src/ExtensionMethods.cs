using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Extension methods used across the game. The AppendSpecial overloads write values into hash
/// messages: every value is written the same way on every machine (invariant culture, floats and
/// doubles in round-trip form, dates without their kind), so a message hashes the same on the
/// device and on the server.
/// </summary>
public static class ExtensionMethods
{
	private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";

	#region string
	/// <summary>True for null and for the empty string.</summary>
	public static bool IsEmpty(this string s)
	{
		return string.IsNullOrEmpty(s);
	}

	public static bool IsNotEmpty(this string s)
	{
		return !string.IsNullOrEmpty(s);
	}
	#endregion

	#region DateTime
	/// <summary>A date is set when it is not the default (minimum) date.</summary>
	public static bool IsSet(this DateTime date)
	{
		return date != DateTime.MinValue;
	}
	#endregion

	#region collections
	/// <summary>Runs the action on every item, in order.</summary>
	public static void Map<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
		{
			action(item);
		}
	}

	/// <summary>True when the collection is not null and any item matches.</summary>
	public static bool IsAny<T>(this IEnumerable<T> items, Func<T, bool> predicate)
	{
		if (items == null)
		{
			return false;
		}
		foreach (T item in items)
		{
			if (predicate(item))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Shuffles the list in place (Fisher-Yates) with the given generator.</summary>
	public static void Shuffle<T>(this IList<T> list, UnityRandom rnd)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = rnd.Range(0, i);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static List<T> ToList<T>(this T[] array)
	{
		return new List<T>(array);
	}

	public static int Count<T>(this T[] array)
	{
		return array.Length;
	}

	/// <summary>
	/// The value under the key when it is there and of the asked type; otherwise the type's
	/// default.
	/// </summary>
	public static T SafeGet<T>(this Dictionary<string, object> dic, string key)
	{
		object value;
		if (dic != null && dic.TryGetValue(key, out value) && value is T)
		{
			return (T)value;
		}
		return default(T);
	}
	#endregion

	#region AppendSpecial
	public static StringBuilder AppendSpecial(this StringBuilder sb, DateTime date)
	{
		return sb.Append(ValueText(date));
	}

	public static StringBuilder AppendSpecial(this StringBuilder sb, float value)
	{
		return sb.Append(ValueText(value));
	}

	/// <summary>Items in order, each followed by a comma; a null collection writes nothing.</summary>
	public static StringBuilder AppendSpecial<T>(this StringBuilder sb, IEnumerable<T> items)
	{
		if (items == null)
		{
			return sb;
		}
		foreach (T item in items)
		{
			sb.Append(ValueText(item));
			sb.Append(',');
		}
		return sb;
	}

	/// <summary>
	/// Like the enumerable overload; sorted writes the items in ordinal order of their text, so
	/// the message does not depend on the order the set was filled in.
	/// </summary>
	public static StringBuilder AppendSpecial<T>(this StringBuilder sb, HashSet<T> items, bool sorted)
	{
		if (items == null)
		{
			return sb;
		}
		if (!sorted)
		{
			return sb.AppendSpecial((IEnumerable<T>)items);
		}
		List<string> texts = items.Select(item => ValueText(item)).ToList();
		texts.Sort(string.CompareOrdinal);
		foreach (string text in texts)
		{
			sb.Append(text);
			sb.Append(',');
		}
		return sb;
	}

	/// <summary>"key:value," for every entry, in ordinal order of the keys.</summary>
	public static StringBuilder AppendSpecial<K, V>(this StringBuilder sb, Dictionary<K, V> dic)
	{
		if (dic == null)
		{
			return sb;
		}
		List<KeyValuePair<string, V>> entries = dic.Select(kv => new KeyValuePair<string, V>(ValueText(kv.Key), kv.Value)).ToList();
		entries.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
		foreach (KeyValuePair<string, V> kv in entries)
		{
			sb.Append(kv.Key);
			sb.Append(':');
			sb.Append(ValueText(kv.Value));
			sb.Append(',');
		}
		return sb;
	}

	private static string ValueText(object value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		if (value is DateTime)
		{
			return ((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
		}
		if (value is float)
		{
			return ((float)value).ToString("r", CultureInfo.InvariantCulture);
		}
		if (value is double)
		{
			return ((double)value).ToString("r", CultureInfo.InvariantCulture);
		}
		IFormattable formattable = value as IFormattable;
		if (formattable != null)
		{
			return formattable.ToString(null, CultureInfo.InvariantCulture);
		}
		return value.ToString();
	}
	#endregion
}
