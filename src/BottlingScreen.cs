/*
 * Drives the bottling screen by tying its show and hide to BottlerManager's current brewhouse. It
 * also grows the bottle button while pressed: pressing starts a grow animation, and releasing
 * starts a timer that shrinks the button back once no animation is running. When a push shows the
 * screen with no bottling running, it either starts bottling for a stored brewhouse or opens the
 * bottler's upgrade screen. When bottling completes, it pops itself and pushes the batch-complete
 * screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class BottlingScreen : SingletonBehaviour<BottlingScreen>
{
	Screen _screen = null;
	Brewhouse _brewhouse = null;

	RectTransform _bottleButtonRect = null, _upgradeButtonRect = null;
	bool _isAnimatingButtons = false;
	Vector2 _growUpgradePos = new Vector2(0, -300f), _shrinkUpgradePos = Vector2.zero;
	Vector2 _growBottlePos = new Vector2(0, 30), _growBottleSize = new Vector2(0, 315);
	Vector2 _shrinkBottlePos = new Vector2(0, 135), _shrinkBottleSize = new Vector2(0, 210);

	public Screen Screen { get { return _screen; } }

	protected override void Awake()
	{
		base.Awake();
		_screen = GetComponent<Screen>();
		if(_screen != null)
		{
			_screen.sigShow += OnScreenShow;
			_screen.sigHide += OnScreenHide;
		}
		BottlerManager.sigBottlingComplete += OnBottlingComplete;
		AppManager.sigAppMainReady += OnAppMainReady;
	}

	void OnAppMainReady()
	{
		// Looks up the rects only once the main app is ready. Without the bottle button or its
		// BottlerButton, no press handlers are attached, and AnimateButtons does nothing if either
		// rect is missing.
		_bottleButtonRect = Transient.GetObject<RectTransform>("BOTTLER_BOTTLE_BUTTON");
		_upgradeButtonRect = Transient.GetObject<RectTransform>("BOTTLER_BOTTLE_UPGRADES");
		if(_bottleButtonRect == null)
		{
			return;
		}

		BottlerButton bottlerButtonRef = _bottleButtonRect.GetComponent<BottlerButton>();
		if(bottlerButtonRef == null)
		{
			return;
		}
		bottlerButtonRef.PushButtonRef.sigPointerDown += OnBottlerButtonDown;
		bottlerButtonRef.PushButtonRef.sigPointerUp += OnBottlerButtonUp;
	}

	void OnBottlerButtonDown(PointerEventData data)
	{
		// Stopping by name before restarting keeps at most one AnimateButtons running. The flag
		// makes the shrink timer wait until the grow finishes.
		_isAnimatingButtons = true;
		StopCoroutine("AnimateButtons");
		StartCoroutine("AnimateButtons", true);
	}

	void OnBottlerButtonUp(PointerEventData data)
	{
		StopCoroutine("TimerToShrinkButtons");
		StartCoroutine("TimerToShrinkButtons");
	}

	IEnumerator AnimateButtons(bool grow)
	{
		if(_bottleButtonRect == null || _upgradeButtonRect == null)
		{
			yield break;
		}

		Vector2 bPosTarget = grow ? _growBottlePos : _shrinkBottlePos;
		Vector2 uPosTarget = grow ? _growUpgradePos : _shrinkUpgradePos;
		Vector2 sizeTarget = grow ? _growBottleSize : _shrinkBottleSize;

		float t = 0;
		// t grows by elapsed seconds, so the loop runs about one second. Each step lerps from the
		// current value, so it moves faster than linear: at t=0.5 it covers half the remaining
		// distance in that frame.
		while(t < 1f)
		{
			Vector2 bPos = Vector2.Lerp(_bottleButtonRect.anchoredPosition, bPosTarget, t);
			Vector2 uPos = Vector2.Lerp(_upgradeButtonRect.anchoredPosition, uPosTarget, t);
			Vector2 size = Vector2.Lerp(_bottleButtonRect.sizeDelta, sizeTarget, t);

			_bottleButtonRect.anchoredPosition = bPos;
			_upgradeButtonRect.anchoredPosition = uPos;
			_bottleButtonRect.sizeDelta = size;

			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Snaps to the exact targets, because the last loop step lerps with t still below 1.
		_bottleButtonRect.anchoredPosition = bPosTarget;
		_upgradeButtonRect.anchoredPosition = uPosTarget;
		_bottleButtonRect.sizeDelta = sizeTarget;

		_isAnimatingButtons = false;
	}

	IEnumerator TimerToShrinkButtons()
	{
		// Polls once a second until no animation runs, so the shrink never cuts off a grow still
		// in progress. A new release restarts this timer.
		while(true)
		{
			yield return new WaitForSeconds(1f);
			if(!_isAnimatingButtons)
			{
				StopCoroutine("AnimateButtons");
				StartCoroutine("AnimateButtons", false);
				break;
			}
		}
	}

	void ResetButtonAnimations()
	{
		StopCoroutine("TimerToShrinkButtons");
		StopCoroutine("AnimateButtons");
		_isAnimatingButtons = false;
		// Puts both buttons straight into the shrunk layout, so the screen opens small next time.
		_bottleButtonRect.anchoredPosition = _shrinkBottlePos;
		_upgradeButtonRect.anchoredPosition = _shrinkUpgradePos;
		_bottleButtonRect.sizeDelta = _shrinkBottleSize;
	}

	void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		// Only a push decides what to bottle. On any other transition, the screen closes again if
		// no bottling is running.
		if(transition == ScreenTransition.Push)
		{
			if(BottlerManager.Instance.Brewhouse == null)
			{
				// A brewhouse set through ShowWithBrewhouse starts bottling here. With none set,
				// the bottler building instance is shown in BuildingUpgradeScreen.
				if(_brewhouse != null)
				{
					_brewhouse.StartBottling();
				}
				else
				{
					BuildingInstance bottler = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_BOTTLER);
					BuildingUpgradeScreen.Instance.Show(bottler);
				}
			}
			else
			{
				// Bottling is already running, so this adopts its brewhouse to keep the shared
				// BOTTLER_BREWHOUSE entry in step.
				SetBrewhouse(BottlerManager.Instance.Brewhouse);
			}
		}
		else if(BottlerManager.Instance.Brewhouse == null)
		{
			ScreenManager.Instance.Pop();
		}
		TownController.Instance.ToggleCameraBlur(false);
	}

	void OnScreenHide(Screen screen, ScreenTransition transition)
	{
		ResetButtonAnimations();
		if(transition == ScreenTransition.Pop)
		{
			// Only popping this screen stops bottling; other hide transitions leave it running.
			BottlerManager.Instance.StopBottling(false);
		}
	}

	void OnBottlingComplete(Brewhouse brewhouse)
	{
		SetBrewhouse(null);
		// Pops this screen first, if shown, so the batch-complete screen is pushed over the screen
		// below rather than over this one.
		if(_screen.IsShown)
		{
			ScreenManager.Instance.Pop();
		}
		Screen screen = Transient.GetObject<Screen>("SCREEN_BATCH_COMPLETE");
		if(screen != null)
		{
			ScreenManager.Instance.Push(screen);
		}
	}

	void SetBrewhouse(Brewhouse brewhouse)
	{
		if(_brewhouse != brewhouse)
		{
			_brewhouse = brewhouse;
			// Publishes the brewhouse under a shared key so other objects can read it.
			Transient.SetObject<Brewhouse>("BOTTLER_BREWHOUSE", brewhouse);
		}
	}

	public void ShowWithBrewhouse(Brewhouse brewhouse)
	{
		SetBrewhouse(brewhouse);
		ScreenManager.Instance.Push(_screen);
	}
}
