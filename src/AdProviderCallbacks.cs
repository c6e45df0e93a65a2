/*
 * Bundles public delegate fields, null until assigned, for reporting ad initialisation,
 * interstitial and rewarded-video events.
 */
using UnityEngine;
using System;

public class AdProviderCallbacks 
{
	public Action onProviderInitialised;
	public Action<string> onInterstitialUpdate;
	public Action<string> onInterstitialFinished;
	public Action<string> onRewardVideoUpdate;
	public Action<string, bool> onRewardVideoFinished;
}
