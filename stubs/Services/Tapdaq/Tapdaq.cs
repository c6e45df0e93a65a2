// Stand-in for the Tapdaq ads plugin (not served; no ads here): the config loads and a fetched ad
// becomes available on the next frame; a shown rewarded video plays to its end and is validated,
// an interstitial shows and closes, each answering on the next frame through TDCallbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tapdaq
{
	public enum TDMBannerSize
	{
		STANDARD
	}

	public enum TDBannerPosition
	{
		Bottom
	}

	public class TDAdEvent
	{
		public string adType;
		public string tag;

		public TDAdEvent(string adType, string tag)
		{
			this.adType = adType;
			this.tag = tag;
		}
	}

	public class TDVideoReward
	{
		public string RewardName;
		public int RewardAmount;
	}

	public static class TDCallbacks
	{
		public static event Action TapdaqConfigLoaded;
		public static event Action<TDVideoReward> RewardVideoValidated;
		public static event Action<TDAdEvent> AdAvailable;
		public static event Action<TDAdEvent> AdClosed;

		internal static void ConfigLoaded()
		{
			TapdaqConfigLoaded?.Invoke();
		}

		internal static void Validated(TDVideoReward reward)
		{
			RewardVideoValidated?.Invoke(reward);
		}

		internal static void Available(TDAdEvent e)
		{
			AdAvailable?.Invoke(e);
		}

		internal static void Closed(TDAdEvent e)
		{
			AdClosed?.Invoke(e);
		}
	}

	public static class AdManager
	{
		const string Interstitial = "INTERSTITIAL";
		const string RewardAd = "REWARD_AD";

		static readonly HashSet<string> s_ready = new HashSet<string>();
		static TapdaqRunner s_runner;

		// ------------------------------------------------------
		public static void Init()
		{
			Debug.Log("Tapdaq: Init");
			// No config is fetched: Init always reports it loaded on the next frame and never
			// fails.
			Later(TDCallbacks.ConfigLoaded);
		}

		public static void LaunchMediationDebugger()
		{
			// This only logs; no debugging screen opens as it does in the real plugin.
			Debug.Log("Tapdaq: LaunchMediationDebugger");
		}

		// ------------------------------------------------------
		public static bool IsRewardedVideoReadyWithTag(string tag)
		{
			return s_ready.Contains(RewardAd + "/" + tag);
		}

		public static void LoadRewardedVideoWithTag(string tag)
		{
			Load(RewardAd, tag);
		}

		public static void ShowRewardVideo(string tag)
		{
			if (Show(RewardAd, tag))
			{
				Later(() =>
				{
					TDCallbacks.Validated(new TDVideoReward { RewardName = tag, RewardAmount = 1 });
					TDCallbacks.Closed(new TDAdEvent(RewardAd, tag));
				});
			}
		}

		// ------------------------------------------------------
		public static bool IsInterstitialReadyWithTag(string tag)
		{
			return s_ready.Contains(Interstitial + "/" + tag);
		}

		public static void LoadInterstitialWithTag(string tag)
		{
			Load(Interstitial, tag);
		}

		public static void ShowInterstitial(string tag)
		{
			if (Show(Interstitial, tag))
			{
				Later(() => TDCallbacks.Closed(new TDAdEvent(Interstitial, tag)));
			}
		}

		// ------------------------------------------------------
		public static void RequestBanner(TDMBannerSize size)
		{
			// The three banner calls only log; no banner is loaded, shown or hidden.
			Debug.Log("Tapdaq: RequestBanner " + size);
		}

		public static void ShowBanner(TDBannerPosition position)
		{
			Debug.Log("Tapdaq: ShowBanner " + position);
		}

		public static void HideBanner()
		{
			Debug.Log("Tapdaq: HideBanner");
		}

		// ------------------------------------------------------
		static void Load(string adType, string tag)
		{
			Debug.Log("Tapdaq: load " + adType + " " + tag);
			// No ad is fetched: every load succeeds and the ad is ready on the next frame.
			Later(() =>
			{
				s_ready.Add(adType + "/" + tag);
				TDCallbacks.Available(new TDAdEvent(adType, tag));
			});
		}

		static bool Show(string adType, string tag)
		{
			bool shown = s_ready.Remove(adType + "/" + tag);
			Debug.Log("Tapdaq: show " + adType + " " + tag + (shown ? "" : " (none loaded)"));
			return shown;
		}

		// Runs the action on the next frame, as the plugin's answers come back from the device.
		static void Later(Action action)
		{
			if (s_runner == null)
			{
				var go = new GameObject("Tapdaq");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_runner = go.AddComponent<TapdaqRunner>();
			}
			s_runner.Queue.Add(action);
		}
	}

	// The plugin's object in the scene, which receives the device's answers.
	internal class TapdaqRunner : MonoBehaviour
	{
		internal readonly List<Action> Queue = new List<Action>();

		void Update()
		{
			var due = Queue.ToArray();
			Queue.Clear();
			foreach (var action in due)
			{
				action();
			}
		}
	}
}
