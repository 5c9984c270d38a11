/*
 * Shows a leaderboard popup with four tabs: this season, previous season, clans and
 * previous-season clans. Each tab handler sets the title and button states, shows the loading text
 * and clears the list. It then either fills the list from that tab's cached entries or requests
 * them through PlayerDataManager. Callbacks always cache what they receive, but they only draw
 * rows if their tab is still the most recent one clicked, tracked in lastAsyncCall. Setup must
 * supply the GameMenuManager before a clan tab is drawn or the popup is closed, since both read
 * it.
 */
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPopup : PopupMenu
{
    [SerializeField]
    private LeaderboardUIElement leaderBoardElementPrefab;

    [SerializeField]
    private RectTransform leaderboardContainer;

    public ButtonSounds buttonSound;

    /// <summary>
    /// Optional formatter for the displayed score; when null, CreateEntry falls back to the plain
    /// integer text of StatValue.
    /// </summary>
    public LeaderboardPopup.FormatScore formatScoreDelegate;

    public I2.Loc.Localize titleText;

    public ClickButtonNavigationSwitchable leaderboardButton;

    public ClickButtonNavigationSwitchable prevleaderboardButton;

    public ClickButtonNavigationSwitchable clanleaderboardButton;

    public ClickButtonNavigationSwitchable prevclanleaderboardButton;

    public GameObject loadingText;

    private GameMenuManager manager;

    /// <summary>
    /// Per-tab caches that stay null until a fetch returns; a null result leaves the cache null, so
    /// the next click on that tab requests again.
    /// </summary>
    private List<PlayerLeaderboardEntry> thisSeasonEntries;

    private List<PlayerLeaderboardEntry> lastSeasonEntries;

    private List<PlayerLeaderboardEntry> clanEntries;

    private List<PlayerLeaderboardEntry> lastSeasonclanEntries;

    /// <summary>
    /// Holds the name of the latest requested tab so that a late callback from an earlier tab can
    /// cache its data without overwriting the list on screen.
    /// </summary>
    private string lastAsyncCall = string.Empty;

    public LeaderboardPopup()
    {
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays fixed during the loop and
    /// every child is visited; the old rows are still present when the list is refilled in the same
    /// frame.
    /// </summary>
    private void ClearLeaderboard()
    {
        for (int i = 0; i < this.leaderboardContainer.childCount; i++)
        {
            UnityEngine.Object.Destroy(this.leaderboardContainer.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Builds one row from the prefab under the container and returns its RectTransform; player
    /// rows and clan rows are initialized differently.
    /// </summary>
    private RectTransform CreateEntry(PlayerLeaderboardEntry entry, Transform container, int index = -1, bool isClan = false)
    {
        LeaderboardUIElement leaderboardUIElement = null;
        leaderboardUIElement = UnityEngine.Object.Instantiate<LeaderboardUIElement>(this.leaderBoardElementPrefab);
        leaderboardUIElement.gameObject.SetActive(true);
        leaderboardUIElement.transform.SetParent(container, false);
        leaderboardUIElement.transform.SetSiblingIndex(index);
        string scoreText = entry.StatValue.ToString();
        if (this.formatScoreDelegate != null)
        {
            scoreText = this.formatScoreDelegate(entry.StatValue);
        }
        if (!isClan)
        {
            // Position is zero-based, so an entry at Position 0 is shown as rank 1. The row is
            // flagged as the local player's when its PlayFabId matches the signed-in player's.
            leaderboardUIElement.Initialize(entry.DisplayName, entry.Position + 1, scoreText, entry.PlayFabId == PlayerDataManager.singletonManager.playFabId);
        }
        else
        {
            string clanName = string.Empty;
            string clanId = string.Empty;
            int badgeIndex = 0;
            int clanNumber = 0;
            string clanText = string.Empty;
            // Clan name, id, badge index and related fields are all unpacked from the entry's
            // profile tags rather than from the entry's own fields.
            GameStaticData.FillClanTagsData(entry.Profile.Tags, out clanName, out clanId, out badgeIndex, out clanNumber, out clanText);
            // The row is marked as the player's clan only if the player is in a guild with loaded
            // clan data whose name equals the tag's clan name; any null in that chain gives false.
            bool isPlayerClan = this.manager.playerData.isInGuild && this.manager.playerData.guildGroupData != null && this.manager.playerData.guildGroupData.clanData != null && this.manager.playerData.guildGroupData.clanData.name == clanName;
            leaderboardUIElement.InitializeClanItem(clanName, scoreText, clanId, this.manager.guildSprites.GetGuildBadge(badgeIndex), entry.Position + 1, isPlayerClan);
        }
        return leaderboardUIElement.GetComponent<RectTransform>();
    }

    private void FillInLeaderboardContainer(List<PlayerLeaderboardEntry> entries, RectTransform container, bool isClan = false)
    {
        // The loading text is hidden before the null check, so a null result ends as an empty list
        // with no loading indicator.
        this.loadingText.gameObject.SetActive(false);
        if (entries == null)
        {
            return;
        }
        // count advances only for rows actually created, so sibling indices stay contiguous even
        // when clan rows are skipped. For example, clan scores 5, 0, 3 give rows at indices 0 and
        // 1. Placing rows from index 0 also puts them ahead of old children still awaiting
        // destruction.
        int count = 0;
        foreach (PlayerLeaderboardEntry entry in entries)
        {
            // Clan entries with a zero score are not shown; player entries are shown whatever
            // their score.
            if (isClan && entry.StatValue == 0)
            {
                continue;
            }
            this.CreateEntry(entry, container, count, isClan);
            count++;
        }
    }

    public void OnClickClanLeaderboard()
    {
        this.titleText.Term = "MainMenu/Leaderboards/LodgeTopLabel";
        this.leaderboardButton.pressedState = false;
        this.clanleaderboardButton.pressedState = true;
        this.prevclanleaderboardButton.pressedState = false;
        this.prevleaderboardButton.pressedState = false;
        this.loadingText.gameObject.SetActive(true);
        this.ClearLeaderboard();
        // The tag must be set before the cache check and the request so that any callback already
        // in flight for another tab sees it no longer owns the list.
        this.lastAsyncCall = "GetLeadeboardClans";
        if (this.clanEntries != null)
        {
            this.FillInLeaderboardContainer(this.clanEntries, this.leaderboardContainer, true);
            return;
        }
        PlayerDataManager.singletonManager.GetLeadeboardClans((List<PlayerLeaderboardEntry> entries) => {
            // Unity's overloaded equality makes a destroyed popup compare equal to null, so a
            // response arriving after the popup is gone is dropped, cache included.
            if (this == null)
            {
                return;
            }
            this.clanEntries = entries;
            // The cache is stored before this check, so switching back to this tab later reuses
            // the data without a new request.
            if (this.lastAsyncCall != "GetLeadeboardClans")
            {
                return;
            }
            this.FillInLeaderboardContainer(entries, this.leaderboardContainer, true);
        });
    }

    public void OnClickClanPrevLeaderboard()
    {
        // The clan tab for the previous season reuses the same title term as the player tab for
        // the previous season.
        this.titleText.Term = "MainMenu/Leaderboards/PreviousSeasonLabel";
        this.leaderboardButton.pressedState = false;
        this.clanleaderboardButton.pressedState = false;
        this.prevclanleaderboardButton.pressedState = true;
        this.prevleaderboardButton.pressedState = false;
        this.loadingText.gameObject.SetActive(true);
        this.ClearLeaderboard();
        this.lastAsyncCall = "GetClanLeadeboardPreviousSeason";
        if (this.lastSeasonclanEntries != null)
        {
            this.FillInLeaderboardContainer(this.lastSeasonclanEntries, this.leaderboardContainer, true);
            return;
        }
        PlayerDataManager.singletonManager.GetClanLeadeboardPreviousSeason((List<PlayerLeaderboardEntry> entries) => {
            if (this == null)
            {
                return;
            }
            this.lastSeasonclanEntries = entries;
            if (this.lastAsyncCall != "GetClanLeadeboardPreviousSeason")
            {
                return;
            }
            this.FillInLeaderboardContainer(entries, this.leaderboardContainer, true);
        });
    }

    public void OnClickLeaderboard()
    {
        this.titleText.Term = "MainMenu/Leaderboards/TopLabel";
        this.leaderboardButton.pressedState = true;
        this.clanleaderboardButton.pressedState = false;
        this.prevclanleaderboardButton.pressedState = false;
        this.prevleaderboardButton.pressedState = false;
        this.loadingText.gameObject.SetActive(true);
        this.ClearLeaderboard();
        this.lastAsyncCall = "GetLeadeboardThisSeason";
        if (this.thisSeasonEntries != null)
        {
            this.FillInLeaderboardContainer(this.thisSeasonEntries, this.leaderboardContainer, false);
            return;
        }
        PlayerDataManager.singletonManager.GetLeadeboardThisSeason((List<PlayerLeaderboardEntry> entries) => {
            if (this == null)
            {
                return;
            }
            this.thisSeasonEntries = entries;
            if (this.lastAsyncCall != "GetLeadeboardThisSeason")
            {
                return;
            }
            this.FillInLeaderboardContainer(entries, this.leaderboardContainer, false);
        });
    }

    public void OnClickPrevLeaderboard()
    {
        this.titleText.Term = "MainMenu/Leaderboards/PreviousSeasonLabel";
        this.leaderboardButton.pressedState = false;
        this.clanleaderboardButton.pressedState = false;
        this.prevclanleaderboardButton.pressedState = false;
        this.prevleaderboardButton.pressedState = true;
        this.loadingText.gameObject.SetActive(true);
        this.ClearLeaderboard();
        this.lastAsyncCall = "GetLeadeboardPreviousSeason";
        if (this.lastSeasonEntries != null)
        {
            this.FillInLeaderboardContainer(this.lastSeasonEntries, this.leaderboardContainer, false);
            return;
        }
        PlayerDataManager.singletonManager.GetLeadeboardPreviousSeason((List<PlayerLeaderboardEntry> entries) => {
            if (this == null)
            {
                return;
            }
            this.lastSeasonEntries = entries;
            if (this.lastAsyncCall != "GetLeadeboardPreviousSeason")
            {
                return;
            }
            this.FillInLeaderboardContainer(entries, this.leaderboardContainer, false);
        });
    }

    protected override void OnOpened()
    {
        // Opening the popup always lands on the current-season player tab, which needs no manager
        // data to draw.
        this.OnClickLeaderboard();
        base.OnOpened();
    }

    public void PlayButtonSound()
    {
        SoundAsset staticSound = GameStaticData.GetStaticSound(this.buttonSound);
        // The sound plays only when both the audio source and the resolved sound asset exist;
        // otherwise the click is silent.
        if (this.audioSource != null && staticSound != null)
        {
            this.audioSource.PlayOneShot(staticSound.clip, staticSound.volume);
        }
    }

    public void Setup(GameMenuManager manager)
    {
        this.manager = manager;
    }

    public void ClickCloseSettingsPopup()
    {
        // Closing goes through the manager, so Setup must have been called first.
        this.manager.CloseLeaderboardPopup(false);
    }

    /// <summary>
    /// Converts a raw integer stat into display text, for example to format scores as times or with
    /// separators.
    /// </summary>
    public delegate string FormatScore(int score);
}
