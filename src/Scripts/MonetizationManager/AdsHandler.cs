/*
 * Reports whether a rewarded ad may be shown: IsAdReady requires both AdsReady, which returns
 * false, and the player's availability code permitting ads.
 */
using System;
using UnityEngine;

public class AdsHandler
{
	public void SetupAds(int adsAvailability)
	{
	}
	
	public bool IsAdReady(int adsAvailability)
	{
		CustomDebug.Log("IsAdReady? AdsReady " + AdsReady() + ", AdsEnabledByPlayer " + AdsEnabledByPlayer(adsAvailability));
		return AdsReady() && AdsEnabledByPlayer(adsAvailability);
	}
	
	public void ShowRewardedAd(System.Action<bool> completedAd)
	{
	}
	
	private void InitializeAds()
	{
	}
	
	private bool AdsEnabledByPlayer(int adsAvailability)
	{
		switch (adsAvailability)
		{
			// Always
			case 0: 
				return true;
				
			// Disabled
			case 1: 
				return false;

			// Only when is connect to wifi
			case 2:
				// Code 2 counts only local-area network reachability as Wi-Fi, so mobile carrier
				// data returns false.
				var onWifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
				CustomDebug.Log("onWifi? "+onWifi+", network status: "+Application.internetReachability);
				return onWifi;
			// Unknown codes are logged as errors but still fall through to return true, so ads
			// stay allowed.
			default:
				CustomDebug.LogError("Undefined value for adsAvailability = " + adsAvailability);
				break;
		}
		return true;
	}

	public bool AdsReady()
	{
		return false;
	}
}
