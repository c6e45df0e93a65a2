/*
 * Shows a vehicle building instance in a list together with its current shipment. The row shows
 * availability or a countdown, loading and out-for-delivery objects, the reward, a collect prompt,
 * a rumble effect and an icon tint. It looks up the shipment when the instance is set, catches new
 * shipments through ShipmentManager.sigShipmentStarted while enabled, and follows the shipment's
 * own time and finish signals until it ends. The remaining time is also written to a per-slot
 * Transient that the skip-time screen counts down from.
 */
using UnityEngine;
using UnityEngine.UI;
		
public class VehicleListItem : BuildingInstanceListItem 
{

	[SerializeField] MarkupText _statusLabel;
	[SerializeField] GameObject _shipmentLoadingObject;
	[SerializeField] GameObject _outForDeliveryObject;
	[SerializeField] MarkupText _timeRemainingLabel;
	[SerializeField] MarkupText _rewardLabel;
	[SerializeField] GameObject _collectShipmentRewardObject;
	[SerializeField] MarkupText _collectShipmentRewardLabel;
	[SerializeField] VehicleRumble _vehicleRumble;

	Shipment _shipment;

	string _timeRemainingTransientId;

	protected override void OnEnable()
	{
		base.OnEnable();

		// The global subscription is held only while the row is enabled, so a shipment that starts
		// while it is disabled is picked up only when SetBuildingInstance looks up the shipment
		// again.
		ConnectCallbacks();
	}

	void OnDisable()
	{
		DisconnectCallbacks();
	}

	public override void Clear()
	{
		base.Clear();

		// Clearing the shipment also removes this row's handlers from it.
		SetShipment(null);
	}

	void ConnectCallbacks()
	{
		ShipmentManager.sigShipmentStarted += OnShipmentStarted;
	}

	void DisconnectCallbacks()
	{
		ShipmentManager.sigShipmentStarted -= OnShipmentStarted;
	}

	public override void SetBuildingInstance(BuildingInstance buildingInstance)
	{
		if(_buildingInstance != buildingInstance)
		{
			base.SetBuildingInstance(buildingInstance);

			if(buildingInstance != null)
			{
				// One id per slot, so slot 2 uses "VEHICLE_2_DELIVERY_TIME_REMAINING". Setting a
				// null instance leaves the previous id in place.
				_timeRemainingTransientId = "VEHICLE_" + _buildingInstance.SlotIx + "_DELIVERY_TIME_REMAINING";

				// Binds whatever shipment is already running for this vehicle; a null result
				// clears any previous one.
				Shipment shipment = SingletonBehaviour<ShipmentManager>.Instance.FindShipmentForVehicle(buildingInstance);
				SetShipment(shipment);
			}
		}
	}

	void SetShipment(Shipment shipment)
	{
		if(_shipment != shipment)
		{
			if(_shipment != null)
			{
				_shipment.sigTimeRemainingChanged -= OnShipmentTimeRemainingChanged;
				_shipment.sigFinished -= OnShipmentFinished;
			}

			_shipment = shipment;

			if(_shipment != null)
			{
				_shipment.sigTimeRemainingChanged += OnShipmentTimeRemainingChanged;
				_shipment.sigFinished += OnShipmentFinished;
			}

			// Refresh runs even for a null shipment so the row shows the available state.
			Refresh();
		}
	}

	void OnShipmentStarted(Shipment shipment)
	{
		if(_buildingInstance == null) return;

		// Only shipments whose vehicle is this row's instance are taken.
		if(_buildingInstance == shipment.Vehicle)
		{
			SetShipment(shipment);
		}
	}

	void OnShipmentCompleted(Shipment shipment)
	{
		if(_buildingInstance == null) return;

		if(_buildingInstance == shipment.Vehicle)
		{
			SetShipment(null);
		}
	}

	void OnShipmentTimeRemainingChanged(Shipment shipment)
	{
		RefreshShipmentTimeRemaining();
	}

	void OnShipmentFinished(Shipment shipment)
	{
		// Finishing drops the shipment, and the row goes back to showing the vehicle as available.
		SetShipment(null);
	}

	public override void Refresh()
	{
		base.Refresh();

		if(_buildingInstance == null) return;

		RefreshShipmentTimeRemaining();
	}

	void RefreshShipmentTimeRemaining()
	{
		bool outForDelivery = true;

		if(_buildingInstance == null)
		{
			Debug.LogErrorFormat("VehicleListItem.RefreshShipmentTimeRemaining - Called without valid building instance!");
			SetShipment(null);
			return;
		}

		// A mismatched shipment is dropped. SetShipment(null) then refreshes, and with the
		// instance still set this method runs again with no shipment, drawing the available state.
		if(_shipment != null && _buildingInstance != _shipment.Vehicle)
		{
			Debug.LogErrorFormat("VehicleListItem.RefreshShipmentTimeRemaining - Shipment does not match vehicle!");
			SetShipment(null);
			return;
		}

		if(_statusLabel != null)
		{
			string status = null;

			if(_shipment == null)
			{
				status = "{loc:MENU_VEHICLE_AVAILABLE}";
			}
			else
			{
				status = StatsManager.FormatUnitValue("UNIT_RACETIME", _shipment.TimeRemaining);
			}

			_statusLabel.SetText(status);
		}

		// The vehicle rumbles only while a shipment is out for delivery.
		bool isVehicleRumbling = _shipment != null && _shipment.IsOutForDelivery == outForDelivery;

		if(_vehicleRumble != null)
		{
			_vehicleRumble.enabled = isVehicleRumbling;
		}

		if(_shipmentLoadingObject != null)
		{
			// The loading object is visible when there is no shipment as well as while a shipment
			// is loading.
			_shipmentLoadingObject.SetActive(_shipment == null || _shipment.State == ShipmentState.Loading);
		}

		if(_outForDeliveryObject != null)
		{
			_outForDeliveryObject.SetActive(isVehicleRumbling);
		}

		if(_buildingListItem != null && _buildingListItem.Icon != null)
		{
			// The tint is white when idle, black while out for delivery, and at half alpha when
			// the instance has no Building.
			Color color = Color.white;

			if(isVehicleRumbling)
			{
				color = Color.black;
			}

			if(_buildingInstance.Building == null)
			{
				color.a = 0.5f;
			}

			_buildingListItem.Icon.color = color;
		}

		if(_shipment != null)
		{
			if(_timeRemainingLabel != null)
			{
				string timeStr = StatsManager.FormatUnitValue("UNIT_RACETIME", _shipment.TimeRemaining);
				_timeRemainingLabel.SetText(timeStr);
			}

			if(_rewardLabel != null)
			{
				string rewardStr = StatsManager.FormatUnitValue("UNIT_CASH", _shipment.Reward);
				_rewardLabel.SetText(rewardStr);
			}

			// Written only while a shipment exists, so after it ends the Transient keeps its last
			// value.
			Transient.SetDouble(_timeRemainingTransientId, _shipment.TimeRemaining);
		}

		if(_collectShipmentRewardObject != null)
		{
			bool visible = false;

			if(_shipment != null)
			{
				// The collect prompt appears once no time remains, including negative values.
				visible = _shipment.TimeRemaining <= 0;

				if(visible && _collectShipmentRewardLabel != null)
				{
					string rewardStr = StatsManager.FormatUnitValue("UNIT_CASH", _shipment.Reward);
					string collectStr = LocalizationManager.LocalizeFormat("MENU_MISSION_COLLECT_WITH_REWARD", rewardStr);
					_collectShipmentRewardLabel.SetText(collectStr);
				}
			}

			_collectShipmentRewardObject.gameObject.SetActive(visible);
		}
	}

	public void ShowSpeedUpScreen()
	{
		if(_shipment != null)
		{
			// The countdown reads this row's time Transient, and the chosen skip is applied to the
			// shipment in OnSkipTime.
			SkipTimeScreen.Instance.ShowWithCountdown("{loc:MENU_OUT_ON_DELIVERY}", _timeRemainingTransientId, OnSkipTime);
		}
	}

	void OnSkipTime(float deltaTime, SkipTimeMethod method)
	{
		if(_shipment != null)
		{
			_shipment.SkipTime(deltaTime, method);
		}
	}

}
