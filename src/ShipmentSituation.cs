/*
 * Offers a shipment to the player as a yes or no situation, with a character and a localized
 * message. The message is built from a random numbered key whose text is formatted with the name
 * of a recipe picked at random from the shipment's slots, and it is rebuilt if that recipe is
 * renamed. Yes on a full shipment removes warehouse stock and starts shipping. Yes on an
 * under-filled one instead enters the preparing state and raises sigPrepareShipment without
 * finishing. No empties the slots and ships the shipment. The shipment and the chosen recipe go
 * through persistor fields for Unity serialization, and setters keep those fields in step.
 */
using UnityEngine;
using System;
using JallaDex;

[System.Serializable]
public class ShipmentSituation : Situation, ISerializationCallbackReceiver
{
	Shipment _shipment;
	Recipe _messageRecipe;

	/// <summary>
	/// Serializable holders for _shipment and _messageRecipe. They are filled by the setters and by
	/// OnBeforeSerialize, and read back in OnAfterDeserialize.
	/// </summary>
	[SerializeField] SerializableShipment _shipmentPersistor = new SerializableShipment();
	[SerializeField] SerializableRecipe _messageRecipePersistor = new SerializableRecipe();

	public Action<ShipmentSituation> sigShipmentStarted;
	public Action<ShipmentSituation> sigPrepareShipment; // player wants to prepare the shipment
	
	/// <summary>
	/// Prefixes of numbered localization keys. A three-digit index from 001 upward is appended to
	/// each.
	/// </summary>
	protected string _baseMessagePrefix = "SITUATION_SHIPMENT_";
	protected string _yesMessagePrefix = "SITUATION_SHIPMENT_YES_";
	protected string _noMessagePrefix = "SITUATION_SHIPMENT_NO_";

	protected string _startShipmentLocId = "SITUATION_SHIPMENT_START_SHIPMENT";
	protected string _cancelShipmentLocId = "SITUATION_SHIPMENT_CANCEL_SHIPMENT";
	
	[SerializeField] bool _preparing;
	/// <summary>
	/// Filled lazily by Init. Zero means either not counted yet or no keys found.
	/// </summary>
	int _baseMessageCount;
	int _yesMessageCount;
	int _noMessageCount;

	public Shipment Shipment
	{
		get { return _shipment; }
		set { SetShipment(value); }
	}

	public bool Preparing
	{
		get { return _preparing; }
	}

	/// <summary>
	/// Probes prefix001, prefix002 and so on until a key is missing. For example, if 001 and 002
	/// exist but 003 does not, it returns 2. A gap stops the count.
	/// </summary>
	int CountMessages(string prefix)
	{
		int count = 0;
		while(LocalizationManager.HasKey(prefix + (count+1).ToString("D3")))
		{
			count++;
		}
		
		return count;
	}
	
	string RandomMessage(string prefix, int messageCount)
	{
		// Range's upper bound is exclusive, so adding 1 gives an index from 1 to messageCount.
		// With a count of 2, Range gives 0 or 1, which becomes 001 or 002.
		int ix = UnityEngine.Random.Range(0, messageCount) + 1;
		return prefix + ix.ToString ("D3");
	}
	
	public override void Init()
	{
		base.Init();

		// Each prefix is counted only while its cached count is zero, so a prefix with no keys is
		// probed again on every Init.
		if (_baseMessageCount == 0)
		{
			_baseMessageCount = CountMessages(_baseMessagePrefix);
		}

		if (_yesMessageCount == 0)
		{
			_yesMessageCount = CountMessages(_yesMessagePrefix);
		}
		
		if (_noMessageCount == 0)
		{
			_noMessageCount = CountMessages(_noMessagePrefix);
		}
	}

	public override void Clear()
	{
		base.Clear();
		
		// Passing false never raises sigPrepareShipment.
		SetPreparing(false);
	}

	public void OnBeforeSerialize()
	{
		_shipmentPersistor.Object = _shipment;
		_messageRecipePersistor.Object = _messageRecipe;
	}
	
	public void OnAfterDeserialize()
	{
		// Shipment is restored first. SetShipment may pick a random recipe, and the saved recipe
		// applied next overrides that pick.
		SetShipment(_shipmentPersistor.Object);
		SetMessageRecipe(_messageRecipePersistor.Object);
	}

	void CancelShipment()
	{
		if (_shipment != null)
		{
			// Hands the shipment back to the pool before clearing the reference.
			SingletonBehaviour<ShipmentManager>.Instance.ShipmentPool.Return(_shipment);
			SetShipment(null);
		}
	}
	
	public override SituationResponseOutcome GetResponseOutcome(SituationResponse response)
	{
		if (_shipment != null && response == SituationResponse.Yes)
		{
			// Yes shows as Good only when the shipment is full, and as Neutral while more beer is
			// needed.
			return _shipment.IsFull() ? SituationResponseOutcome.Good : SituationResponseOutcome.Neutral;
		}
		return base.GetResponseOutcome(response);
	}
	
	public override string GetResponseDisplayText(SituationResponse response)
	{
		string displayText = null;
		if (response == SituationResponse.Yes)
		{
			if (_shipment != null)
			{
				if (_shipment.IsFull())
				{
					displayText = LocalizationManager.Localize(_startShipmentLocId);
				}
				else
				{
					displayText = LocalizationManager.Localize("MENU_SHIPMENT_NEED_MORE_BEER");
				}
			}
			else
			{
				displayText = "NO SHIPMENT!";
			}
		}
		else if (response == SituationResponse.No)
		{
			displayText = LocalizationManager.Localize(_cancelShipmentLocId);
		}
		else
		{
			// Any response other than Yes or No just shows its enum name.
			displayText = response.ToString();
		}

		return displayText;
	}
	
	public override void Respond(SituationResponse response, PushButton button)
	{
		// When this ends false, the situation stays open: no response is recorded, no finish timer
		// starts and the message is kept.
		bool respond = true;
		if (response == SituationResponse.Yes)
		{
			if (_shipment.IsFull())
			{
				_shipment.RemoveStockFromWarehouse();

				if (_shipment.Vehicle != null)
				{
					var rt = button.GetComponent<RectTransform>();
					// The cash flock starts from the pressed button's rect and only runs when the
					// shipment has a vehicle.
					SingletonBehaviour<Flocker>.Instance.StartFlockFromUI(rt, "STAT_CASH", _shipment.Reward);
				}

				SingletonBehaviour<ShipmentManager>.Instance.StartShipping(_shipment);
			}
			else
			{
				respond = false;
				// An under-filled Yes becomes a prepare request, which the shipment panel listens
				// for.
				SetPreparing(true);
			}
		}
		else if (response == SituationResponse.No)
		{
			if (_shipment != null)
			{
				// A declined order leaves empty, so a declined pub restock adds nothing to the pub.
				_shipment.Slots.ForEach(x => { x.Lock(); x.Amount = 0; });
				SingletonBehaviour<ShipmentManager>.Instance.StartShipping(_shipment);
			}
		}

		if (respond)
		{
			string message = RandomResponseMessage(response);
			// The reply text replaces the offer before base.Respond, so sigMessageChanged fires
			// before sigResponded.
			SetMessage(message);
			
			base.Respond(response, button);
		}
	}
	

	void SetPreparing(bool preparing)
	{
		if (_preparing != preparing)
		{
			_preparing = preparing;
		}
		
		// This fires on every call while preparing, even if already preparing, so each
		// under-filled Yes notifies listeners again.
		if (_preparing && sigPrepareShipment != null)
		{
			sigPrepareShipment(this);
		}
	}

	/// <summary>
	/// A new shipment syncs the persistor, picks a message recipe and copies the shipment's
	/// character into the situation. Setting null keeps the previous recipe and character.
	/// </summary>
	void SetShipment(Shipment shipment)
	{
		if (_shipment != shipment)
		{
			_shipment = shipment;
			_shipmentPersistor.Object = shipment;
			UpdateMessageRecipe();
			
			if (_shipment != null)
			{
				_characterDesc.CopyFrom(_shipment.CharacterDesc);
			}
		}
	}

	void UpdateMessageRecipe()
	{
		// A null shipment or one with no slots keeps the current message recipe.
		if (_shipment == null || _shipment.Slots.Count == 0)
			return;
		
		int ix = UnityEngine.Random.Range(0, _shipment.Slots.Count);
		Recipe messageRecipe = _shipment.Slots[ix].Recipe;
		SetMessageRecipe(messageRecipe);
	}
	
	void SetMessageRecipe(Recipe messageRecipe)
	{
		// Moves the name-change subscription, so renaming the chosen recipe rebuilds the message.
		if (_messageRecipe != messageRecipe)
		{
			if (_messageRecipe != null)
			{
				_messageRecipe.sigNameChanged -= OnMessageRecipeNameChanged;
			}
			
			_messageRecipe = messageRecipe;
			_messageRecipePersistor.Object = messageRecipe;
			
			if (_messageRecipe != null)
			{
				_messageRecipe.sigNameChanged += OnMessageRecipeNameChanged;
			}
			
			RefreshMessage();
		}
	}

	void OnMessageRecipeNameChanged(Recipe recipe, string name)
	{
		RefreshMessage();
	}
	
	void RefreshMessage()
	{
		// Nothing is built before Init has found base messages or while there is no recipe. Each
		// rebuild draws a new random variant.
		if (_baseMessageCount == 0 || _messageRecipe == null)
			return;
		
		var message = RandomMessage(_baseMessagePrefix, _baseMessageCount);
		string messageText = LocalizationManager.LocalizeFormat(message, _messageRecipe.Name);
		
		SetMessage(messageText);
	}

	/// <summary>
	/// Returns localized Yes or No reply text. For any other response it returns null, which clears
	/// the message through SetMessage.
	/// </summary>
	string RandomResponseMessage(SituationResponse response)
	{
		string message = null;
		if (response == SituationResponse.Yes)
		{
			var str = RandomMessage(_yesMessagePrefix, _yesMessageCount);
			message = LocalizationManager.Localize(str);
		}
		else if (response == SituationResponse.No)
		{
			var str = RandomMessage(_noMessagePrefix, _noMessageCount);
			message = LocalizationManager.Localize(str);
		}

		return message;
	}
}
