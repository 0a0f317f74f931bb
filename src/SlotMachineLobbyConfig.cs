/*
 * Holds lobby settings for one machine: an id, a download flag, and primary and secondary theme
 * tags. Each tag getter looks up the id first in the downloaded tuning-data overrides, then in the
 * lobby's overrides, and falls back to the serialized tag only when neither has an entry.
 */
using UnityEngine;

public class SlotMachineLobbyConfig : MonoBehaviour {
	public string _id;
	[SerializeField]
        ThemeSelectorTags.TagType  _tagType;
	[SerializeField]
        ThemeSelectorTags.TagType _secondaryTagType;
	[SerializeField]
        bool _download = true;

	public bool _Download {
		get {
			return _download;
		}
		set {
			_download = value;
		}
	}

	public ThemeSelectorTags.TagType _TagType {
		get {
			// Tuning overrides are consulted only after tuning data has downloaded, and they take
			// precedence over lobby overrides for the same id.
			if (TuningDataManager.instance._tuningDataDownloaded && TuningDataManager._data._overrideThemeTags != null) {
				ThemeTagData data = null;
				TuningDataManager._data._overrideThemeTags.TryGetValue(_id, out data);
				if (data != null) {
					// The stored tag number is cast directly, so it has to match a TagType value.
					return (ThemeSelectorTags.TagType)data._primaryTag;
				}
			}

			if (UILobby.instance._themeTagOverrides != null) {
                ThemeTagData data = null;
                UILobby.instance._themeTagOverrides.TryGetValue(_id, out data);
                if (data != null) {
                    return (ThemeSelectorTags.TagType)data._primaryTag;
                }
			}          
            
			return _tagType;
		}
	}

	/// <summary>
	/// Uses the same lookup order as _TagType, but reads the secondary tag from the matching
	/// override entry.
	/// </summary>
	public ThemeSelectorTags.TagType _SecondaryTagType {
		get {
			if (TuningDataManager.instance._tuningDataDownloaded && TuningDataManager._data._overrideThemeTags != null) {                
				ThemeTagData data = null;
				TuningDataManager._data._overrideThemeTags.TryGetValue(_id, out data);
				if (data != null) {
					return (ThemeSelectorTags.TagType)data._secondaryTag;
				}				
				
			}

			if (UILobby.instance._themeTagOverrides != null) {
                ThemeTagData data = null;
                UILobby.instance._themeTagOverrides.TryGetValue(_id, out data);
                if (data != null) {
                    return (ThemeSelectorTags.TagType)data._secondaryTag;
                }
			}
            
			return _secondaryTagType;
		}
	}
}
