/*
 * Displays one Mission as a list row and lets the player claim its reward. The mission comes
 * either from SetMission or, when _transientId is set, from the Transient store, and the item
 * binds again whenever that entry changes. While enabled, it subscribes to the mission's value and
 * state signals so the row stays current; disabling or binding a new mission moves those
 * subscriptions. ClaimReward marks the mission claimed, starts the reward flock and raises
 * sigMissionRewardClaimed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MissionListItem : MonoBehaviour, IListItem
{
    private Mission _mission;

    /// <summary>
    /// When non-empty, the row shows whatever Mission is stored as an object under this id instead
    /// of waiting for SetMission.
    /// </summary>
    [SerializeField]
    private string _transientId;

    [SerializeField]
    private MarkupText _nameLabel;

    [SerializeField]
    private MarkupText _descLabel;

    [SerializeField]
    private MarkupText _progressLabel;

    [SerializeField]
    private MarkupText _progressPercentLabel;

    [SerializeField]
    private Slider _progressSlider;

    [SerializeField]
    private MarkupText _stateLabel;

    [SerializeField]
    private MarkupText _claimLabel;

    [SerializeField]
    private MarkupText _prizeLabel;

    [SerializeField]
    private GameObject _claimObject;

    [SerializeField]
    private Button _claimButton;

    [SerializeField]
    private GameObject _prizeObject;

    [SerializeField]
    private GameObject _completedObject;

    [SerializeField]
    private Image _icon;

    /// <summary>
    /// Raised only when SetRewardClaimed returns true, carrying the reward value read before the
    /// claim.
    /// </summary>
    public Action<Mission, float> sigMissionRewardClaimed;


    #region IListItem
    public Mission Mission
    {
        get { return _mission; }
    }
    #endregion


    public Button ClaimButton
    {
        get { return _claimButton; }
    }

    #region MonoBehaviour
    /// <summary>
    /// The transient lookup runs first, so the currently stored mission is bound before callbacks
    /// are connected and the row is drawn.
    /// </summary>
    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(_transientId))
        {
            Transient.AddChangedCallback(_transientId, OnTransientChanged);
            OnTransientChanged(_transientId);
        }

        ConnectCallbacks();
        Refresh();
    }

    /// <summary>
    /// The mission stays bound while disabled; only its signals are dropped, and OnEnable
    /// reconnects them.
    /// </summary>
    private void OnDisable()
    {
        DisconnectCallbacks();

        if (!string.IsNullOrEmpty(_transientId))
        {
            Transient.RemoveChangedCallback(_transientId, OnTransientChanged);
        }
    }

    /// <summary>
    /// Entries of any other Transient type leave the current mission in place.
    /// </summary>
    private void OnTransientChanged(string id)
    {
        if (Transient.GetType(_transientId) == TransientType.Object)
        {
            Mission mission = Transient.GetObject<Mission>(_transientId, null);
            SetMission(mission);
        }
    }

    private void ConnectCallbacks()
    {
        if (_mission == null)
        {
            return;
        }

        // Removing before adding keeps exactly one subscription, even when SetMission already
        // connected them during OnEnable.
        _mission.sigCurrentValueChanged -= OnMissionCurrentValueChanged;
        _mission.sigCurrentValueChanged += OnMissionCurrentValueChanged;
        _mission.sigStateChanged -= OnMissionStateChanged;
        _mission.sigStateChanged += OnMissionStateChanged;
    }

    private void DisconnectCallbacks()
    {
        if (_mission == null)
        {
            return;
        }

        _mission.sigCurrentValueChanged -= OnMissionCurrentValueChanged;
        _mission.sigStateChanged -= OnMissionStateChanged;
    }
    #endregion


    #region ISetItem
    /// <summary>
    /// Callbacks are swapped only while the item is enabled; OnEnable connects them later
    /// otherwise. Connecting removes them first, so they are never subscribed twice.
    /// </summary>
    public void SetMission(Mission mission)
    {
        if(_mission != mission)
        {
            if (isActiveAndEnabled)
            {
                DisconnectCallbacks();
            }

            _mission = mission;

            if (isActiveAndEnabled)
            {
                ConnectCallbacks();
            }

            Refresh();
        }
    }

    /// <summary>
    /// Unbinds the mission; because Refresh returns early on null, the widgets keep their last
    /// shown content.
    /// </summary>
    public void Clear()
    {
        SetMission(null);
    }


    #endregion


    #region Event Handlers
    /// <summary>
    /// A value change only touches the progress widgets, while a state change redraws the whole
    /// row.
    /// </summary>
    private void OnMissionCurrentValueChanged(Mission mission, double value)
    {
        RefreshProgress();
    }

    private void OnMissionStateChanged(Mission mission, MissionState state)
    {
        Refresh();
    }

    #endregion


    #region Public
    public void Refresh()
    {
        if (_mission == null)
        {
            return;
        }

        if (_nameLabel != null)
        {
            _nameLabel.SetLocalizedId(_mission.Id);
        }

        if (_descLabel != null)
        {
            string defaultDesc = _mission.GetDescDisplayString();

            _descLabel.SetText(defaultDesc);
        }

        // Formatted once for the mission's reward stat and shared by the claim and prize labels.
        string rewardDisplayValue = StatsManager.FormatStatValue(_mission.RewardStatId, _mission.RewardValue);

        if (_claimLabel != null)
        {
            _claimLabel.SetText(LocalizationManager.LocalizeFormat("MENU_MISSION_COLLECT_WITH_REWARD", rewardDisplayValue));
        }

        if (_prizeLabel != null)
        {
            _prizeLabel.SetText(LocalizationManager.LocalizeFormat("MENU_MISSION_PRIZE_WITH_REWARD", rewardDisplayValue));
        }

        //? State: In progress/Completed
        if (_stateLabel != null)
        {
            bool visible = (_mission.State == MissionState.Completed);
            if (visible)
            {
                string localizedId = null;
                if (_mission.State == MissionState.InProgress)
                {
                    localizedId = "MENU_IN_PROGRESS";
                }
                else if (_mission.State == MissionState.Completed)
                {
                    localizedId = "MENU_COMPLETE";
                }

                _stateLabel.SetLocalizedId(localizedId);
            }

            _stateLabel.gameObject.SetActive(visible);
        }

        //? Collect object (label, button) visibility
        if(_claimObject != null)
        {
            // The claim label and button stay visible in every state except Completed, but the
            // button can only be pressed in ReadyToClaim. The prize shows only while InProgress,
            // and the claimed icon only when Completed.
            bool visible = _mission.State != MissionState.Completed;
            _claimObject.SetActive(visible);
        }

        //? collect button
        if (_claimButton != null)
        {
            _claimButton.interactable = (_mission.State == MissionState.ReadyToClaim);
        }

        if (_prizeObject != null)
        {
            bool visible = _mission.State == MissionState.InProgress;
            _prizeObject.SetActive(visible);
        }

        //? Claimed icon
        if(_completedObject != null)
        {
            bool visible = _mission.State == MissionState.Completed;

            _completedObject.SetActive(visible);
        }

        //? Mission icon
        if (_icon != null)
        {
            _icon.sprite = _mission.Icon;
        }
        RefreshProgress();
    }
    #endregion


    #region Private
    /// <summary>
    /// The current value is clamped to the target, so overshoot shows as full: current 150 with
    /// target 100 gives "100 / 100", a slider value of 1 and a percent fraction of 1.
    /// </summary>
    private void RefreshProgress()
    {
        //? progress  
        double currentValue = _mission.CurrentValue;
        double targetValue = _mission.TargetValue;
        if (currentValue > targetValue)
        {
            currentValue = targetValue;
        }

        if (_progressLabel != null)
        {
            // N0 rounds to a whole number with group separators from the current culture; for
            // example, 1234.6 becomes "1,235" under English formatting.
            string value = string.Format("{0} / {1}", currentValue.ToString("N0"), targetValue.ToString("N0"));
            _progressLabel.SetText(value);
        }

        if (_progressSlider != null)
        {
            _progressSlider.normalizedValue = (float)(currentValue/targetValue);
        }


        if (_progressPercentLabel != null)
        {
            string value = StatsManager.FormatUnitValue("UNIT_PERCENT", (float)(currentValue / targetValue));
            _progressPercentLabel.SetText(value);
        }

    }
    #endregion

    //? Clicks
    public void ClaimReward()
    {
        // Nothing is flown or raised unless a mission is bound and SetRewardClaimed returns true.
        if (_mission != null)
        {
            //? Reward
            double rewardValue = _mission.RewardValue;
            if(_mission.SetRewardClaimed())
            {
                // The reward flock starts from the claim label's rect when there is one, otherwise
                // from this item's own rect.
                RectTransform rt = null;
                if (_claimLabel != null)
                {
                    rt = _claimLabel.GetComponent<RectTransform>();
                }
                else
                {
                    rt = GetComponent<RectTransform>();
                }

                Flocker.Instance.StartFlockFromUI(rt, _mission.RewardStatId, rewardValue);

                if(sigMissionRewardClaimed != null)
                {
                    sigMissionRewardClaimed(_mission, (float)rewardValue);
                }
            }
        }

    }

    /// <summary>
    /// Does nothing when no MissionScreen instance exists.
    /// </summary>
    public void ShowMissionScreen()
    {
        MissionScreen screen = MissionScreen.Instance;
        if(screen != null)
        {
            screen.ShowWithMission(_mission);
        }
    }
}
