/*
 * Runs the events menu. It picks the event to show, uses the event's dates and the player's run
 * record to decide whether that event is active or finished, and sends it to one of the display
 * helpers, which toggle eventActiveUI and eventRewardsUI and set the faction winner text.
 * SetupMenu first starts prize resolution: the run prize, and then guild rewards either in that
 * request's callback or directly. Only after that does it draw the screen. For finished events,
 * coroutines poll every half second until the prize data arrives. Claim methods open the rewards
 * popup behind a spinner and redraw on success. A faction refresh sets a flag that Update reads to
 * push the points into the bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventsMenuManager : BaseMenu
{
    public EventInfoUI eventInfoUI;
    public EventActiveUI eventActiveUI;
    public EventRewardsUI eventRewardsUI;
    public Shade shade;

    private bool refreshedFactionPoints;

    public enum ActiveEventState
    {
        //if there's no data for the event
        NotEntered,
        //if has no hero set
        SelectWarlord,
        //if has hero, but no deck
        SelectDeck,
        //if is playing
        Playing,
        //if is finished
        Finished
    }

    public override void SetupMenu()
    {
        // Stores a reference to this menu in playerData.eventMenu.
        playerData.eventMenu = this;
        
        manager.buttonsManager.Setup(MainMenuButtons.MainMenuButtonsStatus.normal);
        menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Events");

        //Need to check here if has reward to collect
        CheckIfNeedToUpdateRunRewards();

        // The prize requests started just above are asynchronous, so this redraw can land in a
        // loading state. The polling coroutines then show the prize once it arrives.
        RefreshEventDisplay();
    }

    public void RefreshEventDisplay()
    {
        TimedEventMainData eventToDisplay = playerData.GetEventToDisplay();

        // This runs before the null check, so the info panel is activated and given the event even
        // when there is no event.
        DisplayEventInfo(eventToDisplay);

        if (eventToDisplay == null)
        {
            DisplayNoEventAvailable();
            return;
        }

        ProcessPlayerEvent(playerData.playerEventData, eventToDisplay);
        CustomDebug.Log("Event to display: " + eventToDisplay.UniqueId);
    }

    public void CheckIfNeedToUpdateRunRewards()
    {
        // The guild check runs either here or in the ResolveArenaPrize callback, never in both.
        // This way the run prize request and the guild request run one after the other.
        if (NeedToUpdateRunEventPrize(playerData.playerEventData))
        {
            UpdateCurrentRunPrize();
        }
        else
        {
            CheckIfNeedToUpdateGuildRewards();
        }
    }

    public void CheckIfNeedToUpdateGuildRewards()
    {
        if (NeedToUpdateGuildEventData())
        {
            UpdateGuildEventData();
        }
    }

    public void ResetFactionPoints()
    {
        playerData.ResetFactionPoints();
        RefreshFactionPoints();
    }

    #region searchingCases
    void ProcessPlayerEvent(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        // An event outside its date window is treated as finished.
        if (!playerData.IsEventAvailableByDate(eventToDisplay))
        {
            ProcessFinishedEvent(playerEventData, eventToDisplay);
            return;
        }

        //process active event
        ProcessActiveEvent(playerEventData, eventToDisplay);
    }

    void ProcessFinishedEvent(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        // The order matters. Every ticket refund case also has AmountPaid above 0, so checking
        // NeedsToGetRunPrize first would swallow the refund.
        if (NeedsToGetTicketsRunPrize(playerEventData))
        {
            DisplayTicketRefundPrize(playerEventData, eventToDisplay);
            return;
        }

        if (NeedsToGetRunPrize(playerEventData))
        {
            StartCoroutine(ProcessCurrentRunPrize(playerEventData, eventToDisplay));
            return;
        }

        // The guild prize is only considered when the player has no paid run for this event.
        if (NeedsToGetGuildPrize(eventToDisplay))
        {
            //need to get prize from event that ended
            StartCoroutine(ProcessCurrentGuildPrize(eventToDisplay));
            return;
        }

        DisplayNoPrizeEventFinish(eventToDisplay);
    }

    void ProcessActiveEvent(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        // Finished, and any value not listed, shows the run prize screen.
        switch (GetCurrentActiveEventState(playerEventData))
        {
            case ActiveEventState.NotEntered:
                DisplayEventNotEntered(playerEventData, eventToDisplay);
                break;
            case ActiveEventState.SelectWarlord:
                DisplayEventSelectingWarlord(playerEventData, eventToDisplay);
                break;
            case ActiveEventState.SelectDeck:
                DisplayEventSelectingDeck(playerEventData, eventToDisplay);
                break;
            case ActiveEventState.Playing:
                DisplayEventPlaying(playerEventData, eventToDisplay);
                break;
            case ActiveEventState.Finished:
            default:
                DisplayCurrentRunPrize(playerEventData, eventToDisplay);
                break;
        }
    }

    /// <summary>
    /// The checks run in order and the first match wins. For example, a record with an event ID,
    /// AmountPaid 100, a hero and an empty deck ID returns SelectDeck, even if EventCompletedFlag
    /// is set.
    /// </summary>
    ActiveEventState GetCurrentActiveEventState(PlayerTimedEventData playerEventData)
    {
        //if is not set, or player still not paid for entry
        if (string.IsNullOrEmpty(playerEventData.TimedEventID) || playerEventData.AmountPaid <= 0)
        {
            return ActiveEventState.NotEntered;
        }

        //if is not hero set
        if (string.IsNullOrEmpty(playerEventData.PlayerHeroId))
        {
            return ActiveEventState.SelectWarlord;
        }

        //if is not deck set
        if (string.IsNullOrEmpty(playerEventData.PlayerDeckId))
        {
            return ActiveEventState.SelectDeck;
        }

        //if event is completed
        if (playerEventData.EventCompletedFlag)
        {
            return ActiveEventState.Finished;
        }

        return ActiveEventState.Playing;
    }

    /// <summary>
    /// Shows the run prize at once if PrizeArray is already filled. Otherwise it shows the loading
    /// view and checks again every 0.5 seconds for as long as the prize is empty. The this == null
    /// test uses Unity's destroyed-object equality, so the loop ends once the menu object is
    /// destroyed.
    /// </summary>
    IEnumerator ProcessCurrentRunPrize(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        //need to get prize from event that ended
        if (CurrentPrizeRunSetted(playerEventData))
        {
            DisplayCurrentRunPrize(playerEventData, eventToDisplay);
            yield break;
        }

        DisplayLoadingPrizeEventFinish(eventToDisplay);

        while (!CurrentPrizeRunSetted(playerEventData))
        {
            yield return new WaitForSeconds(0.5f);

            if (this == null)
            {
                yield break;
            }
        }

        DisplayCurrentRunPrize(playerEventData, eventToDisplay);
    }


    /// <summary>
    /// Works like ProcessCurrentRunPrize, but waits for an entry keyed by the event's UniqueId in
    /// the clan's eventRewards.
    /// </summary>
    IEnumerator ProcessCurrentGuildPrize(TimedEventMainData eventToDisplay)
    {
        if (CurrentPrizeGuildEventSetted(eventToDisplay.UniqueId))
        {
            //need to get prize from event that ended
            DisplayGuildEventPrize(eventToDisplay);
            yield break;
        }

        DisplayLoadingPrizeEventFinish(eventToDisplay);

        while (!CurrentPrizeGuildEventSetted(eventToDisplay.UniqueId))
        {
            yield return new WaitForSeconds(0.5f);
            if (this == null)
            {
                yield break;
            }
        }

        //need to get prize from event that ended
        DisplayGuildEventPrize(eventToDisplay);
    }

    public void ResetEventData()
    {
        // The spinner stays up until the reset callback runs. The callback stops it, starts a
        // faction point refresh and redraws the menu.
        manager.blockingOverlay.StartSpinning(true, true, true);
        playerData.ResetPlayerEventData(() =>
        {
            manager.blockingOverlay.StopSpinning();
            ResetFactionPoints();
            RefreshEventDisplay();
        });
    }
    #endregion

    #region DisplayUI
    void DisplayEventInfo(TimedEventMainData eventToDisplay)
    {
        eventInfoUI.gameObject.SetActive(true);
        eventInfoUI.Setup(this, eventToDisplay);
    }

    void DisplayNoEventAvailable()
    {
        CustomDebug.Log("No event available");
        eventActiveUI.gameObject.SetActive(false);
        eventRewardsUI.gameObject.SetActive(false);
    }

    void DisplayNoPrizeEventFinish(TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(false);
        eventRewardsUI.gameObject.SetActive(true);
        eventRewardsUI.DisplayEventEndNoPrize();
        // Passing false shows the winner text with its first child hidden.
        eventInfoUI.factionsUI.SetWonFactionName(false, eventToDisplay);
    }

    void DisplayLoadingPrizeEventFinish(TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(false);
        eventRewardsUI.gameObject.SetActive(true);
        eventRewardsUI.DisplayPrizeLoading();
        eventInfoUI.factionsUI.SetWonFactionName(false, eventToDisplay);
    }

    void DisplayTicketRefundPrize(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(true);
        eventRewardsUI.gameObject.SetActive(true);
        eventRewardsUI.DisplayCollectTickets(playerEventData);
        // A ticket refund reuses the Finished layout of the active panel.
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.Finished);
        eventInfoUI.factionsUI.HideFactionWonText();
    }

    void DisplayCurrentRunPrize(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(true);
        eventRewardsUI.gameObject.SetActive(true);
        eventRewardsUI.DisplayCollectPrize(eventToDisplay, playerEventData);
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.Finished);
        eventInfoUI.factionsUI.HideFactionWonText();
    }

    void DisplayGuildEventPrize(TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(false);
        eventRewardsUI.gameObject.SetActive(true);
        // GetLodgePrize indexes eventRewards directly. Both paths through ProcessCurrentGuildPrize
        // reach this only after CurrentPrizeGuildEventSetted has found the key.
        eventRewardsUI.DisplayCollectGuildPrize(eventToDisplay, GetLodgePrize(eventToDisplay));
        eventInfoUI.factionsUI.SetWonFactionName(true, eventToDisplay);
    }

    void DisplayEventSelectingWarlord(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        DisplayActiveEventNormalState(eventToDisplay);
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.SelectWarlord);
    }

    void DisplayEventSelectingDeck(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        DisplayActiveEventNormalState(eventToDisplay);
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.SelectDeck);
    }

    void DisplayEventPlaying(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        DisplayActiveEventNormalState(eventToDisplay);
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.Playing);
    }

    void DisplayEventNotEntered(PlayerTimedEventData playerEventData, TimedEventMainData eventToDisplay)
    {
        DisplayActiveEventNormalState(eventToDisplay);
        eventActiveUI.Setup(eventToDisplay, playerEventData, ActiveEventState.NotEntered);
    }

    void DisplayActiveEventNormalState(TimedEventMainData eventToDisplay)
    {
        eventActiveUI.gameObject.SetActive(true);
        eventRewardsUI.gameObject.SetActive(false);
    }

    public void DisplayChooseDeck()
    {
        //we have to pass the event data in case is first time playing and eventInfo don't have data yet
        eventActiveUI.DisplayChooseDeck(playerData.GetEventToDisplay());
    }
    #endregion

    #region checkingCases    
    bool CurrentPrizeRunSetted(PlayerTimedEventData playerEventData)
    {
        // A null PrizeArray and an empty one both count as no prize.
        if (playerEventData.PrizeArray != null && playerEventData.PrizeArray.Count > 0)
        {
            return true;
        }

        return false;
    }

    bool CurrentPrizeGuildEventSetted(string eventToDisplayId)
    {
        // Returns false when guildGroupData or eventRewards is null, or when eventRewards has no
        // entry for the given ID.
        if (playerData.guildGroupData != null && playerData.guildGroupData.clanData.eventRewards != null && playerData.guildGroupData.clanData.eventRewards.ContainsKey(eventToDisplayId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true for a guild member whose eventRating is at least minPointsForLodgeReward, when
    /// either rewards are already stored for this event or the lodge's ended event still lacks
    /// rewards. In the second case the coroutine waits for them.
    /// </summary>
    bool NeedsToGetGuildPrize(TimedEventMainData eventToDisplay)
    {
        if (!playerData.isInGuild)
        {
            return false;
        }

        if (playerData.eventRating < GameStaticData.minPointsForLodgeReward)
        {
            CustomDebug.LogWarning("Player doesn't have enough event rating to collect lodge prize");
            return false;
        }

        //need to get prize from event that ended
        if (CurrentPrizeGuildEventSetted(eventToDisplay.UniqueId))
        {
            return true;
        }

        if (NeedToUpdateGuildEventData())
        {
            CustomDebug.LogWarning("Waiting for event rewards to be updated");
            return true;
        }

        return false;
    }

    bool NeedsToGetRunPrize(PlayerTimedEventData playerEventData)
    {
        return playerEventData.AmountPaid > 0;
    }

    bool NeedsToGetTicketsRunPrize(PlayerTimedEventData playerEventData)
    {
        // True only when the run was paid for, AttemptsLeft is exactly 3 and CurrentStage is below
        // 12. For example, AttemptsLeft 2 fails this check and falls through to the run prize.
        return playerEventData.AmountPaid > 0 && playerEventData.AttemptsLeft == 3 && playerEventData.CurrentStage < 12;
    }

    /// <summary>
    /// True only when the player is in a guild, the clan's currentevent is found in eventsData,
    /// that event is past its dates and no rewards are stored for it yet. Every other case returns
    /// false, with a log line for most of them.
    /// </summary>
    bool NeedToUpdateGuildEventData()
    {
        if (!playerData.isInGuild)
        {
            return false;
        }

        if (playerData.guildGroupData == null || playerData.guildGroupData.clanData == null)
        {
            CustomDebug.LogError("guild Group Data = null");
            return false;
        }

        if (string.IsNullOrEmpty(playerData.guildGroupData.clanData.currentevent))
        {
            CustomDebug.Log("No event set for lodge");
            return false;
        }

        TimedEventMainData currentLodgeEventData = GetTimedEventDataWithID(playerData.guildGroupData.clanData.currentevent);

        if (currentLodgeEventData == null)
        {
            CustomDebug.LogError("Can't find data for guild event");
            return false;
        }

        if (playerData.IsEventAvailableByDate(currentLodgeEventData))
        {
            return false;
        }

        CustomDebug.LogWarning("Event is out of date!");

        //need to get prize from event that ended
        if (CurrentPrizeGuildEventSetted(currentLodgeEventData.UniqueId))
        {
            CustomDebug.Log("Guild prizes already set");
            return false;
        }

        CustomDebug.Log("Guild prizes not set");
        return true;
    }

    /// <summary>
    /// True only when the record's event ID is found in eventsData, the event has ended, PrizeArray
    /// is still empty and AmountPaid is above 0. A null record returns false.
    /// </summary>
    bool NeedToUpdateRunEventPrize(PlayerTimedEventData playerEventData)
    {
        if (playerEventData == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(playerEventData.TimedEventID))
        {
            CustomDebug.Log("Player still not played event");
            return false;
        }

        TimedEventMainData lodgeEventData = GetTimedEventDataWithID(playerEventData.TimedEventID);

        if (lodgeEventData == null)
        {
            CustomDebug.LogError("Can't find data for guild event");
            return false;
        }

        if (playerData.IsEventAvailableByDate(lodgeEventData))
        {
            return false;
        }

        CustomDebug.LogWarning("Event is out of date!");

        //need to get prize from event that ended
        if (CurrentPrizeRunSetted(playerEventData))
        {
            CustomDebug.Log("Guild prizes already set");
            return false;
        }

        //need to get prize from event that ended
        if (!NeedsToGetRunPrize(playerEventData))
        {
            return false;
        }

        CustomDebug.Log("Run prizes not set");
        return true;
    }
    #endregion

    /// <summary>
    /// A linear search over playerData.eventsData. The first ID match is returned, and null is
    /// returned when nothing matches.
    /// </summary>
    TimedEventMainData GetTimedEventDataWithID(string timedEventID)
    {
        TimedEventMainData chosenEvent = null;
        for (int i = 0; i < playerData.eventsData.Count; i++)
        {
            if (playerData.eventsData[i].UniqueId == timedEventID)
            {
                chosenEvent = playerData.eventsData[i];
                break;
            }
        }

        return chosenEvent;
    }
    #region FirebaseChecking   

    /// <summary>
    /// Nothing happens when there is no event to display. The request is asynchronous, and its
    /// callback only raises refreshedFactionPoints.
    /// </summary>
    void RefreshFactionPoints()
    {
        TimedEventMainData eventToDisplay = playerData.GetEventToDisplay();
        if (eventToDisplay != null)
        {
            CustomDebug.Log("Update factions values from Firebase");
            playerData.firebaseDataManager.GetFactionValues(eventToDisplay.UniqueId, () =>
            {
                // The flag is never cleared, so from the first callback on, Update reapplies the
                // stored points every frame.
                refreshedFactionPoints = true;
            });
        }
    }

    void UpdateGuildEventData()
    {
        playerData.CheckGuildArenaPrize();
    }

    void UpdateCurrentRunPrize()
    {
        // The callback returns early if the menu has been destroyed in the meantime. Otherwise it
        // goes on to the guild reward check.
        playerData.ResolveArenaPrize(() =>
        {
            if (this == null)
            {
                return;
            }

            CheckIfNeedToUpdateGuildRewards();
        });
    }
    #endregion

    #region Callbacks
    public void ClaimRefundTickets()
    {
        manager.blockingOverlay.StartSpinning(true, true, true);

        // On success the spinner stops, the gems and money display refreshes and the menu redraws.
        // On failure only the spinner stops.
        playerData.ClaimTicketRefund(() =>
        {
            manager.blockingOverlay.StopSpinning();
            manager.SetGemsAndMoney();
            RefreshEventDisplay();
        },
        () =>
        {
            manager.blockingOverlay.StopSpinning();
        });
    }

    public void ClaimReward(int crateSprite)
    {
        // The popup opens before the request is sent. On success SetupRewardsMenu fills it and
        // redraws the menu; on failure CloseRewardsMenu closes it.
        OpenRewardsMenu(crateSprite);

        playerData.ClaimArenaPrize(
            (List<ObtainableItemReward> rewards, int tierReward) =>
            {
                SetupRewardsMenu(rewards);
            },
            () =>
            {
                CloseRewardsMenu();
            });
    }

    public void ClaimRewardGuild(int crateSprite)
    {
        OpenRewardsMenu(crateSprite);

        playerData.ClaimGuildArenaPrize(
            (List<ObtainableItemReward> rewards, int tierReward) =>
            {
                // A guild claim also resets the faction points before the rewards are shown.
                ResetFactionPoints();
                SetupRewardsMenu(rewards);
            },
            () =>
            {
                CloseRewardsMenu();
            });
    }

    void OpenRewardsMenu(int crateSprite)
    {
        manager.OpenRewardsMenu(crateSprite, CardArmy.Neutral, CardExpansionType.NoExpansion);
        manager.blockingOverlay.StartSpinning(true, true, true);
    }

    void CloseRewardsMenu()
    {
        manager.blockingOverlay.StopSpinning();
        manager.CloseRewardsPopup(true);
    }

    void SetupRewardsMenu(List<ObtainableItemReward> rewards)
    {
        manager.blockingOverlay.StopSpinning();
        //set player card data
        manager.SetExperience();
        manager.SetupRewardsMenu(rewards, 0);
        RefreshEventDisplay();
    }
    #endregion
    /// <summary>
    /// Run prizes are searched by CatalogItem first. A match's PrizeSprite string is parsed as a
    /// CratePrizeSprite name, and Enum.Parse throws on a name the enum lacks. With no break, the
    /// last match wins. Guild prizes are searched only when no run prize matched, and the result
    /// falls back to 0 when nothing matches.
    /// </summary>
    public int GetCrateSprite(TimedEventMainData eventData, string crateId)
    {
        int sprite = -1;

        for (int i = 0; i < eventData.prizesData.Count; i++)
        {
            if (eventData.prizesData[i].PrizeData.CatalogItem == crateId)
            {
                sprite = (int)(CratePrizeSprite)Enum.Parse(typeof(CratePrizeSprite), eventData.prizesData[i].PrizeData.PrizeSprite);
            }
        }

        if (sprite < 0)
        {
            for (int i = 0; i < eventData.guildPrizesData.Count; i++)
            {
                if (eventData.guildPrizesData[i].Prize == crateId)
                {
                    sprite = eventData.guildPrizesData[i].PrizeSprite;
                }
            }
        }

        if (sprite < 0)
        {
            sprite = 0;
        }

        return sprite;
    }

    List<WinPrize> GetLodgePrize(TimedEventMainData eventData)
    {
        // The reward array for this event is copied into a new list.
        List<WinPrize> prizes = new List<WinPrize>(manager.playerData.guildGroupData.clanData.eventRewards[eventData.UniqueId].RewardArray);

        return prizes;
    }

    #region Popup
    /// <summary>
    /// The popup is activated before its 0.15-second open animation. ClosePopup deactivates it only
    /// after the close animation.
    /// </summary>
    public IEnumerator OpenPopup(PopupMenu popup)
    {
        popup.gameObject.SetActive(true);
        yield return popup.OpenPopup(0.15f);
    }

    public IEnumerator ClosePopup(PopupMenu popup)
    {
        yield return popup.ClosePopup(0.15f);
        popup.gameObject.SetActive(false);
    }
    #endregion

    private void Update()
    {
        if (refreshedFactionPoints && eventInfoUI != null && eventInfoUI.factionsUI != null)
        {
            // playerData.faction0Points drives the faction 1 bar and faction1Points drives the
            // faction 2 bar.
            eventInfoUI.factionsUI.UpdateFactionCounter(playerData.faction0Points, playerData.faction1Points);
        }
    }
}
