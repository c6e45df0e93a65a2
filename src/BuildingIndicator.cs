using System;
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.UI.Extensions;

#pragma warning disable 79

/// <summary>
/// Marker over one building slot. _state is a bit mask of active states, and the pulse cycles the
/// shown icon through each set bit in turn.
/// </summary>
public class BuildingIndicator : MonoBehaviour
{
	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	[SerializeField] private BuildingType						_buildingType;

	[SerializeField] private int								_buildingSlot;

	[SerializeField] private GameObject							_mainPanel;

	[SerializeField] private float								_showDuration = 1f;

	[SerializeField] private ScalePulse							_scalePulse;

	[SerializeField] private Image								_iconImage;

	[SerializeField] private BuildingIndicatorState				_state;
	/// <summary>
	/// This is the panel's authored scale, captured in Awake because the panel is then shrunk to
	/// zero and shown again by scaling back to it.
	/// </summary>
	private Vector3												_mainPanelScale;

	private bool												_showMainPanel;

	private BuildingIndicatorState								_displayState;

	private Dictionary<string, GameObject>						_stateComponentLookup = new Dictionary<string, GameObject>();
	private GameObject											_stateComponent;
	
	public BuildingType											BuildingType
	{
		get { return _buildingType; }
	}

	public int													BuildingSlot
	{
		get { return _buildingSlot; }
	}

	public BuildingIndicatorState								State
	{
		set
		{
			SetState(value);
		}
		get { return _state; }
	}
	
	//====================================================================================================================
	// MONO METHODS
	//====================================================================================================================
	private void												Awake()
	{
		BuildingIndicatorManager.RegisterIndicator(this);

		// Remember the mainPanel's default scale
		if (_mainPanel != null)
		{
			_mainPanelScale = _mainPanel.transform.localScale;
		}
		// Setting the flag to true first makes ShowMainPanel(false) pass its change guard and
		// actually start the shrink tween.
		_showMainPanel = true; // Temporarily force it to show first
		ShowMainPanel(false); // Hide main panel

		// Attach to scale pulse for icon visibility
		if (_scalePulse != null)
		{
			_scalePulse.sigPulse += OnPulse;
		}
	}

	/// <summary>
	/// Called by the manager once state info is loaded; only then can the component lookup and
	/// icons be built.
	/// </summary>
	public void													OnRegistered()
	{
		UpdateStateComponents();
		Refresh();
	}


	//====================================================================================================================
	// PRIVATE METHODS
	//====================================================================================================================
	private void												UpdateStateComponents()
	{
		// Every component named in the state table starts hidden, and a name shared by several
		// states is looked up only once.
		foreach (KeyValuePair<BuildingIndicatorState, BuildingIndicatorStateInfo> kvp in SingletonBehaviour<BuildingIndicatorManager>.Instance.StateInfoLookup)
		{ 
			// Grab the info
			BuildingIndicatorStateInfo info = kvp.Value;
			if (string.IsNullOrEmpty(info.ComponentName))
			{
				continue;
			}

			// Check if its already been added
			if (_stateComponentLookup.ContainsKey(info.ComponentName))
			{
				continue;
			}

			// Setup component
			Transform componentTrans = transform.FindInChildren(info.ComponentName);
			if (componentTrans != null)
			{
				_stateComponentLookup.Add(info.ComponentName, componentTrans.gameObject);
				componentTrans.gameObject.SetActive(false);
			}
		}
	}

	private void												OnPulse()
	{
		// Next display state (icon)
		NextDisplayState();
	}

	private void												SetState(BuildingIndicatorState state)
	{
		// Setting an identical mask does nothing, so repeated EnableState calls with the same
		// value cause no flicker.
		if (_state != state)
		{
			_state = state;

			// Go to next display state
			NextDisplayState();

			// Refresh indicator
			Refresh();
		}
	}

	/**
	 * Convert int 1, 2, 4, 8 to index 0, 1, 2, 3 etc.
	 */
	public int											GetStateIndex(BuildingIndicatorState state)
	{
		int test = (int)state;
		int i = -1;
		while (test > 0) 
		{
			test >>= 1;
			i++;
		}
		return i;
	}

	/// <summary>
	/// Moves the displayed icon to the next set bit after the current one, wrapping around. From
	/// None (index -1) the scan starts at bit 0.
	/// </summary>
	private void								NextDisplayState()
	{
		BuildingIndicatorState newState = BuildingIndicatorState.None;
		if (_state != 0)
		{
			// Find current index
			int index = GetStateIndex(_displayState);
			int enumLength = Enum.GetValues(typeof(BuildingIndicatorState)).Length;

			// Iterate until we find a bit that is set
			do 
			{
				// Get next index
				index++;
				// Wrapping at the count of enum values assumes the flag bits are contiguous,
				// starting at 1, with None as the only extra value.
				if (index == enumLength)
				{
					index = 0;
				}
			} while ((1 << index & (int) _state) == 0);
	
			// Convert back to int
			newState = (BuildingIndicatorState) (1 << index);
		}
		SetDisplayState(newState);
	}

	private void							SetDisplayState(BuildingIndicatorState state)
	{
		if (_displayState != state)
		{
			_displayState = state;
			Refresh();
		}
	}

	private void							Refresh()
	{
		// Grab the state info
		BuildingIndicatorStateInfo info = _displayState == BuildingIndicatorState.None ? null : SingletonBehaviour<BuildingIndicatorManager>.Instance.GetStateInfo(_displayState);

		// Set the icon image
		Sprite icon = null;
		if (info != null)
		{
			icon = info.Icon;
		}
		if (_iconImage != null)
		{
			_iconImage.gameObject.SetActive(icon != null);
			_iconImage.sprite = icon;
		}

		// Set the state component
		GameObject stateComponent = null;
		if (info != null && !string.IsNullOrEmpty(info.ComponentName) && _stateComponentLookup.ContainsKey(info.ComponentName))
		{
			stateComponent = _stateComponentLookup[info.ComponentName];
		}
		SetStateComponent(stateComponent);

		// Choose whether main panel should be visible
		bool showMainPanel = _state != BuildingIndicatorState.None;
		// Panel visibility follows the whole mask, not the shown icon, so it stays up while any
		// state is set.
		ShowMainPanel(showMainPanel);

		// Set whether to pulse
		if (info != null)
		{
			// Pulsing is turned off by setting the maximum scale to 1; without info the previous
			// pulse setting stays.
			_scalePulse.maxScale = info.Pulse ? 0.85f : 1f;
		}
	}

	private void							SetStateComponent(GameObject stateComponent)
	{
		// Update?
		if (_stateComponent != stateComponent)
		{
			// Hide previous component
			if (_stateComponent != null)
			{
				_stateComponent.SetActive(false);
			}

			// Set new component
			_stateComponent = stateComponent;

			// Show new component
			if (_stateComponent != null)
			{
				_stateComponent.SetActive(true);
			}
		}
	}

	/**
	 * If show is set to true, main panel will slide into visibility, otherwise the main panel will slide 
	 * into hiddeness
	 */
	private void							ShowMainPanel(bool show)
	{
		if (_showMainPanel != show)
		{
			_showMainPanel = show;

			if (_mainPanel != null)
			{
				// Stops any running tween so a show can interrupt a hide halfway without two scale
				// tweens fighting.
				iTween.Stop(_mainPanel.gameObject);

				// Prepare to slide main panel into visibility
				if (_showMainPanel)
				{
					iTween.ScaleTo(_mainPanel.gameObject, iTween.Hash(
						"scale", _mainPanelScale,
						"time", _showDuration,
						"easetype", "easeOutElastic"
					));
				}
					// Prepare to slide the main panel from visibility
				else
				{
					iTween.ScaleTo(_mainPanel.gameObject, iTween.Hash(
						"scale", Vector3.zero,
						"time", _showDuration,
						"easetype", "easeInElastic"
					));
				}
			}
		}
	}
	
	
}
