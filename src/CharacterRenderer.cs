/*
 * Draws a character either as one preset child object or as layered part images, driven by a
 * CharacterDesc. Awake indexes preset children by name and every Image under the custom root by a
 * hyphen-joined path. SetCharacterDesc then sets visibility and sprites from those lookups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterRenderer : MonoBehaviour
{
	[SerializeField] private Transform _presetRoot;
	[SerializeField] private Transform _customRoot;

	private CharacterDesc _characterDesc;
	private Dictionary<string, Image> _customPartLookup = new Dictionary<string, Image>();
	private Dictionary<string, GameObject> _presetLookup = new Dictionary<string, GameObject>();

	private void Awake()
	{
		if (_presetRoot != null)
		{
			AddChildrenToPresetLookup(_presetRoot);
		}
		if (_customRoot != null)
		{
			AddChildrenToCustomPartLookup(_customRoot, null);
		}
	}

	/// <summary>
	/// Only direct children are indexed, and a duplicate name makes Dictionary.Add throw.
	/// </summary>
	private void AddChildrenToPresetLookup(Transform transform)
	{
		for (int childIndex = 0; childIndex < transform.childCount; ++childIndex)
		{
			Transform child = transform.GetChild(childIndex);
			string name = child.name;
			_presetLookup.Add(name, child.gameObject);
		}
	}

	/// <summary>
	/// The root gets no key because its prefix is null. Example: customRoot/Head/Hair registers
	/// "Head" if Head has an Image and "Head-Hair" for Hair.
	/// </summary>
	private void AddChildrenToCustomPartLookup(Transform transform, string prefix)
	{
		if (prefix != null)
		{
			Image image = transform.GetComponent<Image>();
			if (image != null)
			{
				_customPartLookup.Add(prefix, image);
			}
		}

		for (int childIndex = 0; childIndex < transform.childCount; ++childIndex)
		{
			Transform child = transform.GetChild(childIndex);
			string nextPrefix = ((prefix != null) ? (prefix + "-" + child.name) : (child.name));
			AddChildrenToCustomPartLookup(child, nextPrefix);
		}
	}

	private Image GetImageForCategory(string categoryId)
	{
		Image image = null;
		if (_customPartLookup.ContainsKey(categoryId))
		{
			image = _customPartLookup[categoryId];
		}
		else
		{
			Debug.LogErrorFormat("CharacterRenderer - no image for {0}", categoryId);
		}

		return image;
	}

	public void SetCharacterDesc(CharacterDesc characterDesc)
	{
		// The check is by reference, so passing the same object after changing its contents does
		// not refresh.
		if (_characterDesc != characterDesc)
		{
			_characterDesc = characterDesc;
			Refresh();
		}
	}

	private void Refresh()
	{
		if (_characterDesc == null)
		{
			return;
		}

		// Enable preset/customs
		if (_presetRoot != null)
		{
			bool isPreset = _characterDesc.IsPreset;
			_presetRoot.gameObject.SetActive(isPreset);
			if (isPreset)
			{
				foreach (var kvp in _presetLookup)
				{
					// Only the child whose name equals PresetName stays active; if none matches,
					// all are hidden.
					kvp.Value.SetActive(kvp.Key == _characterDesc.PresetName);
				}
			}
		}

		if (_customRoot != null)
		{
			bool isCustom = _characterDesc.IsCustom;
			_customRoot.gameObject.SetActive(isCustom);
			if (isCustom)
			{
				List<CharacterPart> parts = _characterDesc.Parts;
				for (int partIndex = 0; partIndex < parts.Count; partIndex++)
				{
					CharacterPart part = parts[partIndex];
					Image image = GetImageForCategory(part.CategoryId);
					if (image != null)
					{
						image.sprite = part.Sprite;
						// A part with no sprite has its Image disabled, so it draws nothing.
						image.enabled = (image.sprite != null);
					}
				}
			}
		}
	}
}
