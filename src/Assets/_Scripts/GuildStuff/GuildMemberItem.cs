/*
 * Runs one row of the guild member list: it shows a member's name, ratings, guild rank and chat
 * status, and can expand into a rank-edit panel or a practice-match invite strip. Setup must run
 * first, because it stores the GuildSubMenu that every shared accessor (player data, menu
 * managers, group data) goes through and records the row's base sizes. Refreshes from newer group
 * data come in through SetMemberItemData, which redraws only when the member, rank or edit
 * permission changed. Rank changes are staged locally with the arrow buttons and committed through
 * PlayerDataManager.OnPositionChange. Opening or resizing the row forces the parent layout to
 * rebuild so sibling rows reflow.
 */
using DG.Tweening;
using I2.Loc;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Guild member item behavior.
/// </summary>
public class GuildMemberItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI memberName, memberRanking, memberRankingEvent, memberGuildRank, memberGuildRankWithEditButton;
    [SerializeField]
    private TextMeshProUGUI practiceText;

    public GameObject editMemberButton, practiceObj;

    //Edit Member popUp
    public GameObject editObj, rightArrow, leftArrow, promoteButton;
    [SerializeField]
    private TextMeshProUGUI memberGuildRankEdit, memberGuildRankRights, memberSinceText;
    [SerializeField]
    private TextMeshProUGUI promoteText;

    public Image bg, status, bgInvite;


    /// <summary>
    /// The member currently displayed; each SetAllData call replaces it.
    /// </summary>
    public GuildMember guildMember;
    private GuildSubMenu manager;
	private bool isPlayer;	// whether this guild member is myself
	private Tweener bgTween;
	/// <summary>
	/// Invite background alpha captured in Setup; the invite pulse swings between this value and
	/// half of it, and RemovePractice restores it.
	/// </summary>
	private float alpha;
    /// <summary>
    /// Captured in Setup; every collapse of the row returns it to this size.
    /// </summary>
    private Vector2 originalSizeDelta;
    /// <summary>
    /// Both heights are measured from the Setup-time size: 113 units taller for the invite strip,
    /// 263 taller for the edit panel.
    /// </summary>
    private Vector2 bigSizeDeltaInvites, bigSizeDeltaEdit;
    /// <summary>
    /// True while the edit panel is expanded; OpenItemEdit uses it to decide between opening and
    /// closing.
    /// </summary>
    private bool openedItem = false;

    /// <summary>
    /// originalMemberGuildRank is the committed rank; selectableMemberGuildRank is the rank staged
    /// with the arrows, and the promote button only appears while they differ.
    /// </summary>
    private GuildMemberRank originalMemberGuildRank, selectableMemberGuildRank;
    /// <summary>
    /// Cached edit permission; SetMemberRank reads this cached value and does not recompute it.
    /// </summary>
    private bool shouldHideEdit;

    /// <summary>
    /// These accessors dereference manager, so they throw until Setup has assigned it.
    /// </summary>
    private SharedGroupData guildGroupData { get { return manager.guildGroupData; } }
    private GuildMember myGuildMember { get { return manager.manager.playerData.myGuildMember; } }

    private PlayerDataManager playerData { get { return manager.manager.playerData; } }
    private GameMenuManager gameMenuManager { get { return manager.manager.manager; } }
    private GuildMenuManager guildMenuManager { get { return manager.manager; } }

    /// <summary>
    /// The row counts as inviting whenever the practice strip is active.
    /// </summary>
    public bool guildMemberIsInviting { get { return practiceObj.gameObject.activeSelf;} }
	/// <summary>
	/// Setup this guild member's item.
	/// </summary>
	/// <param name="member">Guild member.</param>
	public void Setup(GuildSubMenu mgr, GuildMember member, ChatPlayerStatus state)
	{
        manager = mgr;
        SetAllData(member, state);
        shouldHideEdit = ShouldHideEditGuildProfile(selectableMemberGuildRank);
        SetMemberRank(selectableMemberGuildRank);
        bg.gameObject.SetActive(true);
        practiceObj.SetActive(false);
        alpha = bgInvite.color.a;
        // For example, a row 100 units tall gets an invite size of 213 and an edit size of 363.
        originalSizeDelta = GetComponent<RectTransform>().sizeDelta;
        bigSizeDeltaInvites = GetComponent<RectTransform>().sizeDelta + new Vector2(0, 113f);
        bigSizeDeltaEdit = GetComponent<RectTransform>().sizeDelta + new Vector2(0, 263f);
        openedItem = false;
    }

    //shered group data can update our rank...let's check
    public void SetMemberItemData(GuildMember member, ChatPlayerStatus state)
    {
        // Compared against the staged rank, so an uncommitted arrow selection also counts as a
        // difference and forces a redraw.
        var different = guildMember.id != member.id || (int)selectableMemberGuildRank != member.position; //is the member I receive (newer group) different from me?
        SetAllData(member, state);
        // A permission change, such as the viewer's own rank changing, forces a redraw even when
        // the member and rank did not change.
        if (shouldHideEdit != ShouldHideEditGuildProfile(selectableMemberGuildRank))
        {
            different = true;
            shouldHideEdit = ShouldHideEditGuildProfile(selectableMemberGuildRank);
        }
        if (different)
        {
            SetMemberRank(selectableMemberGuildRank);
            // The practice state is rebuilt from the player data's match list, so a row whose
            // player has an open match shows the invite strip again.
            if (playerData.practiceMatchesList.Find(x => x.playerId == guildMember.id) != null)
                SetOfferingPractice();
            else
                RemovePractice();
            // ResetSize does nothing while the invite strip is showing, so a row that just got its
            // invite size keeps it.
            ResetSize();
        }
    }

    private void SetAllData(GuildMember member, ChatPlayerStatus playerStatus)
    {
        guildMember = member;
        memberName.text = member.name;
        memberRanking.text = member.rating.ToString();
        memberRankingEvent.text = member.eventrating.ToString();
        // With no local guild member loaded, no row is treated as the player's own.
        isPlayer = myGuildMember != null ? guildMember.id == myGuildMember.id : false;
        // Both ranks are reset from the server position, which drops any staged arrow selection.
        selectableMemberGuildRank = (GuildMemberRank)member.position;
        originalMemberGuildRank = selectableMemberGuildRank;
        for (int i = 0; i < guildGroupData.membersData.members.Count; i++)
        {
            if (guildGroupData.membersData.members[i].id == guildMember.id)
            {
                member = guildGroupData.membersData.members[i];
                break;
            }
        }
        UpdateChatStatusColor(isPlayer, playerStatus);
    }

    public void UpdateChatStatusColor(bool isPlayer,ChatPlayerStatus playerStatus)
    {
        // The player's own row is always green, whatever status is passed in.
        if (isPlayer)
        {
            status.color = Color.green;
            return;
        }
        switch (playerStatus)
        {
            case ChatPlayerStatus.Connected:
                status.color = Color.green;
                break;
            case ChatPlayerStatus.Away:
                status.color = Color.yellow;
                break;
            // Any status not listed, including Disconnected, shows red.
            default:
            case ChatPlayerStatus.Disconnected:
                status.color = Color.red;
                break;
        }
    }
    public void ResetSize()
    {
        // An inviting row keeps its invite size and is not collapsed here.
        if (guildMemberIsInviting)
            return;
        editObj.SetActive(false);
        openedItem = false;
        GetComponent<RectTransform>().sizeDelta = originalSizeDelta;
        UpdateSizeChange();
    }

    public void SetMemberRank(GuildMemberRank guildRank)
    {
        SetMemberGuildRankTerm((int)guildRank);

        memberGuildRank.gameObject.SetActive(true);
        // When editing is not allowed, the plain rank label shows. Otherwise the edit button shows
        // in its place and carries its own copy of the rank text.
        if (shouldHideEdit)
        {
            editMemberButton.SetActive(false);
        }
        else
        {
            editMemberButton.SetActive(true);
            memberGuildRank.gameObject.SetActive(false);
        }
    }

    private void SetMemberGuildRankTerm(int position)
    {
        memberGuildRank.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Position" + position);
        memberGuildRankWithEditButton.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Position" + position);
    }

    private bool ShouldHideEditGuildProfile(GuildMemberRank otherPlayerRank)
    {
        // Editing is hidden for the player's own row, when the viewer is a Legionary, or when the
        // viewer's position value is greater than the target's. By the promote/demote text logic,
        // a smaller value counts as a higher rank, so a lower-ranked viewer cannot edit a
        // higher-ranked member.
        if (isPlayer || (myGuildMember != null && playerData.IsMyMemberLegionary) || (myGuildMember != null && myGuildMember.position > (int)otherPlayerRank))
            return true;
        // A row showing a practice invite also hides editing, so the two expansions do not
        // overlap.
        if (practiceObj.activeSelf)
            return true;
        return false;
    }

    public void ClickEditMember()
    {
        gameMenuManager.PlaySound(MenuSounds.holoButton);
        // The sub-menu's reset runs before this row's panel is filled and opened.
        manager.ResetMemberEditOpen();
        SetEditMemberInfo();
        OpenItemEdit();
    }

    private void SetEditMemberInfo()
    {
        memberGuildRankRights.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/PositionDesc" + (int)selectableMemberGuildRank);
        memberGuildRankEdit.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Position" + (int)selectableMemberGuildRank);
        memberSinceText.text = string.Format(LocalizationManager.GetTermTranslation("MainMenu/Guild/MemberSince"), guildMember.enterDate);
        SetChangePositionButtons();
    }

    private void SetChangePositionButtons()
    {
        // Stepping toward Leader is offered only while the staged rank's value is still greater
        // than the viewer's own, so the last allowed step can bring it equal to the viewer's rank.
        rightArrow.gameObject.SetActive(selectableMemberGuildRank != GuildMemberRank.Leader && myGuildMember != null && (int)selectableMemberGuildRank > myGuildMember.position);
        // Stepping down is offered at every rank except Legionary, the lowest.
        leftArrow.gameObject.SetActive(selectableMemberGuildRank != GuildMemberRank.Legionary);
        promoteButton.gameObject.SetActive(originalMemberGuildRank != selectableMemberGuildRank);
        // A staged value smaller than the committed one reads as Promote; anything else reads as
        // Demote.
        promoteText.text = originalMemberGuildRank > selectableMemberGuildRank ? LocalizationManager.GetTranslation("MainMenu/Guild/Promote") : LocalizationManager.GetTranslation("MainMenu/Guild/Demote");
    }

    public void ClickRightPosition()
    {
        GuildMemberRank nextRank = selectableMemberGuildRank;
        // From Leader no case matches, so nextRank is unchanged and the check below skips the
        // sound and redraw.
        switch (selectableMemberGuildRank)
        {
            case GuildMemberRank.Legionary:
                nextRank = GuildMemberRank.Veteran;
                break;
            case GuildMemberRank.Veteran:
                nextRank = GuildMemberRank.Captain;
                break;
            case GuildMemberRank.Captain:
                nextRank = GuildMemberRank.Leader;
                break;
        }
        if (nextRank != selectableMemberGuildRank)
        {
            gameMenuManager.PlaySound(MenuSounds.holoButton);
            selectableMemberGuildRank = nextRank;
            SetEditMemberInfo();
        }
    }

    public void ClickLeftPosition()
    {
        GuildMemberRank nextRank = selectableMemberGuildRank;
        // From Legionary no case matches, so the click is ignored.
        switch (selectableMemberGuildRank)
        {
            case GuildMemberRank.Leader:
                nextRank = GuildMemberRank.Captain;
                break;
            case GuildMemberRank.Captain:
                nextRank = GuildMemberRank.Veteran;
                break;
            case GuildMemberRank.Veteran:
                nextRank = GuildMemberRank.Legionary;
                break;
        }
        if (nextRank != selectableMemberGuildRank)
        {
            gameMenuManager.PlaySound(MenuSounds.holoButton);
            selectableMemberGuildRank = nextRank;
            SetEditMemberInfo();
        }
    }

    public void ClickCloseEditMember()
    {
        gameMenuManager.PlaySound(MenuSounds.xButton);
        OpenItemEdit();
    }

    public void ClickKickMember()
    {
        gameMenuManager.PlaySound(MenuSounds.NormalButton);
        manager.KickMember(guildMember.id, guildMember.name);
    }

    public void ClickChangePlayerPosition()
    {
        gameMenuManager.PlaySound(MenuSounds.NormalButton);
        // Each path below re-enables this with BlockRaycasts(true): the declined confirmation, and
        // both the success and failure callbacks of the position change.
        guildMenuManager.BlockRaycasts(false);

        // Making someone Leader asks for confirmation first, because the callback text is about a
        // leadership change.
        if (selectableMemberGuildRank == GuildMemberRank.Leader)
        {
            gameMenuManager.DisplayConfirmationMessage(LocalizationManager.GetTermTranslation("MainMenu/Guild/ChangeLeadership"), ok =>
            {
                if (ok)
                {
                    ExecuteChangeMemberPosition();
                }
                else
                {
                    // Declining reverts the staged rank to the committed one.
                    selectableMemberGuildRank = originalMemberGuildRank;
                    guildMenuManager.BlockRaycasts(true);
                }
            });
        }
        else
            ExecuteChangeMemberPosition();
    }


    private void ExecuteChangeMemberPosition()
    {
        // The boolean tells the server call whether this is a promotion, meaning the new value is
        // smaller than the committed one.
        playerData.OnPositionChange((int)selectableMemberGuildRank, guildMember.id, guildMember.name, originalMemberGuildRank > selectableMemberGuildRank, () =>
        {
            //edit rank
            guildMenuManager.BlockRaycasts(true);
            // On success the staged rank becomes the committed rank, so the redrawn panel hides
            // the promote button.
            originalMemberGuildRank = selectableMemberGuildRank;
            manager.guildMembers.RefreshMembers();
            SetEditMemberInfo();
        }, () =>
        {
            // On failure only input is restored, and the staged rank stays selected.
            guildMenuManager.BlockRaycasts(true);
        });
    }

    public void OpenItemEdit()
    {
        if (openedItem)
        {
            // The row's size tweens over 0.25 seconds, and the parent layout is rebuilt on every
            // tween update so the rows below move smoothly.
            GetComponent<RectTransform>().DOSizeDelta(originalSizeDelta, .25f).OnUpdate(UpdateSizeChange);
            // Closing restores the normal rank label or edit button according to the cached
            // permission.
            SetMemberRank(selectableMemberGuildRank);
            editObj.SetActive(false);
            openedItem = false;
        }
        else
        {
            GetComponent<RectTransform>().DOSizeDelta(bigSizeDeltaEdit, .25f).OnUpdate(UpdateSizeChange);
            editMemberButton.gameObject.SetActive(false);
            memberGuildRank.gameObject.SetActive(false);
            editObj.SetActive(true);
            openedItem = true;
        }
    }

    private void UpdateSizeChange()
    {
        // Forces the parent's layout to recalculate at once, instead of waiting for the next
        // layout pass, so sibling rows pick up this row's new height.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
    }

    public void ClickPracticeButton()
    {
        // Returns early when the download-on-demand check reports true.
        if (gameMenuManager.CheckAssetsDownloadOnDemand()) return;

        Debug.Log("Accept practice offered by player " + guildMember.id);
        // The strip is cleared before any match action starts.
        RemovePractice(); // so the user has time to close the menus
        gameMenuManager.PlaySound(MenuSounds.NormalButton);
        // On the player's own row the button cancels their own offer; on anyone else's row it
        // accepts that member's offer.
        if (isPlayer) //cancel invite
        {
            manager.CancelOwnPracticeMatch();
        }
        else // accept invite
        {
            // Any matchmaking search is cancelled first, then the challenge is accepted in
            // PracticeLodge mode, and the sub-menu is told to cancel the other player's offer and
            // announce that the match started.
            gameMenuManager.CancelSearch();
            gameMenuManager.AcceptPracticeChallenge(guildMember.id, PlayModes.PracticeLodge);
            manager.CancelOtherPracticeMatch(guildMember.id,guildMember.name);
            manager.SendPracticeMatchStarted(guildMember.id,guildMember.name);
        }
    }


    public void ClickOpenPlayerProfile()
    {
        gameMenuManager.ShowOtherPlayerProfile(guildMember.id, ProfileOpenOrigin.Guild, () =>
        {
            // Once the profile view reports back, the sub-menu is given this member's id to check.
            manager.CheckNotConnectingLeader(guildMember.id);
        });
    }

    public void RemovePractice()
    {
        practiceObj.SetActive(false);
        bg.gameObject.SetActive(true);
        SetMemberRank(selectableMemberGuildRank);
        // Stops the current leg of the pulse; OnCompleteTween always stores the newest leg in
        // bgTween, so this ends the loop.
        bgTween.Kill();
        bgInvite.color = new Color(bgInvite.color.r, bgInvite.color.g, bgInvite.color.b, alpha);
        GetComponent<RectTransform>().sizeDelta = originalSizeDelta;
        UpdateSizeChange();
    }

    public void SetOfferingPractice()
    {
        editMemberButton.SetActive(false);
        practiceObj.SetActive(true);
        bg.gameObject.SetActive(false);
        // Starts an endless pulse: a 0.5-second fade to half alpha, after which OnCompleteTween
        // chains the next leg.
        bgTween = bgInvite.DOFade(alpha / 2, .5f).OnComplete(OnCompleteTween);
        if (isPlayer)
            practiceText.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/PracticeCancel");
        else
            practiceText.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/PracticeAccept");

        RectTransform rect = GetComponent<RectTransform>();
        if (rect != null)
            rect.sizeDelta = bigSizeDeltaInvites;
        UpdateSizeChange();
    }

    private void OnCompleteTween()
    {
        // Each leg flips direction based on the current alpha. For example, with alpha 0.8, it
        // fades to 0.4, then back to 0.8, and so on until the tween is killed.
        if (bgInvite.color.a < alpha)
            bgTween = bgInvite.DOFade(alpha, .5f).OnComplete(OnCompleteTween);
        else
            bgTween = bgInvite.DOFade(alpha / 2, .5f).OnComplete(OnCompleteTween);
    }
}
