/*
 * Syncs the save file with a cloud key-value store and decides when cloud data should replace
 * local data. Local saves are pushed to the provider whenever the persisted state writes its file.
 * A cloud change to the save key is parsed into its own state, and a coroutine waits until local
 * state is restored or this is the first run, cloud data exists and the app is ready before
 * comparing saved times. If local data is newer the player is asked; otherwise the cloud copy is
 * restored.
 */
using UnityEngine;
using System.Collections;
using System;


public class CloudManager : SingletonBehaviour<CloudManager>
{

    private ICloudProvider _provider;

    private PersistedState _cloudState;
    private PersistedState _localState;

    [SerializeField]
    private PrefBool _cloudSaveEnabledPref = "CLOUD_SAVE_ENABLED";

    /// <summary>
    /// Set by the app's main-ready signal; WaitForAppReady waits for it.
    /// </summary>
    private bool _mainAppReady;
    /// <summary>
    /// Set when the persistence manager reports a first run, letting the wait go ahead without a
    /// restored local state.
    /// </summary>
    private bool _firstTime;
    protected override void Awake()
    {
        base.Awake();
        _mainAppReady = false;
        _firstTime = false;

        // Cloud saving is on unless the player has turned it off.
        _cloudSaveEnabledPref.SetDefaultValue(true);
        _cloudSaveEnabledPref.AddChangedCallback(OnEnabledPrefChanged, true);

        CloudProviderCallbacks callbacks = new CloudProviderCallbacks();
        callbacks.onValueChanged += OnCloudValueChanged;

        // Every write of the save file is pushed to the cloud under the "SaveFile" key.
        PersistedState.sigOnWriteToFile += OnWriteToFile;

        PersistenceManager.sigRestoreState.Add(OnRestoreState, 100);
        PersistenceManager.sigFirstTime.Add(OnFirstTime, 10);

        AppManager.sigAppMainReady += OnAppMainReady;
        _provider = new CloudProvider_KeyValueStore();
        if (_provider != null)
        {
            _provider.Init(callbacks);
        }
    }


    // The manager's enabled flag, which the pref sets, reaches the provider.
    private void OnEnable()
    {
        if (_provider != null)
        {
            _provider.OnEnable();
        }
    }

    private void OnDisable()
    {
        if (_provider != null)
        {
            _provider.OnDisable();
        }
    }

    private void OnAppMainReady()
    {
        _mainAppReady = true;
        Debug.Log("Cloud: Main app ready");
    }
    /// <summary>
    /// Keeps the restored local state so CheckForConflicts can read its saved time.
    /// </summary>
    private void OnRestoreState(PersistedState state)
    {
        _localState = state;
        Debug.Log("Cloud: local state restored");
    }

    private void OnFirstTime()
    {
        _firstTime = true;
    }
    private void OnWriteToFile(string data)
    {
        SetCloudValue("SaveFile", data);
    }

    private void SetCloudValue(string key, string value)
    {

        if (_provider != null)
        {
            _provider.SetValue(key, value);
        }

    }

    private void OnEnabledPrefChanged(string id)
    {
        SetEnabled(_cloudSaveEnabledPref.Value);
    }
    /// <summary>
    /// The inequality check ends the loop if writing the pref calls OnEnabledPrefChanged again,
    /// since enabled then already matches.
    /// </summary>
    public void SetEnabled(bool enable)
    {
        if (this.enabled != enable)
        {
            this.enabled = enable;
            _cloudSaveEnabledPref.Value = enable;
        }
    }

    /// <summary>
    /// Only the "SaveFile" key is used; any other key that appears is removed from the provider.
    /// </summary>
    private void OnCloudValueChanged(string key, string payload)
    {
        if (key == "SaveFile")
        {
            ApplyData(key, payload);
        }
        else
        {
            if (_provider != null)
            {
                _provider.Remove(key);
            }
        }

    }

    /// <summary>
    /// Replaces any earlier cloud state, so only the latest cloud data is applied.
    /// </summary>
    private void ApplyData(string key, string data)
    {
        _cloudState = new PersistedState();
        _cloudState.ReadFromString(data);

        // Stopping first keeps a single wait running when cloud data arrives more than once.
        StopCoroutine("WaitForAppReady");

        StartCoroutine("WaitForAppReady");
    }

    /// <summary>
    /// Returns without change when either side lacks a "LAST_TIME" string; when there is no local
    /// state at all, the cloud copy is applied.
    /// </summary>
    private void CheckForConflicts()
    {
        string savedTime = _cloudState.GetString("LAST_TIME", null);
        if (string.IsNullOrEmpty(savedTime))
        {
            return;
        }

        // The saved string is a long that DateTime.FromBinary turns back into a time.
        long times = long.Parse(savedTime);
        DateTime CloudSaveTime = DateTime.FromBinary(times);
        if (_localState != null)
        {
            string localTime = _localState.GetString("LAST_TIME", null);
            if (string.IsNullOrEmpty(localTime))
            {
                return;
            }
            long times1 = long.Parse(localTime);

            DateTime LocalTime = DateTime.FromBinary(times1);

            // Only a strictly newer local save asks first; an equal or older one is overwritten
            // straight away.
            if (DateTime.Compare(LocalTime, CloudSaveTime) > 0)
            {
                AskToOverwriteWithCloud();
            }
            else
            {
                OverwriteWithCloud();
            }
        }
        else
        {
            OverwriteWithCloud();
        }

    }
    private void AskToOverwriteWithCloud()
    {
        const string localizationMessageTitle = "CLOUD_OVERWRITE_TITLE";

        const string localizationMessageBody = "CLOUD_OVERWRITE_MESSAGE";

        string title = LocalizationManager.Localize(localizationMessageTitle);
        string body = LocalizationManager.Localize(localizationMessageBody);

        // Only the choice with index 0 restores from the cloud; any other choice keeps the local
        // data.
        SingletonBehaviour<MessageBoxManager>.Instance.ShowMessageBox(title, body, MessageBoxManager.YesNoActions, (x) =>
            {
                if (x == 0)
                {
                    OverwriteWithCloud();
                }
            }, null);
    }

    private void OverwriteWithCloud()
    {
        SingletonBehaviour<PersistenceManager>.Instance.RestoreFromCloud(_cloudState);
    }


    private IEnumerator WaitForAppReady()
    {
        // The three waits run in order, and conflicts are checked only after all have passed.
        yield return new WaitUntil(() => _localState != null || _firstTime);
        Debug.Log("Cloud: localstate is something or it is the first time");
        yield return new WaitUntil(() => _cloudState != null);
        Debug.Log("Cloud: cloudstate is something");
        yield return new WaitUntil(() => _mainAppReady == true);

        Debug.Log("Cloud: main app is ready");
        Debug.Log("Cloud: Applying changes");
        CheckForConflicts();
    }
}
