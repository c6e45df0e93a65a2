/*
 * Greets the player after an absence when cash was earned while away. Showing is triggered by
 * restored passed time above a threshold or by the main wipe screen hiding. When shown, the screen
 * publishes the offline cash and bottles, lowers the lifetime cash stat by the offline cash and
 * pauses distribution. Collecting flocks cash from the button, raises sigCashEarnedFromAway,
 * disables the button and closes the screen after a 0.5 s timer. Hiding resets the passed-time
 * values and resumes distribution.
 */
using UnityEngine;
using UnityEngine.UI;

public class WelcomeBackScreen : SingletonBehaviour<WelcomeBackScreen> 
{
	public static System.Action<float, string> sigCashEarnedFromAway;

	[SerializeField] Button _collectCashButton;
	[SerializeField] float _minTimeToShowAfterAbsense = 1;

	Screen _screen;

	EasyTimer _closeScreenDelay = new EasyTimer(0.5f);

	protected override void Awake()
	{
		base.Awake();

		_screen = GetComponent<Screen>();

		if(_screen != null)
		{
			_screen.sigShow += OnScreenShow;
			_screen.sigHide += OnScreenHide;
		}

		_closeScreenDelay.sigFinished += CloseScreen;

		Screen mainScreen = MainScreen.Instance.WipeScreen;
		if(mainScreen != null) mainScreen.sigHide += OnWipeComplete;

		AppManager.sigAppMainReady += Init;
	}

	void Init()
	{
		// The passed-time subscription waits until the app signals main-ready.
		PersistenceManager.sigRestorePassedTime += OnPassedTimeRestored;
	}

	void OnScreenShow(Screen screen, ScreenTransition transition)
	{
		Transient.SetDouble("PASSED_TIME_CASH", DistributionManager.Instance.PassedTimeCashEarned);
		Transient.SetInt("PASSED_TIME_BOTTLES", DistributionManager.Instance.PassedTimeBottlesSold);

		StatInstance cashStat = StatsManager.Instance.GetStatInstance(StatScope.Lifetime, "STAT_CASH");
		// The lifetime cash stat is lowered by the offline earnings while the screen is shown.
		cashStat.SetValue(cashStat.Value - DistributionManager.Instance.PassedTimeCashEarned);

		if(_collectCashButton != null) _collectCashButton.interactable = true;

		DistributionManager.Instance.SetActive(false);
	}

	void OnScreenHide(Screen screen, ScreenTransition transition)
	{

		DistributionManager.Instance.ResetPassedTimeValues();

		DistributionManager.Instance.SetActive(true);
	}

	void OnWipeComplete(Screen screen, ScreenTransition transition)
	{
		ShowIfCashEarned();
	}

	void ShowIfCashEarned()
	{
		// Nothing is shown until the tutorial is completed.
		if(!BreweryManager.Instance.GetTutorialCompleted()) return;

		// Goes on only when the main screen is shown or the wipe screen is hiding.
		if(!MainScreen.Instance.Screen.IsShown && !MainScreen.Instance.WipeScreen.IsHiding) return;

		double cashEarned = DistributionManager.Instance.PassedTimeCashEarned;

		if(cashEarned > 0)
		{
			// Show is called by name after a 0.01 s delay rather than immediately.
			Invoke("Show", 0.01f);
		}
	}

	void OnPassedTimeRestored(float deltaTime)
	{
		// The absence must be strictly longer than the threshold, which is 1 by default.
		if(deltaTime > _minTimeToShowAfterAbsense)
		{
			ShowIfCashEarned();
		}
	}

	void Show()
	{
		if(_screen != null)
		{
			ScreenManager.Instance.Push(_screen);
		}
	}

	public void CollectCash()
	{
		if(_collectCashButton == null) return;

		double cashEarned = DistributionManager.Instance.PassedTimeCashEarned;

		Flocker.Instance.StartFlockFromUI(_collectCashButton.transform as RectTransform, "STAT_CASH", cashEarned);

		if(sigCashEarnedFromAway != null) sigCashEarnedFromAway((float)cashEarned, "STAT_CASH");

		// The button is disabled so repeated taps cannot start a second flock before the delayed
		// close.
		_collectCashButton.interactable = false;

		_closeScreenDelay.Start();
	}

	void CloseScreen()
	{
		ScreenManager.Instance.Pop(_screen);
	}

}
