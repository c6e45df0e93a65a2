/*
 * Connects game code to an ad provider for banners, interstitials and reward videos, each
 * addressed by a string tag. Awake defers setup to two app signals: core init creates the provider
 * and wires its callbacks to the private On* handlers, and main init looks up the remove-ads
 * purchase. When the provider reports ready, every configured tag is fetched. Update callbacks
 * refresh cached availability and broadcast changes through the static sig* events. Each show
 * pushes a transient pause; the matching finish handler pops it, refetches the tag and runs the
 * pending callback. In the editor, availability is faked as true and shows finish at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AdManager : SingletonBehaviour<AdManager>
{
	/// <summary>
	/// Declared in rising severity, so DebugLog can compare levels numerically: Verbose &lt;
	/// Warning &lt; Error.
	/// </summary>
	public enum DebugLevel
	{
		Verbose,
		Warning,
		Error
	}

	#region State

	/// <summary>
	/// Holds the last availability broadcast per tag and only suppresses repeat events; the
	/// Is*Available methods ask the provider directly. It is created in InitCore, so the Set*
	/// methods need that to have run first.
	/// </summary>
	private Dictionary<string, bool> _rewardVideoAvailable;
	private Dictionary<string, bool> _interstitialAvailable;

	#endregion

	#region Events

	public static Action sigProviderInitialised;
	public static Action<string, bool> sigRewardVideoAvailable;
	public static Action<string, bool> sigRewardVideoFinished;
	public static Action<string, bool> sigInterstitialAvailable;
	public static Action<string> sigInterstitialFinished;

	#endregion

	private IAdProvider _provider;

	/// <summary>
	/// Callbacks combine with += across show requests. The next finish of that ad type invokes them
	/// all and then clears them, whatever its tag.
	/// </summary>
	private Action<bool> _showRewardVideoCallback;
	private Action _showInterstitialCallback;

	private InAppProduct _removeAdsProduct;

	#region Inspector

	[SerializeField] private List<string> _interstitialTags = new List<string>();

	[SerializeField] private List<string> _rewardVideoTags = new List<string>();

	[SerializeField] private DebugLevel _debugLevel = DebugLevel.Error;

	[SerializeField] private string _removeAdsIAP = "IAP_REMOVE_ADS";

	#endregion

	/// <summary>
	/// Logs only when the message level is at or above the inspector threshold. Example: a Warning
	/// threshold logs Warning and Error but drops Verbose, and the default Error logs only errors.
	/// msg uses {0}-style placeholders.
	/// </summary>
	public void DebugLog(DebugLevel lvl, string msg, params object[] args)
	{
		if (_debugLevel <= lvl)
		{
			switch (lvl)
			{
				case DebugLevel.Error:
					{
						Debug.LogErrorFormat(msg, args);
						break;
					}
				case DebugLevel.Warning:
					{
						Debug.LogWarningFormat(msg, args);
						break;
					}
				case DebugLevel.Verbose:
					{
						Debug.LogFormat(msg, args);
						break;
					}
			}
		}
	}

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

	protected override void Awake()
	{
		base.Awake();

		AppManager.sigAppCoreInit += InitCore;
		AppManager.sigAppMainInit += InitMain;
	}

	/// <summary>
	/// The handlers are attached to the callbacks object before Init receives it, so a ready report
	/// raised during Init still reaches OnProviderInitialised.
	/// </summary>
	private void InitCore()
	{
		_rewardVideoAvailable = new Dictionary<string, bool>();
		_interstitialAvailable = new Dictionary<string, bool>();

		_provider = new AdProvider_Tapdaq();
		var callbacks = new AdProviderCallbacks();
		callbacks.onProviderInitialised += OnProviderInitialised;
		callbacks.onInterstitialUpdate += OnInterstitialUpdate;
		callbacks.onInterstitialFinished += OnInterstitialFinished;
		callbacks.onRewardVideoUpdate += OnRewardVideoUpdate;
		callbacks.onRewardVideoFinished += OnRewardVideoFinished;

		if (_provider != null)
		{
			_provider.Init(callbacks);
		}

		// Banners are hidden for the length of a game session and requested again when it
		// finishes.
		GameManager.sigSessionStart += () =>
		{
			if (_provider != null)
			{
				_provider.HideBannerAds();
			}
		};

		GameManager.sigSessionFinish += (res) =>
		{
			if (_provider != null)
			{
				_provider.ShowBannerAds();
			}
		};
	}

	/// <summary>
	/// An empty _removeAdsIAP skips the lookup. The product then stays null and ShouldShowAds stays
	/// true.
	/// </summary>
	private void InitMain()
	{
		if (!string.IsNullOrEmpty(_removeAdsIAP))
		{
			_removeAdsProduct = InAppPurchaseManager.Instance.FindProduct(_removeAdsIAP);
			if (_removeAdsProduct == null)
			{
				Debug.LogErrorFormat("AdManager.Start - Unable to find IAP item {0}", _removeAdsIAP);
			}
		}
	}

	/// <summary>
	/// Broadcasts readiness and shows the banner. It then requests one load per inspector-listed
	/// tag, so availability events start without the UI asking first.
	/// </summary>
	private void OnProviderInitialised()
	{
		DebugLog(DebugLevel.Verbose, "AdManager.OnProviderInitialised");

		if (sigProviderInitialised != null)
		{
			sigProviderInitialised();
		}

		if (_provider != null)
		{
			// For now we only want to show banner when in the main menu
			// This means an ad won't show on game session start
			_provider.ShowBannerAds();
		}

		// Force fill initial data
		for (int i = 0; i < _interstitialTags.Count; i++)
		{
			FetchInterstitial(_interstitialTags[i]);
		}

		for (int i = 0; i < _rewardVideoTags.Count; i++)
		{
			FetchRewardVideo(_rewardVideoTags[i]);
		}
	}

	public void ShowDebugInfo()
	{
		DebugLog(DebugLevel.Verbose, "AdManager.ShowDebugInfo");
		if (_provider != null)
		{
			_provider.ShowDebugInfo();
		}
	}

	/// <summary>
	/// True unless a remove-ads product was found and is marked purchased. Only interstitials
	/// consult this.
	/// </summary>
	public bool ShouldShowAds()
	{
		bool showAds = true;
		if (_removeAdsProduct != null)
		{
			showAds = !_removeAdsProduct.Purchased;
		}
		return showAds;
	}

	#region Reward Videos

	public bool IsRewardVideoAvailable(string tag)
	{
		bool available = false;
		if (Application.isEditor)
		{
			available = true;
		}
		else if (_provider != null)
		{
			available = _provider.IsRewardVideoAvailable(tag);
		}
		return available;
	}

	/// <summary>
	/// Fires the event on the first report for a tag or when the value flips. Example: reports of
	/// true, true, false give two events, true then false.
	/// </summary>
	private void SetRewardVideoAvailable(string tag, bool available)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.SetRewardVideoAvailable({0})", available);
		if (!_rewardVideoAvailable.ContainsKey(tag) || _rewardVideoAvailable[tag] != available)
		{
			_rewardVideoAvailable[tag] = available;

			if (sigRewardVideoAvailable != null)
			{
				sigRewardVideoAvailable(tag, available);
			}
		}
	}

	/// <summary>
	/// In the editor, the tag is marked available at once instead of loaded. Nothing happens before
	/// InitCore creates the provider.
	/// </summary>
	public void FetchRewardVideo(string tag)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.FetchRewardVideo tag={0}", tag);

		if (_provider != null)
		{
			if (Application.isEditor)
			{
				SetRewardVideoAvailable(tag, true);
			}
			else
			{
				_provider.FetchRewardVideo(tag);
			}
		}
	}

	/// <summary>
	/// With no provider, this returns without ever calling back. Otherwise the pause pushed here is
	/// popped in OnRewardVideoFinished, which runs immediately in the editor (success), on a
	/// refused show (failure), or when the provider reports the ad closed.
	/// </summary>
	public void ShowRewardVideo(string tag, Action<bool> callback)
	{
		if (_provider == null)
		{
			return;
		}
		DebugLog(DebugLevel.Verbose, "AdManager.ShowRewardVideo tag={0}", tag);
		_showRewardVideoCallback += callback;
		AppManager.Instance.PushTransientPause();
		if (Application.isEditor)
		{
			OnRewardVideoFinished(tag, true);
		}
		else
		{
			bool result = _provider.ShowRewardVideo(tag);
			if (!result)
			{
				OnRewardVideoFinished(tag, false);
			}
		}
	}

	private void OnRewardVideoUpdate(string tag)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.OnRewardVideoUpdate tag={0}", tag);
		bool avail = IsRewardVideoAvailable(tag);
		SetRewardVideoAvailable(tag, avail);
	}

	/// <summary>
	/// Order: unpause, request the next ad for this tag, run and clear the pending callbacks, then
	/// notify global listeners.
	/// </summary>
	private void OnRewardVideoFinished(string tag, bool success)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.OnRewardVideoFinished: tag={0} success={1}", tag, success);
		AppManager.Instance.PopTransientPause();

		FetchRewardVideo(tag);

		if (_showRewardVideoCallback != null)
		{
			_showRewardVideoCallback(success);
			_showRewardVideoCallback = null;
		}

		if (sigRewardVideoFinished != null)
		{
			sigRewardVideoFinished(tag, success);
		}
	}
	#endregion

	#region Interstitials

	public bool IsInterstitialAvailable(string tag)
	{
		bool available = false;

		// This check comes before the editor shortcut, so interstitials stop after the purchase
		// even in the editor.
		if (!ShouldShowAds())
		{
			return false;
		}

		if (Application.isEditor)
		{
			available = true;
		}
		else if (_provider != null)
		{
			available = _provider.IsInterstitialAvailable(tag);
		}

		return available;
	}

	private void SetInterstitialAvailable(string tag, bool available)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.SetInterstitialAvailable tag={0} available={1}", tag, available);
		if (!_interstitialAvailable.ContainsKey(tag) || _interstitialAvailable[tag] != available)
		{
			_interstitialAvailable[tag] = available;

			if (sigInterstitialAvailable != null)
			{
				sigInterstitialAvailable(tag, available);
			}
		}
	}

	public void FetchInterstitial(string tag)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.FetchInterstitial tag={0}", tag);

		if (_provider != null)
		{
			if (Application.isEditor)
			{
				SetInterstitialAvailable(tag, true);
			}
			else
			{
				_provider.FetchInterstitial(tag);
			}
		}
	}

	public void ShowInterstitial(string tag, Action callback)
	{
		// With no provider or no ad ready, including after remove-ads, the callback runs
		// synchronously and no pause is pushed. Callers can therefore always continue from the
		// callback.
		if (_provider == null || !IsInterstitialAvailable(tag))
		{
			if (callback != null)
				callback();
			return;
		}

		DebugLog(DebugLevel.Verbose, "AdManager.ShowInterstitial tag={0}", tag);
		_showInterstitialCallback += callback;
		AppManager.Instance.PushTransientPause();
		if (Application.isEditor)
		{
			OnInterstitialFinished(tag);
		}
		else
		{
			bool result = _provider.ShowInterstitial(tag);
			if (!result)
			{
				OnInterstitialFinished(tag);
			}
		}
	}

	/// <summary>
	/// Because the check includes ShouldShowAds, an update after purchase records and broadcasts
	/// false.
	/// </summary>
	private void OnInterstitialUpdate(string tag)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.OnInterstitialUpdate tag={0}", tag);
		bool avail = IsInterstitialAvailable(tag);
		SetInterstitialAvailable(tag, avail);
	}

	/// <summary>
	/// Same order as OnRewardVideoFinished: unpause, refetch, run and clear the pending callbacks,
	/// then broadcast.
	/// </summary>
	private void OnInterstitialFinished(string tag)
	{
		DebugLog(DebugLevel.Verbose, "AdManager.OnInterstitialFinished: tag={0}", tag);
		AppManager.Instance.PopTransientPause();

		FetchInterstitial(tag);

		if (_showInterstitialCallback != null)
		{
			_showInterstitialCallback();
			_showInterstitialCallback = null;
		}

		if (sigInterstitialFinished != null)
		{
			sigInterstitialFinished(tag);
		}
	}

	#endregion
}
