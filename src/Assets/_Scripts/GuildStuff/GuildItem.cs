/*
 * A guild list row that expands on click to show extra details. Initialize stores the ids and the
 * owning menu, then records the collapsed size and an expanded size. Click switches between the
 * two with a DOTween size animation that rebuilds the parent layout on every frame. The first
 * expansion fetches the spot count and then the score, and later expansions reuse the cached
 * score. Initialize must run first, because the helper properties reach through the stored menu.
 */
using DG.Tweening;
using I2.Loc;
using PlayFab.ClientModels;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GuildItem : MonoBehaviour
{
    public GameObject searchGuildContent, extraGuildContent;

    [SerializeField]
    protected TextMeshProUGUI guildLabel, descLabel;
    [SerializeField]
    protected Image badgeImage;
    [SerializeField]
    protected Image regionImage;
    [SerializeField]
    protected TextMeshProUGUI spotsLabel, rankLabel;

    public string clanId;
    protected string associatedId;
    /// <summary>
    /// A negative score means the leaderboard answer has not arrived yet, so Click shows "..."
    /// instead.
    /// </summary>
    private int score = -1;
    /// <summary>
    /// Set once a fetch has started so that reopening does not fetch again; the invite failure
    /// callback clears it so a later click retries.
    /// </summary>
    private bool scoreAsk;
    protected GuildsSearchMenu manager;
    
    /// <summary>
    /// These chain through manager, so they are usable only after Initialize has set it.
    /// </summary>
    protected PlayerDataManager playerData { get { return manager.manager.playerData; } }
    protected GameMenuManager gameMenuManager { get { return manager.manager.manager; } }
    protected GuildSubMenu guildsMenu { get { return manager.manager.guildsMenu; } }

    protected int spotsLeft;
    protected Boolean isInvite = false;
    protected Vector2 originalSizeDelta;
    protected Vector2 bigSizeDelta;

    public void Initialize(GuildsSearchMenu mgr, string clanId, string associatedId)
    {
        this.clanId = clanId;
        this.associatedId = associatedId;
        manager = mgr;
        if (extraGuildContent != null)
            extraGuildContent.SetActive(false);
        if (searchGuildContent != null)
            searchGuildContent.SetActive(true);
        originalSizeDelta = GetComponent<RectTransform>().sizeDelta;
        // The expanded size is 1.8 units taller; subclasses may overwrite both sizes after calling
        // this.
        bigSizeDelta = GetComponent<RectTransform>().sizeDelta + new Vector2(0, 1.8f);
    }

    public void ResetSize()
    {
        GetComponent<RectTransform>().sizeDelta = originalSizeDelta;
    }

    protected void UpdateSizeChange()
    {
        // Runs on each tween update so the parent layout group moves sibling rows while this row
        // grows or shrinks.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
    }

    public void Click()
    {
        gameMenuManager.PlaySound(MenuSounds.holoButton);
        if (extraGuildContent.activeSelf) //si ya esta abierto lo cierro
        {
            removeExtraContent();
        }
        else
        {
            GetComponent<RectTransform>().DOSizeDelta(bigSizeDelta, .25f).OnUpdate(UpdateSizeChange);

            // Passes this row's clanId to the menu before expanding.
            manager.hideOtherExtra(clanId);
            extraGuildContent.SetActive(true);
            // On reopening, show the cached score, or "..." while the callback is still pending,
            // and skip refetching.
            if (scoreAsk)
            {
                if (score < 0)
                    rankLabel.text = "...";
                else
                    rankLabel.text = score.ToString();
                return;
            }
            scoreAsk = true;
            // Invites ask for spots by clanId; on failure the row shows zero spots left and clears
            // scoreAsk so the next click tries again.
            if (isInvite)
            {
                playerData.GuildCheckSpots(clanId,checkedSpotsLeft =>
                   {
                       spotsLeft = checkedSpotsLeft;
                       SetSpotsLeftAndScore(spotsLeft);
                   }, () =>
                   {
                       spotsLeft = 0;
                       SetSpotsLeftAndScore(spotsLeft);
                       scoreAsk = false;
                   });
            }
            else
            {
                // Other rows read spots from the leaderboard entry of associatedId, and a null
                // result counts as zero spots left.
                playerData.GetLeaderboardPlayfabIDGuildSpots(associatedId,
                    result =>
                    {
                        spotsLeft = result != null ? result.StatValue : 0;
                        SetSpotsLeftAndScore(spotsLeft);
                    }
                );
            }

        }
    }

    private void SetSpotsLeftAndScore(int spotsLeft)
    {
        // For example, with guildMaxUsers at 50 and 12 spots left the label reads "38/50".
        int playersNumber = GameStaticData.guildMaxUsers - spotsLeft;
        if (spotsLabel != null)
        {
            spotsLabel.text = playersNumber + "/" + GameStaticData.guildMaxUsers;
        }

        if (spotsLabel != null && spotsLabel.gameObject != null)
            spotsLabel.gameObject.SetActive(true);
        // The score request is chained after the spot result, and a null entry becomes a score of
        // 0.
        playerData.GetLeaderboardPlayfabIDGuild(associatedId,
                    resultScore =>
                    {
                        score = resultScore != null ? resultScore.StatValue : 0;
                        if (rankLabel != null)
                            rankLabel.text = score.ToString();
                    }
                );
    }

    public void removeExtraContent()
    {
        extraGuildContent.SetActive(false);
        // Collapsing animates back to the size recorded in Initialize, rebuilding the layout as it
        // shrinks.
        GetComponent<RectTransform>().DOSizeDelta(originalSizeDelta, .25f).OnUpdate(UpdateSizeChange);

    }


}
