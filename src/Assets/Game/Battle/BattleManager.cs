/*
 * Runs the player's side of a card battle each frame. Update reads the pointer, finds the card
 * under it, and steps a UI state machine held in UIstate. That machine turns drags, taps and
 * releases into hand reordering, minion and spell plays, attacks and ability targeting, mostly by
 * queuing BattleAction objects for later resolution. While a battle or scripted sequence runs and
 * nothing is resolving, Update starts the next queued action, taking the highest-priority queue
 * first. Other members build and shuffle decks of CardScript objects, pick a background per match
 * type, and show message popups whose callbacks check that the manager still exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Creates the tip popup only when none is cached, parents it under this object, and then
    /// reuses it. Each call re-runs the horizontal open animation and starts a fresh five-second
    /// close timer.
    /// </summary>
    public void ShowMenuTipPopup(string tipText)
    {
        // Unity's overloaded equality makes `this == null` true for a destroyed component, so the
        // method stops when the manager is gone or no prefab reference is assigned.
        if (this == null || this.gameObject == null || menuTipPopupPrefab == null)
        {
            CustomDebug.LogError("Can't find tip prefab");
            return;
        }
        if (menuTipPopup == null) {
            menuTipPopup = (Instantiate(menuTipPopupPrefab.Load() as PopupMenuTip));
            // If instantiation yields nothing, the method returns before Setup, so no tip is shown
            // and no timer starts.
            if (menuTipPopup == null) return;
            menuTipPopup.transform.SetParent(this.gameObject.transform);
        }
        menuTipPopup.Setup(this, tipText);
        StartCoroutine(menuTipPopup.OpenPopupHorizontal(0.15f));
        StartCoroutine(MenuTipTimer());
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the five seconds stretch if Time.timeScale is lowered.
    /// The destroyed-manager check keeps a late timer from touching a torn-down scene.
    /// </summary>
    private IEnumerator MenuTipTimer()
    {
        yield return new WaitForSeconds(5);
        if (this == null) yield break;

        CloseMenuTip();
    }

    /// <summary>
    /// Destroying the popup makes the cached reference compare equal to null under Unity's rules,
    /// so the next ShowMenuTipPopup builds a new instance.
    /// </summary>
    public void CloseMenuTip()
    {
        if (menuTipPopup != null) Destroy(menuTipPopup.gameObject);
        popupOpen = false;
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyUp(KeyCode.A))
        {
            ShowMenuTipPopup("asdads");
        }

        // The pointer is refreshed first because every state below reads mousePos. The hit test
        // uses the device-adjusted position, the same one the red cross is drawn at, so the
        // highlighted target matches what the player sees.
        mousePos = GetMousePos();
        targetCard = GetTargetInPos(MobileAdjPos(mousePos));


        // While the cross is visible, the red line is redrawn each frame from the drag start to
        // the cross.
        if (redCross.activeSelf)
        {
            ShowRedLine(pointerCursorStart, redCross.transform.position, redLine);
        }

        // Hovering over empty space hides the enlarged card preview, except during the mulligan,
        // when the preview stays up.
        if (targetCard == null && cardToDisplay.gameObject.activeSelf && !IsDuringMulligan())
        {
            StopDisplayCardDescription();
        }

        // The deck-size display lasts only while a touch is held.
        if (!TouchInputManager.touchPressed && showingDeckSize)
        {
            StopShowingDeckSize();
        }

        PlayNextSoundInQueue();

        switch (UIstate)
        {
            case UIstateOptions.inactive:
                break;
            case UIstateOptions.normalBattle:
                // A press anywhere other than the selected card closes its active-ability
                // description, unless an ability resolution is still pending.
                if (TouchInputManager.touchPressed && (targetCard == null || targetCard != cardSelected) && !waitingToResolveActiveAbilityFlag)
                {
                    // In a scripted tutorial turn that waits for this card's ability, the
                    // description is kept open so the player can still perform the expected
                    // action.
                    if (IsPlayerTurn() && IsScriptedStageAvailable() && (cardSelected != null && aiScriptedmanager.CheckIfWaitingToUseAbility(this, GetCurrentTurnScriptedData(), cardSelected)))
                    {
                        CustomDebug.LogWarning("Avoid activeSkillDesc.FadeOut because we are waiting for that action in tutorial");
                    }
                    else
                    {
                        // A press that is moving, as in a drag, leaves the description open; only
                        // a press that is not moving closes it.
                        if (TouchInputManager.touchPhase != TouchPhase.Moved)
                        {
                            StopDisplayingActiveAbility();
                        }
                    }
                }
                break;
            case UIstateOptions.minionAttacking:
                // If the turn passed to the opponent mid-drag, the attack drag is dropped by
                // returning to normalBattle.
                if (!playerTurnFlag)
                {
                    UIstate = UIstateOptions.normalBattle;
                }
                else
                {
                    if (TouchInputManager.touchPressed)
                    {
                        redCross.transform.position = MobileAdjPos(mousePos);
                    }
                    else
                    {
                        // On release, an attack is queued only when the card under the pointer is
                        // a valid target and no blocking action is pending. Otherwise the attacker
                        // animates back through CancelAttack.
                        if (targetCard != null && IsValidAttackTarget(cardTracked, targetCard, true) &&
                            !WaitingForBlockingAction(true))
                        {
                            AddAttackAction(cardTracked, targetCard, globalVars.playerActionPriority);
                        }
                        else
                        {
                            StartCoroutine(cardTracked.CancelAttack());
                        }

                        // Both outcomes clear tracking and target highlights before returning to
                        // normalBattle.
                        StopTracking();
                        StopShowingPotentialTargets(true);
                        UIstate = UIstateOptions.normalBattle;
                    }
                }
                break;
            case UIstateOptions.movingHandCard:
                if (TouchInputManager.touchPressed)
                {
                    // A drag becomes a play only when the pointer passes an absolute height and
                    // has also risen far enough from where the drag began. For example, with a
                    // start at y = 1 and a minimum movement of 0.5, the pointer must go above y =
                    // 1.5 as well as above the minimum height.
                    if (mousePos.y > globalVars.minHeightToPlayCard && mousePos.y > pointerCursorStart.y + globalVars.minMovementToPlayCard)
                    {
                        bool isPlayOK = CanPlayCard(cardTracked, true, true, false);
                        if (isPlayOK)
                        {
                            cardTracked.MoveIntoFieldFromHand();
                            // The card type picks the next drag state. Minions go to slot
                            // placement, targeted tactics and whispers go to red-cross targeting
                            // with a cast sound, and other spells go to free placement.
                            switch (cardTracked.cardType)
                            {
                                case CardTypeOptions.Minion:
                                    UIstate = UIstateOptions.playingMinion;
                                    break;
                                case CardTypeOptions.Tactic:
                                case CardTypeOptions.Whispers:
                                    if (cardTracked.targeted == true)
                                    {
                                        PlaySound(BattleSounds.PlaySpell);
                                        UIstate = UIstateOptions.playingTargetedSpell;
                                    }
                                    else
                                    {
                                        UIstate = UIstateOptions.playingNonTargetSpell;
                                    }
                                    break;
                            }

                            playerHand.StartMovingHandCard(cardTracked);
                        }
                        else
                        {
                            // A card that fails CanPlayCard snaps back and the hand is released,
                            // ending the drag at once.
                            cardTracked.MoveBackToHand();
                            playerHand.HandCardReleased();
                            UIstate = UIstateOptions.normalBattle;
                        }
                    }
                    else
                    {
                        // Below the threshold the card follows the pointer, offset upward by a
                        // per-device amount, while the hand opens a gap where it would land.
                        cardTracked.transform.position = new Vector3(mousePos.x, mousePos.y + DeviceVariables().moveCardYOffset,
                            cardTracked.transform.position.z);
                        playerHand.DisplayHandWithCardSpace(cardTracked, mousePos);
                    }
                }
                else
                {
                    // Releasing inside the hand area counts as a reorder. The nearest slot is
                    // computed from the pointer and the hand size, and the new index is sent to
                    // the opponent only when it changed and the networked game is connected.
                    cardTracked.MoveBackToHand();
                    bool newCardIndex = playerHand.HandCardMovedToNewIndex(cardTracked,
                        SupportMethods.GetClosestInHandSlot(mousePos, playerHand.currentHand.Count));
                    if (newCardIndex)
                    {
                        if (IsNetworkedGame() && PhotonNetwork.connected)
                        {
                            commsManager.SendCardReorder(cardTracked.uniqueInGameID,
                                playerHand.currentHand.IndexOf(cardTracked));
                        }
                    }

                    // The minion layout is restored whether or not the order changed.
                    playerMinionManager.ReassembleMinions(null);
                    UIstate = UIstateOptions.normalBattle;
                }
                break;
            case UIstateOptions.playingMinion:
                if (TouchInputManager.touchPressed)
                {
                    // Above the play height, the card follows the pointer and the minions spread
                    // to preview the drop slot. Dropping below that height returns to
                    // movingHandCard, so the play can still be abandoned.
                    if (mousePos.y > globalVars.minHeightToPlayCard)
                    {
                        cardTracked.transform.position =
                            new Vector2(mousePos.x, mousePos.y + DeviceVariables().moveCardYOffset);
                        playerMinionManager.ReassembleMinionsWhilePlayingUnit(mousePos);
                    }
                    else
                    {
                        cardTracked.OutFromPlayingAreaAnim();
                        UIstate = UIstateOptions.movingHandCard;
                        playerMinionManager.ReassembleMinions(null);
                    }
                }
                else
                {
                    // Release queues the play rather than performing it; the closest free slot
                    // goes into actionValue. Whether player actions are blocked while it resolves
                    // comes from the card's own data.
                    BattleAction action = new BattleAction();
                    action.actionType = BattleActionType.playCardFromHand;
                    action.isPlayer = true;
                    action.actingCard = cardTracked;
                    action.targetPosition = mousePos;
                    action.actionValue = playerMinionManager.GetClosestAvailableSlot(mousePos);
                    action.fromEnemyHand = false;
                    action.displayInCemeteryFlag = true;
                    action.blockPlayerActions = cardTracked.rawCardData.blockActionsWhileResolving;
                    AddAutoActionToQueue(action, globalVars.playerActionPriority);
                    // The card is marked as waiting while its action sits in the queue;
                    // NextActionInQueue later starts the actual play.
                    cardTracked.CardWaitingToBePlayed();
                    UIstate = UIstateOptions.normalBattle;
                }
                break;
            case UIstateOptions.playingNonTargetSpell:
                if (TouchInputManager.touchPressed)
                {
                    // Non-targeted spells use the same drag-back rule as minions but reserve no
                    // slot, so release queues only the drop position.
                    if (mousePos.y > globalVars.minHeightToPlayCard)
                    {
                        cardTracked.transform.position =
                            new Vector2(mousePos.x, mousePos.y + DeviceVariables().moveCardYOffset);
                    }
                    else
                    {
                        cardTracked.OutFromPlayingAreaAnim();
                        UIstate = UIstateOptions.movingHandCard;
                    }
                }
                else
                {
                    BattleAction action = new BattleAction();
                    action.actionType = BattleActionType.playCardFromHand;
                    action.isPlayer = true;
                    action.actingCard = cardTracked;
                    action.targetPosition = mousePos;
                    action.fromEnemyHand = false;
                    action.displayInCemeteryFlag = true;
                    AddAutoActionToQueue(action, globalVars.playerActionPriority);
                    cardTracked.CardWaitingToBePlayed();
                    UIstate = UIstateOptions.normalBattle;
                }
                break;
            case UIstateOptions.playingTargetedSpell:
                if (TouchInputManager.touchPressed)
                {
                    if (mousePos.y > globalVars.minHeightToPlayCard)
                    {
                        // While the press is held above the play height, the cross follows the
                        // pointer to pick a target.
                        redCross.transform.position = MobileAdjPos(mousePos);
                    }
                    else
                    {
                        // Dragging back below the play height tears down the targeting visuals and
                        // returns to the ordinary hand drag.
                        cardTracked.OutFromPlayingAreaAnim();
                        StopTracking();
                        StopTargetedSpellAnim();
                        StopShowingPotentialTargets(false);
                        UIstate = UIstateOptions.movingHandCard;
                    }
                }
                else
                {
                    // A release on a valid target queues the play with that target. fromEnemyHand
                    // follows card ownership, so a card not owned by the player counts as coming
                    // from the enemy hand.
                    if (targetCard != null && IsValidSpellTarget(cardTracked, targetCard))
                    {
                        BattleAction action = new BattleAction();
                        action.actionType = BattleActionType.playCardFromHand;
                        action.isPlayer = true;
                        action.actingCard = cardTracked;
                        action.targetCard = targetCard;
                        action.fromEnemyHand = !cardTracked.isPlayer;
                        action.displayInCemeteryFlag = true;
                        AddAutoActionToQueue(action, globalVars.playerActionPriority);
                        cardTracked.CardWaitingToBePlayed();
                    }
                    else
                    {
                        // Otherwise the card returns to the hand of whichever side owns it, and a
                        // localized drag-to-target hint is shown.
                        if (targetCard != null)
                        {
                            CustomDebug.Log("Failed to target targetCard " + targetCard.cardName);
                        }
                        cardTracked.MoveBackToHand();
                        PlayerHand ownerHand = cardTracked.isPlayer ? playerHand : enemyHand;
                        ownerHand.HandCardReleased();
                        ShowTip(I2.Loc.LocalizationManager.GetTermTranslation("Battle/Tips/DragToTarget"));
                    }
                    // This cleanup runs after both the successful and the failed release.
                    StopTargetedSpellAnim();
                    StopTracking();
                    StopShowingPotentialTargets(false);
                    UIstate = UIstateOptions.normalBattle;
                }
                break;
            case UIstateOptions.targetedActiveAbility:
                if (TouchInputManager.touchPressed)
                {
                    redCross.transform.position = MobileAdjPos(mousePos);
                }
                else
                {
                    CustomDebug.Log("Targeted active ability released; target found " + (targetCard != null));
                    // UIstate is reset before the ability runs, so any state set by
                    // ExecuteActiveAbility or CancelAbilityTargeting is not overwritten afterward.
                    UIstate = UIstateOptions.normalBattle;
                    // The target must pass both the card's own ability rule and the tutorial
                    // restriction.
                    if (targetCard != null &&
                        cardSelected.rawCardData.IsValidActiveAbilityTarget(cardSelected, targetCard) &&
                        IsValidActiveAbilityTargetTutorial(cardSelected, targetCard))
                    {
                        ExecuteActiveAbility(cardSelected, targetCard);
                    }
                    else
                    {
                        ShowTip(I2.Loc.LocalizationManager.GetTermTranslation("Battle/Tips/DragToTarget"));
                        CancelAbilityTargeting();
                    }

                    StopTracking();
                    CustomDebug.Log("!!!! Calling StopShowingPotentialTargets after active ability released");
                    StopShowingPotentialTargets(false);
                }
                break;
            // Unlike the drag states, these two finish on a press rather than a release. The
            // ability choice is handed on even when no card was hit.
            case UIstateOptions.choosingUnitTarget:
            case UIstateOptions.choosingAbilityTarget:
                if (TouchInputManager.touchPressed)
                {
                    CustomDebug.Log("Clicked while choosingUnitTarget; target found " + (targetCard != null));
                    if (UIstate == UIstateOptions.choosingAbilityTarget)
                    {
                        FinishedChoosingAbilityTargetByClick(targetCard);
                    }
                    else
                    {
                        // A unit choice replaces targetedUnitTarget only for a different card that
                        // passes that card's validity rule. Any other click ends the choice and
                        // keeps the old target.
                        if (targetCard != null && targetCard != targetedUnitTarget &&
                            targetedUnitTarget.rawCardData.IsValidTarget(targetedUnitTarget, targetCard))
                        {
                            CustomDebug.Log("Target found " + targetCard.cardName);
                            targetedUnitTarget = targetCard;
                        }
                    }


                    StopShowingPotentialTargets(false);
                    UIstate = UIstateOptions.normalBattle;
                }
                break;
            case UIstateOptions.postBattle:
                // After the battle, any click not on a button, or Escape, loads the GameMenu
                // scene.
                if ((Input.GetMouseButtonDown(0) && !IsButtonInPos(mousePos)) || Input.GetKeyDown(KeyCode.Escape))
                {
                    SceneManager.LoadScene("GameMenu");
                }
                break;
            default:
                break;
        }

        // At most one queued action starts per frame, and none while resolvingActionFlag is set.
        if (duringBattleFlag || duringScriptedActionsFlag)
        {
            if (!resolvingActionFlag)
            {
                NextActionInQueue();
            }
        }

        // Escape closes chat if it is open, otherwise goes to settings unless the disconnect popup
        // is showing. It is ignored on the post-battle screen and while the blocking spinner runs.
        if (Input.GetKeyDown(KeyCode.Escape) && UIstate != UIstateOptions.postBattle && !blockingOverlay.isSpinning)
        {
            if (chatPopup.isActiveAndEnabled)
            {
                ClickChat();
            }
            else if (!disconnectPopup.isActiveAndEnabled)
            {
                if (settingsPopup.isActiveAndEnabled)
                {
                    ClickSettings();
                }
                else
                {
                    ClickSettings();
                }
            }
        }
    }

    /// <summary>
    /// The error enum's name selects a localization term, so a value named X reads
    /// "CustomErrors/X". When a cloudscript trace is given, a generic cloudscript message replaces
    /// that text and the trace is appended after it in small rich-text size.
    /// </summary>
    private void DisplayCustomError(CustomError customError, Action actionAfterError = null, string cloudscriptTrace = "")
    {
        CustomDebug.LogWarning("Display Custom Error " + customError);
        string message = LocalizationManager.GetTranslation("CustomErrors/" + customError);
        if (!string.IsNullOrEmpty(cloudscriptTrace))
        {
            message = LocalizationManager.GetTranslation("CustomErrors/ErrorCloudscript") + "\n<size=3>(" + cloudscriptTrace + ")";
        }
        DisplayMessage(message, actionAfterError);
    }

    /// <summary>
    /// The PlayFab error code's name selects a term under "PlayfabErrors/".
    /// </summary>
    private void DisplayPlayfabError(PlayFab.PlayFabError playFabError, Action actionAfterError = null)
    {
        CustomDebug.LogWarning("Display Playfab Error " + playFabError);
        string message = LocalizationManager.GetTranslation("PlayfabErrors/" + playFabError.Error);
        DisplayMessage(message, actionAfterError);
    }

    /// <summary>
    /// Stops the spinner, opens the popup, and on its button closes the popup and then runs the
    /// callback.
    /// </summary>
    private void DisplayMessage(string message, Action callback = null)
    {
        if (blockingOverlay != null) blockingOverlay.StopSpinning();
        messagePopup.gameObject.SetActive(true);
        StartCoroutine(messagePopup.OpenPopup());
        messagePopup.ShowMessage(message, ok =>
        {
            // The button may be pressed after the manager is destroyed, so the close and callback
            // are skipped in that case.
            if(this == null) return;
            StartCoroutine(messagePopup.ClosePopup());
            if (callback != null) callback();
        });
    }

    /// <summary>
    /// With no buttons there is no close callback, so the popup stays until other code closes it.
    /// </summary>
    public void DisplayMessageNoButtons(string message)
    {
        if (blockingOverlay != null) blockingOverlay.StopSpinning();
        messagePopup.gameObject.SetActive(true);
        StartCoroutine(messagePopup.OpenPopup());
        messagePopup.ShowMessageNoButtons(message);
    }

    /// <summary>
    /// Ranked, unranked, bot, replay and closed-deck matches take a random background chosen with
    /// matchData. Tutorial and campaign stages load their named sprite from the "uibundle" asset
    /// bundle. Event AI uses the stage's fixed background unless there is no stage data or it asks
    /// for RandomBg. Practice and duel use the tutorial background, and unknown types log an error
    /// and fall back to random.
    /// </summary>
    Sprite SelectBattleBg(bool playerGoesFirst)
    {
        CustomDebug.Log("SelectBattleBg for matchType " + matchType + ", playerGoesFirst " + playerGoesFirst);
        switch (matchType)
        {
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.Replay:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:     return playerData.eventSprites.GetRandomBgSprite(matchData);
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:  return playerData.bundlesManager.assetBundleLinks["uibundle"].LoadAsset<Sprite>(playerData.currentTutorialStage.bg);
            case MatchType.Campaign:        return playerData.bundlesManager.assetBundleLinks["uibundle"].LoadAsset<Sprite>(playerData.currentCampaignStage.bg);
            case MatchType.EventAI:         {
                if (GameMenuManager.eventStageData != null && GameMenuManager.eventStageData.GetStageBg() != EventBattleBg.RandomBg)
                    return playerData.eventSprites.GetBgSprite(GameMenuManager.eventStageData.GetStageBg());
                return playerData.eventSprites.GetRandomBgSprite(matchData);
            }
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot: return playerData.eventSprites.GetRandomBgSprite(matchData);
            case MatchType.PracticeOffline:
            case MatchType.Practice:
            case MatchType.Duel:  return playerData.eventSprites.GetBgSprite(EventBattleBg.Tutorial);
            default:
                CustomDebug.LogError("Can't SelectBattleBg for matchType " + matchType);
                return playerData.eventSprites.GetRandomBgSprite(matchData);
        }
    }

    /// <summary>
    /// Takes only the head of the first non-empty queue in this order: interrupt, instant, delayed
    /// instant, normal. A later queue waits until every earlier one is empty. The busy flag is set
    /// before ResolveAction, and when all queues are empty nothing changes.
    /// </summary>
    private void NextActionInQueue()
    {
        BattleAction action;

        if (interruptQueue.Count > 0)
        {
            resolvingActionFlag = true;
            action = interruptQueue[0];
            interruptQueue.RemoveAt(0);
            ResolveAction(action);
        }
        else if (instantQueue.Count > 0)
        {
            resolvingActionFlag = true;
            action = instantQueue[0];
            instantQueue.RemoveAt(0);
            ResolveAction(action);
        }
        else if (delayedInstantQueue.Count > 0)
        {
            resolvingActionFlag = true;
            action = delayedInstantQueue[0];
            delayedInstantQueue.RemoveAt(0);
            ResolveAction(action);
        }
        else if (actionQueue.Count > 0)
        {
            resolvingActionFlag = true;
            action = actionQueue[0];
            actionQueue.RemoveAt(0);
            ResolveAction(action);
        }
    }

    /// <summary>
    /// Instantiates one card per entry, with the warlord supplying army and faction for all of
    /// them. Positions count down from deckSize - 1, so with a deckSize of 30 the first entry gets
    /// 29 and the second 28; list order still follows cardList.
    /// </summary>
    private List<CardScript> CreateDeck(List<RawCardScript> cardList, GameObject newCardPrefab, bool isPlayerY, RawCardScript warlord)
    {
        List<CardScript> deck = new List<CardScript>();

        for (int a = 0; a < cardList.Count; a++)
        {
            CardScript newCard = CreateCard(newCardPrefab, cardList[a], isPlayerY, warlord.cardArmy, warlord.faction);
            AddCardToDeck(newCard, deck, (globalVars.deckSize - 1) - a);
        }
        return deck;
    }

    /// <summary>
    /// Needs a non-empty deck because it hides deck[0]. It then builds the warlord's
    /// startingCardInHand, gives it position deckSize, one past the highest CreateDeck assigns, and
    /// inserts it at index 0 so it becomes the new top card.
    /// </summary>
    private void AddInitialCardToDeck(RawCardScript startingCard, GameObject newCardPrefab, bool isPlayerY,
        RawCardScript warlord, ref List<CardScript> deck)
    {
        deck[0].gameObject.SetActive(false);

        CardScript newCard = CreateCard(newCardPrefab, warlord.startingCardInHand, isPlayerY, warlord.cardArmy, warlord.faction);
        newCard.transform.parent = GetDeckManager(newCard.isPlayer).transform;
        newCard.SetAsDeck(globalVars.deckSize);
        deck.Insert(0, newCard);
    }

    /// <summary>
    /// Appends the card, parents it under its owner's deck manager, and hides it, so deck cards
    /// stay invisible until shown.
    /// </summary>
    public void AddCardToDeck(CardScript card, List<CardScript> deck, int posInDeck)
    {
        deck.Add(card);
        card.transform.parent = GetDeckManager(card.isPlayer).transform;
        card.SetAsDeck(posInDeck);
        card.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shuffles only the chosen side's deck and does nothing when that side's deck is null.
    /// </summary>
    public void ShuffleDeck(bool isPlayer)
    {
        if (isPlayer && playerShuffledDeck != null)
        {
            playerShuffledDeck = ShuffleDeck(playerShuffledDeck);
        }
        else if (!isPlayer && enemyShuffledDeck != null)
        {
            enemyShuffledDeck = ShuffleDeck(enemyShuffledDeck);
        }
    }

    /// <summary>
    /// An empty deck is logged and returned unchanged. Otherwise the list is reshuffled using
    /// matchData, and only the new top card is left active.
    /// </summary>
    private List<CardScript> ShuffleDeck(List<CardScript> deckToShuffle)
    {
        if (deckToShuffle.Count <= 0)
        {
            CustomDebug.LogError("Trying to shuffle deck with no cards");
            return deckToShuffle;
        }
        List<CardScript> newDeck = SupportMethods.ShuffleCardList(deckToShuffle, matchData);

        newDeck[0].gameObject.SetActive(true);
        for (int a = 1; a < newDeck.Count; a++)
        {
            newDeck[a].gameObject.SetActive(false);
        }

        return newDeck;
    }

    /// <summary>
    /// The card is hidden immediately after instantiation. Its raw data is assigned before
    /// CardSetup, and it is registered as in play before it is returned.
    /// </summary>
    private CardScript CreateCard(GameObject newCardPrefab, RawCardScript rawCardData, bool isPlayerY, CardArmy mainArmy, Faction faction)
    {
        GameObject cardObject = Instantiate(newCardPrefab);
        CardScript cardRef = cardObject.GetComponent<CardScript>();
        cardRef.gameObject.SetActive(false);
        cardRef.SetRawCardData(this, rawCardData, cardSprites);
        cardRef.CardSetup(this, cardSprites, isPlayerY, mainArmy, faction);
        RegisterCardInPlay(cardRef);
        return cardRef;
    }

    /// <summary>
    /// Being static, this list is shared by every BattleManager and outlives scene loads, so its
    /// contents carry over between battles.
    /// </summary>
    public static List<CardScript> previousAbilityTargets = new List<CardScript>();
}

/// <summary>
/// Holds per-player battle counters, each starting at zero.
/// </summary>
public class PlayerBattleStats
{
    public int enemyTroopsDied;
    public int tacticsPlayed;
    public int damageDone;

    public PlayerBattleStats()
    {
    }
}
