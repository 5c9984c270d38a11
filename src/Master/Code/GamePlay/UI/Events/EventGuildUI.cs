/*
 * Shows a guild's progress in a timed event: a points label, a vertical progress bar and a row of
 * reward crates, each labelled with a points threshold or a "Top N" rank. Setup first draws from
 * the cached guild leaderboard, or from the fixed points goals when that cache is empty, then asks
 * for the top 50 entries and redraws when they arrive. Once the guild's points reach the highest
 * points threshold and the event has exactly four rank prizes, the bar and crates switch from
 * points mode to rank mode. The leaderboard popup is created on first click and refreshed whenever
 * new leaderboard data is processed while it is open.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Photon.Pun;
using TMPro;
using I2.Loc;
using PlayFab.ClientModels;

public class EventGuildUI : MonoBehaviour
{
    public TextMeshPro guildPointsText;
    public TextMeshPro bonusPointsText;
    public TextMeshPro noGuildText;
    public TextMeshPro noGuildRewardsText;

    public GameObject[] cratesGuildRewardPositions;
    public TextMeshPro[] rankGuildTexts;

    public GameObject guildRankBar;
    public GameObject guildRankBarEnd;
    public GameObject pointsHolder;
    public GameObject leaderboardButtonHolder;

    [DelayedAssetType(typeof(EventLeaderboardPopup))]
    public DelayedAsset leaderboardPopupPrefab;

    private EventsMenuManager manager;
    private TimedEventMainData eventData;
    private EventLeaderboardPopup leaderboardPopup;

    /// <summary>
    /// Allocated once, sized to cratesGuildRewardPositions; slots fill lazily in
    /// InitCrateGuildReward, so crate i lives under anchor i.
    /// </summary>
    private CrateUI[] cratesGuildReward;
    /// <summary>
    /// The guild's PlayFab leaderboard Position, which counts from 0; -1 means it has not been
    /// found in any leaderboard processed so far.
    /// </summary>
    private int guildLeaderboardPosition = -1;

    public void Setup(EventsMenuManager manager, TimedEventMainData eventData)
    {
        this.manager = manager;
        this.eventData = eventData;
        // The array survives repeated Setup calls so crate instances already created are reused.
        if (this.cratesGuildReward == null)
        {
            this.cratesGuildReward = new CrateUI[this.cratesGuildRewardPositions.Length];
        }

        noGuildText.gameObject.SetActive(!manager.playerData.isInGuild);
        noGuildRewardsText.gameObject.SetActive(false);
        leaderboardButtonHolder.SetActive(true);

        SetupBonusPoints();
        guildPointsText.gameObject.SetActive(true);

        // Both lists are made non-null so later Count checks and the popup never see null.
        if (manager.playerData.guildsLeaderboard == null)
        {
            manager.playerData.guildsLeaderboard = new List<PlayerLeaderboardEntry>();
        }
        if (manager.playerData.guildsLastLeaderboard == null)
        {
            manager.playerData.guildsLastLeaderboard = new List<PlayerLeaderboardEntry>();
        }

        if (manager.playerData.guildsLeaderboard.Count > 0)
        {
            ProcessClanEventRatings(manager.playerData.guildsLeaderboard);
        }
        else
        {
            SetupGuildBarFixedGoals();
            SetGuildCratesFixedGoals();
        }

        // The callback can arrive after this object is destroyed, which ProcessClanEventRatings
        // guards against.
        manager.playerData.GetTopLeaderboard(eventData.EventStatName, (result) =>
        {
            ProcessClanEventRatings(result);
        }, 50);
    }

    /// <summary>
    /// Prefers the clan's FinalRating for this event's UniqueId and falls back to
    /// playerData.guildEventRating when any link in that chain is missing or the player has no
    /// guild.
    /// </summary>
    int guildEventPoints
    {
        get
        {
            if (eventData != null && manager.playerData.isInGuild && manager.playerData.guildGroupData != null &&
                manager.playerData.guildGroupData.clanData != null && manager.playerData.guildGroupData.clanData.eventRewards != null &&
                manager.playerData.guildGroupData.clanData.eventRewards.ContainsKey(eventData.UniqueId) &&
                manager.playerData.guildGroupData.clanData.eventRewards[eventData.UniqueId] != null)
            {
                return manager.playerData.guildGroupData.clanData.eventRewards[eventData.UniqueId].FinalRating;
            }
            return manager.playerData.guildEventRating;
        }
    }

    private void ProcessClanEventRatings(List<PlayerLeaderboardEntry> result)
    {
        // `this == null` uses Unity's overloaded equality, so it is true once the component has
        // been destroyed.
        if (this == null || gameObject == null || result == null) return; //si no lo compruebo peta aqui

        manager.playerData.guildsLeaderboard = result;

        // If the guild's clan id is not in the list, guildLeaderboardPosition keeps whatever value
        // it held before.
        for (int i = 0; i < manager.playerData.guildsLeaderboard.Count; i++)
        {
            if (manager.playerData.isInGuild && manager.playerData.guildGroupData != null && manager.playerData.guildGroupData.clanData != null &&
                manager.playerData.guildsLeaderboard[i].PlayFabId == manager.playerData.guildGroupData.clanData.associatedId)
            {
                guildLeaderboardPosition = manager.playerData.guildsLeaderboard[i].Position;
                break;
            }
        }

        // SetupGuildBar already calls SetupGuildCrates when the player is in a guild with a
        // non-empty leaderboard; the call after it covers the cases that return early.
        SetupGuildBar();
        SetupGuildCrates();

        //check si el popup esta creado para actualizarlo
        if (leaderboardPopup != null && leaderboardPopup.gameObject.activeSelf)
        {
            leaderboardPopup.Setup(manager, manager.playerData.guildsLeaderboard);
        }
    }

    /// <summary>
    /// Crates before the current prize are faded, the current one is highlighted and later ones are
    /// normal; without a guild every crate is normal.
    /// </summary>
    void SetupGuildCrates()
    {
        int currentPrize = 0;
        if (ShouldShowLeaderboard()) //ya ha superado zona limpia
        {
            currentPrize = SetGuildCratesLeaderboard();
        }
        else
        {
            currentPrize = SetGuildCratesFixedGoals();
        }

        for (int i = 0; i < cratesGuildReward.Length; i++)
        {
            CrateUI.CrateStatus newStatus = CrateUI.CrateStatus.faded;
            if (i == currentPrize)
            {
                newStatus = CrateUI.CrateStatus.highlighted;
            }
            else
            {
                newStatus = (i > currentPrize) ? CrateUI.CrateStatus.normal : CrateUI.CrateStatus.faded;
            }

            if (!manager.playerData.isInGuild)
            {
                newStatus = CrateUI.CrateStatus.normal;
            }

            cratesGuildReward[i].SetLight(newStatus);
        }
    }

    /// <summary>
    /// Crate i shows prize i, for at most rankGuildTexts.Length prizes. Returns the last index
    /// whose points threshold the guild has reached: with thresholds 100, 300 and 600 and 350
    /// points it returns 1.
    /// </summary>
    int SetGuildCratesFixedGoals()
    {
        int currentPool = 0;
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (i >= rankGuildTexts.Length)
                break;

            // A negative Position marks a rank prize; its label is the "Top" text with TopPosition
            // put in place of {[0]}.
            if (eventData.guildPrizesData[i].Position < 0)
            {
                string topText = LocalizationManager.GetTranslation("MainMenu/Events/Top");
                if (!string.IsNullOrEmpty(topText))
                {
                    rankGuildTexts[i].text = topText.Replace("{[0]}", eventData.guildPrizesData[i].TopPosition.ToString());
                }
            }
            else
            {
                rankGuildTexts[i].text = eventData.guildPrizesData[i].Position.ToString() + " " + LocalizationManager.GetTranslation("MainMenu/Events/Points");
            }
            currentPool = (eventData.guildPrizesData[i].Position >= 0 && eventData.guildPrizesData[i].Position <= guildEventPoints) ? i : currentPool;

            InitCrateGuildReward(i, i);
        }

        return currentPool;
    }

    /// <summary>
    /// Crate 0 always shows the highest points prize, and rank prizes fill crates 1, 2 and so on in
    /// list order. The current crate is the last rank prize the guild is inside: with ranks 50, 20,
    /// 10 and 3 in that order and position 7, tops 50, 20 and 10 match, so the result is 3.
    /// </summary>
    int SetGuildCratesLeaderboard()
    {
        int initIndex = 0; //el primer div siempre es el 0 para el top
        int currentPool = 0;

        rankGuildTexts[initIndex].text = GetLastTopScore().ToString() + " " + LocalizationManager.GetTranslation("MainMenu/Events/Points");
        // Crate 0 stays current only while the highest threshold is at least the guild's points,
        // since ShouldShowLeaderboard allows them to be equal.
        currentPool = (GetLastTopScore() >= guildEventPoints) ? initIndex : currentPool;

        string topText = LocalizationManager.GetTranslation("MainMenu/Events/Top");
        InitCrateGuildReward(initIndex, GetLastTopScoreIndex());
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position < 0) //take top positions
            {
                initIndex++;
                if (!string.IsNullOrEmpty(topText))
                {
                    rankGuildTexts[initIndex].text = topText.Replace("{[0]}", eventData.guildPrizesData[i].TopPosition.ToString());
                }

                currentPool = GuildIsOverTop(eventData.guildPrizesData[i].TopPosition) ? initIndex : currentPool;

                InitCrateGuildReward(initIndex, i);
            }
        }

        return currentPool;
    }

    /// <summary>
    /// A new crate is parented to its anchor with local position and scale reset, so it sits
    /// exactly on the anchor.
    /// </summary>
    void InitCrateGuildReward(int crateIndex, int rewardIndex)
    {
        if (cratesGuildReward[crateIndex] == null)
        {
            cratesGuildReward[crateIndex] = Instantiate(manager.playerData.crateUiPrefab.Load() as CrateUI);
            cratesGuildReward[crateIndex].transform.parent = cratesGuildRewardPositions[crateIndex].transform;
            cratesGuildReward[crateIndex].transform.localPosition = Vector3.zero;
            cratesGuildReward[crateIndex].transform.localScale = Vector3.one;
        }
        cratesGuildReward[crateIndex].Setup(manager.manager.menuSprites, eventData.guildPrizesData[rewardIndex].GetPrizeSprite());
    }

    void SetupBonusPoints()
    {
        bonusPointsText.gameObject.SetActive(false);
    }

    public void SetupGuildBar() {

        if (eventData == null)
        {
            return;
        }

        SetGuildPoints();

        // Only the points text is refreshed for players without a guild or before any leaderboard
        // data exists.
        if (!manager.playerData.isInGuild || manager.playerData.guildsLeaderboard == null || manager.playerData.guildsLeaderboard.Count == 0)
        {
            return;
        }

        SetupGuildCrates();

        if (ShouldShowLeaderboard())
        {
            SetupGuildBarLeaderboard();
        }
        else
        {
            SetupGuildBarFixedGoals();
        }
    }

    /// <summary>
    /// Each prize segment is 60 bar units: fill = 60 * (progress inside the segment / segment
    /// width) + 60 * segment index. With thresholds 100, 300 and 600 and 350 points the segment is
    /// 2, progress is 50 of 300 and fill is 10 + 120 = 130.
    /// </summary>
    private void SetupGuildBarFixedGoals()
    {
        int currentPool = UpdateGuildPointsPrizes();

        int lastTopScoreIndex = GetLastTopScoreIndex();
        // The segment is capped at the highest points prize, and points above that threshold are
        // capped too, so the bar stops at its end.
        if (currentPool > lastTopScoreIndex)
        {
            currentPool = lastTopScoreIndex;
        }

        bool beyondLeaderboardBoundary = guildEventPoints > eventData.guildPrizesData[lastTopScoreIndex].Position;

        int guildPoints = (beyondLeaderboardBoundary) ? eventData.guildPrizesData[lastTopScoreIndex].Position : guildEventPoints;

        float pointsToPrize = (currentPool == 0) ? guildPoints : guildPoints - eventData.guildPrizesData[currentPool - 1].Position;
        float prizeNeeded = (currentPool == 0) ? eventData.guildPrizesData[currentPool].Position : eventData.guildPrizesData[currentPool].Position - eventData.guildPrizesData[currentPool - 1].Position;

        float percentReached = (pointsToPrize * 60) / prizeNeeded + currentPool * 60;
        SetGuildScoreBar(percentReached);
    }

    /// <summary>
    /// Rank mode keeps the same 60-unit segments, starting at segment 1 with progress measured
    /// against a 100-place span.
    /// </summary>
    private void SetupGuildBarLeaderboard()
    {
        int currentPool = 1; //so it can show 3 prizes below
        float pointsToPrize = 100 - guildLeaderboardPosition;
        if (pointsToPrize < 0)
        {
            pointsToPrize = 0;
        }

        float prizeNeeded = 100; //for show 4 divisions always
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            // The last matching rank prize in list order wins. With rank prizes at indices 4 to 7
            // for tops 50, 20, 10 and 3 and position 7, index 6 wins: segment 3, progress 3 of 10,
            // fill 18 + 180 = 198.
            if (eventData.guildPrizesData[i].Position < 0 && guildLeaderboardPosition >= 0 && guildLeaderboardPosition < eventData.guildPrizesData[i].TopPosition)
            {
                currentPool = i - 3;

                // The guild holds the last place of that tier, so no progress is shown inside the
                // segment.
                if (guildLeaderboardPosition + 1 == eventData.guildPrizesData[i].TopPosition)
                {
                    pointsToPrize = 0;
                    prizeNeeded = 1;
                }
                else
                {
                    pointsToPrize = eventData.guildPrizesData[i].TopPosition - guildLeaderboardPosition;
                    prizeNeeded = eventData.guildPrizesData[i].TopPosition;
                }
            }
        }

        float percentReached = (pointsToPrize * 60) / prizeNeeded + currentPool * 60;
        SetGuildScoreBar(percentReached);
    }

    /// <summary>
    /// The bar's y scale takes the value directly, and the end marker moves up by value / 100 from
    /// -1.44: a value of 130 puts it at -0.14.
    /// </summary>
    void SetGuildScoreBar(float finalValue)
    {
        guildRankBar.transform.localScale = new Vector3(guildRankBar.transform.localScale.x, finalValue, guildRankBar.transform.localScale.z);
        guildRankBarEnd.transform.localPosition = new Vector3(guildRankBarEnd.transform.localPosition.x, -1.44f + finalValue / 100f, guildRankBarEnd.transform.localPosition.z);
    }

    void SetGuildPoints()
    {
        guildPointsText.text = guildEventPoints.ToString();
    }

    /// <summary>
    /// Returns the first points prize the guild has not reached yet, or the last index when every
    /// one is reached or none is set.
    /// </summary>
    int UpdateGuildPointsPrizes()
    {
        if (eventData == null || eventData.guildPrizesData == null || eventData.guildPrizesData.Count == 0)
        {
            return 0;
        }

        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position >= 0 && guildEventPoints < eventData.guildPrizesData[i].Position)
            {
                return i;
            }
        }
        return eventData.guildPrizesData.Count - 1;
    }

    public void OnClickLeaderboard() {

        if (leaderboardPopup == null)
        {
            leaderboardPopup = Instantiate(leaderboardPopupPrefab.Load() as EventLeaderboardPopup);
            leaderboardPopup.transform.parent = gameObject.transform;
            leaderboardPopup.startPos = leaderboardButtonHolder.transform;
            leaderboardPopup.shade = manager.shade;
        }

        // Setup runs right after the opening coroutine starts, so the list is filled during the
        // open animation.
        StartCoroutine(leaderboardPopup.OpenPopup(0.15f));
        leaderboardPopup.Setup(manager, manager.playerData.guildsLeaderboard);
    }

    /// <summary>
    /// Because positions count from 0, a position below topValue lies inside the top topValue
    /// places.
    /// </summary>
    bool GuildIsOverTop(int topValue)
    {
        return guildLeaderboardPosition >= 0 && guildLeaderboardPosition < topValue;
    }

    /// <summary>
    /// Returns the largest TopPosition among rank prizes, or -1 when there are none.
    /// </summary>
    int GetFirstTop()
    {
        int firstTopScore = -1;
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position < 0 && eventData.guildPrizesData[i].TopPosition > firstTopScore)
            {
                firstTopScore = eventData.guildPrizesData[i].TopPosition;
            }
        }
        return firstTopScore;
    }

    /// <summary>
    /// Returns the highest points threshold, or -1 when there are no points prizes.
    /// </summary>
    int GetLastTopScore()
    {
        int lastTopScore = -1;
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position >= 0 && lastTopScore < eventData.guildPrizesData[i].Position)
            {
                lastTopScore = eventData.guildPrizesData[i].Position;
            }
        }
        return lastTopScore;
    }

    /// <summary>
    /// Returns the index of GetLastTopScore's prize, keeping the first one on a tie, and 0 when
    /// there are no points prizes.
    /// </summary>
    int GetLastTopScoreIndex()
    {
        int lastTopScore = -1;
        int lastTopScoreIndex = 0;
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position >= 0 && lastTopScore < eventData.guildPrizesData[i].Position)
            {
                lastTopScore = eventData.guildPrizesData[i].Position;
                lastTopScoreIndex = i;
            }
        }
        return lastTopScoreIndex;
    }

    /// <summary>
    /// True only when exactly four rank prizes are configured.
    /// </summary>
    bool EventLeaderboardSetted() {
        int topScore = 0;
        for (int i = 0; i < eventData.guildPrizesData.Count; i++)
        {
            if (eventData.guildPrizesData[i].Position < 0)
            {
                topScore++;
            }
        }
        return (topScore == 4);
    }

    public bool ShouldShowLeaderboard()
    {
        // With no points prizes GetLastTopScore is -1, so only the four-rank-prize check decides.
        return (guildEventPoints >= GetLastTopScore() && EventLeaderboardSetted());
    }
}
