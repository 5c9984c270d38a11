/*
 * Fills a profile popup from a PublicPlayerProfileData and lets the owner change badge, cardback
 * and warcry. It also lets the viewer report another player, invite them to a guild, and inspect
 * achievements. Setup must run first: it stores the GameMenuManager the other methods read,
 * records whether the profile is the viewer's own, fills each section in turn, and resets to the
 * profile view. The string currentMenuState switches between the profile view and the badge and
 * cardback editors; closing while in an editor sends cosmetics to the server instead of closing.
 * Update drives the sliding achievement panel through the achPopupMoving state.
 */
using System;
using DG.Tweening;
using PlayFab.ClientModels;
using I2.Loc;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class ProfilePopup : PopupMenu
{
	public delegate string FormatScore(int score);

    //Window
	public FormatScore formatScoreDelegate;
	public TextMeshPro username;
	public GameObject reportPlayerButton;
	public TextMeshPro clanName;

    //Stats
	public TextMeshPro rating;
	public TextMeshPro wins;
	public TextMeshPro experience;
	public TextMeshPro levelPlayer;
	public TextMeshPro legendaryPoints;

    //Resources
	public SpriteRenderer badgeImage;
	public SpriteRenderer clanBadgeImage;
	public SpriteRenderer cardbackImage;
	public Localize warcryText;
	public ClickButtonNavigationSwitchable editBadge;
	public ClickButtonNavigationSwitchable editCardback;
    
	public GameObject playerProfileObjects;
	public EditBadgeProfile editBadgeObjects;
	public ViewCardbackManager editCardbackObjects;

	public SpriteRenderer[] achievmentImages;

    //Menu Manager
	private string currentMenuState;
	/// <summary>
	/// Set when any cosmetic preview changes, and cleared as soon as CheckCosmeticsChange sends the
	/// change.
	/// </summary>
	private bool dataChanged;
	public Shade shadeLoading;
	public GameMenuManager manager;

	public GameObject achPopup;
	public TextMeshPro achName;
	public TextMeshPro achCurrentProgressText;
	public SpriteRenderer achCurrentImage;
	public TextMeshPro[] achDesc;
	public SpriteRenderer[] achDescImages;
	public SpriteRenderer[] achDescImageLights;

	public TextMeshPro inviteButtonText;
	public ClickButtonNavigationSwitchable inviteButton;

    //Report
    [DelayedAssetType(typeof(ReportPlayerPopup))]
    public DelayedAsset reportPopupPrefab;

    public TextMeshPro lastLoginText;

    /// <summary>
    /// Created on the first report click and reused afterwards.
    /// </summary>
    private ReportPlayerPopup reportPopup;
    private string otherPlayerId;

    /// <summary>
    /// 0 when the achievement panel is at rest, 1 while the slide-in tween started by
    /// OnClickAchievement runs, and 2 after Update starts the slide-out to y 10.
    /// </summary>
    private int achPopupMoving;
    private bool isOwnProfile;
    private int lastAchievemetnIndex;

    private DG.Tweening.Tweener achInfoTween;

    private CosmeticsData cosmeticsData => manager.playerData.cosmeticsData;
    private CardDeck currentDeck => manager.playerData.currentPlayerDeck;

    /// <summary>
    /// Must be called before the popup is used, since the other handlers read manager,
    /// otherPlayerId and isOwnProfile. The invite label is hidden here, and only SetupOnlineInvite
    /// or SetupBotInvite turn it back on.
    /// </summary>
    public void Setup(GameMenuManager manager, PublicPlayerProfileData profileData, bool isOwnProfile)
    {
	    this.manager = manager;
	    otherPlayerId = profileData.playerId;
	    this.isOwnProfile = isOwnProfile;
	    SetupPlayerName(profileData);
	    SetupGuildBadge(profileData);
	    SetupPlayerStats(profileData);
	    SetupPlayerLastLogin(profileData, isOwnProfile);
	    SetupCosmetics(profileData);
	    SetupEditCosmeticsButtons(isOwnProfile);
	    SetProfileView();
	    SetupAchievements(profileData);
	    inviteButtonText.gameObject.SetActive(false);
    }

    private void SetupPlayerLastLogin(PublicPlayerProfileData profileData, bool isOwnProfile)
    {
	    // Own profiles and the "bot" id show no last login. Otherwise DecodeTimePassed formats the
	    // gap between server time and last login, so both values must be in the same units.
	    if (isOwnProfile || profileData.playerId == "bot")
	    {
		    lastLoginText.gameObject.SetActive(false);
	    }
	    else
	    {
		    lastLoginText.gameObject.SetActive(true);
		    lastLoginText.text = LocalizationManager.GetTranslation ("MainMenu/Profile/LastLogin") + ": " + SupportMethods.DecodeTimePassed(manager.playerData.currentServerTime - profileData.lastLoginTime);
	    }
    }

    private void SetupPlayerName(PublicPlayerProfileData profileData)
    {
	    // An empty or null name falls back to the localized guest label.
	    username.text = !string.IsNullOrEmpty(profileData.playerName)
		    ? profileData.playerName
		    : LocalizationManager.GetTranslation("MenuLogin/Guest");

	    clanName.text = !string.IsNullOrEmpty(profileData.guildName) ? profileData.guildName : string.Empty;
	    clanName.gameObject.SetActive(!string.IsNullOrEmpty(profileData.guildName));
	    reportPlayerButton.SetActive(!isOwnProfile);
    }

    private void SetupGuildBadge(PublicPlayerProfileData profileData)
    {
	    // The badge sprite is set even outside a guild, but its object is hidden then, so a stale
	    // guild badge never shows.
	    var isInGuild = !string.IsNullOrEmpty(profileData.guildName);

	    CustomDebug.Log("SetupGuildBadge " + profileData.guildBadge + ", isInGuild " + isInGuild);
	   
	    clanBadgeImage.sprite = manager.guildSprites.GetGuildBadge (profileData.guildBadge);
	    clanBadgeImage.gameObject.SetActive(isInGuild);
    }

    private void SetupPlayerStats(PublicPlayerProfileData profileData)
    {
	    // The appended tags make TextMeshPro draw trophy and star icons after the numbers.
	    rating.text = profileData.ladderRating + "<sprite name=Trophies>";
	    wins.text = profileData.rankedWon.ToString();
	    experience.text = profileData.xp.ToString();
	    levelPlayer.text = profileData.level.ToString();
	    legendaryPoints.text = profileData.legendaryPoints + "<sprite name=star>";
    }

    private void SetupCosmetics(PublicPlayerProfileData profileData)
    {
	    // Cosmetics are looked up in the full collection rather than the owned ones, because the
	    // profile may belong to another player. The warcry is shown through a localization term
	    // built from its unique id.
	    string warcry = profileData.GetWarcry(manager.playerData.fullCosmeticCollection).uniqueId;
	    warcryText.SetTerm("Chat_Messages/warcry-" + warcry);
        
	    badgeImage.sprite = profileData.GetBadge(manager.playerData.fullCosmeticCollection).cosmeticSprite;

	    cardbackImage.sprite = profileData.GetCardback(manager.playerData.fullCosmeticCollection).cosmeticSprite;
    }

    private void SetupEditCosmeticsButtons(bool isOwnProfile)
    {
	    editBadge.gameObject.SetActive(isOwnProfile);
	    editCardback.gameObject.SetActive(isOwnProfile);
    }

    private void SetupAchievements(PublicPlayerProfileData profileData)
    {
		// Clears every slot first, so slots beyond this profile's achievement count keep no sprite
		// from an earlier profile.
		for (int i = 0; i < achievmentImages.Length; i++)
		{
			achievmentImages [i].sprite = null;
		}
		
		var achievementList = profileData.GetAchievements();
		
		CustomDebug.Log("achievementList has elements " + achievementList.Count);
	   
		var achievmentImageIndex = 0;
		// Each achievement fills the next slot in list order, so the list must not be longer than
		// achievmentImages. Sprites are picked from the tier arrays by the achievement's enum
		// value.
		foreach( var item in achievementList)
		{
			achievmentImages[achievmentImageIndex].sprite = manager.menuSprites.achievementsTier1 [
				(int)item.achievement];
			
			SupportMethods.SetSpriteAlpha(achievmentImages[achievmentImageIndex], 1);

			// Rank 0 keeps the tier 1 sprite but calls SetSpriteAlpha with 0.3. Ranks 2 and 3
			// switch to the tier 2 or tier 3 sprite and reset the colour to opaque white. Any
			// other rank keeps tier 1 at alpha 1.
			if (item.currentRank == 0)
			{
				SupportMethods.SetSpriteAlpha(achievmentImages[achievmentImageIndex], 0.3f);
				achievmentImages[achievmentImageIndex].sprite = manager.menuSprites.achievementsTier1[
					(int)item.achievement];
			}
			else if (item.currentRank == 1)
			{
				achievmentImages[achievmentImageIndex].sprite = manager.menuSprites.achievementsTier1[
					(int)item.achievement];
			}
			else if (item.currentRank == 2)
			{
				achievmentImages[achievmentImageIndex].color = Color.white;
				achievmentImages[achievmentImageIndex].sprite = manager.menuSprites.achievementsTier2[
					(int)item.achievement];
			}
			else if (item.currentRank == 3)
			{
				achievmentImages[achievmentImageIndex].color = Color.white;
				achievmentImages[achievmentImageIndex].sprite = manager.menuSprites.achievementsTier3[
					(int)item.achievement];
			}

			achievmentImageIndex++;
		}
		
		// The details panel starts hidden for each profile.
		achPopup.SetActive(false);
    }

    /// <summary>
    /// True only for another player who is not a bot. The viewer must also be in a guild whose name
    /// differs from the profile's guild, and must hold a guild position below 5.
    /// </summary>
    private bool NeedToQueryGuildInvite(PublicPlayerProfileData profileData, bool isMe)
    {
	    return !isMe && !GameStaticData.IsBotId(profileData.playerId) &&
	           manager.playerData.isInGuild &&
	           manager.playerData.guildGroupData.clanData.name !=
	           profileData.guildName &&
	           manager.playerData.myGuildMember != null &&
	           manager.playerData.myGuildMember.position < 5;
    }

    private void SetupOnlineInvite(PublicPlayerProfileData profileData)
    {
	    manager.playerData.GetLeaderboardPlayfabID(profileData.playerId, result =>
	    {
		    // See if they are online, and can't be invited
		    var hasCantInvite = true;
		    // hasCantInvite starts true and becomes false when any tag's third dot-separated part
		    // is "NotInv"; false then disables the button. For example, the tag "a.b.NotInv"
		    // blocks the invite.
		    for (int i = 0; i < result.Profile.Tags.Count; i++)
		    {
			    var splittedTag = result.Profile.Tags[i].TagValue.Split('.');
			    if (splittedTag[2] == "NotInv")
			    {
				    hasCantInvite = false;
				    break;
			    }
		    }

		    inviteButtonText.gameObject.SetActive(true);
		    // Order matters: the no-invite tag wins over a full guild, which wins over inviting.
		    // The full check compares the viewer's guildMembers count with guildMaxUsers.
		    if (!hasCantInvite)
		    {
			    inviteButtonText.text = LocalizationManager.GetTranslation("MainMenu/Profile/NoInviteAccept");
			    inviteButton.inactiveState = true;
		    }
		    else if (manager.playerData.guildMembers.Count >= GameStaticData.guildMaxUsers)
		    {
			    inviteButtonText.text = LocalizationManager.GetTranslation("MainMenu/Profile/GuildFull");
			    inviteButton.inactiveState = true;
		    }
		    else
		    {
			    inviteButtonText.text = LocalizationManager.GetTranslation("MainMenu/Profile/Invite");
			    inviteButton.inactiveState = false;
		    }
	    });
    }

    /// <summary>
    /// Bots always get the no-invite label with the button disabled.
    /// </summary>
    private void SetupBotInvite()
    {
	    inviteButtonText.gameObject.SetActive(true);
	    inviteButtonText.text = LocalizationManager.GetTranslation("MainMenu/Profile/NoInviteAccept");
	    inviteButton.inactiveState = true;
    }

    public void OnClickInvite()
    {
	    inviteButton.inactiveState = true; //disable so cant click multiple times

	    manager.playerData.OnInviteUserToGuild(otherPlayerId,username.text, () =>
	    {
		    // this == null uses Unity's overloaded comparison, which is true once the popup was
		    // destroyed while the request was pending. Both callbacks leave the button disabled,
		    // whether the invite succeeded or failed.
		    if (this == null)
			    return;
		    
		    inviteButton.inactiveState = true; //keep it disabled after invite;
	    }, () =>
	    {
		    if (this == null)
			    return;
		    
		    inviteButton.inactiveState = true; //keep it disabled after invite;
	    });
    }
    
    /// <summary>
    /// Runs when the slide-in finishes, returning the panel to resting state 0.
    /// </summary>
    private void OnCompleteTween()
    {
	    achPopupMoving = 0;
    }

    /// <summary>
    /// Each setter plays the change sound, marks dataChanged so that closing the editor sends the
    /// cosmetics, and updates only the preview. Badge and cardback ids are looked up in
    /// ownedCosmetics.
    /// </summary>
    public void setNewBadge(string newBadge)
    {
	    manager.PlaySound(MenuSounds.ChangeCosmetic);
	    dataChanged = true;
	    badgeImage.sprite = manager.playerData.ownedCosmetics.Find(x => x.uniqueId == newBadge).cosmeticSprite;
    }

    public void setNewWarcry(string newWarcry)
    {
	    manager.PlaySound(MenuSounds.ChangeCosmetic);
	    dataChanged = true;
	    warcryText.SetTerm("Chat_Messages/warcry-" + newWarcry);
    }

    public void setNewCardback(string newCardback)
    {
	    manager.PlaySound(MenuSounds.ChangeCosmetic);
	    dataChanged = true;
	    cardbackImage.sprite = manager.playerData.ownedCosmetics.Find(x => x.uniqueId == newCardback).cosmeticSprite;
    }

    protected override void OnOpened()
    {
	    base.OnOpened();
    }

    /// <summary>
    /// Sends the badge, cardback and warcry currently held in cosmeticsData, not the ids passed to
    /// the setters. dataChanged is cleared as soon as the request starts, so a second close after a
    /// failure just returns to the profile view without resending.
    /// </summary>
    private void CheckCosmeticsChange()
    {
	    if (!dataChanged)
	    {
		    SetProfileView(); //just go to view the profile. Donsent need to change anything
		    return;
	    }

	    shadeLoading.SwitchShade(true);
	    manager.playerData.OnChangeCosmetics(cosmeticsData.currentBadge, cosmeticsData.currentCardback,
		    cosmeticsData.currentWarcry, SuccessfulCosmeticsChange, FailedCosmeticsChange);
	    dataChanged = false;
    }

    /// <summary>
    /// Returns to the profile view and hides the shade. On failure the shade is hidden too, but the
    /// editor stays open.
    /// </summary>
    private void SuccessfulCosmeticsChange()
    {
	    if (this == null)
		    return;
	    
		SetProfileView();
		shadeLoading.SwitchShade(false);
	}

	private void FailedCosmeticsChange()
	{
		if (this == null)
			return;
		
		CustomDebug.LogError("Failed cosmetics change");
		shadeLoading.SwitchShade(false);
	}

	public void ClickCloseProfilePopup()
    {
	    // In an editor, close acts as back: it saves any change and returns to the profile view
	    // instead of closing the popup.
	    if (currentMenuState == "badge" || currentMenuState == "cardback")
		    CheckCosmeticsChange();
	    else
		    manager.CloseProfilePopup(isOwnProfile);
    }

    /// <summary>
    /// Shows the profile objects and hides both editors; the two edit click handlers do the
    /// reverse.
    /// </summary>
    private void SetProfileView()
    {
	    playerProfileObjects.SetActive(true);
	    editBadgeObjects.gameObject.SetActive(false);
	    editCardbackObjects.gameObject.SetActive(false);
	    currentMenuState = "profile";
    }

    #region Report

    public void ClickReportPlayer()
    {
	    // The report popup is parented under this popup so it is destroyed with it, and it takes
	    // its start position from the report button.
	    if (reportPopup == null)
	    {
		    reportPopup = Instantiate(reportPopupPrefab.Load() as ReportPlayerPopup);			
		    reportPopup.transform.parent = gameObject.transform;
		    reportPopup.startPos = reportPlayerButton.transform;
	    }

	    reportPopup.gameObject.SetActive(true);
	    // Setup runs on every click with the current name and id, so a reused popup always targets
	    // this profile.
	    reportPopup.Setup(username.text, otherPlayerId, manager);
	    StartCoroutine(reportPopup.OpenPopup());
    }
    
    #endregion

    public void ClickEditCardback()
    {
	    playerProfileObjects.SetActive(false);
	    editBadgeObjects.gameObject.SetActive(false);
	    editCardbackObjects.gameObject.SetActive(true);
	    currentMenuState = "cardback";
	    editCardbackObjects.Setup();
    }

    public void ClickEditBadge()
    {
	    playerProfileObjects.SetActive(false);
	    editBadgeObjects.gameObject.SetActive(true);
	    editCardbackObjects.gameObject.SetActive(false);
	    currentMenuState = "badge";
	    editBadgeObjects.Setup(this);
    }

    /// <summary>
    /// index addresses the viewer's own achievement progress list, not the viewed profile's, so
    /// progress text and rank lights show only on one's own profile.
    /// </summary>
    public void OnClickAchievement(int index)
    {
	    lastAchievemetnIndex = index;
	    
	    achPopup.SetActive(true);

		DG.Tweening.TweenExtensions.Kill(achInfoTween);
        // The panel jumps to y 10, the height Update treats as hidden, then tweens down to 1.2
        // over half a second. Killing the old tween first stops two tweens from fighting over the
        // position.
        achPopup.transform.localPosition = new Vector3(achPopup.transform.localPosition.x, 10, achPopup.transform.localPosition.z);
        achInfoTween = DG.Tweening.ShortcutExtensions.DOLocalMoveY(achPopup.transform, 1.2f, 0.5f).SetEase(DG.Tweening.Ease.OutQuint).OnComplete(() => OnCompleteTween());
		achPopupMoving = 1;

		var achievementProgressList = Achievements.GetAchievementProgressList(PlayerDataManager.singletonManager);
		
		achCurrentImage.sprite = manager.menuSprites.achievementsTier1[
			(int)achievementProgressList[index].achievement];
		
		achCurrentProgressText.text = Achievements.GetCurrentAchievementProgress(
			achievementProgressList[index].achievement, manager.playerData).ToString();
			

		// Guild and Campaign never show a progress number.
		if (achievementProgressList[index].achievement == AvailableAchievements.Guild || achievementProgressList[index].achievement == AvailableAchievements.Campaign)
		{
			achCurrentProgressText.gameObject.SetActive(false);
		}
		else
		{
			achCurrentProgressText.gameObject.SetActive(isOwnProfile);
		}

		achName.text = LocalizationManager.GetTranslation ("Achievements/" + achievementProgressList[index].achievement.ToString () + "/name");

		// Fills three tiers with description keys desc_0 to desc_2 and the tier 1 to 3 sprites.
		// Light i is on when the rank is at least i+1, so rank 2 lights tiers 1 and 2 but not 3.
		for (int i = 0; i < 3; i++)
		{
			achDesc [i].text = LocalizationManager.GetTranslation ("Achievements/" + achievementProgressList[index].achievement.ToString ()
				+ "/desc_" + i.ToString ());

			switch (i)
			{
				case 0:
					achDescImages[i].sprite = manager.menuSprites.achievementsTier1[(int)achievementProgressList[index].achievement];
					break;
				case 1:
					achDescImages[i].sprite = manager.menuSprites.achievementsTier2[(int)achievementProgressList[index].achievement];
					break;
				case 2:
					achDescImages[i].sprite = manager.menuSprites.achievementsTier3[(int)achievementProgressList[index].achievement];
					break;
			}
		    
		    achDescImageLights[i].gameObject.SetActive(achievementProgressList[index].currentRank >= i + 1 && isOwnProfile);
		}
    }

    /// <summary>
    /// Does nothing while a touch is held. Otherwise, above y 9 the panel is hidden and reset. In
    /// state 1 the slide-in is stopped. In state 0 a slide-out to y 10 starts and the state becomes
    /// 2, so the slide-out starts only once.
    /// </summary>
    private void Update()
    {
	    //close
	    if (TouchInputManager.touchPressed) return;
	    
		// State 2 waits here until the tween carries the panel past y 9.
		if (achPopup.transform.localPosition.y > 9)
		{
			achPopup.SetActive(false);
		    achPopupMoving = 0;
		} else if (achPopupMoving == 1)
		{
			DG.Tweening.TweenExtensions.Kill(achInfoTween);
			achPopupMoving = 0;
		} else if (achPopupMoving == 0)
		{
			achInfoTween = DG.Tweening.ShortcutExtensions.DOLocalMoveY(achPopup.transform, 10, 0.5f).SetEase(DG.Tweening.Ease.OutQuint);
		    achPopupMoving = 2;
		}
    }
}
