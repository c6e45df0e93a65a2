using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 79

/// <summary>
/// Loads per-state display info from a CSV and routes state changes to indicators by building type
/// and slot.
/// </summary>
public class BuildingIndicatorManager : SingletonBehaviour<BuildingIndicatorManager>
{
	//====================================================================================================================
	// ATTRIBUTES
	//====================================================================================================================
	[SerializeField] private TextAsset	_csvIndiciatorStateInfo;

	private bool						_stateInfoLoaded;
	private Dictionary<BuildingIndicatorState, BuildingIndicatorStateInfo> _stateInfoLookup = new Dictionary<BuildingIndicatorState, BuildingIndicatorStateInfo>();

	public Dictionary<BuildingIndicatorState, BuildingIndicatorStateInfo> StateInfoLookup
	{
		get { return _stateInfoLookup; }
	}

	private List<BuildingIndicator> _indictators = new List<BuildingIndicator>();
	/// <summary>
	/// This list is static so indicators that wake before the manager exists can still queue here.
	/// </summary>
	private static List<BuildingIndicator> _bufferedIndictators = new List<BuildingIndicator>();


	//====================================================================================================================
	// MONO METHODS
	//====================================================================================================================
	protected override void				Awake()
	{
		base.Awake();

		// Priority 2 loads the state info early in the main load sequence.
		AppManager.sigAppMainLoad.Add(MainLoad, 2);
	}

	private void						MainLoad()
	{
		// Load the state info data
		LoadIndicatorStateInfo();

		// Register any additional indicators that were registered "too early"
		for (int i = 0; i < _bufferedIndictators.Count; i++)
		{
			// The buffered list is never cleared; it is read only once per MainLoad.
			RegisterIndicatorInternal(_bufferedIndictators[i]);
		}
	}

	/**
	 * Load the state info for the indicators
	 */
	private void						LoadIndicatorStateInfo()
	{
		// Check file available
		if (_csvIndiciatorStateInfo == null)
		{
			return;
		}
		
		// Load csv data from file + create a state info object for each row in the data
		List<Dictionary<string, string>> table = ParseCSV.parse(_csvIndiciatorStateInfo.text);
		for (int i = 0; i < table.Count; i++)
		{
			BuildingIndicatorStateInfo info = new BuildingIndicatorStateInfo(table[i]);
			// A later row with the same id replaces an earlier one.
			_stateInfoLookup[info.State] = info;
		}
		_stateInfoLoaded = true;
	}

	public BuildingIndicatorStateInfo	GetStateInfo(BuildingIndicatorState state)
	{
		BuildingIndicatorStateInfo info = null;
		if (_stateInfoLookup.ContainsKey(state))
		{
			info = _stateInfoLookup[state];
		}
		return info;
	}
	
	//====================================================================================================================
	// PUBLIC METHODS
	//====================================================================================================================
	/**
	 * Can be called from anywhere to indicate a specific building instance and state should be displayed. Due to the
	 * delicate nature of timing, if the manager hasn't fully started yet, it will be added to the buffer until the
	 * manager is ready. 
	 */
	public static void					RegisterIndicator(BuildingIndicator indicator)
	{
		// Manager is ready + state info data is ready
		if (_instance != null && _instance._stateInfoLoaded)
		{
			_instance.RegisterIndicatorInternal(indicator);
		}
		// Manager is not ready, so buffer it
		else
		{
			_bufferedIndictators.Add(indicator);
		}
	}

	/**
	 * Sets whether the indicator is meant to be visible for the given building type/slot number and
	 * indicator state
	 */
	public void							EnableState(BuildingType buildingType, int buildingSlot, BuildingIndicatorState state, bool enabled)
	{
		for (int i = 0; i < _indictators.Count; i++)
		{
			BuildingIndicator indicator = _indictators[i];
			if (indicator.BuildingType != buildingType || indicator.BuildingSlot != buildingSlot)
			{
				continue;
			}

			if (enabled)
			{
				indicator.State |= state;
			}
			else
			{
				indicator.State = indicator.State & ~state;
			}
		}
	}

	//====================================================================================================================
	// PRIVATE METHODS
	//====================================================================================================================
	private void						RegisterIndicatorInternal(BuildingIndicator indicator)
	{
		_indictators.Add(indicator);

		// Notify indicator
		indicator.OnRegistered();
	}
	
}
