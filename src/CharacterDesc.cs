/*
 * Describes a character either by a preset name or by a custom list of parts. IsPreset and
 * IsCustom depend only on whether the preset name is empty. CopyFrom copies the list entries, but
 * CharacterPart is a class, so both descriptions then share the same part objects.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterDesc {
	[SerializeField]
	private string						_presetName;

	[SerializeField]
	private List<CharacterPart>			_parts = new List<CharacterPart>();

	//------------------------------------------------------------------------
	public string PresetName {
		get { return _presetName; }
		set { SetPresetName(value); }
	}

	public List<CharacterPart> Parts {
		get { return _parts; }
	}

	public bool IsPreset {
		get { return string.IsNullOrEmpty(_presetName) == false; }
	}

	public bool IsCustom {
		get { return string.IsNullOrEmpty(_presetName); }
	}

	//------------------------------------------------------------------------
	public void SetPresetName(string presetName) {
		if (_presetName != presetName) {
			_presetName = presetName;
		}
	}

	//------------------------------------------------------------------------
	public void AddPart(CharacterPart part) {
		_parts.Add(part);
	}

	//------------------------------------------------------------------------
	public void CopyFrom(CharacterDesc other) {
		// The preset name and the parts are both copied, so a description can carry a name and
		// parts at once.
		SetPresetName(other.PresetName);

		_parts.Clear();
		for (int i = 0; i < other.Parts.Count; ++i) {
			AddPart(other.Parts[i]);
		}
	}
}
