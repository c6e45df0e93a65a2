/*
 * Alert tied to one mission. It shows the daily or epic icon for the mission's type and hides
 * itself once the mission leaves the ready-to-claim state. Activating it stores the mission as the
 * selected one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BrewAlert_MissionCompleted : BrewAlert
{
	[SerializeField] Image _dailyIcon = null, _epicIcon = null;

	Mission _mission;

	public Mission Mission { get { return _mission; } }

	public void SetMission(Mission mission)
	{
		if(_mission != mission)
		{
			if(_mission != null)
			{
				// Unsubscribes from the old mission so its state changes no longer hide this
				// alert.
				_mission.sigStateChanged -= OnMissionStateChanged;
			}

			_mission = mission;

			if(_mission != null)
			{
				_mission.sigStateChanged += OnMissionStateChanged;

				bool isDaily = _mission.Type == MissionType.Daily;
				if(_dailyIcon != null)
				{
					_dailyIcon.gameObject.SetActive(isDaily);
				}
				if(_epicIcon != null)
				{
					_epicIcon.gameObject.SetActive(!isDaily);
				}
			}
		}
	}

	void OnMissionStateChanged(Mission mission, MissionState state)
	{
		if(state != MissionState.ReadyToClaim)
		{
			// Clearing first drops the subscription before the alert hides.
			SetMission(null);
			Hide();
		}
	}

	public override void Activate()
	{
		Transient.SetObject<Mission>("SELECTED_MISSION", _mission);
	}

	public override void Timeout ()
	{
	}
}
