/*
 * Runs a play session on top of AppManager. It relays the app tick as a session tick while the
 * session is not paused, tracks revives, and picks which screen the ScreenManager shows: main
 * menu, HUD, revive, game over or pause. A session lies between StartSession and FinishSession,
 * both guarded so that repeated calls do nothing, and both announce themselves through static
 * events. The app-wide pause pushes or pops the pause screen, while a transient pause only toggles
 * an overlay object.
 */
using UnityEngine;

public class GameManager : SingletonBehaviour<GameManager>
{
	public enum SessionFinish { GameOver, PlayerQuit, Victory }

	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// AppManager's sigTick fires only after its init and outside app pauses, so session ticks
		// inherit those gates.
		AppManager.sigTick += Tick;
		AppManager.sigPauseChanged += OnPauseChanged;
		AppManager.sigTransientPauseChanged +=
			x =>
			{
				if (_systemPauseOverlay != null)
				{
					_systemPauseOverlay.SetActive(x);
				}
			};

		if (_systemPauseOverlay != null)
		{
			_systemPauseOverlay.SetActive(false);
		}
	}
	// ------------------------------------------------------
	void Start()
	{
		if (_mainMenuScreen != null)
		{
			_screenManager.Push(_mainMenuScreen);
		}
	}
	// ------------------------------------------------------
	void Tick(float deltaTime)
	{
		// Adds the session pause on top of the app pauses, so the revive screen halts gameplay
		// ticks.
		if (!_sessionPaused && sigSessionTick != null)
		{
			sigSessionTick(deltaTime);
		}
	}
	// ------------------------------------------------------
	void StartSession()
	{
		if (_inSession)
		{
			return;
		}

		_inSession = true;

		// Revives are refilled at every session start.
		_revives = _revivesMax;

		SetSessionPaused(false);

		if (sigSessionStart != null)
		{
			sigSessionStart();
		}
	}
	// ------------------------------------------------------
	void FinishSession(SessionFinish type)
	{
		if (!_inSession)
		{
			return;
		}

		_inSession = false;

		if (sigSessionFinish != null)
		{
			sigSessionFinish(type);
		}
	}
	// ------------------------------------------------------
	void SetSessionPaused(bool paused)
	{
		if (_sessionPaused != paused)
		{
			_sessionPaused = paused;

			if (sigSessionPauseChanged != null)
			{
				sigSessionPauseChanged(paused);
			}
		}
	}
	// ------------------------------------------------------
	public void StartGame()
	{
		_screenManager.Push(_hudScreen);

		StartSession();
	}
	// ------------------------------------------------------
	public void RestartGame()
	{
		if (_inSession)
		{
			FinishSession(SessionFinish.PlayerQuit);
		}
		// Unpausing fires OnPauseChanged, which pops the pause screen if one is set, before the
		// stack is popped back to the HUD.
		SingletonBehaviour<AppManager>.Instance.SetPaused(false);

		_screenManager.PopTo(_hudScreen);

		StartSession();
	}
	// ------------------------------------------------------
	public void ShowReviveScreen()
	{
		if (!_inSession)
		{
			return;
		}

		// A revive is offered only while revives remain; with _revivesMax 1 the first death shows
		// the revive screen, Revive drops the count to 0, and the second death goes straight to
		// GameOver.
		if (_reviveScreen != null && _revives > 0)
		{
			SetSessionPaused(true);
			_screenManager.Push(_reviveScreen);
		}
		else
		{
			GameOver();
		}
	}
	// ------------------------------------------------------
	public void Revive()
	{
		SetSessionPaused(false);

		_screenManager.PopTo(_hudScreen);

		--_revives;

		if (sigRevive != null)
		{
			sigRevive();
		}
	}
	// ------------------------------------------------------
	public void GameOver()
	{
		if (!_inSession)
		{
			return;
		}

		FinishSession(SessionFinish.GameOver);


		// The game over screen is pushed from the callback given to ShowInterstitial, not directly
		// after finishing the session.
		SingletonBehaviour<AdManager>.Instance.ShowInterstitial("game_over", () => 
		{
			_screenManager.Push(_gameOverScreen);
		});
	}
	// ------------------------------------------------------
	public void QuitGame()
	{
		SingletonBehaviour<AppManager>.Instance.SetPaused(false);

		if (_inSession)
		{
			FinishSession(SessionFinish.PlayerQuit);
		}

		_screenManager.PopTo(_mainMenuScreen);

		if (sigBackToMainMenu != null)
		{
			sigBackToMainMenu();
		}
	}
	// ------------------------------------------------------
	void OnPauseChanged(bool paused)
	{
		if (_pauseScreen != null)
		{
			if (paused)
			{
				_screenManager.Push(_pauseScreen);
			}
			else
			{
				// Unpausing pops whatever screen is on top of the stack.
				_screenManager.Pop();
			}
		}
	}
	// ------------------------------------------------------
	// Properties
	// ------------------------------------------------------
	public bool InSession
	{
		get { return _inSession; }
	}
	// ------------------------------------------------------
	public bool SessionPaused
	{
		get { return _sessionPaused; }
	}
	// ------------------------------------------------------
	// Data
	// ------------------------------------------------------
	[SerializeField] private ScreenManager _screenManager;

	[SerializeField] private Screen _mainMenuScreen;
	[SerializeField] private Screen _hudScreen;
	[SerializeField] private Screen _reviveScreen;
	[SerializeField] private Screen _gameOverScreen;
	[SerializeField] private Screen _pauseScreen;

	[SerializeField] private int _revivesMax = 1;
	int _revives = 0;

	[SerializeField] private GameObject _systemPauseOverlay;

	bool _inSession = false;
	bool _sessionPaused = false;


	public static System.Action<float> sigSessionTick;
	public static System.Action sigSessionStart;
	public static System.Action<SessionFinish> sigSessionFinish;
	public static System.Action<bool> sigSessionPauseChanged;
	public static System.Action sigBackToMainMenu;
	public static System.Action sigRevive;
}
