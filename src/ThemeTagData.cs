using System;

/// <summary>
/// Tags of one lobby tile as ints of ThemeSelectorTags.TagType: the tuning data sends them per
/// theme, and the lobby builds them from GameSettings' overrides.
/// </summary>
[Serializable]
public class ThemeTagData
{
	public int _primaryTag;
	public int _secondaryTag;

	/// <summary>
	/// For the tuning data's JSON reader.
	/// </summary>
	public ThemeTagData()
	{
	}

	public ThemeTagData(int primaryTag, int secondaryTag)
	{
		_primaryTag = primaryTag;
		_secondaryTag = secondaryTag;
	}
}
