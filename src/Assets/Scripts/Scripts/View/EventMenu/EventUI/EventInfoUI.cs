/*
 * Fills the event panel's name, planet, faction and guild widgets, counts down the event's
 * remaining time each frame, and opens a reward popup on request. Setup decides whether the
 * countdown runs. Update writes the formatted time to this panel and the planet widget, and when
 * time runs out a coroutine hides the active-event view, waits, then asks the manager to refresh
 * rewards and the display.
 */
using I2.Loc;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class EventInfoUI : MonoBehaviour
{
    public EventPlanetUI planetUI;
    public EventFactionsUI factionsUI;
    public EventGuildUI guildUI;
    public Localize eventNameLocText;
    public TextMeshPro timeleftText;

    [DelayedAssetType(typeof(EventRewardPopup))]
    public DelayedAsset rewardInfoPopupPrefab;
    private EventRewardPopup rewardInfoPopup;

    private EventsMenuManager manager;
    private TimedEventMainData eventData;
    /// <summary>
    /// Set the first time the countdown goes negative, so TimerFinished starts at most once; this
    /// class never clears it.
    /// </summary>
    private bool eventEndAlreadyCalled = false;
    private bool timerActive = true;

    #region Setup

    public void Setup(EventsMenuManager manager, TimedEventMainData eventData)
    {
        this.manager = manager;
        this.eventData = eventData;

        // The countdown pauses only when the shown event differs from the player's active one; a
        // null event or no active event leaves it on.
        if (eventData != null && manager.playerData.activeEventData != null && manager.playerData.activeEventData.UniqueId != eventData.UniqueId)
        {
            timerActive = false;
        }
        else
        {
            timerActive = true;
        }

        // With no event, a fallback name is shown and every sub-widget is hidden; returning here
        // skips their Setup calls, which read eventData.
        if (eventData == null)
        {
            eventNameLocText.SetTerm("MainMenu/Events/NoEvent");
            planetUI.gameObject.SetActive(false);
            factionsUI.gameObject.SetActive(false);
            guildUI.gameObject.SetActive(false);
            timeleftText.gameObject.SetActive(false);
            return;
        }

        eventNameLocText.SetTerm("Event_Description/Event/" + eventData.UniqueId);

        planetUI.gameObject.SetActive(true);
        factionsUI.gameObject.SetActive(true);
        guildUI.gameObject.SetActive(true);
        timeleftText.gameObject.SetActive(true);

        planetUI.Setup(manager, eventData);
        factionsUI.Setup(manager.cardSprites, eventData, manager.playerData.faction0Points, manager.playerData.faction1Points);
        guildUI.Setup(manager, eventData);
    }

    #endregion

    #region Callbacks

    public void OnClickEventRewardInfo()
    {
        // The popup is created on first use, parented under this panel, and reused afterwards.
        if (rewardInfoPopup == null)
        {
            rewardInfoPopup = Instantiate(rewardInfoPopupPrefab.Load() as EventRewardPopup);
            rewardInfoPopup.transform.parent = gameObject.transform;
            rewardInfoPopup.shade = manager.shade;
        }

        rewardInfoPopup.gameObject.SetActive(true);
        StartCoroutine(rewardInfoPopup.OpenPopup(0.15f, manager, eventData));
    }

    #endregion

    #region Logic
    private IEnumerator TimerFinished()
    {
        // Turned off during the two-second wait so Update leaves the display alone while the
        // manager refreshes it.
        timerActive = false;
        manager.eventActiveUI.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(2);
        manager.CheckIfNeedToUpdateRunRewards();
        manager.RefreshEventDisplay();

        timerActive = true;
    }

    private string GetTimeString(TimeSpan ts)
    {
        // For example, 1 day 5 hours gives "1d 5h", 3 hours 20 minutes gives "3h 20m", and 0 hours
        // 4 minutes 9 seconds gives "4m 9s".
        if (ts.Days >= 1)
        {
            return string.Format("{0:0}d {1:0}h", ts.Days, ts.Hours);
        }

        if (ts.Hours == 0)
        {
            return string.Format("{0:0}m {1:0}s", ts.Minutes, ts.Seconds);
        }

        return string.Format("{0:0}h {1:0}m", ts.Hours, ts.Minutes);
    }
    #endregion

    #region Update
    private void Update()
    {
        if (timerActive && eventData != null)
        {
            TimeSpan elapse = manager.playerData.EventTimeLeft(eventData);

            if (elapse.TotalMilliseconds < 0)
            {
                if (eventEndAlreadyCalled)
                {
                    return;
                }
                eventEndAlreadyCalled = true;

                StartCoroutine(TimerFinished());
            }
            else
            {
                planetUI.SetTimer(GetTimeString(elapse));
                timeleftText.text = GetTimeString(elapse);
            }
        }
    }
    #endregion
}
