/*
 * Holds the sprite chosen for one part category. Serialization stores the sprite by name and looks
 * it up through SpriteManager after loading. A null sprite, as in an optional category left empty,
 * is saved as a null name and restores as null.
 */
using UnityEngine;

[System.Serializable]
public class CharacterPart : ISerializationCallbackReceiver {

	[SerializeField]
	private string				_categoryId;

	[SerializeField]
	private string				_spriteName;

	private Sprite				_sprite;


	public string CategoryId {
		get { return _categoryId; }
	}

	//------------------------------------------------------------------------
	public Sprite Sprite {
		get { return _sprite; }
	}


	//------------------------------------------------------------------------
	public void SetRandomFromCategory(CharacterPartCategory category) {
		_categoryId = category.Id;
		// This can be null when the category is optional.
		_sprite = category.Random();
	}


	//------------------------------------------------------------------------
	#region ISerializationCallbackReceiver

	public void OnBeforeSerialize() {
		_spriteName = _sprite != null ? _sprite.name : null;
	}

	public void OnAfterDeserialize() {
		Sprite sprite = null;
		if (string.IsNullOrEmpty(_spriteName) == false) {
			sprite = SpriteManager.FindSprite(_spriteName, true);
		}
		_sprite = sprite;
	}

	#endregion
}
