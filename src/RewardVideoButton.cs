/*
 * Keeps a button's interactable state in step with reward-video availability for one tag. Clicking
 * plays the video, and onWatchedVideo is raised only when playback succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class RewardVideoButton : MonoBehaviour
{
	[SerializeField] private string _tag;

	public UnityEngine.Events.UnityEvent onWatchedVideo;

	#region State

	private Button _button;

	#endregion

	private void Awake()
	{
		InitComponents();

		AdManager.sigProviderInitialised += () =>
		{
		};

		AdManager.sigRewardVideoAvailable += OnRewardVideoAvailable;
	}

	private void OnEnable()
	{
		// Re-reads availability each time the button is enabled and requests a load when none is
		// ready.
		EnsureRewardVideoAvailable();
	}

	private void InitComponents()
	{
		if (_button == null)
		{
			_button = GetComponent<Button>();
			if (_button != null)
			{
				_button.onClick.AddListener(OnClick);
			}
		}
	}

	private void EnsureRewardVideoAvailable()
	{
		if (AdManager.Instance == null)
		{
			return;
		}
		bool avail = AdManager.Instance.IsRewardVideoAvailable(_tag);
		OnRewardVideoAvailable(_tag, avail);

		if (!avail)
		{
			AdManager.Instance.FetchRewardVideo(_tag);
		}
	}

	private void OnClick()
	{
		if (AdManager.Instance != null)
		{
			// Availability is checked again afterwards, so the button disables and a new load is
			// requested once the ad is used up.
			AdManager.Instance.ShowRewardVideo(_tag, (res) =>
			{
				if (res)
				{
					this.onWatchedVideo.Invoke();
				}

				EnsureRewardVideoAvailable();
			}
		   );
		}
	}

	private void OnRewardVideoAvailable(string tag, bool available)
	{
		// Ignores events for other tags, and any that arrive before the Button is found.
		if (_tag == tag && _button != null)
		{
			_button.interactable = available;
		}
	}

}
