/*
 * Indexes tag art by tag type for lookups and publishes the most recently awakened instance as a
 * static. GetTag returns null for a tag with no art, and two art entries with the same tag make
 * Dictionary.Add throw in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThemeTagsArtProvider : MonoBehaviour {
	public ThemeSelectorTags.ThemeSelectorTagArt[] _art;

	public static ThemeTagsArtProvider instance;

	Dictionary<ThemeSelectorTags.TagType, ThemeSelectorTags.ThemeSelectorTagArt> _themeArtDict;

	void Awake() {
		instance = this;
		int c = _art.Length;
        _themeArtDict = new Dictionary<ThemeSelectorTags.TagType, ThemeSelectorTags.ThemeSelectorTagArt>(c);
		for(int i = 0;i < c;i ++) {
            _themeArtDict.Add(_art[i]._tagType, _art[i]);
		}
	}
	
    public ThemeSelectorTags.ThemeSelectorTagArt GetTag(ThemeSelectorTags.TagType tag) {
		ThemeSelectorTags.ThemeSelectorTagArt art = null; 
		if(_themeArtDict.TryGetValue(tag, out art)) {
			return art;
		}
		return null;
	}
}
