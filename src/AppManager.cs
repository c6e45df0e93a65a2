/*
 * Turns Unity's Update, FixedUpdate and LateUpdate into static tick events, scaled by a custom
 * time scale and gated by two kinds of pause. A user pause is a single flag. A transient pause is
 * a counter that is pushed and popped, for example when the OS suspends the app. Either pause
 * freezes Time.timeScale and the scaled ticks. Start runs a coroutine that fires the startup
 * events one frame apart, loads extra scenes additively, restores persisted state and only then
 * marks the manager initialised. Listeners attach to static delegates, so they can subscribe
 * before the instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static PrefsManager;

public class AppManager : SingletonBehaviour<AppManager>
{
	// ------------------------------------------------------
	void Update()
	{
		// A transient pause zeroes even the unscaled delta, so unscaled listeners get 0 while the
		// app is suspended; a user pause leaves the unscaled delta running.
		float deltaTime = _transientPaused ? 0f : Time.unscaledDeltaTime;
		float scaledDT = deltaTime * _timeScale;

		// Publishes the smoothed frame rate; for example a smoothDeltaTime of 0.02 gives 50.
		Transient.SetFloat("FPS", 1f / Time.smoothDeltaTime);

		// Time.timeScale is rewritten every frame from these flags and _timeScale, so a value set
		// elsewhere lasts at most one frame; change TimeScale instead.
		Time.timeScale = _paused || _transientPaused ? 0f : _timeScale;

		if (Application.targetFrameRate != _targetFrameRate)
		{
			Application.targetFrameRate = _targetFrameRate;
		}

		// Scaled ticks start only once DoInit has finished and stop under either pause, while the
		// unscaled tick below runs in every frame, before init and while paused.
		if (_initialised && !_paused && !_transientPaused && sigTick != null)
		{
			sigTick(scaledDT);
		}

		if (sigTickUnscaled != null)
		{
			sigTickUnscaled(deltaTime);
		}
	}
	// ------------------------------------------------------
	void FixedUpdate()
	{
		// Unlike Update, the fixed tick is not gated on _initialised, only on the two pause flags.
		float deltaTime = _transientPaused ? 0f : Time.fixedDeltaTime;
		float scaledDT = deltaTime * _timeScale;

		if (!_paused && !_transientPaused && sigFixedTick != null)
		{
			sigFixedTick(scaledDT);
		}
	}
	// ------------------------------------------------------
	void LateUpdate()
	{
		float deltaTime = _transientPaused ? 0f : Time.unscaledDeltaTime;
		float scaledDT = deltaTime * _timeScale;

		if (!_paused && !_transientPaused && sigLateTick != null)
		{
			sigLateTick(scaledDT);
		}
	}
	// ------------------------------------------------------
	public void SetPaused(bool paused)
	{
		// The event fires only on a real change, so calling SetPaused(true) twice notifies
		// listeners once.
		if (_paused != paused)
		{
			_paused = paused;

			if (sigPauseChanged != null)
			{
				sigPauseChanged(_paused);
			}
		}
	}
	// ------------------------------------------------------
	public void PushTransientPause()
	{
		++_transientPauseCount;
		SetTransientPaused(_transientPauseCount > 0);
	}
	// ------------------------------------------------------
	public void PopTransientPause()
	{
		// Clamped at zero so an unmatched pop cannot drive the count negative; from 0, a pop stays
		// at 0 and the next push gives 1, which pauses.
		_transientPauseCount = Mathf.Max(0, _transientPauseCount - 1);
		SetTransientPaused(_transientPauseCount > 0);
	}
	// ------------------------------------------------------
	void SetTransientPaused(bool transientPaused)
	{
		if (_transientPaused != transientPaused)
		{
			_transientPaused = transientPaused;

			if (sigTransientPauseChanged != null)
			{
				sigTransientPauseChanged(_transientPaused);
			}
		}
	}
	// ------------------------------------------------------
	void OnApplicationPause(bool paused)
	{
		// OS suspend and resume map onto one push and one pop, so they stack with any other
		// transient pauses.
		if (paused)
		{
			PushTransientPause();
		}
		else
		{
			PopTransientPause();
		}
	}
	// ------------------------------------------------------
	void OnApplicationQuit()
	{
		// State is saved before quit listeners are told.
		SaveState();

		if (sigAppQuit != null)
		{
			sigAppQuit();
		}
	}
	// ------------------------------------------------------
	public void OpenReviewPage()
	{
        // The iOS player uses the iOS URL and every other platform, the editor included, uses the
        // Google Play one; a null or empty URL opens nothing.
        string reviewURL = Application.platform == RuntimePlatform.IPhonePlayer ? _iOSReviewURL : _googlePlayReviewURL;
        if (!string.IsNullOrEmpty(reviewURL))
        {
            OpenURL(reviewURL);
        }
	}
	// ------------------------------------------------------
	public void OpenURL(string url)
	{
		Application.OpenURL(url);
	}
	// ------------------------------------------------------
	public void SaveState()
	{
		var persistenceManager = PersistenceManager.Instance;
		if (persistenceManager != null)
		{
			persistenceManager.SaveState();
		}
	}
	// ------------------------------------------------------
	public void SetDebugMode(bool debugMode)
	{
		if (_debugMode != debugMode)
		{
			_debugMode = debugMode;
			Transient.SetBool("DEBUG_MODE", _debugMode);

			if (sigDebugModeChanged != null)
			{
				sigDebugModeChanged(_debugMode);
			}
		}
	}
	// ------------------------------------------------------
	// Events
	// ------------------------------------------------------
	public static System.Action	sigAppCoreInit = null;
	/// <summary>
	/// Startup events fire in DoInit in this order, one frame apart: CoreInit, CoreLoad, CoreReady,
	/// MainInit, MainLoad, then MainReady after extra scenes and state restore.
	/// </summary>
	public static System.Action	sigAppCoreLoad = null;
	/// <summary>
	/// Unlike the other startup events this is an OrderedAction, fired through its Invoke method.
	/// </summary>
	public static OrderedAction	sigAppMainLoad = new OrderedAction();
	public static System.Action sigAppCoreReady = null;
	public static System.Action sigAppMainInit = null;
	public static System.Action sigAppMainReady = null;
	public static System.Action	sigAppQuit = null;

	public static System.Action<bool> sigPauseChanged = null;
	public static System.Action<bool> sigTransientPauseChanged = null;

	public static System.Action<float> sigTick = null;
	public static System.Action<float> sigTickUnscaled = null;
	public static System.Action<float> sigFixedTick = null;
	public static System.Action<float> sigLateTick = null;

	public static System.Action	sigShareScreenshot = null;
	public static System.Action<bool> sigDebugModeChanged = null;
	[SerializeField] private bool _paused;

	/// <summary>
	/// Number of outstanding transient pauses; _transientPaused is true while this is above zero.
	/// </summary>
	private int _transientPauseCount;
	private bool _transientPaused;

	[SerializeField] private string _iOSReviewURL;
	[SerializeField] private string _googlePlayReviewURL;

	[SerializeField] private string _shareTextLocalizationId;

	/// <summary>
	/// Becomes true at the end of DoInit, after state restore.
	/// </summary>
	private bool _initialised = false;

	/// <summary>
	/// Multiplies every scaled tick and becomes Time.timeScale when not paused; 0.5 halves game
	/// speed.
	/// </summary>
	private float _timeScale = 1f;

	/// <summary>
	/// Scene names loaded additively during DoInit; any already loaded is skipped.
	/// </summary>
	[SerializeField] private List<string> _additionalScenes = new List<string>();
	[SerializeField] private int _targetFrameRate = 60;
	/// <summary>
	/// Static so IsDebugMode can be read without an instance.
	/// </summary>
	private static bool _debugMode = false;
    // ------------------------------------------------------
    public float TimeScale
    {
        get { return _timeScale; }
        set { _timeScale = value; }
    }
    // ------------------------------------------------------
    public bool Paused
    {
        get { return _paused; }
        set { SetPaused(value); }
    }
    // ------------------------------------------------------
    public bool TransientPaused
    {
        get { return _transientPaused; }
        // This setter sets the flag directly without touching the counter, so the next Push or Pop
        // recomputes the flag from the count and may override it.
        set { SetTransientPaused(value); }
    }
    // ------------------------------------------------------
    public static bool IsDebugMode
	{
		get
		{
			return _debugMode;
		}
	}
	// ------------------------------------------------------
	public static bool IsInitialised
	{
		get
		{
			// Returns false before the singleton instance is assigned, so callers can test
			// readiness without a null check.
			var instance = AppManager._instance;
			return instance != null ? instance._initialised : false;
		}
	}
	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		InitComponents();
	}
	// ------------------------------------------------------

	// ------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		// Run as a coroutine so each startup stage is separated by a frame.
		StartCoroutine(DoInit());
	}
	// ------------------------------------------------------
	IEnumerator DoInit()
	{
		if (sigAppCoreInit != null)
		{
			sigAppCoreInit();
		}

		yield return null;
		if (sigAppCoreLoad != null)
		{
			sigAppCoreLoad();
		}

		yield return null;
		if (sigAppCoreReady != null)
		{
			sigAppCoreReady();
		}

		yield return null;
		if (sigAppMainInit != null)
		{
			sigAppMainInit();
		}

		yield return null;
		if (sigAppMainLoad != null)
		{
			sigAppMainLoad.Invoke();
		}

		yield return null;
		// Each scene is loaded and then given a frame, since LoadScene completes in the following
		// frame.
		for (int i = 0; i < _additionalScenes.Count; i++)
		{
			string sceneName = _additionalScenes[i];
			if (SceneManager.GetSceneByName(sceneName).isLoaded)
			{
				continue;
			}

			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
			yield return null;
		}

		// Restore runs only after every stage and extra scene, and _initialised is set after it,
		// so scaled ticks and IsInitialised begin with restored data.
		var persistenceManager = PersistenceManager.Instance;
		if (persistenceManager != null)
		{
			persistenceManager.RestoreState();
		}

		_initialised = true;

		yield return null;
		// MainReady fires a frame after the manager counts as initialised.
		if (sigAppMainReady != null)
		{
			sigAppMainReady();
		}
	}
	// ------------------------------------------------------
	void InitComponents()
	{
	}
	// ------------------------------------------------------
}
