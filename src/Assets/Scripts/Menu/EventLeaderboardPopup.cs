/*
 * Shows a clan leaderboard for the current event and, on request, for the previous event, building
 * one row per entry from a prefab inside a container. Setup stores the manager and the current
 * entries, or only shows the loading text while entries are still null. The two click handlers
 * swap which tab button looks pressed, clear the container and refill it. Previous-event results
 * are fetched once, cached on the player data and reused on later clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using System.Collections.Generic;
using I2.Loc;

public class EventLeaderboardPopup : PopupMenu
{
	[SerializeField]
	private LeaderboardUIElement 	leaderBoardElementPrefab;
    [SerializeField]
    private RectTransform leaderboardContainer;

	public ButtonSounds buttonSound;
	public FormatScore formatScoreDelegate;
    public Localize titleText;
    public GameObject loadingText;
    public ClickButtonNavigationSwitchable clanleaderboardButton;
    public ClickButtonNavigationSwitchable prevclanleaderboardButton;
    
	private EventsMenuManager 		manager;
    
    private List<PlayerLeaderboardEntry> clanEntries;

    public delegate string FormatScore(int score); 
    public void Setup(EventsMenuManager manager, List<PlayerLeaderboardEntry> entries)
    {
	    this.manager = manager;
        titleText.Term = "MainMenu/Leaderboards/LodgeTopLabel";
        // Null entries mean data has not arrived yet, so the earlier clanEntries and rows are left
        // as they are.
        if (entries == null)
        {
            loadingText.gameObject.SetActive(true);
            return;
        }
        ClearLeaderboard();
        clanEntries = entries;
        OnClickClanLeaderboard();
    }

    public void OnClickClanPrevLeaderboard()
    {
        // Without data on the last event there is no stat name to query, so the tab and the rows
        // stay unchanged.
        if(manager.playerData.lastActiveEventData == null){
            CustomDebug.LogWarning("No information on previous event");
            return;
        }
        titleText.Term = "MainMenu/Leaderboards/LodgeTopLabelLast";
        clanleaderboardButton.pressedState = false;
        prevclanleaderboardButton.pressedState = true;
        ClearLeaderboard();
        string currentStatistic = manager.playerData.lastActiveEventData.EventStatName;
        CustomDebug.Log("Show stat for last leaderboard "+currentStatistic);

        // An empty cached list counts as missing and triggers a new fetch of the top 50 entries.
        if(manager.playerData.guildsLastLeaderboard != null && manager.playerData.guildsLastLeaderboard.Count > 0)
        {
            FillInLeaderboardContainer(manager.playerData.guildsLastLeaderboard, leaderboardContainer, true);
        } else 
        {
            loadingText.gameObject.SetActive(true);
            manager.playerData.GetTopLeaderboard(manager.playerData.lastActiveEventData.EventStatName, delegate(List<PlayerLeaderboardEntry> result)
            {
                manager.playerData.guildsLastLeaderboard = result;
                // The reply can arrive after the user has switched back to the current tab, and
                // this check keeps old results from being drawn over it.
                if (prevclanleaderboardButton.pressedState)
                {
                    FillInLeaderboardContainer(manager.playerData.guildsLastLeaderboard, leaderboardContainer, true);
                }
            }, 50);
        }
        
    }

    public void OnClickClanLeaderboard()
    {
        titleText.Term = "MainMenu/Leaderboards/LodgeTopLabel";
        clanleaderboardButton.pressedState = true;
        prevclanleaderboardButton.pressedState = false;
        ClearLeaderboard();
        FillInLeaderboardContainer(clanEntries, leaderboardContainer, true);
    }
	
	private RectTransform CreateEntry(PlayerLeaderboardEntry entry, Transform container, int index = -1, bool isClan = false)
	{
        LeaderboardUIElement entryUI = null;
        entryUI = Instantiate(leaderBoardElementPrefab);
        entryUI.gameObject.SetActive(true);
        entryUI.transform.SetParent(container, false);
        // The index comes from FillInLeaderboardContainer and counts only rows actually shown, so
        // sibling order matches display order.
        entryUI.transform.SetSiblingIndex(index);

        string statDisplay = entry.StatValue.ToString();
    	// Without a formatter the score is shown as its plain integer text.
    	if(formatScoreDelegate != null)
	    {
	        statDisplay = formatScoreDelegate(entry.StatValue);
	    }
        
        if(isClan)
        {
			string clanId = string.Empty;
			string clanName = string.Empty;
	        int clanLevel = 0;
	        int memberCount = 0;
	        string clanLeaderId = string.Empty;

            GameStaticData.FillClanTagsData(entry.Profile.Tags, out clanId, out clanName, out clanLevel, out memberCount, out clanLeaderId);
            // The player's row is highlighted only when they are in a guild whose clan data name
            // equals the clanId read from the entry's tags.
            bool playerIsClanMember = manager.playerData.isInGuild && manager.playerData.guildGroupData != null && manager.playerData.guildGroupData.clanData != null && manager.playerData.guildGroupData.clanData.name == clanId;
            // Position is zero-based, so an entry at Position 0 is shown as rank 1.
            entryUI.InitializeClanItem(clanId, statDisplay, clanName, manager.manager.guildSprites.GetGuildBadge(clanLevel), entry.Position+1, playerIsClanMember);
        }
        else
        {
            entryUI.Initialize(entry.DisplayName, entry.Position+1, statDisplay, (entry.PlayFabId == PlayerDataManager.singletonManager.playFabId));
        }
            
		return entryUI.GetComponent<RectTransform>();
	}
    private void ClearLeaderboard()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed and the loop
        // reaches every child.
        for (int i = 0; i < leaderboardContainer.childCount; i++)
        {
            Destroy(leaderboardContainer.GetChild(i).gameObject);
        }
    }
    private void FillInLeaderboardContainer(List<PlayerLeaderboardEntry> entries, RectTransform container, bool isClan = false)
    {
        // The loading text is hidden even when entries is null, in which case the container is
        // left empty.
        loadingText.gameObject.SetActive(false);
        if(entries == null)
        {
            return;
        }
        int index = 0;
        foreach(var entry in entries)
        {
            // Zero-score clans are skipped without advancing index, so scores 30, 0, 10 give two
            // rows at indices 0 and 1.
            if(isClan && entry.StatValue == 0)
            {
                continue;
            }
            CreateEntry(entry, container, index, isClan);
            index++;
        }
    }

	public void PlayButtonSound()
	{
		SoundAsset sound = GameStaticData.GetStaticSound(buttonSound);
		// The sound is skipped silently when either the audio source or the looked-up sound is
		// missing.
		if(audioSource != null && sound != null)
		{
			audioSource.PlayOneShot(sound.clip, sound.volume);
		}
	}

	public void ClickCloseSettingsPopup()
	{
		StartCoroutine(ClosePopup(0.1f));
	}
}
