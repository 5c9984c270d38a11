/*
 * Resolves battle actions and manages the tutorial and campaign scripting for the match manager.
 * The actions covered are stealing, exchanging, transforming and jamming units, mana buffs, end of
 * turn and fatigue. The unit-changing Resolve methods validate their BattleAction, change board
 * and hand state, notify every card in play and in hand through the Broadcast helpers, refresh
 * both hands' card effects and then call FinishResolvingAction. FinishResolvingAction clears
 * resolvingActionFlag and re-activates the side whose turn it is. Scripted play reads the
 * TurnScriptedData for the 1-based turnCounter from the tutorial or campaign stage, and
 * ExecuteScriptedTurn alternates scripted steps with waits for an empty action queue. The last
 * methods do not resolve anything; they enqueue heal, effect and attack actions as auto actions
 * with a priority.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public partial class BattleManager : MonoBehaviour
{
    //*************---- Private functions ****************

    private IEnumerator ResolveStealMinion(BattleAction battleAction)
    {
        // A hero is never moved to the other side; the action is still closed with
        // FinishResolvingAction so the queue does not stay marked as resolving.
        if (battleAction.targetCard.cardType == CardTypeOptions.Hero)
        {
            CustomDebug.LogError("Trying to steal warlord!! " + battleAction.targetCard.cardName);
            FinishResolvingAction();
            yield break;
        }

        // Ownership is captured before ChangeOwner runs, so originalOwner and !originalOwner keep
        // naming the old and new side for the rest of the method.
        bool originalOwner = battleAction.targetCard.isPlayer;
        // The taking side needs one free minion slot; without one the steal is dropped with a
        // warning and the card stays on its own board.
        if (!GetMinionManager(!originalOwner).IsAvailableSlot(1))
        {
            CustomDebug.LogWarning("Trying to ResolveStealMinion " + battleAction.targetCard.cardName + " but there's no available slot");
            FinishResolvingAction();
            yield break;
        }

        // Every other card in play and in hand, and then both hands themselves, are told the card
        // is leaving before it is pulled off its old board.
        BroadcastRemoveFromGame(battleAction.targetCard);

        GetPlayerHand(originalOwner).RemoveFromGameCard(battleAction.targetCard);
        GetPlayerHand(!originalOwner).RemoveFromGameCard(battleAction.targetCard);

        GetMinionManager(originalOwner).RemoveMinion(battleAction.targetCard);
        // Extrinsic effects are stripped before the owner changes, so effects the card carried on
        // the old side do not come with it.
        battleAction.targetCard.RemoveAllExtrinsicEffects();
        battleAction.targetCard.ChangeOwner();

        float moveTime = 0.8f;

        // The card is summoned into the new side's next slot found without displacing minions,
        // over 0.8 seconds, and the coroutine waits for that before refreshing effects.
        yield return StartCoroutine(GetMinionManager(!originalOwner).SummonMinion(battleAction.targetCard, GetMinionManager(!originalOwner).GetNextSlotWithoutDisplacing(), moveTime));

        // The moved card updates as just summoned (true) and is excluded from the broadcast, which
        // updates everyone else with false, so it is not updated twice.
        battleAction.targetCard.UpdateWhileInPlay(true);
        BroadcastWhileInPlay(false, battleAction.targetCard);

        GetPlayerHand(originalOwner).UpdateCardEffects();
        GetPlayerHand(!originalOwner).UpdateCardEffects();

        // This reads isPlayer after ChangeOwner, so the side queued for reassembly is the opposite
        // of the card's ownership at this point.
        AddReassembleMinionsOrder(!battleAction.targetCard.isPlayer);

        FinishResolvingAction();
    }


    /// <summary>
    /// Calls RemoveFromGameCard on every card in play, then on every card in hand, for one or two
    /// removed units. The removed units themselves are skipped. When unitRemoved2 is null only the
    /// first unit is reported, and null never matches a real card in the skip test.
    /// </summary>
    private void BroadcastRemoveFromGame(CardScript unitRemoved, CardScript unitRemoved2 = null)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay();
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (cardsInPlay[i] != unitRemoved && cardsInPlay[i] != unitRemoved2)
            {
                cardsInPlay[i].RemoveFromGameCard(unitRemoved);
                if (unitRemoved2 != null)
                {
                    cardsInPlay[i].RemoveFromGameCard(unitRemoved2);
                }
            }
        }

        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            if (cardsInHand[i] != unitRemoved && cardsInHand[i] != unitRemoved2)
            {
                cardsInHand[i].RemoveFromGameCard(unitRemoved);
                if (unitRemoved2 != null)
                {
                    cardsInHand[i].RemoveFromGameCard(unitRemoved2);
                }
            }
        }
    }

    /// <summary>
    /// Calls UpdateWhileInPlay on all cards in play, then in hand, skipping up to two excluded
    /// cards; passing null excludes nothing. Callers update the directly affected card with true
    /// first and then broadcast false here.
    /// </summary>
    private void BroadcastWhileInPlay(bool unitJustSummoned, CardScript unitExcluded = null, CardScript unitExcluded2 = null)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay();
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (cardsInPlay[i] != unitExcluded && cardsInPlay[i] != unitExcluded2)
            {
                cardsInPlay[i].UpdateWhileInPlay(unitJustSummoned);
            }
        }

        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            if (cardsInHand[i] != unitExcluded && cardsInHand[i] != unitExcluded2)
            {
                cardsInHand[i].UpdateWhileInPlay(unitJustSummoned);
            }
        }
    }

    /// <summary>
    /// Cards in play are notified before cards in hand; isPlayerTurn tells them whose turn is
    /// beginning.
    /// </summary>
    private void BroadcastTurnStart(bool isPlayerTurn)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay();
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            cardsInPlay[i].OnTurnStart(isPlayerTurn);
        }

        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].OnTurnStart(isPlayerTurn);
        }
    }

    /// <summary>
    /// Same in-play-then-hand order as BroadcastTurnStart, but for the separate OnTurnStarted hook.
    /// </summary>
    private void BroadcastTurnStarted(bool isPlayerTurn)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay();
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            cardsInPlay[i].OnTurnStarted(isPlayerTurn);
        }

        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].OnTurnStarted(isPlayerTurn);
        }
    }

    /// <summary>
    /// ResolveEndTurn calls this before the two player managers get their own OnTurnEnd.
    /// </summary>
    private void BroadcastTurnEnd(bool isPlayerTurn)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay();
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            cardsInPlay[i].OnTurnEnd(isPlayerTurn);
        }

        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].OnTurnEnd(isPlayerTurn);
        }
    }

    /// <summary>
    /// Only the first two entries of multiTargetCard are swapped. Fewer than two entries, both
    /// cards on the same side, or either card being a hero aborts the action.
    /// </summary>
    private IEnumerator ResolveExchangeMinion(BattleAction battleAction)
    {
        if (battleAction.multiTargetCard == null || battleAction.multiTargetCard.Count < 2)
        {
            CustomDebug.LogError("Trying to ResolveExchangeMinion without defining multiTargetCard");
            FinishResolvingAction();
            yield break;
        }

        if (battleAction.multiTargetCard[0].isPlayer == battleAction.multiTargetCard[1].isPlayer)
        {
            CustomDebug.LogError("Trying to ResolveExchangeMinion with two minions from same player");
            FinishResolvingAction();
            yield break;
        }

        if (battleAction.multiTargetCard[0].cardType == CardTypeOptions.Hero || battleAction.multiTargetCard[1].cardType == CardTypeOptions.Hero)
        {
            CustomDebug.LogError("Trying to exchange warlords! " + battleAction.multiTargetCard[0].cardName + " x " + battleAction.multiTargetCard[1].cardName);
            FinishResolvingAction();
            yield break;
        }

        CustomDebug.Log("ResolveExchangeMinion " + battleAction.multiTargetCard[0].cardName + " for " + battleAction.multiTargetCard[1].cardName);

        // Both cards are reported in one pass, so neither of the swapped pair is told about the
        // other.
        BroadcastRemoveFromGame(battleAction.multiTargetCard[0], battleAction.multiTargetCard[1]);

        playerHand.RemoveFromGameCard(battleAction.multiTargetCard[0]);
        enemyHand.RemoveFromGameCard(battleAction.multiTargetCard[0]);
        playerHand.RemoveFromGameCard(battleAction.multiTargetCard[1]);
        enemyHand.RemoveFromGameCard(battleAction.multiTargetCard[1]);

        // ReplaceUnit gets the outgoing card and then the incoming card for each board, so the
        // argument order depends on which card currently belongs to the player.
        if (battleAction.multiTargetCard[0].isPlayer)
        {
            playerMinionManager.ReplaceUnit(battleAction.multiTargetCard[0], battleAction.multiTargetCard[1]);
            enemyMinionManager.ReplaceUnit(battleAction.multiTargetCard[1], battleAction.multiTargetCard[0]);
        }
        else
        {
            playerMinionManager.ReplaceUnit(battleAction.multiTargetCard[1], battleAction.multiTargetCard[0]);
            enemyMinionManager.ReplaceUnit(battleAction.multiTargetCard[0], battleAction.multiTargetCard[1]);
        }


        // Owners flip only after both boards hold their new card.
        battleAction.multiTargetCard[0].ChangeOwner();
        battleAction.multiTargetCard[1].ChangeOwner();

        // Both positions are read before any tween starts, so each card heads to the other's
        // start. Because Vector2 drops z, DOMove receives z = 0.
        Vector2 firstCardPos = battleAction.multiTargetCard[0].transform.position;
        Vector2 secondCardPos = battleAction.multiTargetCard[1].transform.position;

        // Card 0's original scale is cached because its own DOScale tween will change it, and card
        // 1 must scale to that original value.
        Vector3 firstCardScale = battleAction.multiTargetCard[0].transform.localScale;

        float moveTime = 0.8f;

        battleAction.multiTargetCard[0].transform.DOMove(secondCardPos, moveTime).SetEase(Ease.InOutCubic);
        battleAction.multiTargetCard[0].transform.DOScale(battleAction.multiTargetCard[1].transform.localScale, moveTime).SetEase(Ease.InOutCubic);

        battleAction.multiTargetCard[1].transform.DOMove(firstCardPos, moveTime).SetEase(Ease.InOutCubic);
        battleAction.multiTargetCard[1].transform.DOScale(firstCardScale, moveTime).SetEase(Ease.InOutCubic);

        // The wait matches the 0.8 s tweens, so the boards are reassembled only after both cards
        // arrive.
        yield return new WaitForSeconds(moveTime);

        playerMinionManager.ReassembleMinions();
        enemyMinionManager.ReassembleMinions();

        // Each swapped card updates as just summoned; both are excluded from the broadcast that
        // updates all the others with false.
        battleAction.multiTargetCard[0].UpdateWhileInPlay(true);
        battleAction.multiTargetCard[1].UpdateWhileInPlay(true);
        BroadcastWhileInPlay(false, battleAction.multiTargetCard[0], battleAction.multiTargetCard[1]);

        playerHand.UpdateCardEffects();
        enemyHand.UpdateCardEffects();

        FinishResolvingAction();
    }

    /// <summary>
    /// Swaps the card data of an existing CardScript on the board for battleAction.newCardData
    /// instead of creating a new card.
    /// </summary>
    private void ResolveTransformUnit(BattleAction battleAction)
    {
        if (battleAction.targetCard == null)
        {
            CustomDebug.LogError("ResolveTransformUnit with null targetCard");
            FinishResolvingAction();
            return;
        }

        CustomDebug.Log("ResolveTransformUnit " + battleAction.targetCard.cardName);

        // If the transforming card is the selected one, its active-ability display is closed
        // before the card's data changes.
        if (cardSelected == battleAction.targetCard)
        {
            CustomDebug.Log("StopDisplayingActiveAbility");
            StopDisplayingActiveAbility();
        }

        // The card is marked as transforming before others are told it is leaving, and it is
        // marked in play again only after CardSetup.
        battleAction.targetCard.SetAsUnitTransforming();

        BroadcastRemoveFromGame(battleAction.targetCard);

        playerHand.RemoveEffectsFromCard(battleAction.targetCard);
        enemyHand.RemoveEffectsFromCard(battleAction.targetCard);
        // Without keepEffects the card goes back to its values in hand. With keepEffects only
        // RemoveOwnExtrinsicEffects runs, and UpdateFigures refreshes the display after the
        // play-in coroutine starts.
        if (!battleAction.keepEffects)
            battleAction.targetCard.ResetToValuesInHand();
        else
            battleAction.targetCard.RemoveOwnExtrinsicEffects();

        battleAction.targetCard.SetRawCardData(this, battleAction.newCardData, cardSprites);

        // Army and faction come from the owner's hero, not from the new card data.
        battleAction.targetCard.CardSetup(this, cardSprites, battleAction.targetCard.isPlayer, GetHero(battleAction.targetCard.isPlayer).rawCardData.cardArmy, GetHero(battleAction.targetCard.isPlayer).rawCardData.faction, battleAction.keepEffects);
        battleAction.targetCard.SetAsUnitInPlay();

        // Temporary start with depth 0 to avoid hiding secret codexes
        StartCoroutine(battleAction.targetCard.MinionPlayedIntoField(0, battleAction.targetCard.orderInPlay, false, battleAction.keepEffects));
        if (battleAction.keepEffects)
            battleAction.targetCard.UpdateFigures();

        // CheckStun runs after the new data and effects are in place, before the other cards are
        // refreshed.
        battleAction.targetCard.UpdateWhileInPlay(true);
        battleAction.targetCard.CheckStun();
        BroadcastWhileInPlay(false, battleAction.targetCard);

        playerHand.UpdateCardEffects();
        enemyHand.UpdateCardEffects();

        // The action is finished before the intro chat, so showing the chat does not hold up the
        // queue.
        FinishResolvingAction();

        // Display primarch intro chat
        if (!string.IsNullOrEmpty(battleAction.newCardData.primarchReferenceId))
        {
            CustomDebug.Log("Update primarch chats");
            // New primarch chats are loaded only for a player-owned card, but the intro message is
            // shown for whichever side owns it.
            if (battleAction.targetCard.isPlayer)
            {
                chatPopup.SetPrimarchNewChats(battleAction.newCardData);
            }
            DisplayChatMessage(ChatMessage.Intro, battleAction.targetCard.isPlayer, true);
        }
    }

    /// <summary>
    /// cardSelected may be null, in which case only the description fades out.
    /// </summary>
    private void StopDisplayingActiveAbility()
    {
        activeSkillDesc.FadeOut();
        if (cardSelected != null)
            cardSelected.StopDisplayingActiveAbility();
    }

    private void ResolveJamUnit(BattleAction battleAction)
    {
        // A target that is neither in play nor dying is skipped. Otherwise the card reacts to its
        // own jam before the broadcast tells everyone else.
        if (!battleAction.targetCard.IsInPlayOrDying())
        {
            FinishResolvingAction();
            return;
        }

        battleAction.targetCard.ReactToUnitJammed(battleAction.targetCard);

        BroadcastUnitJammed(battleAction.targetCard);

        playerHand.UpdateCardEffects();
        enemyHand.UpdateCardEffects();

        FinishResolvingAction();
    }

    private void ResolveManaBuff(BattleAction battleAction)
    {
        // The friendly and enemy flags are independent: with both set, the same buff is applied to
        // the acting side and then to its opponent.
        if (battleAction.manaBuff.friendlyPlayer)
        {
            ProcessManaBuff(battleAction.isPlayer, battleAction.manaBuff.createMana, battleAction.manaBuff.refillMana, battleAction.manaBuff.untilEndOfTurn, battleAction.manaBuff.manaAmount);
        }

        if (battleAction.manaBuff.enemyPlayer)
        {
            ProcessManaBuff(!battleAction.isPlayer, battleAction.manaBuff.createMana, battleAction.manaBuff.refillMana, battleAction.manaBuff.untilEndOfTurn, battleAction.manaBuff.manaAmount);
        }

        FinishResolvingAction();
    }

    /// <summary>
    /// A positive manaAmount adds or refills that many mana, and a negative one destroys slots or
    /// spends mana; only one loop runs. With manaAmount 3 and createMana, AddNewMana runs three
    /// times; with -2, refillMana and no createMana, UseMana(1) runs twice. Zero, or neither flag
    /// set, changes nothing, and createMana wins over refillMana.
    /// </summary>
    private void ProcessManaBuff(bool isPlayer, bool createMana, bool refillMana, bool untilEndOfTurn, int manaAmount)
    {
        PlayerManager playerManager = isPlayer ? this.playerManager : enemyManager;
        for (int i = 0; i < manaAmount; i++)
        {
            if (createMana)
            {
                playerManager.AddNewMana(refillMana, untilEndOfTurn);
            }
            else if (refillMana)
            {
                playerManager.RefillOneMana();
            }
        }

        for (int i = 0; i > manaAmount; i--)
        {
            if (createMana)
            {
                playerManager.DestroyManaSlot();
            }
            else if (refillMana)
            {
                playerManager.UseMana(1);
            }
        }
    }

    /// <summary>
    /// There is no yield before the final yield break, so the whole method runs on the coroutine's
    /// first step. When the enemy ends its turn, both action flags are cleared until the next turn.
    /// </summary>
    private IEnumerator ResolveEndTurn(BattleAction battleAction)
    {
        CommunicateBattleAction(battleAction);
        if (!battleAction.isPlayer)
        {
            allowPlayerActionsFlag = false;
            allowEnemyActionsFlag = false;
        }

        resolvingTurnEndFlag = false;
        BroadcastTurnEnd(battleAction.isPlayer);

        // The campaign turn-end enchantment of the ending side fires after cards get their
        // turn-end hook and before the managers get theirs.
        if (matchType == MatchType.Campaign)
        {
            ResolveEndTurnEnchantment(battleAction.isPlayer);
        }

        // Both managers receive the ending side's flag, and the ending side's manager goes first.
        PlayerManager activationManager = battleAction.isPlayer ? playerManager : enemyManager;
        PlayerManager resettingManager = battleAction.isPlayer ? enemyManager : playerManager;

        activationManager.OnTurnEnd(battleAction.isPlayer);
        resettingManager.OnTurnEnd(battleAction.isPlayer);

        StopTracking();

        playerHand.UpdateCardEffects(true);
        enemyHand.UpdateCardEffects(true);

        if (battleAction.isPlayer)
        {
            playerHand.StopLightPlayableHand();
        }

        if (IsTutorialMatch())
        {
            tutorialPointer.StopAnim();
        }

        // The action is finished before NextTurn starts for the other side. NextTurn runs as its
        // own coroutine and is not awaited.
        FinishResolvingAction();
        CustomDebug.Log("Finish processing ResolveEndTurn");
        StartCoroutine(NextTurn(!battleAction.isPlayer));
        yield break;
    }

    private void FinishResolvingAction(bool playerManualAction = false)
    {
        // Cleared first, so the rest of this method and anything it starts see no action in
        // progress.
        resolvingActionFlag = false;

        if (playerManualAction)
        {
            playerActionHappened = true;
        }

        // playerActionHappened stays set across auto actions and is consumed only when the auto
        // queue drains, which triggers one full in-play refresh. GC.Collect runs only in the else
        // branch, when the whole queue is empty and no refresh was due.
        if (AutoActionsLeftInQueue() == 0 && playerActionHappened)
        {
            playerActionHappened = false;
            BroadcastWhileInPlay(false, null);
        }
        else if (ActionsLeftInQueue() <= 0)
        {
            GC.Collect();
        }

        // On the enemy's turn, the enemy minions and hero are activated with false, and the
        // player-side refresh below is skipped.
        if (!playerTurnFlag)
        {
            enemyMinionManager.ActivateMinions(false);
            enemyManager.ActivateHero(false);

            return;
        }

        playerHand.LightPlayableHand();
        playerMinionManager.ActivateMinions(true);
        playerManager.ActivateHero(true);
        clockManager.UnpauseForAnim();

        // If no manual actions left except ending turn
        if (AutoActionsLeftInQueue() == 0 && allowPlayerActionsFlag)
        {
            // In a tutorial, the clock is not told when the script does not yet permit ending the
            // turn, so the player keeps waiting for the scripted step.
            List<AvailableAction> playerActions = GetAvailableActions(true);
            bool shouldWaitForTutorialPlayerAction = IsTutorialMatch() && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.endTurn, null, null);
            if (allowPlayerActionsFlag && playerActions.Count <= 1 && !shouldWaitForTutorialPlayerAction)
            {
                CustomDebug.Log("FinishResolvingAction, with no actions left for player");
                clockManager.NoActionsLeft();
            }
        }

        // Only a manual player action can resume a scripted turn that aiScriptedmanager reports as
        // waiting for the player.
        if (allowPlayerActionsFlag && playerManualAction && IsScriptedStageAvailable() && aiScriptedmanager.CheckIfWaitingForPlayerAction(this, GetCurrentTurnScriptedData()))
        {
            CustomDebug.Log("Continue with scripted actions after waiting for player action");
            ContinuePlayerScriptedTurn();
        }
    }

    private IEnumerator ResolveFatigue(bool playerDrawing)
    {
        // Each side's fatigue counter grows before use, so its first fatigued draw deals 1 damage,
        // the second 2 and the third 3.
        int damageDealt;
        if (playerDrawing)
        {
            ++playerFatigue;
            damageDealt = playerFatigue;
        }
        else
        {
            ++enemyFatigue;
            damageDealt = enemyFatigue;
        }

        Vector2 deckPos = playerDrawing ? playerDeck.transform.position : enemyDeck.transform.position;
        Vector2 drawPos = playerDrawing ? globalVars.playerFatiguePos : globalVars.enemyFatiguePos;

        fatigueCard.gameObject.SetActive(true);
        // The fatigue card animates from that side's deck to its fatigue position showing the
        // damage, and is hidden again before the damage is dealt.
        yield return StartCoroutine(fatigueCard.DrawFatigue(deckPos, drawPos, damageDealt, GetCardback(playerDrawing)));

        fatigueCard.gameObject.SetActive(false);
        // The damage is dealt to the drawing side's hero as Undersupplied damage, at instant
        // priority.
        DamageInfo damageInfo = new DamageInfo(GetHero(playerDrawing), damageDealt, DamageType.Undersupplied);
        List<CardScript> fatigueTarget = new List<CardScript>();
        fatigueTarget.Add(GetHero(playerDrawing));
        DealMultiDamage(damageInfo, fatigueTarget, globalVars.instantPriority);
    }

    private void TutorialSetup()
    {
        // Both heroes and both top deck cards start hidden so TutorialStartSequence can reveal
        // them; the chat button follows the stage's hideChat flag.
        CustomDebug.Log("Setting up heroes for tutorial");
        HideHeroAtStart(true);
        HideHeroAtStart(false);
        HideDeckAtStart(true);
        HideDeckAtStart(false);

        chatButton.gameObject.SetActive(!playerData.currentTutorialStage.hideChat);
    }

    private void HideHeroAtStart(bool isPlayer)
    {
        PlayerManager playerManager = isPlayer ? this.playerManager : this.enemyManager;
        object[] args = new object[] { 0.1f, true };
        // The arguments are packed into an object array because DissolveWholeCard takes them that
        // way.
        StartCoroutine(playerManager.heroCard.DissolveWholeCard(args));
    }

    private void HideDeckAtStart(bool isPlayer)
    {
        // deck[0] is hidden, so the shuffled deck must not be empty. Only the top card is hidden,
        // and the deck depth is set to 0.
        List<CardScript> deck = isPlayer ? playerShuffledDeck : enemyShuffledDeck;

        deck[0].gameObject.SetActive(false);
        DeckManager deckManager = isPlayer ? playerDeck : enemyDeck;
        deckManager.SetupDeckDepth(0);
    }

    private IEnumerator TutorialStartSequence()
    {
        CustomDebug.Log("Starting TutorialFirstTipsSequence");

        // The enemy hero lands and speaks its intro tip first. The player hero then lands over 6
        // seconds while initTutorialObject is shown.
        yield return secFractionDelay;
        yield return StartCoroutine(enemyManager.heroCard.HeroLandIntoField(true, 1f));
        yield return minDelay;
        DisplayChatBox(tutorialTipLibrary.introTip.GetLocalizedText(), enemyManager.heroCard, 3.5f);
        if (tutorialTipLibrary.introTip.tipSound != null)
        {
            PlaySoundAsset(tutorialTipLibrary.introTip.tipSound);
        }
        yield return new WaitForSeconds(2.5f);

        initTutorialObject.gameObject.SetActive(true);
        yield return StartCoroutine(playerManager.heroCard.HeroLandIntoField(true, 6f));
        initTutorialObject.gameObject.SetActive(false);

        // Both HUDs slide to x = 0, and the wait is twice the step time before the deck displays
        // are updated.
        rightHUD.transform.DOMoveX(0, globalVars.introStageStepTime).SetEase(Ease.OutCirc);
        leftHUD.transform.DOMoveX(0, globalVars.introStageStepTime).SetEase(Ease.OutCirc);
        yield return new WaitForSeconds(globalVars.introStageStepTime * 2);
        UpdateDeckDisplay(playerShuffledDeck, true);
        UpdateDeckDisplay(enemyShuffledDeck, false);

        // StartBattlePhase is started as a new coroutine and not awaited.
        StartCoroutine(StartBattlePhase());
    }

    private bool CheckIfPlayerActionPermittedInTutorial(BattleActionType actionType, CardScript actingUnit, CardScript targetUnit)
    {
        // No action is permitted before turn 1. With no scripted turn, or once the action counter
        // is past the script's end, play is free. A step not marked playerAction blocks the
        // player; otherwise any one matching option is enough.
        if (turnCounter <= 0)
        {
            return false;
        }

        TurnScriptedData turnScriptedData = GetCurrentTurnScriptedData();
        if (turnScriptedData == null || !turnScriptedData.scriptedTurn)
        {
            return true;
        }

        if (aiScriptedmanager.GetActionCounter() >= turnScriptedData.scriptedActions.Count)
        {
            return true;
        }

        if (!turnScriptedData.scriptedActions[aiScriptedmanager.GetActionCounter()].playerAction)
        {
            return false;
        }

        List<ScriptedActionData> possibleScriptedActions = turnScriptedData.scriptedActions[aiScriptedmanager.GetActionCounter()].scriptedActionData;
        for (int i = 0; i < possibleScriptedActions.Count; i++)
        {
            if (possibleScriptedActions[i].CheckIfMatchesActionData(actionType, actingUnit, targetUnit))
            {
                return true;
            }
        }

        return false;
    }

    private void ContinuePlayerScriptedTurn()
    {
        // newScriptedTurn is false, so the action counter is kept. inBattleActions is true, so the
        // resumed run stops once turnCounter moves past the current turn.
        tutorialPointer.StopAnim();
        aiScriptedmanager.PlayerChoiceAction();
        StartCoroutine(ExecuteScriptedTurn(GetCurrentTurnScriptedData(), false, true));
    }

    //***************************************** -------- Tutorial Scripted Actions Management -------- *****************************************

    private IEnumerator ExecuteScriptedTurn(TurnScriptedData turnScriptedData, bool newScriptedTurn, bool inBattleActions = false)
    {
        // A missing or unscripted turn is ignored with a warning; otherwise nothing starts until
        // the action queue is empty.
        if (turnScriptedData == null || !turnScriptedData.scriptedTurn)
        {
            CustomDebug.LogWarning("ExecuteScriptedTurn with null turnScriptedData " + (turnScriptedData == null));
            yield break;
        }
        duringScriptedActionsFlag = true;
        yield return StartCoroutine(WaitForEmptyActionQueue());
        // Unity's overloaded equality makes a destroyed MonoBehaviour compare equal to null, so
        // each check after a wait stops the coroutine if the manager was destroyed meanwhile.
        if (this == null)
        {
            yield break;
        }

        bool availableActions = true;
        if (newScriptedTurn)
        {
            aiScriptedmanager.ResetActionCounter();
        }

        // Records the turn at start, so a run resumed by a player action ends when the turn
        // advances.
        int initialTurn = turnCounter;

        while (availableActions)
        {
            // A delay comes before each step, and another delay (GetDelay with false) comes after
            // it; PlayScriptedTurn returns whether more steps remain.
            yield return new WaitForSeconds(aiScriptedmanager.GetDelay(this, turnScriptedData));
            if (this == null)
            {
                yield break;
            }
            if (inBattleActions && turnCounter > initialTurn)
            {
                CustomDebug.Log("Stopping ExecuteScriptedTurn because turnCounter is now " + turnCounter + ", and initialTurn " + initialTurn);
                yield break;
            }

            availableActions = aiScriptedmanager.PlayScriptedTurn(this, turnScriptedData);
            // The flag is set again after each step and each wait. It is cleared only when the
            // loop runs out of actions.
            duringScriptedActionsFlag = true;

            // Waits until FinishWaitingForTutorialTip clears the flag.
            while (waitingForTutorialTipFlag)
            {
                yield return minDelay;
            }
            if (this == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(aiScriptedmanager.GetDelay(this, turnScriptedData, false));
            if (this == null)
            {
                yield break;
            }

            duringScriptedActionsFlag = true;
            yield return StartCoroutine(WaitForEmptyActionQueue());
            if (this == null)
            {
                yield break;
            }
        }
        duringScriptedActionsFlag = false;
    }

    private void ResolveEndTurnEnchantment(bool isPlayer)
    {
        // Does nothing outside a campaign stage, or when the ending side has no turn-end
        // enchantment.
        if (playerData.currentCampaignStage == null)
        {
            return;
        }

        RawCardScript enchantment = isPlayer ? playerData.currentCampaignStage.playerTurnEndEnchantment : playerData.currentCampaignStage.enemyTurnEndEnchantment;
        if (enchantment != null)
        {
            enchantment.TriggerEnchantment(this, GetHero(isPlayer));
        }
    }


    //***************************************** -------- Public Functions -------- *****************************************

    public void FinishWaitingForTutorialTip()
    {
        waitingForTutorialTipFlag = false;
    }

    public bool CanDisplayDeckSize()
    {
        // This and the three checks below return false only in a tutorial match whose stage sets
        // the matching hide flag; otherwise they return true.
        if (IsTutorialMatch() && playerData.currentTutorialStage != null && playerData.currentTutorialStage.hideCardsLeftInDeck)
        {
            return false;
        }

        return true;
    }

    public bool CanDisplayCemeteryInTutorial()
    {
        if (IsTutorialMatch() && playerData.currentTutorialStage != null && playerData.currentTutorialStage.hideCemetery)
        {
            return false;
        }

        return true;
    }

    public bool CanDisplayLargeCardInTutorial()
    {
        if (IsTutorialMatch() && playerData.currentTutorialStage != null && playerData.currentTutorialStage.hideLargeCardDisplay)
        {
            return false;
        }

        return true;
    }

    public bool CanDisplayChatInTutorial()
    {
        if (IsTutorialMatch() && playerData.currentTutorialStage != null && playerData.currentTutorialStage.hideChat)
        {
            return false;
        }

        return true;
    }

    private bool IsScriptedStageAvailable()
    {
        return IsTutorialStageAvailable() || IsCampaignStageAvailable();
    }

    private bool IsTutorialStageAvailable()
    {
        // turnCounter is 1-based against a 0-based list: turn 1 uses entry 0, and with 4 entries
        // turn 5 is unavailable. The campaign check below applies the same bounds.
        return IsTutorialMatch() && playerData.currentTutorialStage != null && turnCounter > 0 &&
            playerData.currentTutorialStage.turnScriptedData != null &&
            turnCounter - 1 < playerData.currentTutorialStage.turnScriptedData.Count;
    }

    private bool IsCampaignStageAvailable()
    {
        return matchType == MatchType.Campaign && playerData.currentCampaignStage != null && turnCounter > 0 &&
            playerData.currentCampaignStage.turnScriptedData != null &&
            turnCounter - 1 < playerData.currentCampaignStage.turnScriptedData.Count;
    }

    private TurnScriptedData GetCurrentTurnScriptedData()
    {
        // The tutorial stage takes precedence over the campaign stage; null is returned when the
        // current entry is not a scripted turn.
        if (IsTutorialStageAvailable() && playerData.currentTutorialStage.turnScriptedData[turnCounter - 1].scriptedTurn)
        {
            return playerData.currentTutorialStage.turnScriptedData[turnCounter - 1];
        }

        if (IsCampaignStageAvailable() && playerData.currentCampaignStage.turnScriptedData[turnCounter - 1].scriptedTurn)
        {
            return playerData.currentCampaignStage.turnScriptedData[turnCounter - 1];
        }

        return null;
    }

    private bool IsPremulliganScriptAvailable()
    {
        TutorialStage currentStage = GetCurrentTutorialStage();
        return currentStage != null ? HasScriptedPremulliganActions(currentStage) : false;
    }

    private bool HasScriptedPremulliganActions(TutorialStage tutorialStage)
    {
        return IsScriptedTurn(tutorialStage.preMulliganScriptedActions);
    }

    private bool IsPostBattleScriptAvailable(bool isVictory)
    {
        TutorialStage currentStage = GetCurrentTutorialStage();
        return currentStage != null ? HasScriptedBattleEnd(currentStage, isVictory) : false;
    }

    private bool HasScriptedBattleEnd(TutorialStage tutorialStage, bool isVictory)
    {
        return isVictory ? IsScriptedTurn(tutorialStage.onVictoryScriptedActions) : IsScriptedTurn(tutorialStage.onDefeatScriptedActions);
    }

    private bool IsScriptedTurn(TurnScriptedData turnScriptedData)
    {
        // A script counts only when it exists, is marked scriptedTurn and has at least one action.
        return turnScriptedData != null && turnScriptedData.scriptedTurn && turnScriptedData.scriptedActions != null && turnScriptedData.scriptedActions.Count > 0;
    }

    private TutorialStage GetCurrentTutorialStage()
    {
        // A campaign returns its campaign stage, so pre-mulligan and battle-end scripts apply to
        // campaigns as well as tutorials.
        switch(matchType)
        {
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return playerData.currentTutorialStage;
            case MatchType.Campaign:
                return playerData.currentCampaignStage;
            default:
                return null;
        }
    }

    private TurnScriptedData GetPremulliganScriptedData()
    {
        if (!IsPremulliganScriptAvailable())
        {
            return null;
        }

        TutorialStage currentStage = GetCurrentTutorialStage();
        return currentStage.preMulliganScriptedActions;
    }

    private TurnScriptedData GetBattleEndScriptedData(bool isVictory)
    {
        if (!IsPostBattleScriptAvailable(isVictory))
        {
            return null;
        }

        TutorialStage currentStage = GetCurrentTutorialStage();
        return isVictory ? currentStage.onVictoryScriptedActions : currentStage.onDefeatScriptedActions;
    }

    private bool DoNormalBattleEndSequence(TutorialStage tutorialStage, bool isVictory)
    {
        // With no stage the normal sequence always runs; otherwise the stage's skip flag for that
        // outcome decides.
        if (tutorialStage == null)
        {
            return true;
        }

        return isVictory ? !tutorialStage.skipNormalBattleEndOnVictory : !tutorialStage.skipNormalBattleEndOnDefeat;
    }

    //***************************************** -------- Public Actions Adding Auto Actions within a Battle Action -------- *****************************************

    public void HealOneCharacter(CardScript actingCard, CardScript targetCard, int healingValue, int priority, bool checkIfCasterInPlay, HealType healType = HealType.Normal, bool blockPlayerActions = false)
    {
        // The heal is only queued here and resolves later at the given priority. The caster's raw
        // data is stored with the action, or null when there is no caster.
        BattleAction battleAction = new BattleAction(BattleActionType.heal, checkIfCasterInPlay, actingCard, blockPlayerActions);

        HealInfo healInfo = new HealInfo(actingCard, healingValue, healType);

        battleAction.actingCard = actingCard;
        battleAction.targetCard = targetCard;
        battleAction.actionValue = healingValue;
        battleAction.healInfo = healInfo;
        battleAction.casterCardRaw = actingCard != null ? actingCard.rawCardData : null;
        AddAutoActionToQueue(battleAction, priority);

        // Pending healing is recorded on the target right after queuing, so targetCard must not be
        // null.
        targetCard.RecordPendingHealing(healInfo);
    }

    /// <summary>
    /// Queues newEffect for targetCard; the effect is applied only when the action resolves at the
    /// given priority.
    /// </summary>
    public void AddEffect(CardScript targetCard, CardEffect newEffect, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction battleAction = new BattleAction(BattleActionType.addEffect, checkIfCasterInPlay, casterCard, blockPlayerActions);

        battleAction.cardEffect = newEffect;
        battleAction.targetCard = targetCard;
        battleAction.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;
        AddAutoActionToQueue(battleAction, priority);
    }


    public void AddAttackAction(CardScript actingCard, CardScript targetCard, int priority, bool blockPlayerActions = false)
    {
        // The attack is set up and its pending damage recorded immediately, before the queued
        // action resolves. checkIfCasterInPlay is false for attacks, and the action is flagged for
        // cemetery display.
        actingCard.SetupAttack(false);

        RecordAttackPendingDamage(actingCard, targetCard);

        BattleAction attackAction = new BattleAction(BattleActionType.attack, false, actingCard, blockPlayerActions);

        attackAction.actingCard = actingCard;
        attackAction.targetCard = targetCard;
        attackAction.isPlayer = actingCard.isPlayer;
        attackAction.displayInCemeteryFlag = true;
        AddAutoActionToQueue(attackAction, priority);
    }
}
