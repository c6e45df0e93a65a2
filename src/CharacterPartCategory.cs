/*
 * Groups the sprites for one gender and body part. The id is the gender plus "-" plus the part, so
 * Male and hair give "Male-hair". The category holds every sprite whose name starts with that id,
 * and a category that is not required adds a null entry so that no part becomes one of the random
 * choices.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterPartCategory {

	private string				_id;

	private CharacterGender		_gender;

	private List<Sprite>		_sprites;

	private bool				_required;


	//------------------------------------------------------------------------
	public CharacterPartCategory(Dictionary<string, string> row, List<Sprite> sprites) {
		// Enum.Parse is case-sensitive and throws if the gender text does not name a
		// CharacterGender value.
		_gender = (CharacterGender) System.Enum.Parse(typeof(CharacterGender), row["gender"]);
		_id = _gender.ToString() + "-" + row["part"];


		_sprites = sprites.FindAll((obj) => {
			// This is a prefix match, so "Male-hair" also picks up sprites named "Male-hairband".
			return obj.name.StartsWith(_id);
		});
		// Only the exact text "yes" makes a category required; "Yes" counts as optional.
		_required = row["required"] == "yes";
		if (!_required) {
			_sprites.Add(null);
		}
	}

	//------------------------------------------------------------------------
	public string Id {
		get { return _id; }
	}

	public CharacterGender Gender {
		get { return _gender; }
	}

	public List<Sprite> Sprites {
		get { return _sprites; }
	}

	public bool IsRequired {
		get { return _required; }
	}


	//------------------------------------------------------------------------
	public Sprite Random() {
		return _sprites.Random<Sprite>();
	}
}
