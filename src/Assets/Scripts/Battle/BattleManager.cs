/*
 * Runs the closing and turn-cycle parts of a battle. It ends a match by playing an optional
 * scripted epilogue or destruction animations, waiting for the match result and filling rank data,
 * then closing the battle doors. It starts each turn in phases separated by
 * WaitForEmptyActionQueue, drives the local AI loop, and handles end-turn, settings, chat, resign
 * and skip clicks. Ending a turn, and AI actions, go through AddAutoActionToQueue, which routes
 * each action to one of four queues by priority. Many coroutines re-check `this == null` after
 * each yield, because Unity's equality reports a destroyed BattleManager as null and the coroutine
 * must stop then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;


public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Each stage is awaited in order: epilogue or destruction, then hiding cards, then the match
    /// result, then rank data, then the doors, and only then LeaveBattle.
    /// GameMenuManager.matchResultData is assigned before the doors close.
    /// </summary>
    IEnumerator BattleFinished()
    {
        CustomDebug.Log("Battle Finished");

        // On a forfeit the Concede line is shown from the player's side when the enemy won,
        // otherwise from the enemy's. ignoreUiState bypasses CanChat, so mute and cooldown don't
        // suppress it. The 1.7 second wait lets it be read before units are destroyed.
        if(_rankedMatchResult.battleResult == BattleResult.Forfeit)
        {
            DisplayChatMessage(ChatMessage.Concede, _rankedMatchResult.battleWinner == BattleWinner.Enemy, true);
            yield return new WaitForSeconds(1.7f);
            if(this == null)
            {
                yield break;
            }
        }

        bool isVictory = _rankedMatchResult.battleWinner == BattleWinner.Player;
        // A WinButton result, produced by ClickSkip, never runs the post-battle script even when
        // one exists for this outcome.
        if (IsPostBattleScriptAvailable(isVictory) && _rankedMatchResult.battleResult != BattleResult.WinButton)
        {
            CustomDebug.Log("Resolving custom post battle actions");
            // The stage is read before the scripted turn runs and is then passed to
            // DoNormalBattleEndSequence.
            var currentStage = GetCurrentTutorialStage();

            // artificially increasing turn counter to match any needed display chat data
            turnCounter++;
            aiScriptedmanager.UpdateTurn(turnCounter);
            yield return StartCoroutine(ExecuteScriptedTurn(
                GetBattleEndScriptedData(isVictory),
                true,
                false));
            if (this == null)
            {
                yield break;
            }
            // After the epilogue, units are destroyed only if DoNormalBattleEndSequence allows it
            // for this stage and outcome. Otherwise the scripted ending is the whole sequence.
            if (gameObject != null && DoNormalBattleEndSequence(currentStage, isVictory))
            {
                yield return StartCoroutine(BasicBattleEndSequence(_rankedMatchResult));
            }
        }
        else
        {
            yield return StartCoroutine(BasicBattleEndSequence(_rankedMatchResult));
        }
        if (this == null)
        {
            yield break;
        }

        DestroyHiddenCards();
        enemyHand.HideHand();
        playerHand.HideHand();

        // The result object is built before the online result is known. The rank fields below are
        // filled into it only after WaitForMatchResult returns.
        MatchResultData matchResultData = new MatchResultData(this, _rankedMatchResult.battleWinner);

        if (!_rankedMatchResult.finishedProcessingResult)
        {
            yield return StartCoroutine(WaitForMatchResult());
        }

        // Start ranks are derived from the new rating minus the amount earned. Example: NewRating
        // 1520, EarnedRating 20 gives start 1500 and end 1520. The opponent's end rank is clamped
        // at 0 before its start is derived. Example: NewOpponentRating -5 and EarnedOpponentRating
        // -20 give end 0 and start 20.
        if (IsGameAlteringELO(matchType))
        {
            matchResultData.playerResultData.startRank = _rankedMatchResult.onlineRankedMatchResult.NewRating - _rankedMatchResult.onlineRankedMatchResult.EarnedRating;
            matchResultData.playerResultData.endRank = _rankedMatchResult.onlineRankedMatchResult.NewRating;
            matchResultData.enemyResultData.endRank = Mathf.Max(_rankedMatchResult.onlineRankedMatchResult.NewOpponentRating, 0);
            matchResultData.enemyResultData.startRank = matchResultData.enemyResultData.endRank - _rankedMatchResult.onlineRankedMatchResult.EarnedOpponentRating;
            matchResultData.grantedCurrency = _rankedMatchResult.onlineRankedMatchResult.Reward;
        }

        GameMenuManager.matchResultData = matchResultData;

        yield return StartCoroutine(CloseBattleDoors(matchResultData));
        // The extra delay after the door animation comes before LeaveBattle and before the
        // post-battle UI state is set.
        yield return twoSecDelay;
        if(this == null)
        {
            yield break;
        }
        battleNetworkManager.LeaveBattle();
        UIstate = UIstateOptions.postBattle;
        if(shareButton != null)
        {
            shareButton.SetActive(true);
        }
    }

    /// <summary>
    /// Polls once per oneSecDelay until the result is processed. waitCycles and
    /// showingErrorSavingMatchMessage are fields shared with the popup callback. Counting pauses
    /// while the popup is up, and dismissing it resets the count to 0 and calls RecordMatchResult
    /// again. From a count of 0, cycle 5 logs, cycle 8 shows the popup, and after a dismissal
    /// another 8 cycles pass before it can reappear.
    /// </summary>
    private IEnumerator WaitForMatchResult()
    {
        while (!_rankedMatchResult.finishedProcessingResult)
        {
            if(!showingErrorSavingMatchMessage)
            {
                waitCycles++;
                if (waitCycles % 5 == 0)
                {
                    CustomDebug.Log("Waiting for matchresult");
                }

                if (waitCycles == 8)
                {
                    CustomDebug.LogWarning("Showing Error Saving Match Message");
                    showingErrorSavingMatchMessage = true;
                    var text = LocalizationManager.GetTranslation("CustomErrors/ErrorSavingMatch");
                    DisplayMessage(text, delegate ()
                    {
                        if (this == null)
                        {
                            return;
                        }
                        showingErrorSavingMatchMessage = false;
                        waitCycles = 0;
                        RecordMatchResult();
                    });
                }

            }
            yield return oneSecDelay;
        }
    }

    private IEnumerator BasicBattleEndSequence(RankedMatchResult matchResult)
    {
        if(gameObject == null)
        {
            yield break;
        }

        CustomDebug.Log($"BasicBattleEndSequence. winner {matchResult.battleWinner}, result {matchResult.battleResult}");
        // Both flags compare with inequality, so a battleWinner other than Player or Enemy makes
        // both true and destroys both sides. The enemy side is always destroyed before the player
        // side.
        bool playerLost = matchResult.battleWinner != BattleWinner.Player;
        bool enemyLost = matchResult.battleWinner != BattleWinner.Enemy;
        
        // Hide units cards or destroy them in battle depending on the match result
        if (enemyLost)
        {
            // player won. destroy enemy cards
            yield return StartCoroutine(DestroyUnitsAfterBattleEnd(false, matchResult.battleResult == BattleResult.Forfeit));
        }

        if (gameObject == null)
        {
            yield break;
        }

        if(playerLost)
        {
            yield return StartCoroutine(DestroyUnitsAfterBattleEnd(true, matchResult.battleResult == BattleResult.Forfeit));
        }

        if (gameObject == null)
        {
            yield break;
        }
        // The final minionDeathTime wait gives the last death effects time to play before
        // BattleFinished continues.
        yield return new WaitForSeconds(globalVars.minionDeathTime);
    }

    /// <summary>
    /// Destroy the specified player or enemy units after battle ends.
    /// </summary>
    /// <param name="isPlayer">True to destroy player's units</param>
    /// <param name="skipDeathSound">True to skip 'death' sound effects. Used in case the player forfeited</param>
    /// <returns></returns>
    private IEnumerator DestroyUnitsAfterBattleEnd(bool isPlayer, bool skipDeathSound)
    {
        // The hero goes first, then the minions. Every minion except the last is started without
        // waiting, with secFractionDelay between them. The last one is awaited, so the coroutine
        // ends only when that final death finishes. An empty minion list only destroys the hero. A
        // null entry stops the loop, leaving any later minions untouched.
        var minionsList = isPlayer ? playerMinionManager.GetMinionList() : enemyMinionManager.GetMinionList();
        if (minionsList == null || GetHero(isPlayer) == null)
        {
            CustomDebug.LogError("Can't find units to destroy");
            yield break;
        }

        // Units are marked destroyed even when inactive. Only the death animation is skipped for
        // objects that are already hidden.
        GetHero(isPlayer).SetAsUnitDestroyed();

        // actually remove the hero if not already hidden
        if (GetHero(isPlayer).gameObject.activeSelf)
        {
            yield return StartCoroutine(GetHero(isPlayer).WarlordDeath(skipDeathSound));
        }

        if (this == null)
        {
            yield break;
        }

        for (int i = 0; i < minionsList.Count; i++)
        {
            if (minionsList[i] == null)
            {
                yield break;
            }
            // Count is re-read on every iteration, so this test picks out whichever entry is
            // currently last.
            if (i < minionsList.Count - 1)
            {
                minionsList[i].SetAsUnitDestroyed(); 

                if (minionsList[i].gameObject.activeSelf)
                {
                    StartCoroutine(minionsList[i].MinionDeath());
                }
                yield return secFractionDelay; // The next minion to explode will not wait for the previous one death animation to be complete,
                                               // rather the next minion will explode after a third of a second, creating a succesive explosions effect. 
                if (this == null)
                {
                    yield break;
                }
            }
            else
            {
                // Last minion to destroy, we wait until the destroy sequence completes for the unit. 
                minionsList[i].SetAsUnitDestroyed();

                if (minionsList[i].gameObject.activeSelf)
                {
                    yield return StartCoroutine(minionsList[i].MinionDeath()); // This time, we wait for the animation to complete.
                }
            }
        }
    }

    private IEnumerator CloseBattleDoors(MatchResultData matchResultData)
    {
        // Without a door prefab the whole sequence is skipped, including the victory or defeat
        // horns. The camera shake lasts as long as the door animation, and the horns wait for that
        // animation to end.
        if(battleAnims.battleDoorPrefab == null)
        {
            yield break;
        }

        //Battle door goes on top of everything in the UI
        var doorPrefab = Instantiate(battleAnims.battleDoorPrefab, Vector2.zero, Quaternion.identity); 
        battleDoor = doorPrefab.GetComponent<BattleDoor>();
        battleDoor.SetupDoor(false, matchResultData.battleWinner, matchResultData.matchType);
        battleDoor.SetupMatchResult(matchResultData, playerData, false);
        battleDoor.DoAnim(false, false, IsGameAlteringELO(matchType));
        camShake.DoTimedCameraShake(ShakeOptions.big, battleDoor.animDuration);
        PlaySound(BattleSounds.MetalDoorsFall);
        yield return new WaitForSeconds(battleDoor.animDuration);
        if(this == null)
        {
            yield break;
        }
        // Any winner other than Player plays the defeat horns.
        PlaySound(matchResultData.battleWinner == BattleWinner.Player ? BattleSounds.VictoryHorns : BattleSounds.DefeatHorns);
    }

    //Actions that need to be done at the start of a turn
    private IEnumerator NextTurn(bool playerTurn)
    {
        CustomDebug.Log("** WaitForEmptyActionQueue before starting new turn, to finish end of turn actions");
        // Waiting here lets end-of-turn actions finish before turnCounter advances. Per-turn state
        // reset below assumes the previous turn is fully resolved.
        yield return StartCoroutine(WaitForEmptyActionQueue());
        CustomDebug.Log("**************** Starting new turn; isPlayer : " + playerTurn + ", turn: " + (turnCounter + 1));
        // The log above prints turnCounter + 1 because the increment happens here.
        // aiScriptedmanager and the turnCounter == 1 check both see the new value.
        turnCounter++;
        thisTurnActionCounter = 0;
        previousAbilityTargets = new List<CardScript>();
        playerTurnFlag = playerTurn;

        // The countdown is started by name so that StopCoroutine with the same string can stop it.
        // It runs only while a human opponent takes a turn, and it is stopped as soon as the
        // player's turn begins.
        if (!playerTurn && IsAgainstHuman())
        {
            StartCoroutine("InBattleFallbackCountdown");
        }
        else
        {
            StopCoroutine("InBattleFallbackCountdown");
        }

        if (aiScriptedmanager != null)
        {
            aiScriptedmanager.UpdateTurn(turnCounter);
        }

        // enable turn start trigger on player units (now the trigger is immediate)
        playerManager.TurnStart(playerTurn);
        enemyManager.TurnStart(!playerTurn);

        if (playerTurn)
        {
            yield return StartCoroutine(yourTurn.DisplaySign());
            if(this == null)
            {
                yield break;
            }
        }

        // Phases run in a fixed order, each followed by WaitForEmptyActionQueue: draw, turn-start
        // broadcast, activation and while-in-play. Actions triggered by one phase resolve before
        // the next phase starts.
        TurnStartCardDraw(playerTurn);

        yield return StartCoroutine(WaitForEmptyActionQueue());

        if(this == null)
        {
            yield break;
        }

        BroadcastTurnStart(playerTurn);

        yield return StartCoroutine(WaitForEmptyActionQueue());
        if(this == null)
        {
            yield break;
        }
        // Action flags open only after the draw and turn-start triggers have resolved, so neither
        // side can act while those are still queued.
        allowPlayerActionsFlag = playerTurn;
        allowEnemyActionsFlag = !playerTurn;
        waitingToResolveActiveAbilityFlag = false;
        
        BroadcastActivateMinions(playerTurn);
        BroadcastTurnStarted(playerTurn); // Triggers effects that occur when turn comes to player OR enemy

        // Forced start after mulligan. 
        if (turnCounter == 1)
        {
            CustomDebug.LogWarning("Trigger warlords' while in play on turn " + turnCounter);
            GetHero(playerTurn).UpdateWhileInPlay(true);
            GetHero(!playerTurn).UpdateWhileInPlay(true);
        }

        BroadcastWhileInPlay(false);

        yield return StartCoroutine(WaitForEmptyActionQueue());
        if(this == null)
        {
            yield break;
        }

        // In replays no clock starts and the AI doesn't act. Each action is fed by hand through
        // NextReplayAction.
        if (matchType == MatchType.Replay)
        {
            CustomDebug.LogWarning("Replayed turn. Click chat button to play action");
            yield break;
        }

        if (playerTurn)
        {
            clockManager.StartTimer();

            if (IsScriptedStageAvailable())
            {
                yield return StartCoroutine(ExecuteScriptedTurn(
                    GetCurrentTurnScriptedData(), 
                    true));
            }
        }

        // by default AI acts at end of player turn but this option acts immediately when the AI's turn begins
        if (!playerTurn && !IsNetworkedGame())
        {
            // The enemy's turn is played locally only in non-networked games. PlayAi ends by
            // queuing the enemy's end-turn action.
            yield return StartCoroutine(PlayAi());
        }
    }

    /// <summary>
    /// A scripted turn with dontDrawCard skips the draw for whichever side is starting. Otherwise a
    /// card is drawn at instantPriority if the hand allows it.
    /// </summary>
    private void TurnStartCardDraw(bool playerTurn)
    {
        TurnScriptedData data = GetCurrentTurnScriptedData();
        if (data != null && data.dontDrawCard)
        {
            CustomDebug.LogWarning("Skip drawing card at start of turn");
            return;
        }

        PlayerHand hand = playerTurn ? playerHand : enemyHand;
        if (hand.CanDrawTurnStartCard(true))
        {
            AddDrawCard(playerTurn, globalVars.instantPriority, false);
        }
    }

    private void BroadcastActivateMinions(bool playerTurn)
    {
        if(playerTurn)
        {
            // Only the player's side lights playable hand cards. The enemy branch only activates
            // units.
            playerHand.LightPlayableHand();
            // time for broadcast for activation - first units, later warlords
            playerMinionManager.BroadcastActivateMinion(playerTurn);
            playerManager.heroCard.ActivateMinion(playerTurn); //warlord
        }
        else
        {
            enemyMinionManager.BroadcastActivateMinion(playerTurn);
            enemyManager.heroCard.ActivateMinion(playerTurn);
        }
    }

    /// <summary>
    /// Each loop pass performs one AI step and waits for its actions to resolve. The loop ends when
    /// a step reports no more available actions. Scripted turn data takes precedence over
    /// aiManager. If neither branch runs, availableActions keeps its last value and the loop runs
    /// again.
    /// </summary>
    private IEnumerator PlayAi()
    {
        CustomDebug.Log("Play ai turn");
        bool availableActions = true;
        yield return StartCoroutine(WaitForEmptyActionQueue());
        if(this == null)
        {
            yield break;
        }

        while (availableActions)
        {
           // await delay based on AI type. Online bots act with variable thinking time
           // tutorial scripts have added logic in PlayAiBtn
            if (IsAgainstOnlineBot())
            {
                // Random.Range with floats returns a value between 0.2 and 1.2 inclusive, used as
                // seconds of simulated thinking.
                var thinkingTime = UnityEngine.Random.Range(0.2f, 1.2f);
                yield return new WaitForSeconds(thinkingTime);
                if(this == null)
                {
                    yield break;
                }
            }

           // pause AI action while disconnect popup is shown    
            while(disconnectPopup.isActiveAndEnabled)
            {
                yield return secFractionDelay;
                if(this == null)
                {
                    yield break;
                }
            }

            var scriptedData = GetCurrentTurnScriptedData();
            if (scriptedData != null)
            {
                // GetDelay is asked for a delay before and after each scripted step. The third
                // argument is true before the step and false after it.
                yield return new WaitForSeconds(
                    aiScriptedmanager.GetDelay(this, scriptedData, true));
                if(this == null)
                {
                    yield break;
                }

                availableActions = aiScriptedmanager.PlayScriptedTurn(this, scriptedData);

                yield return new WaitForSeconds(
                    aiScriptedmanager.GetDelay(this, scriptedData, false));
                if(this == null)
                {
                    yield break;
                }
            }
                // No scripted actions left, resolve normal AI actions
            else if (allowEnemyActionsFlag)
            {
                yield return oneSecDelay;
                if(this == null)
                {
                    yield break;
                }
                if(aiManager != null && this != null)
                {
                    availableActions = aiManager.PlayTurn(this, false);
                }
            }

            // Wait until current play ends before resolving next AI action
            yield return StartCoroutine(WaitForEmptyActionQueue());
            if(this == null)
            {
                yield break;
            }
        }

        yield return secFractionDelay;
        if(this == null)
        {
            yield break;
        }
        // The enemy's turn ends by queuing its endTurn action, just as EndTurnClick does for the
        // player.
        AddEndTurnAction(false);
    }

    private IEnumerator InBattleFallbackCountdown()
    {
        // The turn number is captured so the loop stops once any turn change happens.
        var currentTurn = turnCounter;

        // The first resend comes after twice the clock limit. Example: clockTimeLimit 30 waits 60
        // seconds.
        yield return new WaitForSeconds(2f * scenarioVariables.clockTimeLimit);

        if(this == null)
        {
            yield break;
        }

        int attemptsCount = 0;
        // Each attempt resends lost actions and then waits two oneSecDelay yields. The count is
        // checked after the waits, so the 11th attempt that ends with the turn unchanged cancels
        // the match with a victory.
        while(this != null && currentTurn == turnCounter)
        {
            attemptsCount++;
            commsManager.ResendLostActions();
            yield return oneSecDelay;
            if(this == null)
            {
                yield break;
            }
            yield return oneSecDelay;
            if(this == null)
            {
                yield break;
            }
            if (this != null && attemptsCount>10 && currentTurn == turnCounter)
            {
                CustomDebug.LogError("Failed InBattleFallbackCountdown after 10 attempts for player " + playerName);
                CancelMatchWithVictory("InBattleFallbackCountdown with attemptsCount > 10");
                break;
            }
        }
    }

    public bool IsPlayingCardState()
    {
        // These four states mean a hand card is being dragged or cast. EndTurnClick uses this to
        // cancel the card first.
        return UIstate == UIstateOptions.movingHandCard || UIstate == UIstateOptions.playingMinion || UIstate == UIstateOptions.playingNonTargetSpell || UIstate == UIstateOptions.playingTargetedSpell;
    }

    /// <summary>
    /// Returns true only when the end-turn action was queued. It returns false when actions aren't
    /// allowed, when a tutorial step forbids ending the turn, or when a pending berzerk attack with
    /// a target must be made first.
    /// </summary>
    public bool EndTurnClick(bool timeOutFlag = false)
    {
        if (!allowPlayerActionsFlag)
        {
            PlaySound(BattleSounds.EndTurnFailed);
            return false;
        }
        PlaySound(BattleSounds.EndTurnButton);

        if(IsTutorialMatch() && IsPlayerTurn())
        {
            if(!CheckIfPlayerActionPermittedInTutorial(BattleActionType.endTurn, null, null))
            {
                CustomDebug.LogWarning("Can't end turn because it's scripted tutorial");
                return false;
            }
            else
            {
                CustomDebug.LogWarning("Allowed end turn click");
            }
        }

        // A card in the middle of being played is cancelled in a fixed order: tracking, spell
        // animation, target highlights, minion layout, then the card returns to the hand and the
        // state goes back to normalBattle.
        if (IsPlayingCardState())
        {
            CustomDebug.Log("Cancel card being played due to EndTurnClick");

            if (cardTracked != null && cardTracked.isPlayer)
            {
                if (cardTracked.IsInHand())
                {
                    cardTracked.OutFromPlayingAreaAnim();
                }
            }

            StopTracking();
            StopTargetedSpellAnim();
            StopShowingPotentialTargets(false);
            playerMinionManager.ReassembleMinions();

            cardTracked.MoveBackToHand();
            playerHand.HandCardReleased();
            UIstate = UIstateOptions.normalBattle;
        }

        // Target selection in progress is abandoned so the turn doesn't end with targets still
        // highlighted.
        if (UIstate == UIstateOptions.choosingAbilityTarget || UIstate == UIstateOptions.choosingUnitTarget)
        {
            StopShowingPotentialTargets(false);
            UIstate = UIstateOptions.normalBattle;
        }

        // Berzerk attack personalized messages and logic after turn ends. Player's turn

        if (IsPlayerTurn())
        {
            var berzerk_units = GetPendingBerzerkUnit(true);
            if (berzerk_units != null && berzerk_units.Count > 0)
            {
                CustomDebug.LogWarning("There is a pendingBerzerk! Now check if there are targets for " + berzerk_units[0].cardName);
                // On timeout every pending berzerk unit is forced to attack. On a manual click,
                // only the first pending unit is checked for targets and pointed at.
                if (timeOutFlag)
                {
                    CustomDebug.LogWarning("Time's out. Auto-attacking with berzerk units");
                    for (int i = 0; i < berzerk_units.Count; i++)
                    {
                        AddForceAttack(berzerk_units[i]);
                    }
                }
                else
                {
                    var availableTargets = GetAvailableAttackTargets(berzerk_units[0]);
                    if (availableTargets != null && availableTargets.Count > 0) // Time has not ended, there are pending attacks with a target avaiable. Show correct message. 
                    {
                        var target = availableTargets[0];
                        berzerk_units[0].HighlightIcon(DefinedTrait.berzerk);
                        berzerk_units[0].PlayTriggerAnim(battleAnims.berzerkAnim);
                        PlaySound(BattleSounds.ActivateBerzerk);
                        ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PendingBerzerk"));
                        tutorialPointer.StartPointer(TutorialPointerActions.clickAndDrag, berzerk_units[0].cardImage.transform, availableTargets[0].cardImage.transform.position, PointerRelativePos.left);
                        // The tutorial pointer animation is stopped after 2 seconds. StopHandAnim
                        // checks the manager still exists before doing so.
                        StartCoroutine(StopHandAnim(2f));
                        return false;
                    }
                    // Has pending units but they have no target. Just continue with normal dialogue. 
                }
            }
        }

        // Both sides' action flags are closed and resolvingTurnEndFlag is set before the clock
        // stops and the endTurn action is queued. This keeps further input from acting during the
        // transition.
        allowPlayerActionsFlag = false;
        resolvingTurnEndFlag = true;
        allowEnemyActionsFlag = false;

        clockManager.StopClock();
        AddEndTurnAction(true);
        return true;
    }

    private void AddEndTurnAction(bool isPlayer)
    {
        BattleAction battleAction = new BattleAction();

        //Action type
        battleAction.actionType = BattleActionType.endTurn;
        battleAction.isPlayer = isPlayer;

        // globalVars.turnEndPriority picks which queue the action goes to through the switch in
        // AddAutoActionToQueue.
        AddAutoActionToQueue(battleAction, globalVars.turnEndPriority);
    }

    /// <summary>
    /// If true player still has a unit with berzerk abilities that can be fully used this turn. 
    /// </summary>
    /// <param name="isPlayer"></param>
    /// <returns></returns>
    private List<CardScript> GetPendingBerzerkUnit(bool isPlayer) // Check pending berzerk abilities to use before end turn
    {
        // Always returns a list, possibly empty, never null. Only units with currentBerzerk that
        // CanAttackCard still allows are included.
        List<CardScript> berzerk_pending =  new List<CardScript>();
        var allActiveUnits = GetUnitsInPlayList(true, true, isPlayer, !isPlayer);
        for (int i = 0; i < allActiveUnits.Count; i++)
        {
            if (allActiveUnits[i].currentBerzerk && CanAttackCard(allActiveUnits[i])) // Active berzerk abilities can be used
            {
                berzerk_pending.Add(allActiveUnits[i]);
            }
        }
        return berzerk_pending;
    }

    private IEnumerator StopHandAnim(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (this != null)
        {
            tutorialPointer.StopAnim();
        }
    }

    public void ClickSettings()
    {
        if (IsBattleNotBegun())
            return;

        if (UIstate == UIstateOptions.mulligan)
            return;

        // popupOpen is shared by the settings and chat popups, so a click while either is open
        // closes both.
        if (popupOpen)
        {
            StartCoroutine(CloseSettingsPopup());
            StartCoroutine(CloseChatPopup());
        }
        else
        {
            StartCoroutine(OpenSettingsPopup());
        }
    } //ClickSettings

    public IEnumerator CloseSettingsPopup()
    {
        yield return StartCoroutine(settingsPopup.ClosePopupHorizontal(0.15f));
        // popupOpen clears only after the close animation finishes. When opening, it is set before
        // animating, so a click during opening counts as a close.
        popupOpen = false;
        settingsButton.switchedState = popupOpen;
    }

    private IEnumerator OpenSettingsPopup()
    {
        settingsPopup.gameObject.SetActive(true);
        popupOpen = true;
        yield return StartCoroutine(settingsPopup.OpenPopupHorizontal(0.15f));
        settingsButton.switchedState = popupOpen;
    }

    public void ClickChat()
    {
        if (!IsDuringBattle())
        {
            CustomDebug.Log("ClickChat but not during battle " + UIstate);
            return;
        }

        // In a replay with dev tools, the chat button advances the replay instead of opening chat.
        if (matchType == MatchType.Replay && playerData.showDevTools())
        {
            NextReplayAction();
            return;
        }

        if (popupOpen)
        {
            StartCoroutine(CloseSettingsPopup());
            StartCoroutine(CloseChatPopup());
        }
        else
        {
            StartCoroutine(OpenChatPopup());
        }
    } //ClickChat

    /// <summary>
    /// Replay player and enemy actions in alternating order.
    /// You can click the chat button to send a replay action during your turn.
    /// </summary>
    private void NextReplayAction()
    {
        CustomDebug.Log($"Next replay action. Player index {replayPlayerActionsIndex}; Enemy index {replayEnemyActionsIndex}");
        // Each click replays one logged action for the side whose turn it is. That side's index
        // advances after the action is created.
        if (IsPlayerTurn())
        {
            CreateRemoteAction(playerActionsLog[replayPlayerActionsIndex], true);
            replayPlayerActionsIndex++;
        }
        else
        {
            CreateRemoteAction(enemyActionsLog[replayEnemyActionsIndex], false);
            replayEnemyActionsIndex++;
        }
    }

    private IEnumerator CloseChatPopup()
    {
        yield return StartCoroutine(chatPopup.ClosePopupHorizontal(0.15f));
        popupOpen = false;
        chatButton.switchedState = popupOpen;
    }

    private IEnumerator OpenChatPopup()
    {
        // Opening chat sets chatAvailable back to true, even if the two-second cooldown from the
        // last message hasn't ended.
        chatAvailable = true;
        chatPopup.gameObject.SetActive(true);
        popupOpen = true;

        PlaySound(BattleSounds.ChatShow);
        yield return StartCoroutine(chatPopup.OpenPopupHorizontal(0.15f));
        chatButton.switchedState = popupOpen;
    }

    public void ClickExitBattle()
    {
        CustomDebug.LogWarning($"Player resigns. Informing PvP enemy {IsNetworkedGame()}");
        StartCoroutine(CloseSettingsPopup());

        // A tutorial replay is left immediately, with no forfeit and no DeadHero.
        if(matchType == MatchType.TutorialReplay)
        {
            battleNetworkManager.LeaveBattle();
            return;
        }
        //make the enemy see a victory message
        if (IsNetworkedGame())
        {
            // The forfeit is sent to a networked opponent before the tutorial resign check below
            // runs.
            commsManager.SendForfeit();
        }

        // Stages with preventPlayerResign don't end the battle. They run the stage's
        // actionOnPlayerResign if one is set.
        if (IsScriptedStageAvailable() && GetCurrentTutorialStage().preventPlayerResign)
        {
            CustomDebug.LogWarning("preventPlayerResign stage");
            if(GetCurrentTutorialStage().actionOnPlayerResign != null)
            {
                aiScriptedmanager.ExecuteAction(this, GetCurrentTutorialStage().actionOnPlayerResign);
            }
        }
        else
        {
            // resolve local forfeit
            DeadHero(true, BattleResult.Forfeit);
        }

    } //ClickExitBattle

    private bool IsBattleNotBegun()
    {
        // we might make this check so battle controls are disabled during mulligan.
        // but we want smooth transitions from the mulligan screen to the battle scene, so we just disabled control touches.
        return battleStage == BattleStage.Undefined;
    }

    public void ClickSkip()
    {
        if (matchType != MatchType.Tutorial)
        {
            CustomDebug.LogError("ClickSkip but matchType " + matchType);
            return;
        }
        // The last tutorial stage can't be skipped. Example: with 5 stages, indices 0 to 3 can be
        // skipped and index 4 is rejected.
        if (playerData.tutorialStageIndex >= playerData.tutorialStages.Count - 1)
        {
            CustomDebug.LogError("ClickSkip but tutorialStageIndex too high = " + playerData.tutorialStageIndex);
            return;
        }

        StartCoroutine(CloseSettingsPopup());
        // WinButton is the result that makes BattleFinished skip the post-battle script.
        DeadHero(false, BattleResult.WinButton);
    } //ClickSkip

    public void ClickCemetery() 
    {
        if (IsBattleNotBegun())
            return;

        if (UIstate == UIstateOptions.mulligan)
            return;

        cemeteryManager.gameObject.SetActive(true);
        cemeteryManager.DisplayCemeteryActions();
    }

    /// <summary>
    /// Returns how long the chat stays up, at least 2 seconds, or 0 when CanChat blocks it. A
    /// player message is sent over the network only when connected and not Undefined or
    /// MirrorMatch. It then starts the chat cooldown, and against AI it queues the AI's echo of the
    /// same message.
    /// </summary>
    public float DisplayChatMessage(ChatMessage chatMsgIndex, bool isPlayer = false, bool ignoreUiState = false)
    {
        CustomDebug.Log($"DisplayChatMessage to send chat message {chatMsgIndex} from player {isPlayer}");
        if (!ignoreUiState && !CanChat(isPlayer)) 
        {
            return 0;
        }

        var talkChatDuration = PlayChatSound(isPlayer, chatMsgIndex);
        // Example: a 1.2 second chat sound gives a 2 second display, and the AI's reply comes 2.3
        // seconds after the player's message.
        talkChatDuration = Mathf.Max(2, talkChatDuration);
        DisplayChatBox(ChatManager.GetChatMessage(this, chatMsgIndex, isPlayer), GetHero(isPlayer), talkChatDuration);

        if (isPlayer && IsNetworkedGame() && PhotonNetwork.connected
            && chatMsgIndex != ChatMessage.Undefined && chatMsgIndex != ChatMessage.MirrorMatch)
        {
            commsManager.SendChatMessage(chatMsgIndex);
        }

        if (isPlayer)
        {
            chatAvailable = false;
            StartCoroutine(ResetChatTimer());
            if (IsAgainstAI() && chatMsgIndex != ChatMessage.Undefined && chatMsgIndex != ChatMessage.MirrorMatch)
            {
                StartCoroutine(ChatAIResponse(chatMsgIndex, talkChatDuration));
            }
        }
        return talkChatDuration;
    }

    /// <summary>
    /// The player is blocked by the cooldown and the enemy by mute. Both are blocked outside
    /// battle.
    /// </summary>
    private bool CanChat(bool isPlayer)
    {
        if (!IsDuringBattle())
        {
            CustomDebug.Log("DisplayChatMessage failed because !IsDuringBattle");
            return false;
        }

        if (isPlayer && !chatAvailable)
        {
            CustomDebug.Log("DisplayChatMessage failed because !chatAvailable");
            return false;
        }

        if (!isPlayer && chatMuted)
        {
            CustomDebug.Log("DisplayChatMessage failed because chatMuted");
            return false;
        }
        return true;
    }

    public void DisplayChatBox(string chatMsgText, CardScript talkingUnit, float chatDuration)
    {
        if (string.IsNullOrEmpty(chatMsgText))
        {
            CustomDebug.LogWarning("$Trying to send empty chat");
            return;
        }
        if(talkingUnit == null)
        {
            CustomDebug.LogError("$DisplayChatBox without talkingUnit defined");
            return;
        }

        // The chat box is chosen from the talking unit's side, not from the caller's isPlayer.
        ChatBox targetBox = talkingUnit.isPlayer ? playerChat : enemyChat;
        StartCoroutine(targetBox.ShowChat(chatMsgText, talkingUnit.cardImage.sprite, chatDuration));
    }

    IEnumerator ResetChatTimer()
    {
        yield return twoSecDelay;
        if(this == null)
        {
            yield break;
        }
        // This ends the two-second cooldown started by a player message.
        chatAvailable = true;
    }    

    private IEnumerator ChatAIResponse(ChatMessage playerMsgIndex, float chatDuration)
    {
        yield return new WaitForSeconds(chatDuration + 0.3f);
        if(this == null)
        {
            yield break;
        }
        // The AI's reply goes through CanChat as the enemy, so muted chat suppresses it.
        DisplayChatMessage(playerMsgIndex, false);
    }


    ///////////////////////////////
    ///  ACTIONS AND TRIGGERS ///
    /////////////////////////////

    //Add triggered actions to the queue
    public void AddAutoActionToQueue(BattleAction battleAction, int priority = 0)
    {
        // Any queued action stops the tutorial pointer animation during the player's turn in a
        // tutorial match.
        if(IsTutorialMatch() && IsPlayerTurn())
        {
            tutorialPointer.StopAnim();
        }
        //Action's flags set by each instance  
        switch (priority)
        {
            case 0:
                actionQueue.Add(battleAction);
                RegisterPlayerAction(battleAction);
                break;
            case 3:
                delayedInstantQueue.Add(battleAction);
                break;
            case 1:
                instantQueue.Add(battleAction);
                break;
            case 2:
                interruptQueue.Add(battleAction);
                break;
            default:
                CustomDebug.LogError("Tried to create battleAction with wrong priority level " + priority);
                break;
        }
    }
}
