/*
 * Serializable per-player ad record holding two integers: playerEnabled and adsWatched.
 */
using System;
using LitJson;

[Serializable]
public class AdsPlayerData
{
	public AdsPlayerData()
	{
	}

	public int playerEnabled
	{
		get;
		set;
	}

	public int adsWatched
	{
		get;
		set;
	}	
}
