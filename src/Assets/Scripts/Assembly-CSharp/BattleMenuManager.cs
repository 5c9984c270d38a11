/*
 * Runs the battle screen of the main menu. SetupMenu picks one of three modes from player state:
 * tutorial while the ELO rating is zero, campaign until the campaign is completed, and normal
 * after that. It then sets up the planet, the ELO text, the crates, the tutorial pointer and the
 * bottom buttons for that mode. There are three crate slots (login, quest, assorted), and each
 * Update*Crate method reports whether its crate can be claimed now; in campaign mode those results
 * decide where the pointer goes and whether the campaign info group appears. A crate click opens
 * the rewards menu through the manager and asks playerData to claim, and the success callback runs
 * RefreshMenuAfterCrate to rebuild the crates. Battle clicks hide the surrounding UI and hand off
 * to the manager, while SetSearching, RemoveCancel and ClickCancelSearch show the search box and
 * restore the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using I2.Loc;

public class BattleMenuManager : BaseMenu
{
    public BattleMenuManager()
    {
    }

    public TextMeshPro eloText;

    public Localize planetText;

    public Localize battleText;

    public SpriteRenderer planetSprite;

    public BoxCollider2D battleButton;

    [DelayedAssetType(typeof(SearchBox))]
    public DelayedAsset searchBox;

    public GameObject battleLogbutton;

    public GameObject friendsButton;

    public ClickButtonNavigation practiceButton;

    public TextMeshPro tutorialText;

    public FadeableElement campaignGroup;

    public Localize stageTitleText;

    public Localize eventDescText;

    public Localize objectiveText;

    public ToggleDisplay friendlyButton;

    public GameObject cratesGroup;

    public BattleMenuCrate loginCrate;

    public BattleMenuCrateQuest questCrate;

    public BattleMenuCrate assortedCrate;

    public SpriteRenderer warlordSprite;

    public SpriteRenderer enemySprite;

    public GameObject initialDeck;

    [DelayedAssetType(typeof(TutorialPointer))]
    public DelayedAsset pointerPrefab;

    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset legendaryItemAnim;

    /// <summary>
    /// Created lazily by SetupPointer and reused afterwards, so only one pointer instance exists
    /// per menu.
    /// </summary>
    TutorialPointer pointer;

    /// <summary>
    /// Assigned in SetupMenu from GetMenuMode. The crate refresh, UpdateDeck,
    /// UpdateAssortedCrateFromRefreshUser and ClickBattle all read it afterwards.
    /// </summary>
    public BattleMenuMode battleMenuMode {
        get;
        private set;
    }

    public GameObject openCrateAnimPrefab;

    /// <summary>
    /// Claimable achievements, rebuilt by CheckClaimableAchievements. Only element 0 is ever
    /// offered through the assorted crate, so the rest wait until it is claimed.
    /// </summary>
    List<AchievementProgress> achievementsRewards;

    /// <summary>
    /// Seconds accumulated toward the next step of m_points while waiting for an opponent.
    /// </summary>
    float m_pointsTimer;

    int m_points;

    bool searchingBattle = false;

    /// <summary>
    /// Stops the starter-deck reveal coroutine from being started twice by repeated clicks.
    /// </summary>
    bool clickedInitialDeck = false;

    SearchBox searchBoxObject;

    GameObject planetAnimObj;

    Tweener practiceButtonHighlight;

    /// <summary>
    /// Set by the first success response of a login-bonus claim. It lets later success or error
    /// callbacks for the same click be ignored.
    /// </summary>
    bool freeCrateReceived;

    /// <summary>
    /// The upward shift of the quest and assorted crates is applied once. SetupCampaign runs again
    /// after every crate claim, and a second shift would move them another 1.4 units.
    /// </summary>
    bool cratesOffsetApplied = false;

    List<BasicCardUI> deckCards;

    public override void SetupMenu()
    {
        CustomDebug.Log("SetupMenu BattleMenuManager");
        // Registers this menu on playerData so other code holding playerData can reach it.
        playerData.battleMenu = this;
        menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Battle");
        initialDeck.SetActive(false);
        enemySprite.gameObject.SetActive(false);
        campaignGroup.gameObject.SetActive(false);
        if (playerData.currentPlayerDeck.deckHero != null)
        {
            warlordSprite.sprite = playerData.currentPlayerDeck.deckHero.fullHeroSprite;
        }
        else
        {
            warlordSprite.sprite = null;
        }

        SetupPlanet();
        UpdateELO();
        // The list must exist before CheckClaimableAchievements and UpdateAssortedCrate run.
        // UpdateAssortedCrate reads achievementsRewards.Count in every mode.
        achievementsRewards = new List<AchievementProgress>();
        CheckClaimableAchievements();
        battleMenuMode = GetMenuMode();
        // Hides the parent of the friendly toggle. UpdateFriendlyButton at the end still sets the
        // toggle's state, so it is correct if something shows it later.
        this.friendlyButton.gameObject.transform.parent.gameObject.SetActive(false);
        CustomDebug.Log("BattleMenuManager mode " + battleMenuMode);
        SetupMainMenuButtons(battleMenuMode);
        // Tutorial and campaign set up their own crates and pointer. Normal mode just refreshes
        // all three crate slots.
        switch (battleMenuMode)
        {
            case BattleMenuMode.tutorial:
                SetupTutorial();
                break;
            case BattleMenuMode.campaign:
                SetupCampaign();
                break;
            default:
                UpdateLoginCrate();
                UpdateQuestCrate();
                UpdateAssortedCrate();
                break;
        }

        // Starts a blink loop that reschedules itself for as long as the menu lives.
        BlinkWarlord();

        // Shows the starter deck on the first campaign visit, when no first deck was obtained yet
        // and the stage index is still 0. SetupFirstDeck then hides most of what the mode setup
        // above turned on.
        if (!playerData.tipsData.firstDeckObtained && !playerData.tipsData.campaignCompleted && playerData.tipsData.campaignStageIndex == 0 && battleMenuMode == BattleMenuMode.campaign)
        {
            CustomDebug.Log("Show starter deck. firstLoad");
            SetupFirstDeck();
        }

        // The battle log button is only ever switched off here. It stays active only when it
        // already was and the log has at least one entry, and a null log hides it.
        if (battleLogbutton.activeSelf)
        {
            if (playerData.battleLogData != null)
            {
                battleLogbutton.SetActive(playerData.battleLogData.Count != 0);
            }
            else
            {
                battleLogbutton.SetActive(false);
            }
        }

        SetPracticeNotification();
        manager.buttonsManager.SetPracticeNotification(false);
        UpdateFriendlyButton();
    }

    /// <summary>
    /// With friendly battles on, the toggle shows the off sprite with the "NO" term, and Setup
    /// receives false. With them off, it shows the on sprite, the "YES" term and true.
    /// </summary>
    void UpdateFriendlyButton()
    {
        string textTerm = GameStaticData.friendlyBattle ? "MainMenu/Profile/NO" : "MainMenu/Profile/YES";

        Sprite sprite = GameStaticData.friendlyBattle ? manager.menuSprites.offSprite : manager.menuSprites.onSprite;
        friendlyButton.Setup(!GameStaticData.friendlyBattle, textTerm, sprite);
    }

    /// <summary>
    /// Expects the current deck to have a hero. SetupMenu is the path that handles a missing hero
    /// by clearing the sprite.
    /// </summary>
    public void RefreshHeroImage()
    {
        warlordSprite.sprite = playerData.currentPlayerDeck.deckHero.fullHeroSprite;
    }

    /// <summary>
    /// The parameter shadows the property of the same name. The early-campaign button layout
    /// applies only when playerData.ShowEarlyCampaignMode is true, and every other campaign case
    /// falls through to normal.
    /// </summary>
    void SetupMainMenuButtons(BattleMenuMode battleMenuMode)
    {
        if (battleMenuMode == BattleMenuMode.tutorial)
        {
            manager.buttonsManager.Setup(MainMenuButtons.MainMenuButtonsStatus.tutorial);
        }
        else if (battleMenuMode == BattleMenuMode.campaign && manager.playerData.ShowEarlyCampaignMode())
        {
            manager.buttonsManager.Setup(MainMenuButtons.MainMenuButtonsStatus.firstCampaignHalf);
        }
        else
        {
            manager.buttonsManager.Setup(MainMenuButtons.MainMenuButtonsStatus.normal);
        }
    }

    void BlinkWarlord()
    {
        // The this == null check uses Unity's overloaded equality, which is true once the
        // component is destroyed, so the Invoke chain ends there.
        if (this == null || warlordSprite == null)
        {
            return;
        }

        // Fades to alpha 0.8 over 0.7 s and back once (2 yoyo loops) with a bounce ease.
        warlordSprite.DOFade(0.8f, 0.7f).SetEase(Ease.OutBounce).SetLoops(2, LoopType.Yoyo);

        float nextBlinkTime = UnityEngine.Random.Range(3f, 6f);

        // Reschedules itself by method name, so renaming BlinkWarlord breaks the loop without a
        // compile error.
        Invoke("BlinkWarlord", nextBlinkTime);
    }

    /// <summary>
    /// Returns silently if any dependency is still missing. Friendly mode uses the practice label
    /// and the friendly world. Otherwise the league tier comes from the ELO rating: for tier 3 the
    /// term becomes "MainMenu/Leagues/Tier3" and the world sprite and animation are picked by index
    /// 3.
    /// </summary>
    void SetupPlanet()
    {
        if (this == null || manager == null
            || manager.globalVars == null
            || manager.menuSprites == null
            || playerData == null
            || planetText == null)
        {
            return;
        }

        if (GameStaticData.friendlyBattle)
        {
            planetText.SetTerm("MainMenu/MainButtons/ButtonLabel/Practice");
            planetSprite.sprite = manager.menuSprites.GetFriendlyWorldSprite();
            CreateFriendlyPlanetAnim();
        }
        else
        {
            int currentTier = manager.globalVars.GetPlayerDivision(playerData.currentEloRating);
            planetText.PrimaryTermModifier = Localize.TermModification.ToUpper;
            planetText.SetTerm("MainMenu/Leagues/Tier" + currentTier);
            planetSprite.sprite = manager.menuSprites.GetWorldSprite(currentTier);
            CreatePlanetAnim(currentTier);
        }
    }

    /// <summary>
    /// Does nothing when particles are disabled or when there is no animation at that tier index.
    /// Existing children of the planet sprite are destroyed first, so repeated calls (for example
    /// from ClickFriendly) do not stack animations.
    /// </summary>
    void CreatePlanetAnim(int currentTier)
    {
        if (GameStaticData.disableParticles)
        {
            return;
        }

        if (manager.menuSprites.worldAnimations.Length > currentTier && manager.menuSprites.worldAnimations[currentTier] != null)
        {
            foreach (Transform t in planetSprite.transform)
            {
                Destroy(t.gameObject);
            }

            planetAnimObj = Instantiate(manager.menuSprites.worldAnimations[currentTier], planetSprite.transform.position, Quaternion.identity);
            planetAnimObj.transform.SetParent(planetSprite.transform);
        }
    }

    /// <summary>
    /// Same replacement of the planet's child animation as CreatePlanetAnim, but with the single
    /// friendly-world animation and no index check.
    /// </summary>
    void CreateFriendlyPlanetAnim()
    {
        if (GameStaticData.disableParticles)
        {
            return;
        }

        foreach (Transform t in planetSprite.transform)
        {
            Destroy(t.gameObject);
        }
        planetAnimObj = Instantiate(manager.menuSprites.worldAnimationFriendly, planetSprite.transform.position, Quaternion.identity);
        planetAnimObj.transform.SetParent(planetSprite.transform);
    }

    /// <summary>
    /// A zero ELO rating wins over campaign state, so a player with ELO 0 sees the tutorial even if
    /// the campaign is not completed.
    /// </summary>
    public BattleMenuMode GetMenuMode()
    {
        if (playerData.currentEloRating == 0)
        {
            return BattleMenuMode.tutorial;
        }
        else if (!playerData.isCampaignCompleted)
        {
            return BattleMenuMode.campaign;
        }
        else
        {
            return BattleMenuMode.normal;
        }

    }

    /// <summary>
    /// Runs on menu setup and again after every crate claim. The login crate exists only from stage
    /// index 4 or after completion (IsLoginCrateAvailable), and when it is hidden the other two
    /// crates move up 1.4 units to close the gap.
    /// </summary>
    void SetupCampaign()
    {
        CustomDebug.Log("Setup campaign");

        bool anyPointerSetup = false;
        if (IsLoginCrateAvailable())
        {
            if (UpdateLoginCrate())
            {
                SetupPointer(loginCrate.transform);
                anyPointerSetup = true;
            }
        }
        else
        {
            loginCrate.gameObject.SetActive(false);
            if (!cratesOffsetApplied)
            {
                cratesOffsetApplied = true;
                float offset = 1.4f;
                questCrate.transform.position = new Vector2(questCrate.transform.position.x, questCrate.transform.position.y + offset);
                assortedCrate.transform.position = new Vector2(assortedCrate.transform.position.x, assortedCrate.transform.position.y + offset);
            }
        }

        // Each claimable crate calls SetupPointer on the same pointer instance, in the order
        // login, quest, assorted.
        if (UpdateQuestCrate())
        {
            SetupPointer(questCrate.transform);
            anyPointerSetup = true;
        }

        if (UpdateAssortedCrate())
        {
            SetupPointer(assortedCrate.transform);
            anyPointerSetup = true;
        }

        // The battle label and the campaign info group appear only when no crate is claimable, so
        // the player is steered to open crates before battling.
        battleText.gameObject.SetActive(!anyPointerSetup);
        campaignGroup.gameObject.SetActive(!anyPointerSetup);

        if (!anyPointerSetup)
        {
            loginCrate.gameObject.SetActive(false);
            questCrate.gameObject.SetActive(false);
            assortedCrate.gameObject.SetActive(false);

            // With no crate to claim, all crates are hidden. The group's alpha is set to 0 before
            // activation and to 1 after, with 0.4 as the second argument, so it appears from
            // transparent.
            campaignGroup.SetElementAlpha(0, 0f);
            campaignGroup.gameObject.SetActive(true);
            campaignGroup.SetElementAlpha(1, 0.4f);
        }

        // The stored stage index is zero-based and the localization terms are one-based. Index 0
        // gives terms such as "<campaign id>_Stage1_Title".
        int campaignIndexFixed = playerData.tipsData.campaignStageIndex + 1;

        menuTitle.SetTerm("Event_Description/Campaign/" + playerData.currentCampaignStage.uniqueIdCampaign + "_Title");
        stageTitleText.SetTerm("Event_Description/Campaign/" + playerData.currentCampaignStage.uniqueIdCampaign + "_Stage" + campaignIndexFixed + "_Title");
        objectiveText.SetTerm("Event_Description/Campaign/" + playerData.currentCampaignStage.uniqueIdCampaign + "_Stage" + campaignIndexFixed + "_Cond");
        eventDescText.SetTerm("Event_Description/Campaign/" + playerData.currentCampaignStage.uniqueIdCampaign + "_Stage" + campaignIndexFixed + "_Desc");

        // On the first stage only, when no crate took the pointer, it points at the battle label.
        if (campaignIndexFixed == 1 && !anyPointerSetup)
        {
            SetupPointer(battleText.transform);
        }
    }

    /// <summary>
    /// Runs only while the campaign group is visible, which SetupCampaign allows only when no crate
    /// is claimable. Stage 1 also highlights the info button. Stage 2 and stages outside 1–6 show
    /// nothing, and stage 6 shows its tip only to players not in a guild.
    /// </summary>
    public void ShowCampaignTipsAfterCrate()
    {
        if (!campaignGroup.gameObject.activeSelf)
        {
            return;
        }

        CustomDebug.Log("ShowCampaignTipsAfterCrate " + playerData.tipsData.campaignStageIndex);

        switch (playerData.tipsData.campaignStageIndex)
        {
            case 1:
                ShowCampaignTip(playerData.tipsData.campaignStageIndex, manager.HighlightInfoButton);
                break;
            case 2:
                break;
            case 3:
                ShowCampaignTip(playerData.tipsData.campaignStageIndex);
                break;
            case 4:
                ShowCampaignTip(playerData.tipsData.campaignStageIndex);
                break;
            case 5:
                ShowCampaignTip(playerData.tipsData.campaignStageIndex);
                break;
            case 6:
                if (!playerData.isInGuild)
                {
                    ShowCampaignTip(playerData.tipsData.campaignStageIndex);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The tip term is "Cpg" plus the index, for example "Cpg3". It is shown only if
    /// manager.SeenTip does not find it among the viewed entries in cpgViewed.
    /// </summary>
    void ShowCampaignTip(int tipIndex, System.Action highlightAction = null)
    {
        string cptTerm = "Cpg" + tipIndex;
        if (!manager.SeenTip(cptTerm, playerData.tipsData.cpgViewed))
        {
            manager.ShowCampaignTip(cptTerm, highlightAction);
        }
    }

    /// <summary>
    /// Converting to a TimeSpan and back only compares LoginBonusLastCollect with
    /// currentServerTime: a negative difference means that time has passed. For example, 1000
    /// against a server time of 1500 gives -500, so the crate is claimable. Otherwise the same
    /// value drives the countdown timer. Returns true only when claimable.
    /// </summary>
    public bool UpdateLoginCrate()
    {
        if (System.TimeSpan.FromMilliseconds(playerData.dailyCounters.LoginBonusLastCollect - playerData.currentServerTime).TotalMilliseconds < 0)
        {
            loginCrate.SetupCrate(this, playerData.dailyBonusCrate.tier, true, OnClickFreeCrate, "MainMenu/Quests/FreeCrateName", "MainMenu/Quests/Open");
            return true;
        }
        else
        {
            loginCrate.SetupCrate(this, playerData.dailyBonusCrate.tier, false, OnClickFreeCrate, "MainMenu/Quests/FreeCrateName", "MainMenu/Quests/Open");
            loginCrate.SetupCrateTimer(manager.playerData.dailyCounters.LoginBonusLastCollect);
            return false;
        }
    }

    public bool UpdateQuestCrate()
    {
        // After the activation time passes, the crate is still set up as not directly claimable.
        // The result comes from SetupQuestCounters based on today's quest victories, and that is
        // what lets SetupCampaign point at it.
        if (System.TimeSpan.FromMilliseconds(playerData.dailyCounters.DailyQuestActivationTime - playerData.currentServerTime).TotalMilliseconds < 0)
        {
            questCrate.SetupCrate(this, playerData.dailyQuestCrate.tier, false, OnClickDailyQuest, "MainMenu/Quests/QuestCrateName", "MainMenu/Quests/Open");

            bool showedQuestCounters = questCrate.SetupQuestCounters(manager.playerData.dailyCounters.DailyQuestVictories);
            return showedQuestCounters;
        }
        else
        {
            // Before activation, the crate shows a countdown to DailyQuestActivationTime with its
            // counters hidden and reports false.
            questCrate.SetupCrate(this, playerData.dailyQuestCrate.tier, false, OnClickDailyQuest, "MainMenu/Quests/QuestCrateName", "MainMenu/Quests/Open");
            questCrate.SetupCrateTimer(manager.playerData.dailyCounters.DailyQuestActivationTime);
            questCrate.HideCounters();
            return false;
        }
    }

    /// <summary>
    /// Refresh entry point that updates only in normal mode. Campaign and tutorial rebuild their
    /// crates through SetupCampaign or not at all.
    /// </summary>
    public void UpdateAssortedCrateFromRefreshUser()
    {
        if (battleMenuMode != BattleMenuMode.campaign && battleMenuMode != BattleMenuMode.tutorial)
        {
            UpdateAssortedCrate();
        }
    }

    /// <summary>
    /// Fills the assorted slot with the first claimable prize in priority order: pending level-up,
    /// then the first claimable achievement, then the previous season's prize, then a promotion.
    /// With none, the slot is hidden and the method returns false. OnClickCrateReward checks the
    /// same order, so the claim matches what the crate shows.
    /// </summary>
    public bool UpdateAssortedCrate()
    {
        assortedCrate.gameObject.SetActive(true);
        string claimableCrate = CurrentClaimPromoPrize();
        if (manager.globalVars.GetHeroLevel(playerData.currentXp) > playerData.currentLevel)
        {
            // Every tenth level uses the larger crate. At currentLevel 9 the next level is 10, and
            // 10 % 10 == 0 selects levelUpCrate10; at level 10 the next level is 11, which uses
            // the regular one.
            CratePrizeSprite currentTier = ((playerData.currentLevel + 1) % 10 == 0) ? playerData.levelUpCrate10.tier : playerData.levelUpCrate.tier;
            assortedCrate.SetupCrate(this, currentTier, true, OnClickCrateReward, "MainMenu/General/LevelReward", "MainMenu/General/NewLevel", (playerData.currentLevel + 1).ToString());
            return true;
        }
        else if (achievementsRewards.Count > 0)
        {
            CratePrizeSprite currentTier = GetAchievementCrateSprite(achievementsRewards[0]);
            assortedCrate.SetupCrate(this, currentTier, true, OnClickCrateReward, "Achievements/AchievementComplete", "Achievements/" + achievementsRewards[0].achievement.ToString() + "/name");
            return true;
        }
        else if (CheckClaimSeasonPrize())
        {
            CratePrizeSprite currentTier = GetSeasonCrateSprite();
            // Passes the previous season's month (inside the term) and year as display arguments,
            // along with the "{[0]}" string.
            assortedCrate.SetupCrate(this, currentTier, true, OnClickCrateReward, "MainMenu/Season/SeasonPrize", "MainMenu/Season/Date" + playerData.currentSeason.PreviousSeasonMonth, playerData.currentSeason.PreviousSeasonYear.ToString(), "{[0]}");
            return true;
        }
        else if (!string.IsNullOrEmpty(claimableCrate))
        {
            // Promotions always show the same green crate tier regardless of their content.
            CratePrizeSprite currentTier = CratePrizeSprite.CrateGreen1;
            assortedCrate.SetupCrate(this, currentTier, true, OnClickCrateReward, "MainMenu/Promo/PromoTitle-" + claimableCrate, "MainMenu/Promo/PromoSubTitle-" + claimableCrate);
            return true;
        }
        else
        {
            assortedCrate.gameObject.SetActive(false);
            return false;
        }
    }

    /// <summary>
    /// Finds the first league prize rule whose tier matches the converted division of the previous
    /// ELO rating and whose rank range contains the last season position. A negative endRank leaves
    /// the range open, so position 15 matches a rule with startRank 11 and endRank -1. That prize
    /// id is then looked up among the season crates, and CrateBlue is returned when no rule or
    /// crate matches.
    /// </summary>
    private CratePrizeSprite GetSeasonCrateSprite()
    {
        int playerDivision = manager.globalVars.GetPlayerDivision(playerData.previousEloRating);
        playerDivision = manager.globalVars.ConvertTierToCheckPrize(playerDivision);
        int position = playerData.lastSeasonPosition;
        string prize = string.Empty;
        for (int i = 0; i < playerData.leaguePrizes.Count; i++)
        {
            if (playerData.leaguePrizes[i].tier == playerDivision && position >= playerData.leaguePrizes[i].startRank)
            {
                if (position <= playerData.leaguePrizes[i].endRank || playerData.leaguePrizes[i].endRank < 0)
                {
                    prize = playerData.leaguePrizes[i].prize;
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(prize))
        {
            for (int i = 0; i < playerData.seasonCrates.Length; i++)
            {
                if (playerData.seasonCrates[i].uniqueId == prize)
                {
                    return playerData.seasonCrates[i].tier;
                }
            }
        }
        return CratePrizeSprite.CrateBlue;
    }

    /// <summary>
    /// The first extra image acts as a pending-practice badge, shown whenever at least one practice
    /// match is pending.
    /// </summary>
    public void SetPracticeNotification()
    {
        practiceButton.extraImages[0].gameObject.SetActive(playerData.chatGlobalManager.pendingPracticeMatches.Count > 0);
        if (playerData.chatGlobalManager.pendingPracticeMatches.Count > 0)
        {
            HighlightCollectionButton();
        }
    }

    /// <summary>
    /// Flashes the practice button's pressed light: fades to 0 over 0.2 s for 5 yoyo loops. The
    /// completion callback resets the light and calls SetPracticeNotification, which starts another
    /// flash, so flashing repeats until no practice matches are pending.
    /// </summary>
    public void HighlightCollectionButton()
    {
        CustomDebug.Log("HighlightCollectionButton");
        practiceButton.pressedSpriteLight.gameObject.SetActive(true);
        practiceButton.pressedSpriteLight.SetSpriteAlpha(1);
        practiceButtonHighlight = practiceButton.pressedSpriteLight.DOFade(0.0f, 0.2f).SetLoops(5, LoopType.Yoyo).SetEase(Ease.InOutCirc).OnComplete(
        () =>
        {
            if (this == null)
            {
                return;
            }

            practiceButton.pressedSpriteLight.SetSpriteAlpha(1);
            practiceButton.pressedSpriteLight.gameObject.SetActive(false);

            SetPracticeNotification();
        }
        );
    }

    /// <summary>
    /// The achievement's current rank indexes the crate table, and ranks past the end use the last
    /// crate. With 3 crates, rank 5 gives index 2.
    /// </summary>
    CratePrizeSprite GetAchievementCrateSprite(AchievementProgress achievementProgress)
    {
        if (achievementProgress.currentRank < playerData.achievementCrates.Length)
        {
            return playerData.achievementCrates[achievementProgress.currentRank].tier;
        }

        return playerData.achievementCrates[playerData.achievementCrates.Length - 1].tier;
    }

    /// <summary>
    /// Never shows a pointer once the campaign is completed; that case only logs an error. The
    /// first call creates the pointer under the first target and moves it to the "OverElements"
    /// sorting layer so it draws above the menu. Later calls reuse it without reparenting and
    /// restart it at the new target.
    /// </summary>
    void SetupPointer(Transform position)
    {
        if (playerData.isCampaignCompleted)
        {
            CustomDebug.LogError("Trying to SetupPointer but campaignCompletedFlag " + playerData.tipsData.campaignCompleted + " and campaignStageIndex " + playerData.tipsData.campaignStageIndex);
            return;
        }

        if (pointer == null)
        {
            pointer = Instantiate(pointerPrefab.Load() as TutorialPointer);
            pointer.transform.parent = position;
            GameStaticData.SetSortingLayerRecursively(pointer.gameObject, "OverElements");
        }
        pointer.gameObject.SetActive(true);
        pointer.StartPointer(TutorialPointerActions.clickInPosition, position, Vector2.zero, PointerRelativePos.left);
    }

    /// <summary>
    /// Stops only the animation; the pointer object stays active.
    /// </summary>
    public void StopPointer()
    {
        if (pointer != null)
        {
            pointer.StopAnim();
        }
    }

    /// <summary>
    /// Clears and rebuilds the list from the current progress. The Contains check keeps an
    /// achievement from being added twice.
    /// </summary>
    public void CheckClaimableAchievements()
    {
        achievementsRewards.Clear();
        List<AchievementProgress> player_achievements = Achievements.GetAchievementProgressList(playerData);
        for (int i = 0; i < player_achievements.Count; i++)
        {
            if (Achievements.CanClaimAchievement(player_achievements[i]) && IsCampaignValidAchivement(player_achievements[i]) && !achievementsRewards.Contains(player_achievements[i]))
            {
                achievementsRewards.Add(player_achievements[i]);
            }
        }
    }

    /// <summary>
    /// Before completion and up to stage index 4, only the Campaign achievement can be offered.
    /// From stage 5 or after completion, every claimable achievement counts.
    /// </summary>
    bool IsCampaignValidAchivement(AchievementProgress achievementProgress)
    {
        if (!playerData.tipsData.campaignCompleted && playerData.tipsData.campaignStageIndex <= 4)
        {
            if (achievementProgress.achievement != AvailableAchievements.Campaign)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Available once the campaign is completed or the stage index reaches 4.
    /// </summary>
    bool IsLoginCrateAvailable()
    {
        bool isAvailable = playerData.tipsData.campaignCompleted || playerData.tipsData.campaignStageIndex >= 4;
        CustomDebug.Log("IsLoginCrateAvailable " + isAvailable + " campaignStageIndex " + playerData.tipsData.campaignStageIndex + " campaignCompletedFlag " + playerData.tipsData.campaignCompleted);

        return isAvailable;
    }

    /// <summary>
    /// The order matters. The deck is filled first so the rewards menu can report how many cards
    /// went in, and achievements are recomputed before the crates are rebuilt because
    /// UpdateAssortedCrate reads that list.
    /// </summary>
    void RefreshMenuAfterCrate(List<ObtainableItemReward> rewards)
    {
        int cardsAdded = UpdateDeck(rewards);
        manager.SetupRewardsMenu(rewards, cardsAdded);

        manager.SetExperience();
        CheckClaimableAchievements();

        if (battleMenuMode == BattleMenuMode.campaign)
        {
            SetupCampaign();
        }
        else
        {
            UpdateLoginCrate();
            UpdateQuestCrate();
            UpdateAssortedCrate();
        }
    }

    /// <summary>
    /// Only in campaign mode and only while the current deck has empty slots. Card rewards are
    /// added in order until the deck is full, and other item types are skipped. With 2 empty slots
    /// and rewards [card, gold, card, card], the first two cards are added and 2 is returned. The
    /// deck is then marked unsynced and uploaded; the early returns skip that upload.
    /// </summary>
    int UpdateDeck(List<ObtainableItemReward> rewards)
    {
        if (battleMenuMode != BattleMenuMode.campaign)
        {
            return 0;
        }

        int cardsMissing = manager.playerData.currentPlayerDeck.EmptySlotsCount();

        CustomDebug.Log("UpdateDeck with cardsMissing " + cardsMissing);
        if (cardsMissing <= 0)
        {
            return 0;
        }

        int cardsAdded = 0;
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].originalItem.itemType == ObtainableItemType.card && manager.playerData.currentPlayerDeck.EmptySlotsCount() > 0)
            {
                manager.playerData.currentPlayerDeck.AddCard(rewards[i].originalItem as RawCardScript);
                cardsAdded++;
                CustomDebug.Log("Added to deck " + (rewards[i].originalItem as RawCardScript).cardName + ", cardsAdded " + cardsAdded);
            }
        }

        CustomDebug.Log("Finished UpdateDeck with cardsAdded " + cardsAdded + " and cardsInDeck " + manager.playerData.currentPlayerDeck.cardLibrary.Count + ", and EmptySlotsCount " + manager.playerData.currentPlayerDeck.EmptySlotsCount());
        manager.playerData.currentPlayerDeck.syncedToServer = false;
        manager.playerData.UploadUnsyncedDeck(manager.playerData.currentPlayerDeck);
        return cardsAdded;
    }

    /// <summary>
    /// Claims whichever prize UpdateAssortedCrate showed, using the same priority order. The
    /// rewards menu opens with the crate tier as an int before the request. Success refreshes the
    /// menu through RefreshMenuAfterCrate, failure closes the rewards popup, and both callbacks do
    /// nothing once this menu is destroyed.
    /// </summary>
    public void OnClickCrateReward()
    {
        StopPointer();

        string claimableCrate = CurrentClaimPromoPrize();
        if (manager.globalVars.GetHeroLevel(playerData.currentXp) > playerData.currentLevel)
        {
            CratePrizeSprite currentCrateAnim = ((playerData.currentLevel + 1) % 10 == 0) ? playerData.levelUpCrate10.tier : playerData.levelUpCrate.tier;
            manager.OpenRewardsMenu((int)currentCrateAnim);
            playerData.ClaimNewLevel(playerData.currentLevel + 1, (rewards, tier) =>
            {
                if (this == null)
                {
                    return;
                }

                RefreshMenuAfterCrate(rewards);
            }
           , () =>
           {
               if (this == null)
               {
                   return;
               }

               manager.CloseRewardsPopup();
           });
        }
        else if (achievementsRewards.Count > 0)
        {
            manager.OpenRewardsMenu((int)GetAchievementCrateSprite(achievementsRewards[0]));
            playerData.ClaimAchievement(achievementsRewards[0], (rewards, achievmentProg) =>
            {
                if (this == null)
                {
                    return;
                }

                RefreshMenuAfterCrate(rewards);
            }
           , () =>
           {
               if (this == null)
               {
                   return;
               }

               manager.CloseRewardsPopup();
           });
        }
        else if (CheckClaimSeasonPrize())
        {
            manager.OpenRewardsMenu((int)GetSeasonCrateSprite());
            playerData.ClaimSeasonPrize((List<ObtainableItemReward> rewards) =>
            {
                if (this == null)
                {
                    return;
                }
                RefreshMenuAfterCrate(rewards);
            }
           , () =>
           {
               if (this == null)
               {
                   return;
               }

               manager.CloseRewardsPopup();
           });
        }
        else if (!string.IsNullOrEmpty(claimableCrate))
        {
            // Promotions open the rewards menu without a crate tier.
            manager.OpenRewardsMenu();
            playerData.ClaimPromoPrize(claimableCrate, (rewards) =>
            {
                if (this == null)
                {
                    return;
                }
                RefreshMenuAfterCrate(rewards);
            }
            , () =>
            {
                if (this == null)
                {
                    return;
                }

                manager.CloseRewardsPopup();
            });
        }
    }

    /// <summary>
    /// A season prize is pending when the last prize claim is older than the last season login and
    /// the previous rating maps to a division above 0.
    /// </summary>
    private bool CheckClaimSeasonPrize()
    {
        return playerData.playerSeason.LastSeasonPrize < playerData.playerSeason.LastSeasonLogin && manager.globalVars.GetPlayerDivision(playerData.previousEloRating) > 0;
    }

    /// <summary>
    /// Returns the id of the first unredeemed promotion that passes CheckPromoCampaignState, or an
    /// empty string when there is none; callers test the result with string.IsNullOrEmpty.
    /// </summary>
    private string CurrentClaimPromoPrize()
    {
        string currentPromoTitle = string.Empty;
        for (int i = 0; i < playerData.userPromotionList.promotionsData.Count; i++)
        {
            if (!playerData.userPromotionList.promotionsData[i].redeemed && CheckPromoCampaignState(playerData.userPromotionList.promotionsData[i].promotionId))
            {
                currentPromoTitle = playerData.userPromotionList.promotionsData[i].promotionId;
                break;
            }
        }
        return currentPromoTitle;
    }

    /// <summary>
    /// An id missing from playerData.promotions is never claimable. A matching promotion also needs
    /// the required campaign stage, unless the campaign is completed, and an online account when
    /// registration is needed.
    /// </summary>
    bool CheckPromoCampaignState(string promotionId)
    {
        for (int i = 0; i < playerData.promotions.Count; i++)
        {
            if (playerData.promotions[i].promotionId.Equals(promotionId))
            {
                if (!playerData.isCampaignCompleted && playerData.tipsData.campaignStageIndex < playerData.promotions[i].campaignStage)
                {
                    return false;
                }
                if (playerData.promotions[i].registrationNeeded && !playerData.hasOnlineAccount)
                {
                    return false;
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignored when the manager blocks battle clicks or a battle is already being searched.
    /// Otherwise it hides the crates, the ELO, the side buttons, the profile and the currency, then
    /// hands off to the manager by mode.
    /// </summary>
    public void ClickBattle()
    {
        if (!manager.AllowBattleClick())
        {
            return;
        }

        if( manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;  // Already starting a battle
        }

        CustomDebug.Log("Play Battle!! battleMenuMode " + battleMenuMode);
        cratesGroup.SetActive(false);
        eloText.gameObject.SetActive(false);
        battleLogbutton.SetActive(false);
        friendsButton.SetActive(false);
        practiceButton.gameObject.SetActive(false);
        manager.ShowProfileGroup(false);
        manager.ShowCurrencyGroup(false);
        StopPointer();
        manager.PlaySound(MenuSounds.StartBattle);

        PrepMenuForBattleSearch();

        switch (battleMenuMode)
        {
            case BattleMenuMode.tutorial:
                PrepMenuForBattleSearch();
                this.manager.StartTutorial();
                break;
            case BattleMenuMode.campaign:
                campaignGroup.gameObject.SetActive(false);
                this.manager.StartPlayCampaign();
                break;
            default:
                this.manager.StartPlayRanked();
                break;
        }
    }

    /// <summary>
    /// Same guards as the other popups. freeCrateReceived is reset for each click, so only the
    /// first success response is processed. An error arriving after that success is ignored rather
    /// than closing the popup that shows the rewards.
    /// </summary>
    public void OnClickFreeCrate()
    {
        if (!manager.CanOpenNewPopup("Can't open popup because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        freeCrateReceived = false;

        StopPointer();
        manager.OpenRewardsMenu((int)playerData.dailyBonusCrate.tier);
        // Set before the request so the manager knows the open rewards popup belongs to the login
        // bonus.
        manager.rewardPopupShowingLoginBonus = true;
        manager.playerData.CollectLoginBonusReward((rewards) =>
        {
            if (this == null)
            {
                return;
            }
            if (freeCrateReceived)
            {
                CustomDebug.LogError("Response already received");
                return;
            }
            freeCrateReceived = true;
            RefreshMenuAfterCrate(rewards);
        }
       , () =>
       {
           if (this == null)
           {
               return;
           }

           if (freeCrateReceived)
           {
               CustomDebug.LogError("Error but response already received");
               return;
           }

           manager.CloseRewardsPopup();
       });
    }

    /// <summary>
    /// Same guarded claim flow as the other crates, for the daily quest reward.
    /// </summary>
    public void OnClickDailyQuest()
    {
        if (!manager.CanOpenNewPopup("Can't open popup because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        StopPointer();
        manager.OpenRewardsMenu((int)playerData.dailyQuestCrate.tier);
        playerData.CollectDailyQuestReward((rewards) =>
        {
            if (this == null)
            {
                return;
            }

            RefreshMenuAfterCrate(rewards);
        }
        , () =>
        {
            if (this == null)
            {
                return;
            }

            manager.CloseRewardsPopup();
        });
    }

    /// <summary>
    /// Like the next three handlers, this refuses to open while another popup is open or while
    /// waiting for an opponent, and then delegates to the manager.
    /// </summary>
    public void OnClickLeaderboard()
    {
        if (!manager.CanOpenNewPopup("Can't open leaderboard because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        manager.ClickLeaderboard();
    }

    public void OnClickBattleLog()
    {
        if (!manager.CanOpenNewPopup("Can't open battle log because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        manager.ClickBattleLog();
    }

    public void OnClickPractice()
    {
        if (!manager.CanOpenNewPopup("Can't open practice popup because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        manager.ClickPracticePopup();
    }

    public void OnClickFriends()
    {
        if (!manager.CanOpenNewPopup("Can't open friends popup because another one is open"))
        {
            return;
        }
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            return;
        }

        manager.ClickFriendsPopup();
    }

    // Update is called once per frame
    void Update()
    {
        // While waiting for an opponent, m_points steps 0, 1, 2, 3, 0… each time the timer exceeds
        // 0.5 s. The timer is not reset outside that state, so it resumes from where it stopped.
        if (manager.UIstate == UIstateOptions.waitForOpponent)
        {
            m_pointsTimer += Time.deltaTime;
            if (m_pointsTimer > 0.5f)
            {
                m_pointsTimer = 0;
                m_points++;
                if (m_points > 3)
                {
                    m_points = 0;
                }
            }
        }
    }

    /// <summary>
    /// The search box is created once, parented to this menu, and then only reactivated and set up
    /// again on later searches.
    /// </summary>
    public void SetSearching()
    {
        searchingBattle = true;
        battleText.gameObject.SetActive(false);
        planetText.gameObject.SetActive(false);
        m_points = 0;

        if (searchBoxObject == null)
        {
            searchBoxObject = Instantiate(searchBox.Load() as SearchBox);
            searchBoxObject.transform.SetParent(transform);
        }
        searchBoxObject.gameObject.SetActive(true);
        searchBoxObject.Setup(this);
    }

    /// <summary>
    /// Hides the battle label, hides the bottom buttons and sets the top bar's fade to 0.
    /// </summary>
    public void PrepMenuForBattleSearch()
    {
        battleText.gameObject.SetActive(false);
        manager.buttonsManager.HideButtons();
        manager.FadeTopBar(0);
    }

    public void PrepMenuForBattle()
    {
        cratesGroup.gameObject.SetActive(false);
        battleText.gameObject.SetActive(false);
        StopPointer();
    }

    /// <summary>
    /// Ends the searching state: stops and hides the search box if one exists and brings the planet
    /// label back.
    /// </summary>
    public void RemoveCancel()
    {
        searchingBattle = false;
        if (searchBoxObject != null)
        {
            searchBoxObject.StopAnim();
            searchBoxObject.gameObject.SetActive(false);
        }
        planetText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Restores everything ClickBattle hid and re-enables the battle button's collider. Only then
    /// does it ask the manager to cancel the search.
    /// </summary>
    public void ClickCancelSearch()
    {
        cratesGroup.SetActive(true);
        eloText.gameObject.SetActive(true);
        practiceButton.gameObject.SetActive(true);
        battleLogbutton.SetActive(true);
        friendsButton.SetActive(true);
        manager.ShowProfileGroup(true);
        manager.ShowCurrencyGroup(true);
        battleText.gameObject.SetActive(true);
        manager.buttonsManager.ShowButtons();
        manager.FadeTopBar(1);
        RemoveCancel();
        battleButton.enabled = true;
        this.manager.CancelSearch();
    }

    /// <summary>
    /// The coroutine itself never clears the guard, so the reveal runs at most once per menu
    /// instance.
    /// </summary>
    public void OnClickInitialDeck()
    {
        if (clickedInitialDeck)
        {
            return;
        }
        clickedInitialDeck = true;

        StartCoroutine(GrantInitialDeckAnim());
    }

    /// <summary>
    /// Plays the starter-deck reveal. A legendary-item effect and sound run for 0.8 s, then one
    /// card per starter-deck card is spread across the screen, the bottom buttons reappear, and the
    /// cards fly into the collection button before the manager switches the menu on.
    /// </summary>
    IEnumerator GrantInitialDeckAnim()
    {
        CustomDebug.Log("Start GrantInitialDeckAnim");

        GameObject animPrefab = legendaryItemAnim.Load() as GameObject;

        GameObject itemAnim = Instantiate(animPrefab, initialDeck.transform.position, Quaternion.identity);
        itemAnim.transform.SetParent(initialDeck.transform);
        itemAnim.transform.localScale = Vector3.one;

        manager.PlaySound(MenuSounds.RevealEventPrizeLegendary);

        yield return new WaitForSeconds(0.8f);

        deckCards = new List<BasicCardUI>();

        for (int i = 0; i < playerData.starterDeck.GetCardLibrary(playerData.fullCardCollection).Count; i++)
        {
            BasicCardUI instanceCardUI = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
            instanceCardUI.SetRawCardData(playerData.starterDeck.GetCardLibrary(playerData.fullCardCollection)[i], manager.cardSprites, false, false);
            instanceCardUI.transform.position = initialDeck.transform.position;
            instanceCardUI.transform.localScale = Vector3.one * 1.75f;
            // Earlier cards draw on top: with 20 cards, card 0 gets order 200 and the last card
            // 10.
            instanceCardUI.SetSortingOrder(10 * (playerData.starterDeck.GetCardLibrary(playerData.fullCardCollection).Count - i));
            deckCards.Add(instanceCardUI);
        }

        initialDeck.SetActive(false);

        float xMaxSpread = 6.5f;
        // Spreads the cards over 13 units starting at -6.5. With 20 cards the step is 0.65, so
        // positions run from -6.5 to 5.85. No cards gives a step of 0.
        float xOffset = deckCards.Count > 0 ? ((2 * xMaxSpread) / (deckCards.Count)) : 0f;
        float moveTime = 0.7f;

        for (int i = 0; i < deckCards.Count; i++)
        {
            float xPos = -xMaxSpread + i * xOffset;

            deckCards[i].transform.DOMoveX(xPos, moveTime, false).SetEase(Ease.InOutCubic);
        }
        manager.PlaySound(MenuSounds.OpenDeck);

        yield return new WaitForSeconds(moveTime + 0.5f);

        manager.buttonsManager.ShowButtons();

        yield return new WaitForSeconds(0.3f);

        for (int i = 0; i < deckCards.Count; i++)
        {
            // Each card moves to the collection button in 0.3 s while shrinking to 0.1 scale in
            // 0.25 s.
            deckCards[i].transform.DOMove(manager.buttonsManager.collectionButton.transform.position, 0.3f, false).SetEase(Ease.InOutCubic);
            deckCards[i].transform.DOScale(Vector3.one * 0.1f, 0.25f);
            // The stagger gets faster: card 0 waits 0.05 s, and cards 1–9 wait 0.05/i s (0.05,
            // 0.025, … about 0.0056). Later cards wait 0.005 s without a sound.
            if (i == 0)
            {
                manager.PlaySound(MenuSounds.MoveCard);
                yield return new WaitForSeconds(0.05f);
            }
            else if(i < 10)
            {
                manager.PlaySound(MenuSounds.MoveCard);
                yield return new WaitForSeconds(0.05f / i);
            }
            else
            {
                yield return new WaitForSeconds(0.005f);
            }
        }

        yield return new WaitForSeconds(0.3f);

        manager.SetMenuAfterStarterDeck();

        for (int i = deckCards.Count - 1; i >= 0; i--)
        {
            Destroy(deckCards[i].gameObject);
        }
    }

    public void SetEnemyDeck(Sprite cardSprite)
    {
        enemySprite.sprite = cardSprite;
        enemySprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Strips the menu down to the tutorial label and the battle label, hides the top bar and
    /// points at the battle label.
    /// </summary>
    public void SetupTutorial()
    {
        eloText.gameObject.SetActive(false);
        battleLogbutton.SetActive(false);
        friendsButton.SetActive(false);
        practiceButton.gameObject.SetActive(false);
        cratesGroup.gameObject.SetActive(false);
        manager.ShowProfileGroup(false);
        planetText.gameObject.SetActive(false);
        planetSprite.gameObject.SetActive(false);
        tutorialText.gameObject.SetActive(true);
        menuTitle.SetTerm("TutorialData/TutorialLabel");
        manager.topBar.SetActive(false);
        SetupPointer(battleText.transform);
    }

    /// <summary>
    /// Hides the whole battle screen, including the warlord and campaign group, and leaves only the
    /// starter-deck object and the starter-deck button layout; OnClickInitialDeck then plays the
    /// reveal.
    /// </summary>
    public void SetupFirstDeck()
    {
        initialDeck.SetActive(true);
        eloText.gameObject.SetActive(false);
        battleLogbutton.SetActive(false);
        friendsButton.SetActive(false);
        practiceButton.gameObject.SetActive(false);
        cratesGroup.gameObject.SetActive(false);
        manager.ShowProfileGroup(false);
        planetText.gameObject.SetActive(false);
        planetSprite.gameObject.SetActive(false);
        tutorialText.gameObject.SetActive(false);
        menuTitle.SetTerm("TutorialData/FirstDeckLabel");
        manager.topBar.SetActive(false);

        planetText.gameObject.SetActive(false);
        battleText.gameObject.SetActive(false);
        planetSprite.gameObject.SetActive(false);
        warlordSprite.gameObject.SetActive(false);
        campaignGroup.gameObject.SetActive(false);

        manager.buttonsManager.Setup(MainMenuButtons.MainMenuButtonsStatus.starterDeck);
    }

    /// <summary>
    /// Cancels only during an active search; otherwise it just logs a warning.
    /// </summary>
    public void ClickCancel()
    {
        if (searchingBattle)
        {
            ClickCancelSearch();
        }
        else
        {
            CustomDebug.LogWarning("Failed to cancel search because searching battle" + searchingBattle);
        }
    }

    /// <summary>
    /// Flips the static friendly-battle flag, updates the toggle, saves the player data and
    /// rebuilds the planet for the new mode.
    /// </summary>
    public void ClickFriendly()
    {
        GameStaticData.friendlyBattle = !GameStaticData.friendlyBattle;
        UpdateFriendlyButton();
        playerData.SavePlayerData();
        SetupPlanet();
    }

    public bool IsSearchingBattle()
    {
        return searchingBattle;
    }

    public void UpdateELO()
    {
        eloText.text = manager.playerData.currentEloRating.ToString();
    }

    /// <summary>
    /// When particles are turned back on and no planet animation exists, one is created from the
    /// ranked division of the current ELO rating. An existing animation is shown or hidden to
    /// match, and SupportMethods applies the same state to animation controllers under this object.
    /// </summary>
    public void ChangeParticleFXState(bool disableParticles)
    {
        if (!disableParticles && planetAnimObj == null)
        {
            CreatePlanetAnim(manager.globalVars.GetPlayerDivision(playerData.currentEloRating));
        }

        if (planetAnimObj != null)
        {
            planetAnimObj.SetActive(!disableParticles);
        }
        SupportMethods.ChangeParticleFXStateAnimController(this.gameObject, disableParticles);
    }
}
