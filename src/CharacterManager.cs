/*
 * A singleton that, on main load, gathers sprites from the listed Resources atlases and builds one
 * part category for each CSV row. RandomCharacter then builds a description with one randomly
 * chosen part for each category that matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterManager : SingletonBehaviour<CharacterManager> {

	[SerializeField]
	private TextAsset				_csvCharacterParts;

	private List<CharacterPartCategory>	_partCategories = new List<CharacterPartCategory>();

	private string[]				_atlasFilenames = {
		"Sprites/characters-random-1",
		"Sprites/characters-random-2",
	};


	//------------------------------------------------------------------------
	protected override void Awake() {
		base.Awake();

		AppManager.sigAppMainLoad.Add(MainLoad, 10);
	}

	private void MainLoad() {
		List<Sprite> sprites = new List<Sprite>();

		for (int i = 0; i < _atlasFilenames.Length; ++i) {
			// LoadAll returns every sprite at that path, which gathers all the sub-sprites of each
			// atlas into one list.
			sprites.AddRange(Resources.LoadAll<Sprite>(_atlasFilenames[i]));
		}

		// Without a CSV no categories exist, and RandomCharacter returns a description with no
		// parts.
		if (_csvCharacterParts != null) {
			List<Dictionary<string, string>> rows = ParseCSV.parse(_csvCharacterParts.text);
			for (int i = 0; i < rows.Count; ++i) {
				CharacterPartCategory category = new CharacterPartCategory(rows[i], sprites);
				_partCategories.Add(category);
			}
		}
	}


	//------------------------------------------------------------------------
	public CharacterDesc RandomCharacter() {
		CharacterDesc result = new CharacterDesc();
		CharacterGender gender = UnityEngine.Random.Range(0, 2) == 0 ? CharacterGender.Male : CharacterGender.Female;

		gender = CharacterGender.Male;

		// Because gender is set to Male just above, only Male and Any categories contribute parts.
		for (int i = 0; i < _partCategories.Count; ++i) {
			CharacterPartCategory category = _partCategories[i];
			if (category.Gender == gender || category.Gender == CharacterGender.Any) {
				CharacterPart part = new CharacterPart();
				part.SetRandomFromCategory(category);
				result.AddPart(part);
			}
		}

		return result;
	}
}
