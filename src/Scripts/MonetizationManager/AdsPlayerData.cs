using System;
using GameDefinition;
using GameDefinition.Match.Animations;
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
