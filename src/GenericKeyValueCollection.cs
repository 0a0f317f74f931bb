using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Free-form values kept in the save under string keys (free spins left per machine, options per
/// machine, ...). Numbers are stored as invariant text, so the save reads the same everywhere.
/// </summary>
public class GenericKeyValueCollection : Dictionary<string, string>
{
	public void Set(string key, int value)
	{
		this[key] = value.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>True and the number when the key holds one; false and 0 otherwise.</summary>
	public bool TryGetInt(string key, out int value)
	{
		string text;
		if (TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return true;
		}
		value = 0;
		return false;
	}
}
