using Tapdaq;
using UnityEngine;

/// <summary>
/// Remembers the last shown tag per ad type because close events are reported to AdManager with the
/// stored tag, not e.tag.
/// </summary>
public class AdProvider_Tapdaq : IAdProvider
{
	private AdProviderCallbacks _callbacks;

	private string _lastInterstitialTag;
	private string _lastRewardedTag;

	private bool _rewardValidated;

	// Create a new instance of the AdProvider for tapdaq
	public AdProvider_Tapdaq()
	{

	}

	public void OnEnable()
	{
		Debug.Log("OnEnable");
	}

	public void OnDisable()
	{
		Debug.Log("OnDisable");
	}

	// Request Tapdaq initialisation
	public void Init(AdProviderCallbacks callbacks)
	{
		_callbacks = callbacks;

		Tapdaq.AdManager.Init();
		TDCallbacks.TapdaqConfigLoaded += OnTapdaqLoaded;

		// Callback registration is required for Rewarded Video placements
		TDCallbacks.RewardVideoValidated += OnRewardValidated;

		// Callback registration ensures correct resume behaviour when ads are shown
		TDCallbacks.AdClosed += OnAdClosed;
		TDCallbacks.AdAvailable += OnAdAvailable;
	}

	public void ShowDebugInfo()
	{
		Tapdaq.AdManager.LaunchMediationDebugger();
	}


	// Is a reward video available for display
	public bool IsRewardVideoAvailable(string tag)
	{
		bool available = Tapdaq.AdManager.IsRewardedVideoReadyWithTag(tag);
		UnityEngine.Debug.LogFormat("TapDaq.IsRewardVideoAvailable: tag={0} available={1}", tag, available);
		return available;
	}

	// Fetch a new reward video
	public void FetchRewardVideo(string tag)
	{
		Debug.Log("FetchRewardVideo: " + tag);
		Tapdaq.AdManager.LoadRewardedVideoWithTag(tag);
	}

	// Show a reward video if is available
	public bool ShowRewardVideo(string tag)
	{
		Debug.Log("ShowRewardVideo: " + tag);
		if (IsRewardVideoAvailable(tag))
		{
			Tapdaq.AdManager.ShowRewardVideo(tag);
			_lastRewardedTag = tag;
			// Reset on every show so a validation from an earlier video cannot mark this one as
			// rewarded.
			_rewardValidated = false;
			return true;
		}

		return false;
	}

	// Is an interstitial available for display
	public bool IsInterstitialAvailable(string tag)
	{
		Debug.Log("IsInterstitialAvailable: " + tag);
		return Tapdaq.AdManager.IsInterstitialReadyWithTag(tag);
	}

	// Fetch a new interstitial
	public void FetchInterstitial(string tag)
	{
		Debug.Log("FetchInterstitial: " + tag);
		Tapdaq.AdManager.LoadInterstitialWithTag(tag);
	}

	// Show an interstitial if is available
	public bool ShowInterstitial(string tag)
	{
		Debug.Log("ShowInterstitial: " + tag);
		if (IsInterstitialAvailable(tag))
		{
			Tapdaq.AdManager.ShowInterstitial(tag);
			_lastInterstitialTag = tag;
			return true;
		}

		return false;
	}

	// Start working with banner ads
	public void ShowBannerAds()
	{
		Debug.Log("ShowBannerAds");
		Tapdaq.AdManager.RequestBanner(TDMBannerSize.STANDARD);
		Tapdaq.AdManager.ShowBanner(TDBannerPosition.Bottom);
	}

	// Stop banner ads
	public void HideBannerAds()
	{
		Debug.Log("HideBannerAds");
		Tapdaq.AdManager.HideBanner();
	}

	#region Privates

	void OnTapdaqLoaded()
	{
		// _callbacks is assigned in Init before this handler is subscribed.
		_callbacks.onProviderInitialised();
	}
	void OnAdClosed(TDAdEvent e)
	{
		Debug.Log("OnAdClosed" + e.adType + e.tag);
		// Ad types are matched by these exact strings. Any other type is ignored here and in
		// OnAdAvailable.
		if (e.adType == "INTERSTITIAL")
		{
			_callbacks.onInterstitialFinished(_lastInterstitialTag);
		}
		else if (e.adType == "REWARD_AD")
		{
			// Success is true only if RewardVideoValidated fired between show and close. A video
			// closed without validation reports false.
			_callbacks.onRewardVideoFinished(_lastRewardedTag, _rewardValidated);
		}
	}

	void OnRewardValidated(TDVideoReward reward)
	{
		Debug.Log("OnRewardValidated" + reward.RewardAmount + reward.RewardName);
		_rewardValidated = true;
	}

	void OnAdAvailable(TDAdEvent e)
	{
		UnityEngine.Debug.LogFormat("Tapdaq.OnAdAvailable type={0} tag={1}", e.adType, e.tag);
		if (e.adType == "INTERSTITIAL")
		{
			_callbacks.onInterstitialUpdate(e.tag);
		}
		else if (e.adType == "REWARD_AD")
		{
			_callbacks.onRewardVideoUpdate(e.tag);
		}
	}
	#endregion

}
