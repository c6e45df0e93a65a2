/*
 * Shows the SituationManager's current situation in a list entry: the character, a message bubble,
 * shipment details, the vehicle and Yes or No buttons. While enabled it follows situation changes
 * and subscribes to the situation's finished, responded and message signals, each of which leads
 * to Refresh or a message swap. A new message first animates the bubble out. When the bubble
 * reports Hidden, the new text is loaded and the bubble shows again. The buttons forward to
 * Respond, and the parent screen's show and hide signals reset and animate all parts.
 */
using UnityEngine;

public class SituationListItem : MonoBehaviour
{
	[SerializeField] PushButton _yesButton;
	[SerializeField] PushButton _noButton;
	/// <summary>
	/// A preset is applied to each button according to that response's outcome.
	/// </summary>
	[SerializeField] PushButtonPreset _goodButtonPreset;
	[SerializeField] PushButtonPreset _badButtonPreset;
	[SerializeField] PushButtonPreset _neutralButtonPreset;
	[SerializeField] MarkupText _messageLabel;
	[SerializeField] CharacterRenderer _characterRenderer;
	[SerializeField] ShowHideComponent _characterShowHide;
	[SerializeField] ShowHideComponent _messageShowHide;
	[SerializeField] ShowHideComponent _shipmentShowHide;
	[SerializeField] ShowHideComponent _vehicleShowHide;
	[SerializeField] ShipmentListItem _shipmentListItem;

	Situation _situation;

	///////////////////////////////////////////////////////////
	
	void Awake()
	{
		if (_messageShowHide != null)
		{
			// The bubble starts hidden. Its state handler drives later message swaps.
			_messageShowHide.HideImmediately();
			_messageShowHide.sigStateChanged += OnMessageShowHideStateChanged;
		}

		// screen
		var screen = GetComponentInParent<Screen>();
		if (screen != null)
		{
			// Only entries under a Screen react to screen show and hide.
			screen.sigShow += OnScreenShow;
			screen.sigHide += OnScreenHide;
		}
	}

	void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		if (_characterShowHide != null)
		{
			// Every part snaps hidden so Refresh can animate the visible ones in fresh.
			_characterShowHide.HideImmediately();
		}
		
		if (_messageShowHide != null)
		{
			_messageShowHide.HideImmediately();
		}

		if (_shipmentShowHide != null)
		{
			_shipmentShowHide.HideImmediately();
		}

		if (_vehicleShowHide != null)
		{
			_vehicleShowHide.HideImmediately();
		}

		Refresh();
	}

	/// <summary>
	/// Animates everything out but keeps the situation.
	/// </summary>
	void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		if (_characterShowHide != null)
		{
			_characterShowHide.Hide();
		}
		
		if (_messageShowHide != null)
		{
			_messageShowHide.Hide();
		}

		if (_shipmentShowHide != null)
		{
			_shipmentShowHide.Hide();
		}

		if (_vehicleShowHide != null)
		{
			_vehicleShowHide.Hide();
		}
	}

	void OnEnable()
	{
		SituationManager.sigSituationChanged += OnSituationChanged;
		
		// Syncs to the current situation right away, since it may have changed while this was
		// disabled.
		if (SingletonBehaviour<SituationManager>.Instance != null)
		{
			OnSituationChanged(SingletonBehaviour<SituationManager>.Instance.Situation);
		}
	}
	
	void OnDisable()
	{
		SituationManager.sigSituationChanged -= OnSituationChanged;
	}
	
	void OnSituationChanged(Situation situation)
	{
		SetSituation(situation);
	}

	public void SetSituation(Situation situation)
	{
		// Moves all three subscriptions to the new situation.
		if (_situation != situation)
		{
			if (_situation != null)
			{
				_situation.sigFinished -= OnSituationFinished;
				_situation.sigResponded -= OnSituationResponded;
				_situation.sigMessageChanged -= OnMessageChanged;
			}
			
			_situation = situation;
			
			if (_situation != null)
			{
				_situation.sigFinished += OnSituationFinished;
				_situation.sigResponded += OnSituationResponded;
				_situation.sigMessageChanged += OnMessageChanged;
			}
			
			Refresh();
		}
	}

	void OnMessageShowHideStateChanged(ShowHideComponent component, ShowHideState state)
	{
		// Once the bubble is Hidden and text is waiting, the label is updated and the bubble shows
		// again. For example, with message A showing, SetMessage(B) hides the bubble, then B
		// appears.
		if (state == ShowHideState.Hidden && _situation != null && !string.IsNullOrEmpty(_situation.Message))
		{
			RefreshMessageLabel();
			component.Show();
		}
	}

	void RefreshMessageLabel()
	{
		if (_messageLabel != null)
		{
			// Assumes _situation is non-null. Its callers check that first.
			_messageLabel.Text = _situation.Message;
		}
	}
	
	void RefreshCharacterRenderer()
	{
		if (_characterRenderer != null)
		{
			CharacterDesc desc = null;
			if (_situation != null)
			{
				desc = _situation.CharacterDesc;
			}
			
			_characterRenderer.SetCharacterDesc(desc);
		}
	}
	
	void OnSituationFinished(Situation situation)
	{
		// A finished situation is dropped, which hides every part.
		SetSituation(null);
	}
	
	void OnSituationResponded(Situation situation, SituationResponse response)
	{
		Refresh();
	}

	void OnMessageChanged(Situation situation, string message)
	{
		if (_messageShowHide != null)
		{
			// A visible bubble only hides here, and the state handler brings it back with the new
			// text.
			if (_messageShowHide.IsHidden)
			{
				RefreshMessageLabel();
				_messageShowHide.Show();
			}
			else
			{
				_messageShowHide.Hide();
			}
		}
	}
	
	void Refresh()
	{
		bool isVisible = (_situation != null);

		if (_characterShowHide != null)
		{
			if (isVisible)
			{
				_characterShowHide.Show();
			}
			else
			{
				_characterShowHide.Hide();
			}
		}

		if (_messageShowHide != null)
		{
			if (isVisible && !string.IsNullOrEmpty(_situation.Message))
			{
				_messageShowHide.Show();
			}
			else
			{
				_messageShowHide.Hide();
			}
		}

		if (_shipmentShowHide != null)
		{
			ShipmentSituation shipmentSituation = _situation as ShipmentSituation;
			// Shipment details show only while the shipment situation is unanswered.
			if (isVisible && shipmentSituation != null && shipmentSituation.Response == SituationResponse.None)
			{
				_shipmentShowHide.Show();
			}
			else
			{
				_shipmentShowHide.Hide();
			}
		}

		if (_vehicleShowHide != null)
		{
			if (isVisible)
			{
				_vehicleShowHide.Show();
			}
			else
			{
				_vehicleShowHide.Hide();
			}
		}

		if (_shipmentListItem != null)
		{
			Shipment shipment = null;
			ShipmentSituation shipmentSituation = _situation as ShipmentSituation;
			if (shipmentSituation != null)
			{
				shipment = shipmentSituation.Shipment;
			}

			_shipmentListItem.SetShipment(shipment);
		}

		// With no situation, the labels and buttons keep their last content while hiding.
		if (_situation == null)
			return;

		RefreshResponseButton(_yesButton, SituationResponse.Yes);
		RefreshResponseButton(_noButton, SituationResponse.No);
		RefreshMessageLabel();
		RefreshCharacterRenderer();
	}

	void RefreshResponseButton(PushButton button, SituationResponse response)
	{
		if (button != null)
		{
			if (button.Label != null)
			{
				button.Label.Text = _situation.GetResponseDisplayText(response);
			}

			// Buttons stay clickable only until a response is recorded.
			button.Interactable = _situation.IsResponseEnabled(response);

			// An outcome that matches no branch leaves the current preset unchanged.
			var outcome = _situation.GetResponseOutcome(response);
			if (outcome == SituationResponseOutcome.Good)
			{
				button.SetPreset(_goodButtonPreset);
			}
			if (outcome == SituationResponseOutcome.Bad)
			{
				button.SetPreset(_badButtonPreset);
			}
			if (outcome == SituationResponseOutcome.Neutral)
			{
				button.SetPreset(_neutralButtonPreset);
			}
		}
	}

	public void OnYes()
	{
		if (_situation != null)
		{
			// The button is passed so Respond can start effects from its position.
			_situation.Respond(SituationResponse.Yes, _yesButton);
		}
	}

	public void OnNo()
	{
		if (_situation != null)
		{
			_situation.Respond(SituationResponse.No, _noButton);
		}
	}
}
