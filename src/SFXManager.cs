/*
 * Drives sound-effect playback through one AudioMixer and a pool of reusable SFXInstance objects.
 * Awake wires up the preference, pause and session events. Each of these, along with a per-frame
 * pitch glide toward the app's time scale, ends in RefreshMixerAttributes, which writes volume,
 * pitch and game ducking into the mixer's parameters. The static Play, Spawn and Despawn wrappers
 * forward to the singleton and return null when it does not exist. An instance spawned with auto
 * cleanup unsubscribes itself and goes back to the pool when it signals finished.
 */
using UnityEngine;
using UnityEngine.Audio; 

/// <summary>
/// Category of a preset. PlaySFXInternal picks a prefab only for Game2D and UI, while Play3DSFX
/// uses the 3D prefab whatever the category is.
/// </summary>
public enum SFX
{
	Game2D,
	UI,
	Light,
	Game3D,
}

public class SFXManager : SingletonBehaviour<SFXManager>
{
	//===================
	// system
	//===================
	[SerializeField] private AudioMixer _sfxMixer;

	//SFX Instances
	[SerializeField] private SFXInstance _uiInstancePrefab;
	[SerializeField] private SFXInstance _2DGameInstancePrefab;
	[SerializeField] private SFXInstance _3DGameInstancePrefab;

	/// <summary>
	/// When true, GameVolume uses _gameVolumeMin instead of _gameVolumeMax. Session start clears it
	/// and session finish sets it.
	/// </summary>
	[SerializeField] private bool _gameSoundsDucked;

	/// <summary>
	/// Awake adds a clear function to this pool that deactivates an instance's GameObject.
	/// </summary>
	MultiPrefabPool<SFXInstance> _sfxInstancePool = new MultiPrefabPool<SFXInstance>();

	/// <summary>
	/// Rate factor for the Lerp in Update. At 10 with a 0.016 s frame, the pitch covers 16% of the
	/// remaining distance each frame.
	/// </summary>
	[SerializeField] float _sfxPitchChangeSpeed = 10f;

	public System.Action<float> sigGlobalPitchChanged;
	public System.Action<bool> sigSFXEnabledChanged;
	public System.Action<float> sigSFXVolumeChanged;

	/// <summary>
	/// Pitch currently written to the mixer, glided toward AppManager's time scale each frame.
	/// </summary>
	private float _sfxPitch = 1;
	private float _sfxVolume = 1;

	//===================
	// properties
	//===================
	[SerializeField] float _gameVolumeMin = 0.8f;
	[SerializeField] float _gameVolumeMax = 0.95f;

	[SerializeField] private bool _sfxEnabled = true;
	/// <summary>
	/// Persisted copy of _sfxEnabled. SetSFXEnabled writes it, and its change callback feeds stored
	/// changes back through OnPrefsChanged.
	/// </summary>
	[SerializeField] private PrefBool _sfxEnabledPref = "SFX_ENABLED";

	//===================
	//Accessors
	public bool SFXEnabled { get { return (_sfxEnabled); } set { SetSFXEnabled(value); } }

	protected override void Awake()
	{
		base.Awake();

		_sfxInstancePool.ClearFunc += (x) => { x.gameObject.SetActive(false); };

		//enable
		_sfxEnabledPref.SetDefaultValue(true);
		_sfxEnabledPref.AddChangedCallback(OnPrefsChanged, true);

		// Both kinds of pause refresh the mixer, because either one mutes SFXVolume.
		AppManager.sigPauseChanged += OnPauseChanged;
		AppManager.sigTransientPauseChanged += OnPauseChanged;

		// Game sounds play at full game volume during a session and are ducked once it finishes.
		GameManager.sigSessionStart += delegate
		{
			SetGameSoundsDucked(false);
		};
		GameManager.sigSessionFinish += delegate (GameManager.SessionFinish obj)
		{
			SetGameSoundsDucked(true);
		};
	}

	private void Start()
	{
		RefreshMixerAttributes();
	}

	private void OnPauseChanged(bool paused)
	{
		RefreshMixerAttributes();
	}

	void Update()
	{
		// The pitch target comes from AppManager, so nothing glides until it exists.
		if (AppManager.Instance == null)
		{
			return;
		}
		// Example: pitch 1, time scale 0.5 and a factor of 0.16 give 1 + (0.5 - 1) * 0.16 = 0.92.
		// Mathf.Lerp clamps its factor to 1, so a long frame snaps straight to the target.
		float globalPitch = Mathf.Lerp(_sfxPitch, AppManager.Instance.TimeScale, Time.deltaTime * _sfxPitchChangeSpeed);
		// The mixer is only written on frames where the glided pitch actually moved.
		if (_sfxPitch != globalPitch)
		{
			_sfxPitch = globalPitch;
			RefreshMixerAttributes();
		}
	}

	void RefreshMixerAttributes()
	{
		// Without a mixer the settings are still stored, but nothing is applied.
		if (_sfxMixer == null)
		{
			return;
		}
		float sfxVol = _sfxEnabled ? _sfxVolume : 0;
		// Pausing mutes effects through the mixer volume rather than stopping the sources.
		if (AppManager.Instance.Paused || AppManager.Instance.TransientPaused)
		{
			sfxVol = 0;
		}

		// Linear volume 0..1 maps to -80..0 dB, so 0.5 gives -40 dB. The call is unclamped, so a
		// volume above 1 would give a positive gain.
		float dB = Mathf.LerpUnclamped(-80f, 0, sfxVol);
		_sfxMixer.SetFloat("SFXVolume", dB);
		_sfxMixer.SetFloat("MasterPitch", _sfxPitch);

		dB = Mathf.LerpUnclamped(-80f, 0, _gameSoundsDucked ? _gameVolumeMin : _gameVolumeMax);
		_sfxMixer.SetFloat("GameVolume", dB);
	}

	void OnPrefsChanged(string key)
	{
		// Only reacts to the key of the SFX-enabled preference.
		if (key == _sfxEnabledPref.Id)
		{
			SetSFXEnabled(_sfxEnabledPref.Value);
		}
	}

	public void SetGameSoundsDucked(bool enable)
	{
		if (_gameSoundsDucked != enable)
		{
			_gameSoundsDucked = enable;
			RefreshMixerAttributes();
		}
	}

	void SetSFXEnabled(bool sfxEnabled)
	{
		// _sfxEnabled is assigned before the preference is written. If writing the preference
		// calls back into OnPrefsChanged, the repeated call stops at this check.
		if (_sfxEnabled != sfxEnabled)
		{
			_sfxEnabled = sfxEnabled;
			_sfxEnabledPref.Value = sfxEnabled;
			RefreshMixerAttributes();
			sigSFXEnabledChanged?.Invoke(sfxEnabled);
		}
	}

	/// <summary>
	/// Stores a 0..1 volume that RefreshMixerAttributes converts to dB.
	/// </summary>
	void SetSFXVolume(float sfxVolume)
	{
		if (_sfxVolume != sfxVolume)
		{
			_sfxVolume = sfxVolume;
			RefreshMixerAttributes();
			sigSFXVolumeChanged?.Invoke(sfxVolume);
		}
	}

	public SFXInstance PlaySFXInternal(SFXPreset preset)
	{
		if (preset == null)
		{
			return null;
		}
		SFXInstance instancePrefab = null;
		// Only Game2D and UI select a prefab here, and any other category leaves it null.
		if (preset.type == SFX.Game2D) instancePrefab = _2DGameInstancePrefab;
		else if (preset.type == SFX.UI) instancePrefab = _uiInstancePrefab;

		//turn on and play
		SFXInstance sfx = SpawnSFXInstance(instancePrefab, preset, Vector3.zero, transform, true);
		sfx.Play();

		return (sfx);
	}

	/// <summary>
	/// Returns null when no manager exists or the preset is null.
	/// </summary>
	public static SFXInstance PlaySFX(SFXPreset preset)
	{
		SFXInstance sfx = null;
		if (_instance != null)
		{
			sfx = _instance.PlaySFXInternal(preset);
		}
		return (sfx);
	}

	/// <summary>
	/// Places the instance at a world position under parent, so a moving parent carries the sound
	/// with it.
	/// </summary>
	SFXInstance Play3DSFXInternal(SFXPreset preset, Vector3 position, Transform parent)
	{
		SFXInstance sfx = null;
		if (preset != null)
		{
			//turn on and play
			sfx = SpawnSFXInstanceInternal(_3DGameInstancePrefab, preset, position, parent, true);
			sfx.Play();
		}
		return (sfx);
	}

	public static SFXInstance Play3DSFX(SFXPreset preset, Vector3 position, Transform parent)
	{
		SFXInstance sfx = null;
		if (_instance != null)
		{
			sfx = _instance.Play3DSFXInternal(preset, position, parent);
		}
		return (sfx);
	}

	SFXInstance SpawnSFXInstanceInternal(SFXInstance prefab, SFXPreset preset, Vector3 position, Transform parent, bool autoCleanup)
	{
		// The pool hands out an instance made from this prefab, reusing a returned one where it
		// can.
		SFXInstance instance = _sfxInstancePool.Take(prefab);

		instance.gameObject.SetActive(true);
		instance.transform.position = position;
		instance.transform.rotation = Quaternion.identity;
		// Passing true keeps the world position, so the position assigned above survives the
		// reparenting.
		instance.transform.SetParent(parent, true);
		instance.SetPreset(preset);

		if (autoCleanup)
		{
			// The handler unsubscribes itself before despawning, so a reused instance does not
			// carry an old subscription into its next spawn.
			instance.sigFinished += OnFinishedAutoCleanupInstance;
		}

		return instance;
	}

	void OnFinishedAutoCleanupInstance(SFXInstance instance)
	{
		instance.sigFinished -= OnFinishedAutoCleanupInstance;
		DespawnSFXInstanceInternal(instance);
	}

	/// <summary>
	/// With autoCleanup false, the caller owns the instance and must return it through
	/// DespawnSFXInstance.
	/// </summary>
	public static SFXInstance SpawnSFXInstance(SFXInstance prefab, SFXPreset preset, Vector3 position, Transform parent, bool autoCleanup = true)
	{
		SFXInstance instance = null;
		if (_instance != null)
		{
			instance = _instance.SpawnSFXInstanceInternal(prefab, preset, position, parent, autoCleanup);
		}
		return instance;
	}

	void DespawnSFXInstanceInternal(SFXInstance sfxInstance)
	{
		// The instance is stopped before it goes back to the pool, so a pooled instance is silent.
		sfxInstance.Stop();
		_sfxInstancePool.Return(sfxInstance);
	}

	public static void DespawnSFXInstance(SFXInstance sfxInstance)
	{
		if (_instance != null)
		{
			_instance.DespawnSFXInstanceInternal(sfxInstance);
		}
	}
}
