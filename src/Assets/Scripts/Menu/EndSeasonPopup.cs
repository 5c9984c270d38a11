/*
 * Fills the end-of-season popup from the season result: the player's name, previous rating, that
 * rating's division planet, and the previous season's month and year. It shows either the final
 * rank or a percentage band. Closing is refused until a delay started in Setup has passed.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class EndSeasonPopup : PopupMenu 
{
	private GameMenuManager manager;
	public TextMeshPro subtitleText;
	public Localize planetText;
	public TextMeshPro ratingText;
	public TextMeshPro legendPointsText;
	public TextMeshPro nameText;
	public TextMeshPro additionalText;
    public SpriteRenderer planetSprite;

	private bool canBeClosed;

	public void Setup(GameMenuManager mgr, OnlineUpdateSeasonResult data)
	{
		manager = mgr;
		
		nameText.text = manager.playerData.playerName;
		ratingText.text = data.PreviousRating.ToString();

		int division = manager.globalVars.GetPlayerDivision(data.PreviousRating);
		// Legend points appear only for a rating that falls in the top division.
		if(division == manager.globalVars.MaxDivision)
		{
			legendPointsText.gameObject.SetActive(true);
			legendPointsText.text = "+ " + manager.playerData.lastGainedLegendPoints;
		}
		else
		{
			legendPointsText.gameObject.SetActive(false);
		}

		planetSprite.sprite = manager.menuSprites.GetWorldSprite(division);
		planetText.SetTerm("MainMenu/Leagues/Tier"+division);

		subtitleText.text = LocalizationManager.GetTermTranslation("MainMenu/Season/Date"+data.CurrentSeason.PreviousSeasonMonth.ToString()).Replace("{[0]}", data.CurrentSeason.PreviousSeasonYear.ToString());
		// LastPosition counts from zero, so a stored 4 shows as position 5. Positions above the
		// static limit show the division's player percentage instead.
		int position = data.LastPosition+1;

		if(position <= GameStaticData.PositionToShowItAfterSeasonEnd)
		{
			additionalText.text = LocalizationManager.GetTermTranslation("MainMenu/Season/SeasonEndPosition").Replace("{[0]}", position.ToString());
		}
		else
		{
			int percentage = GameStaticData.GetEndSeasonPlayerPercentage(division);
			additionalText.text = LocalizationManager.GetTermTranslation("MainMenu/Season/SeasonEndPlayersRange").Replace("{[0]}", percentage.ToString());
		}

		// ClickClosePopup does nothing until AllowClosing runs after this delay.
		Invoke("AllowClosing", GameStaticData.TimeToClosePopups);
	}

	void AllowClosing()
	{
		canBeClosed = true;
	}
	
	public void ClickClosePopup()
	{
		if(!canBeClosed)
			return;

		manager.CloseEndSeasonPopup();
	}
}
