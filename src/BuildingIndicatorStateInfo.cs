/*
 * Holds one CSV row's settings for an indicator state, read once in the constructor and exposed
 * read-only. The row must have the keys id, icon, component-name and pulse; a missing key makes
 * the dictionary indexer throw.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 79

public class BuildingIndicatorStateInfo
{
	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	private BuildingIndicatorState							_state;

	private Sprite											_icon;

	private string											_componentName;

	private bool											_pulse;

	//====================================================================================================================
	// CONSTRUCTORS
	//====================================================================================================================
	public BuildingIndicatorStateInfo(Dictionary<string, string> row)
	{
		// Enum.Parse is case-sensitive and throws on text that names no BuildingIndicatorState
		// member.
		_state = (BuildingIndicatorState) System.Enum.Parse(typeof(BuildingIndicatorState), row["id"]);
		
		// Sprite
		string icon = row["icon"];
		if (!string.IsNullOrEmpty(icon))
		{
			// A blank icon cell leaves Icon null, and BuildingIndicator then hides its icon image.
			_icon = SpriteManager.FindSprite(icon, true);
		}

		_componentName = row["component-name"];
		// Only the exact text "yes" enables pulsing; "Yes" or "true" give false.
		_pulse = row["pulse"] == "yes";
	}

	//====================================================================================================================
	// PUBLIC METHODS
	//====================================================================================================================
	public BuildingIndicatorState							State
	{
		get { return _state; }
	}

	public Sprite											Icon
	{
		get { return _icon; }
	}

	public string											ComponentName
	{
		get { return _componentName; }
	}

	public bool												Pulse
	{
		get { return _pulse; }
	}
}
