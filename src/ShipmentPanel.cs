/*
 * Runs a singleton panel that slides in only while a shipment situation is being prepared and one
 * of three linked screens is showing. Situation changes and prepare requests from the shipment
 * situation, together with show and hide signals from the main, brewhouse and bottling screens,
 * all lead to Refresh, which picks Show or Hide. Show and Hide drive the animator's "Show" bool
 * through a four-state transition, and OnShowCompleted and OnHideCompleted must be called when an
 * animation ends to settle that state. Init runs at app main load, fits the panel to its container
 * and forces it hidden.
 */
using UnityEngine;

public class ShipmentPanel : SingletonBehaviour<ShipmentPanel>
{
	Animator _animator;

	bool _maximised;

	/// <summary>
	/// Tracks the show or hide transition, so repeated Show or Hide calls during a transition or
	/// after it has settled are ignored.
	/// </summary>
	ShowHideState _state;

	/// <summary>
	/// True while a linked screen is showing. This is one of the conditions Refresh needs before it
	/// will show the panel.
	/// </summary>
	bool _visible;
	ShipmentSituation _situation;

	////////////////////////////////////////////////////////
	
	protected override void Awake()
	{
		base.Awake();

		_animator = GetComponent<Animator>();
		
		// Init needs the container object and the screen singletons, so it is queued for app main
		// load at priority 5 instead of running here.
		AppManager.sigAppMainLoad.Add(Init, 5);
		SituationManager.sigSituationChanged += OnSituationChanged;
	}
	
	void Init()
	{
		var rt = GetComponent<RectTransform>();
		var ct = Transient.GetObject<RectTransform>("CURRENT_ORDER_CONTAINER");
		rt.FitToParent(ct);

		// Forcing Shown first keeps the Hidden and Hiding early returns from skipping the work, so
		// the panel really deactivates at startup.
		_state = ShowHideState.Shown;

		HideImmediately();

		// The three screens share the same handlers, so whichever screen signalled last decides
		// _visible.
		SingletonBehaviour<MainScreen>.Instance.Screen.sigShow += OnLinkedScreenShow;
		SingletonBehaviour<MainScreen>.Instance.Screen.sigHide += OnLinkedScreenHide;
		SingletonBehaviour<BrewhouseScreen>.Instance.Screen.sigShow += OnLinkedScreenShow;
		SingletonBehaviour<BrewhouseScreen>.Instance.Screen.sigHide += OnLinkedScreenHide;
		SingletonBehaviour<BottlingScreen>.Instance.Screen.sigShow += OnLinkedScreenShow;
		SingletonBehaviour<BottlingScreen>.Instance.Screen.sigHide += OnLinkedScreenHide;
	}

	void OnLinkedScreenShow(Screen screen, ScreenTransition transition)
	{
		SetVisible(true);
	}

	void OnLinkedScreenHide(Screen screen, ScreenTransition transition)
	{
		SetVisible(false);
	}

	void OnSituationChanged(Situation situation)
	{
		// Reads the manager's current situation instead of the argument. A non-shipment situation
		// becomes null, which detaches the panel.
		var shipmentSituation = SingletonBehaviour<SituationManager>.Instance.Situation as ShipmentSituation;
		SetSituation(shipmentSituation);
	}
	
	void SetSituation(ShipmentSituation situation)
	{
		// Moves the sigPrepareShipment subscription to the new situation, so only the current
		// situation's prepare requests refresh the panel.
		if (_situation != situation)
		{
			if (_situation != null)
			{
				_situation.sigPrepareShipment -= OnPrepareShipment;
			}
			
			_situation = situation;
			
			if (_situation != null)
			{
				_situation.sigPrepareShipment += OnPrepareShipment;
			}
			
			Refresh();
		}
	}

	void OnPrepareShipment(ShipmentSituation situation)
	{
		Refresh();
	}

	void Refresh()
	{
		bool showList = false;

		var shipmentSituation = SingletonBehaviour<SituationManager>.Instance.Situation as ShipmentSituation;
		// All three conditions must hold. For example, if the player answers Yes to an
		// under-filled shipment while the main screen is up, Preparing turns true and the panel
		// shows.
		if (shipmentSituation != null && shipmentSituation.Preparing && _visible)
		{
			showList = true;
		}
		
		if (showList)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	//////////////////////////////////////////////
	
	void SaveState(PersistedState persistedState)
	{

	}
	
	void RestoreState(PersistedState persistedState)
	{
		var shipmentSituation = SingletonBehaviour<SituationManager>.Instance.Situation as ShipmentSituation;
		// Unlike Refresh, this check does not consult _visible.
		if (shipmentSituation != null && shipmentSituation.Preparing)
		{
			Show();
		}
	}
	
	void ResetState()
	{
		HideImmediately();
	}

	//////////////////////////////////////////////

	public void Show()
	{
		if (_state == ShowHideState.Showing || _state == ShowHideState.Shown)
			return;
		
		_state = ShowHideState.Showing;

		// The object is activated before the animator bool is set, because Hide paths leave it
		// inactive.
		gameObject.SetActive(true);
		
		if (_animator != null)
		{
			_animator.SetBool("Show", true);
		}
	}

	public void OnShowCompleted()
	{
		_state = ShowHideState.Shown;
	}

	public void Hide()
	{
		if (_state == ShowHideState.Hiding || _state == ShowHideState.Hidden)
			return;
		
		_state = ShowHideState.Hiding;
		
		// Hiding always drops the maximised state, so the next Show starts minimised.
		Minimise();
		
		if (_animator != null)
		{
			_animator.SetBool("Show", false);
		}
	}
	
	public void HideImmediately()
	{
		// This takes the full Hide path and then settles straight to Hidden without waiting for
		// the animation callback.
		if (_state == ShowHideState.Hidden)
			return;
		
		Hide();
		_animator.Update(1.0f); // run starting transition
		OnHideCompleted();
	}

	void SetMaximised(bool maximised)
	{
		// The animator's "Maximise" bool is only written when the value actually changes.
		if (_maximised != maximised)
		{
			_maximised = maximised;
			
			if (_animator != null)
			{
				_animator.SetBool("Maximise", _maximised);
			}
		}
	}
	
	public void Maximise()
	{
		SetMaximised(true);
	}
	
	public void Minimise()
	{
		SetMaximised(false);
	}
	
	public void ToggleMaximised()
	{
		SetMaximised(!_maximised);
	}


	public void OnHideCompleted()
	{
		_state = ShowHideState.Hidden;
		
		// Deactivates the panel. Show reactivates it.
		gameObject.SetActive(false);
	}

	/////////////////////////////////////////
	
	public void SetVisible(bool visible)
	{
		// Setting the same value again is ignored, so no redundant Refresh happens.
		if (_visible == visible)
			return;
		
		_visible = visible;
		
		Refresh();
	}

	public void ShowHeadquartersScreen()
	{
		// Pops back to the main screen first, so the headquarters screen ends up directly above it
		// on the stack.
		SingletonBehaviour<ScreenManager>.Instance.PopTo(SingletonBehaviour<MainScreen>.Instance.Screen);
		SingletonBehaviour<ScreenManager>.Instance.Push(SingletonBehaviour<HeadquartersScreen>.Instance.Screen);
	}
}
