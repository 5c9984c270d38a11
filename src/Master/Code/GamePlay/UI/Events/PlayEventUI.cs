/*
 * Shows the player's progress in a timed event and handles starting and cancelling a match search.
 * Setup stores the manager and event data and redraws the progress: lost-life and stage markers
 * are toggled by index against AttemptsLeft and CurrentStage. One crate preview per stagesCrates
 * anchor is created lazily and lit according to the highest prize tier reached. SetSearching
 * slides the search box in and hides the surrounding menu UI. ClickCancelSearch restores that UI,
 * slides the box back through RemoveCancel and asks the menu manager to cancel; the
 * searchingBattle flag blocks a cancel when no search is running.
 */
using UnityEngine;
using Photon.Pun;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class PlayEventUI : MonoBehaviour
{
    public TextMeshPro battleText;
    public GameObject currentEventInfo;

    public GameObject[] lifeLosts;
    public GameObject[] stages;

    public GameObject[] stagesCrates;

    public TextMeshPro playMultText;
    public TextMeshPro victoriesText;

    // CancelButton it's been added to PlayEventUI to replicate PlayButton animation when exiting search by canceling.
    public GameObject searchBox;
    public float searchBoxStartX;
    public float searchBoxEndX;

    private EventsMenuManager manager;
    private TimedEventMainData eventData;
    private PlayerTimedEventData playerEventData;

    /// <summary>
    /// The array is allocated once, on the first Setup, with one slot per stagesCrates anchor. Its
    /// CrateUI instances are created on first use and reused on later redraws.
    /// </summary>
    private CrateUI[] cratesReward;

    private Tweener searchBoxAnim;

    private bool searchingBattle;

    public void Setup(EventsMenuManager manager, TimedEventMainData eventData, PlayerTimedEventData playerEventData)
    {
        this.manager = manager;
        this.eventData = eventData;
        this.playerEventData = playerEventData;

        if (cratesReward == null)
        {
            this.cratesReward = new CrateUI[this.stagesCrates.Length];
        }

        ShowEventProgress();
    }

    private void ShowEventProgress()
    {
        // The multiplier text is shown only when the player paid more than the event's gem cost.
        playMultText.gameObject.SetActive(playerEventData.AmountPaid > eventData.CostInGems);
        victoriesText.gameObject.SetActive(true);
        victoriesText.text = LocalizationManager.GetTranslation("MainMenu/Friends/Profile/RankedMatchesWon") + playerEventData.CurrentStage.ToString();

        // With three markers and AttemptsLeft of 1, indices 1 and 2 are shown and index 0 is
        // hidden, so two lives appear lost.
        for (int i = 0; i < lifeLosts.Length; i++)
        {
            lifeLosts[i].gameObject.SetActive(playerEventData.AttemptsLeft <= i);
        }

        // A CurrentStage of 2 activates stages 0 and 1.
        for (int i = 0; i < stages.Length; i++)
        {
            stages[i].gameObject.SetActive(playerEventData.CurrentStage > i);
        }

        int currentPrize = GetCurrentEventPrizeIndex(playerEventData.CurrentStage);
        // prizesData is indexed with the crate index, so it needs at least as many entries as
        // stagesCrates.
        for (int i = 0; i < stagesCrates.Length; i++)
        {
            if (cratesReward[i] == null)
            {
                cratesReward[i] = Instantiate(manager.playerData.crateUiPrefab.Load() as CrateUI);
                cratesReward[i].transform.parent = stagesCrates[i].transform;
                cratesReward[i].transform.localPosition = Vector3.zero;
                cratesReward[i].transform.localScale = Vector3.one;
            }
            cratesReward[i].Setup(manager.manager.menuSprites, eventData.prizesData[i].PrizeData.GetPrizeSprite());

            // Tiers below the current one are faded, the current tier is highlighted and later
            // tiers stay normal. For example, with currentPrize 1, crate 0 is faded, crate 1 is
            // highlighted and crate 2 is normal.
            CrateUI.CrateStatus newStatus = CrateUI.CrateStatus.faded;
            if (currentPrize == i) {
                newStatus = CrateUI.CrateStatus.highlighted;
            } else {
                newStatus = (currentPrize < i) ? CrateUI.CrateStatus.normal : CrateUI.CrateStatus.faded;
            }
            cratesReward[i].SetLight(newStatus);
        }
    }

    /// <summary>
    /// Scans from the last tier down and returns the first tier whose StagePrize is at or below
    /// currentStage. For StagePrize values {0, 3, 6} and stage 4 it returns 1. It returns 0 when no
    /// tier is reached or the list is empty.
    /// </summary>
    int GetCurrentEventPrizeIndex(int currentStage) {
        for (int i = eventData.prizesData.Count - 1; i >= 0; i--) {
            if (currentStage >= eventData.prizesData[i].StagePrize) {
                return i;
            }
        }
        return 0;
    }

    public void ClickPlay()
    {
        // Presses are ignored while the menu is already waiting for an opponent.
        if (manager.manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        CustomDebug.Log("Play Event Battle!!");
        manager.manager.ShowProfileGroup(false);
        manager.manager.ShowCurrencyGroup(false);
        manager.manager.PlaySound(MenuSounds.StartBattle);
        manager.manager.ClickPlayEvent();
    }

    public void SetSearching()
    {
        searchingBattle = true;

        battleText.gameObject.SetActive(false);

        //if current tween exist kill it.
        if (searchBoxAnim != null)
        {
            searchBoxAnim.Kill();
        }
        searchBox.SetActive(true);
        // The box snaps to the start X before each slide, so the animation always begins from the
        // same place. Assigning a Vector2 keeps y but sets z to 0.
        searchBox.transform.position = new Vector2(searchBoxStartX, searchBox.transform.position.y);

        // The box slides to searchBoxEndX over 0.25 seconds with an OutQuint ease.
        searchBoxAnim = searchBox.transform.DOMoveX(searchBoxEndX, 0.25f).SetEase(Ease.OutQuint);
        manager.manager.buttonsManager.HideButtons();
        manager.manager.FadeTopBar(0);
        manager.eventInfoUI.guildUI.gameObject.SetActive(false);
    }

    public bool IsSearchingBattle()
    {
        return searchingBattle;
    }

    /// <summary>
    /// The box slides back to the start X in 0.1 seconds and the search flag is cleared; the box
    /// itself stays active.
    /// </summary>
    public void RemoveCancel()
    {
        if (searchBoxAnim != null)
        {
            searchBoxAnim.Kill();
        }
        searchBoxAnim = searchBox.transform.DOMoveX(searchBoxStartX, 0.1f).SetEase(Ease.InOutCubic);

        searchingBattle = false;
    }

    public void ClickCancelSearch()
    {
        // Cancelling only works after SetSearching has set the flag; otherwise a warning is
        // logged.
        if (!searchingBattle) {
            CustomDebug.LogWarning("Failed to cancel search because searching battle" + searchingBattle);
            return;
        }

        manager.manager.ShowProfileGroup(true);
        manager.manager.ShowCurrencyGroup(true);
        battleText.gameObject.SetActive(true);

        manager.manager.buttonsManager.ShowButtons();
        manager.manager.FadeTopBar(1);
        RemoveCancel();
        // The menu UI is restored and the search box is retracted before the menu manager is asked
        // to cancel the search.
        manager.manager.CancelSearch();

        manager.eventInfoUI.guildUI.gameObject.SetActive(true);
    }
}
