/*
 * Serializable ad settings; the constructor defaults to ads on, 5 gems per ad and 10 daily ads.
 */
using System;
using LitJson;

[Serializable]
public class AdSettingsData
{
	public AdSettingsData()
	{
		adsEnabled = true;
		gemsPerAd = 5;
		maxDailyAds = 10;
	}
	
	public bool adsEnabled
	{
		get;
		set;
	}

	public int gemsPerAd
	{
		get;
		set;
	}

	public int maxDailyAds
	{
		get;
		set;
	}
}
