/*
 * Dispatches each queued BattleAction to its resolver, and resolves drawing, attacks, playing
 * cards from hand, backlash, minion death, board reordering and multi-target damage. ResolveAction
 * first checks the action, pauses the clock for animation, then either starts a resolver coroutine
 * or calls a handler directly. The coroutine resolvers in this file call FinishResolvingAction on
 * every exit, except when the manager has been destroyed. Resolvers that change the board do not
 * reorder it themselves: they queue a reorderMinionsInPlay action through
 * AddReassembleMinionsOrder. They also notify every card in play and in hand through the Broadcast
 * methods, and record attacks and played cards as CemeteryActions and in per-side battle stats.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Entry point for one queued action. Most cases start a coroutine that finishes the action
    /// later. A few cases call a handler synchronously, and how those finish depends on that
    /// handler.
    /// </summary>
    private void ResolveAction(BattleAction battleAction)
    {
        // An undefined action never reaches a resolver, so the resolving flag is cleared here
        // directly instead of going through FinishResolvingAction.
        if (battleAction.actionType == BattleActionType.undefined)
        {
            CustomDebug.LogWarning("Trying to resolve undefined battleAction");
            resolvingActionFlag = false;
            return;
        }
        // Only actions marked checkIfCasterStillInPlay are checked. The caster must exist, be in
        // play, still hold the same raw card data it had when the action was queued, and not be
        // jammed. A CardScript that now carries different data therefore does not fire the old
        // card's action.
        if (battleAction.checkIfCasterStillInPlay)
        {
            if (battleAction.casterCard == null || !battleAction.casterCard.IsInPlay() || battleAction.casterCardRaw == null || battleAction.casterCard.rawCardData != battleAction.casterCardRaw || battleAction.casterCard.jammed)
            {
                CustomDebug.LogWarning("Action " + battleAction.actionType + " no longer has caster in play or it is jammed, so is ignored");
                FinishResolvingAction(false);
                return;
            }
        }
        // The clock is paused before dispatch, so every action type, including the synchronous
        // ones, runs with the clock held for its animation.
        clockManager.PauseForAnim();
        switch (battleAction.actionType)
        {
            case BattleActionType.drawCard:
                StartCoroutine(ResolveDrawCard(battleAction));
                break;
            case BattleActionType.attack:
                StartCoroutine(ResolveAttack(battleAction));
                break;
            case BattleActionType.playCardFromHand:
                StartCoroutine(ResolvePlayCardFromHand(battleAction));
                break;
            case BattleActionType.backLash:
                StartCoroutine(ResolveBackLash(battleAction));
                break;
            case BattleActionType.minionDeath:
                StartCoroutine(ResolveMinionDeath(battleAction));
                break;
            case BattleActionType.reorderMinionsInPlay:
                // Only the side flag matters for reordering, so the action itself is not passed.
                StartCoroutine(ResolveReassembleMinions(battleAction.isPlayer));
                break;
            case BattleActionType.doMultiDamage:
                StartCoroutine(ResolveMultiDamage(battleAction));
                break;
            case BattleActionType.playAnim:
                StartCoroutine(ResolveAnim(battleAction));
                break;
            case BattleActionType.abilityIconAnim:
                StartCoroutine(ResolveAbilityIconAnim(battleAction));
                break;
            case BattleActionType.bloodThirstAnim:
                // Called without StartCoroutine, unlike the neighbouring animation cases.
                ResolveBloodThirstAnim(battleAction);
                break;
            case BattleActionType.playActiveAbilityAnim:
                StartCoroutine(ResolveActiveAbilityAnim(battleAction));
                break;
            case BattleActionType.playActiveAbility:
                StartCoroutine(ResolvePlayActiveAbility(battleAction));
                break;
            case BattleActionType.heal:
                StartCoroutine(ResolveHeal(battleAction));
                break;
            case BattleActionType.changeAttack:
                ResolveChangeBaseAttack(battleAction.targetCard, battleAction.actionValue);
                break;
            case BattleActionType.changeHealth:
                ResolveChangeMaxHealth(battleAction.targetCard, battleAction.actionValue);
                break;
            case BattleActionType.addEffect:
                StartCoroutine(ResolveAddEffect(battleAction));
                break;
            case BattleActionType.addHandEffect:
                ResolveAddHandEffect(battleAction);
                break;
            case BattleActionType.removeEffect:
                ResolveRemoveEffect(battleAction.targetCard, battleAction.cardEffect);
                break;
            case BattleActionType.removeEffectsFrom:
                ResolveRemoveEffectsFrom(battleAction.actingCard);
                break;
            case BattleActionType.stun:
                StartCoroutine(ResolveStun(battleAction.targetCard));
                break;
            case BattleActionType.resetActions:
                StartCoroutine(ResolveResetActions(battleAction.targetCard));
                break;
            case BattleActionType.forceAttack:
                StartCoroutine(ResolveForceAttack(battleAction));
                break;
            case BattleActionType.destroyUnit:
                ResolveDestroyUnit(battleAction);
                break;
            case BattleActionType.disappearUnit:
                ResolveDisappearUnit(battleAction);
                break;
            case BattleActionType.summonUnit:
                StartCoroutine(ResolveSummonUnit(battleAction));
                break;
            case BattleActionType.autoPlayFromHand:
                StartCoroutine(ResolveCardAutoSummoned(battleAction));
                break;
            case BattleActionType.createHandCard:
                StartCoroutine(ResolveCreateHandCard(battleAction));
                break;
            case BattleActionType.copyUnitInCemetery:
                StartCoroutine(ResolveCopyUnitInCemetery(battleAction));
                break;
            case BattleActionType.recallToHand:
                StartCoroutine(ResolveRecallToHand(battleAction));
                break;
            case BattleActionType.discardFromHand:
                StartCoroutine(ResolveDiscardFromHand(battleAction));
                break;
            case BattleActionType.stealFromHand:
                StartCoroutine(ResolveStealFromHand(battleAction));
                break;
            case BattleActionType.stealMinion:
                StartCoroutine(ResolveStealMinion(battleAction));
                break;
            case BattleActionType.exchangeMinion:
                StartCoroutine(ResolveExchangeMinion(battleAction));
                break;
            case BattleActionType.transformUnit:
                ResolveTransformUnit(battleAction);
                break;
            case BattleActionType.jamUnit:
                ResolveJamUnit(battleAction);
                break;
            // Both mana action types share one handler, which receives the whole action and can
            // tell them apart by actionType.
            case BattleActionType.manaBuff:
            case BattleActionType.refillMana:
                ResolveManaBuff(battleAction);
                break;
            case BattleActionType.endTurn:
                StartCoroutine(ResolveEndTurn(battleAction));
                break;
            case BattleActionType.remotePlayerAction:
                // A remote action is first converted into a local BattleAction and then sent
                // through ResolveAction again. The parsed action therefore gets the same undefined
                // and caster checks and the same clock pause.
                ResolveAction(ParseEnemyAction(battleAction.playerAction, battleAction.isPlayer));
                break;
            // Unknown types only log an error. FinishResolvingAction is not called on this path.
            default:
                CustomDebug.LogError("Trying to resolve battleAction with unknown type " + battleAction.actionType.ToString());
                break;
        }
    }

    /// <summary>
    /// Draws the top card of the drawing side's shuffled deck into its hand. It can instead draw a
    /// specific card named in targetCard. An empty deck applies fatigue instead.
    /// </summary>
    IEnumerator ResolveDrawCard(BattleAction battleAction)
    {
        bool playerDrawing = battleAction.isPlayer;
        PlayerHand targetHand = playerDrawing ? playerHand : enemyHand;
        List<CardScript> targetDeck = playerDrawing ? playerShuffledDeck : enemyShuffledDeck;
        DeckManager targetDeckMgr = playerDrawing ? playerDeck : enemyDeck;

        // An empty deck does not fail. It runs the fatigue coroutine, which is awaited before the
        // action finishes.
        if (targetDeck.Count == 0)
        {
            CustomDebug.Log("Trying to draw from empty deck");
            yield return StartCoroutine(ResolveFatigue(playerDrawing));
            // After waiting on fatigue the manager may have been destroyed; Unity's overloaded
            // equality makes this comparison true for a destroyed MonoBehaviour.
            if (this != null)
            {
                FinishResolvingAction(false);
            }
            yield break;
        }

        // By default the top card, index 0, is drawn.
        CardScript cardToDraw = targetDeck[0];
        // A targeted draw is honoured only when the card is in this deck below the top. For
        // example, with a deck of 4 and the target at index 2, that card is drawn and made
        // visible. A target at index 0 falls through to the normal path.
        if (battleAction.targetCard != null && targetDeck.Contains(battleAction.targetCard) && targetDeck.IndexOf(battleAction.targetCard) > 0)
        {
            cardToDraw = battleAction.targetCard;
            cardToDraw.gameObject.SetActive(true);
            cardToDraw.SetupInDeck();
        }
        else if (targetDeck.Count > 1)
        {
            targetDeck[1].gameObject.SetActive(true);
            targetDeck[1].SetupInDeck();
        }

        // The card is removed from the deck list only after the hand animation completes, and then
        // the deck depth visual is set to the remaining count.
        yield return StartCoroutine(targetHand.AddDrawnCardToHand(cardToDraw));
        if (this == null)
        {
            yield break;
        }
        targetDeck.Remove(cardToDraw);
        targetDeckMgr.SetupDeckDepth(targetDeck.Count);
        // A successful draw resets that side's fatigue counter.
        if (playerDrawing)
        {
            playerFatigue = 0;
        }
        else
        {
            enemyFatigue = 0;
        }
        FinishResolvingAction(false);
    }

    /// <summary>
    /// Resolves one attack by actingCard on targetCard. It handles stealth, drop pod and sneak
    /// variants, applies cleave to neighbours and counter damage, then queues a reorder and records
    /// the attack in the cemetery.
    /// </summary>
    IEnumerator ResolveAttack(BattleAction battleAction)
    {
        // The attack is rechecked at resolve time because the board may have changed since it was
        // queued. A player's attacker must also still be in the inPlayAttacking state, except in
        // replays.
        if (!CanAttackCard(battleAction.actingCard, true) || !IsValidAttackTarget(battleAction.actingCard, battleAction.targetCard, false) || (battleAction.actingCard.isPlayer && battleAction.actingCard.cardState != CardStateOptions.inPlayAttacking && matchType != MatchType.Replay))
        {
            CustomDebug.Log("Isn't valid attack target by " + battleAction.actingCard.cardName + " to " + battleAction.targetCard.cardName);
            // An invalid attack received from the remote side in a networked game means the two
            // clients disagree. The match is cancelled instead of the attack being skipped.
            if (IsNetworkedGame() && !battleAction.isPlayer)
            {
                // Desync detected
                CancelMatchWithVictory("Need to cancel attack from " + battleAction.actingCard.cardName + " because target is no valid " + battleAction.targetCard.cardName);
            }
            else
            {
                CustomDebug.Log("Cancelling attack on minion " + battleAction.targetCard.cardName + " from " + battleAction.actingCard.cardName);
                // Locally the attacker's attack is cancelled and awaited, then the cancellation is
                // registered.
                yield return StartCoroutine(battleAction.actingCard.CancelAttack());
                RegisterPlayerActionCancelled(battleAction);
            }
            FinishResolvingAction(false);
            yield break;
        }
        // The attack is communicated only after it passed validation.
        CommunicateBattleAction(battleAction);
        if (battleAction.actingCard.stealth)
        {
            yield return StartCoroutine(battleAction.actingCard.RemoveStealth());
        }
        // A drop pod is removed first, with a fixed 1.3 s wait before the attack continues.
        if (battleAction.actingCard.currentDropPod)
        {
            battleAction.actingCard.RemoveDropPod(false);
            yield return new WaitForSeconds(1.3f);
            if (this == null)
            {
                yield break;
            }
        }
        // Enemy attacks get extra telegraphing: pending damage is recorded, the attacker is set
        // up, there is a wait of two attack steps, and a targeting line is drawn from attacker to
        // target.
        if (!battleAction.actingCard.isPlayer)
        {
            // Enemy
            RecordAttackPendingDamage(battleAction.actingCard, battleAction.targetCard);
            battleAction.actingCard.SetupAttack(true, false);
            yield return new WaitForSeconds(globalVars.attackStepTime*2);
            if (this == null)
            {
                yield break;
            }
            yield return StartCoroutine(EnemyTargettingAnim(battleAction.actingCard.cardImage.transform.position, battleAction.targetCard.cardImage.transform.position));
            if (this == null)
            {
                yield break;
            }
        }
        CardScript finalTarget = battleAction.targetCard;
        // A sneak attack starts its coroutine without waiting on it and plays the target's
        // sneak-receive animation in parallel. The resolver then waits a fixed 0.8 s, whereas a
        // normal attack waits for the attacker's full AttackAnim.
        if (battleAction.actingCard.currentSneak)
        {
            StartCoroutine(battleAction.actingCard.ResolveSneakAttack(finalTarget));
            finalTarget.ReceiveSneakAttackAnim(battleAction.actingCard);
            yield return new WaitForSeconds(0.8f);
            if (this == null)
            {
                yield break;
            }
        }
        else
        {
            finalTarget.ReceiveAttackAnim(battleAction.actingCard.transform.position, battleAction.actingCard);
            yield return StartCoroutine(battleAction.actingCard.AttackAnim(finalTarget.cardImage.transform.position));
            if (this == null)
            {
                yield break;
            }
        }
        // Listeners are told about the attack before any damage is applied.
        BroadcastUnitAttacked(battleAction.actingCard, finalTarget);
        // One snapshot of the cards in play is taken and passed to every damage call below.
        List<CardScript> allUnits = GetAllCardsInPlay(false);
        // Do damage
        DamageInfo attackerDamage = ResolveAttackDamage(battleAction.actingCard, finalTarget, allUnits, true);
        // Calculate cleave
        if (battleAction.actingCard.currentCleave > 0)
        {
            MinionManager minionMgr = finalTarget.isPlayer ? playerMinionManager : enemyMinionManager;
            List<CardScript> adjacentUnits = minionMgr.GetAdjacentUnits(finalTarget);
            for (int i = 0; i < adjacentUnits.Count; i++)
            {
                CustomDebug.LogWarning("Resolving cleave damage on adjacentUnits " + adjacentUnits[i].cardName);
                ResolveCleaveDamage(battleAction.actingCard, adjacentUnits[i], allUnits);
                adjacentUnits[i].PlayTriggerAnim(battleAnims.cleaveAnim);
                adjacentUnits[i].ReceiveAttackAnim(battleAction.actingCard.transform.position, battleAction.actingCard);
            }
            PlaySound(BattleSounds.ActivateCleave);
        }
        // Calculate combat defense
        if (!battleAction.actingCard.currentSneak && finalTarget.currentCombatAttack > 0)
        {
            ResolveAttackDamage(finalTarget, battleAction.actingCard, allUnits, false);
        }
        if (battleAction.actingCard.currentSneak)
        {
            // Sneak attack sound
            PlaySound(battleAction.actingCard.currentCombatAttack < 8 ? BattleSounds.ResolveSneakAttackSmall : BattleSounds.ResolveSneakAttackBig);
        }
        else
        {
            // Attack sound
            PlaySound(battleAction.actingCard.currentCombatAttack < 8 ? BattleSounds.CombatSmall : BattleSounds.CombatBig);
        }

        // Damage coroutines were started without waiting, so the resolver waits the computed
        // damage animation duration before continuing.
        yield return new WaitForSeconds(GetDamageAnimDuration());
        if (this == null)
        {
            yield break;
        }

        // The reorder is queued for the attacker's side only.
        AddReassembleMinionsOrder(battleAction.actingCard.isPlayer);
        // carta añadida al Cementerio
        CemeteryAction newCemeteryAction = new CemeteryAction();
        newCemeteryAction.actionType = CemeteryActionType.attack;
        newCemeteryAction.actingCard = battleAction.actingCard.rawCardData;
        // Only the attacker's adjusted damage is stored; counter and cleave damage are not part of
        // the cemetery record.
        newCemeteryAction.actingCardDamage = attackerDamage.damageValue;
        newCemeteryAction.actingCardIsPlayer = battleAction.actingCard.isPlayer;
        newCemeteryAction.targetCard = battleAction.targetCard.rawCardData;
        newCemeteryAction.targetCardIsPlayer = battleAction.targetCard.isPlayer;
        cemeteryManager.AddActionToCemetery(newCemeteryAction);
        // Unlike the early-exit paths, a completed attack finishes with true.
        FinishResolvingAction(true);
    }

    /// <summary>
    /// Builds an Attack-type DamageInfo from the dealer's current combat attack and lets the
    /// receiver adjust it. It broadcasts the adjusted damage, then starts the damage coroutine, and
    /// returns the adjusted value.
    /// </summary>
    DamageInfo ResolveAttackDamage(CardScript dealer, CardScript receiver, List<CardScript> allUnits, bool dealtByAttacker)
    {
        DamageInfo damage = receiver.GetAdjustedDamage(new DamageInfo(dealer, dealer.currentCombatAttack, DamageType.Attack, -1, false));
        BroadcastUnitDamaged(receiver, damage);
        // The death type describes the receiver's role. When the attacker deals the damage, the
        // receiver is the defender; on the counter-hit the receiver is the attacker.
        UnitDeathType deathType = dealtByAttacker ? UnitDeathType.combatDefender : UnitDeathType.combatAttacker;
        // I would wait for damage BUT cleave would kill
        StartCoroutine(receiver.ReceiveDamage(deathType, damage));
        return damage;
    }

    /// <summary>
    /// Same flow as ResolveAttackDamage, but the amount is the dealer's currentCleave, the type is
    /// Cleave, and the receiver always dies as a combat defender.
    /// </summary>
    DamageInfo ResolveCleaveDamage(CardScript dealer, CardScript receiver, List<CardScript> allUnits)
    {
        DamageInfo damage = receiver.GetAdjustedDamage(new DamageInfo(dealer, dealer.currentCleave, DamageType.Cleave, -1, false));
        BroadcastUnitDamaged(receiver, damage);
        // I would wait for damage BUT cleave would kill
        StartCoroutine(receiver.ReceiveDamage(UnitDeathType.combatDefender, damage));
        return damage;
    }

    /// <summary>
    /// Two damage-text bumps plus the pause after them. For example, a bump of 0.2 and an
    /// after-bump of 0.5 give 0.9 s.
    /// </summary>
    float GetDamageAnimDuration()
    {
        return (2 * globalVars.damageTextBumpTime) + globalVars.damageAfterBumpTime;
    }

    /// <summary>
    /// Calls ResolveUnitAttacked on every card in play and in hand, so triggers on either zone can
    /// react to the attack.
    /// </summary>
    void BroadcastUnitAttacked(CardScript actingCard, CardScript targetCard)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay(false);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            cardsInPlay[i].ResolveUnitAttacked(actingCard, targetCard);
        }
        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].ResolveUnitAttacked(actingCard, targetCard);
        }
        // An attacker that has left play is not in the in-play snapshot, so it is notified
        // separately. The IsInPlay check keeps an attacker still on the field from being notified
        // twice.
        if (actingCard != null && !actingCard.IsInPlay())
        {
            // Resolve dead cards
            actingCard.ResolveUnitAttacked(actingCard, targetCard);
        }
    }

    /// <summary>
    /// Plays a card from hand. For a minion it places the unit, may run the player's target choice,
    /// and pays the cost. For a spell it plays the spell. In both cases it then broadcasts the play
    /// and records it.
    /// </summary>
    IEnumerator ResolvePlayCardFromHand(BattleAction battleAction)
    {
        PlayerHand handMgr = battleAction.actingCard.isPlayer ? playerHand : enemyHand;
        // The card is rechecked at resolve time. A targeted Tactic also needs its target to still
        // be valid.
        if (!CanPlayCard(battleAction.actingCard, false, false, true) || (battleAction.actingCard.cardType == CardTypeOptions.Tactic && battleAction.actingCard.rawCardData.IsTargetedCard() && !IsValidSpellTarget(battleAction.actingCard, battleAction.targetCard)))
        {
            // As with attacks, an invalid card from the remote side in a networked game cancels
            // the match.
            if (IsNetworkedGame() && !battleAction.isPlayer)
            {
                // Desync detected
                CancelMatchWithVictory("Need to cancel card played " + battleAction.actingCard.cardName);
                FinishResolvingAction(false);
                yield break;
            }
            // A local player's invalid card goes back to hand and the hand is released. This path
            // finishes with true, whereas an invalid local enemy card finishes with false.
            if (battleAction.isPlayer)
            {
                CustomDebug.Log("Can't play card once resolving action. Returning it to hand");
                battleAction.actingCard.MoveBackToHand();
                handMgr.HandCardReleased();
                RegisterPlayerActionCancelled(battleAction);
                FinishResolvingAction(true);
                yield break;
            }
            FinishResolvingAction(false);
            yield break;
        }
        // Enemy cards play their reveal animation from the enemy hand before anything else.
        if (battleAction.fromEnemyHand)
        {
            PlaySound(BattleSounds.MoveCardIntoBattle);
            yield return StartCoroutine(battleAction.actingCard.PlayEnemyCard());
        }

        // The hand index is read before removal, so a cancelled target choice can return the
        // minion to the same slot.
        int indexInHand = handMgr.currentHand.IndexOf(battleAction.actingCard);
        handMgr.RemoveCardFromHand(battleAction.actingCard);

        MinionManager minionMgr = battleAction.actingCard.isPlayer ? playerMinionManager : enemyMinionManager;
        bool costUnpaid = true;
        // A player's targeted minion with at least one valid target postpones its cost until a
        // target is chosen. Cancelling the choice then never pays the cost. Every other play pays
        // immediately.
        if (battleAction.actingCard.isPlayer && battleAction.actingCard.cardType == CardTypeOptions.Minion && battleAction.actingCard.targeted && IsThereValidUnitTarget(battleAction.actingCard))
        {
            // Postpone paying cost to let user undo choice of target
            costUnpaid = true;
        }
        else
        {
            PayCardCost(battleAction.actingCard);
            costUnpaid = false;
        }

        switch (battleAction.actingCard.cardType)
        {
            case CardTypeOptions.Minion:
                PlaySound(BattleSounds.PlayMinionFromHand);
                // Both minion coroutines are awaited before the unit is counted: first the minion
                // manager places it, using actionValue, then the card plays its entry.
                yield return StartCoroutine(minionMgr.PlayMinionFromHand(battleAction.actingCard, battleAction.actionValue, globalVars.timeToScaleIntoMoving));
                if (this == null)
                {
                    yield break;
                }
                yield return StartCoroutine(battleAction.actingCard.MinionPlayedIntoField(globalVars.timeToScaleIntoMoving, unitInPlayCounter, true, false));
                if (this == null)
                {
                    yield break;
                }
                // unitInPlayCounter is passed to MinionPlayedIntoField before it is incremented,
                // so each unit entering play gets the next counter value.
                unitInPlayCounter++;
                unitsInPlay.Add(battleAction.actingCard);

                if (battleAction.actingCard.isPlayer && battleAction.actingCard.targeted)
                {
                    // Targeted minion played by player and we need to select a target
                    // Choose target
                    CustomDebug.Log("Played targeted unit " + battleAction.actingCard.cardName);
                    if (IsThereValidUnitTarget(battleAction.actingCard))
                    {
                        CustomDebug.Log("Start process to choose target for targeted unit " + battleAction.actingCard.cardName);
                        // ChooseUnitTarget leaves its result in targetedUnitTarget, which is read
                        // once the coroutine returns.
                        yield return StartCoroutine(ChooseUnitTarget(battleAction.actingCard));
                        if (this == null)
                        {
                            yield break;
                        }
                        // No target, or choosing the minion itself, counts as a cancel.
                        if (targetedUnitTarget == null || battleAction.actingCard == targetedUnitTarget)
                        {
                            // Didn't choose valid target
                            CustomDebug.Log("Didn't choose valid target for targeted unit " + battleAction.actingCard.cardName + ", returning it to hand");
                            // Undo steps: the minion leaves the manager and unitsInPlay, turns
                            // back into a card, and returns to its original hand slot. The board
                            // is then reordered. Only the player minion manager is reordered,
                            // because only player minions reach this branch.
                            minionMgr.RemoveMinion(battleAction.actingCard);
                            unitsInPlay.Remove(battleAction.actingCard);
                            yield return StartCoroutine(battleAction.actingCard.TransformUnitInPlayToCard());
                            if (this == null)
                            {
                                yield break;
                            }
                            yield return StartCoroutine(handMgr.AddCardNotDrawnToHandAtIndex(battleAction.actingCard, indexInHand));
                            if (this == null)
                            {
                                yield break;
                            }
                            playerMinionManager.ReassembleMinions(null);
                            RegisterPlayerActionCancelled(battleAction);
                            FinishResolvingAction(false);
                            yield break;
                        }
                        else
                        {
                            CustomDebug.Log("Chosen valid target " + targetedUnitTarget.cardName + " for targeted unit " + battleAction.actingCard.cardName);
                            // Set targetedUnit
                            battleAction.targetCard = targetedUnitTarget;
                        }
                    }
                    else
                    {
                        // A player's targeted minion with no valid target still enters play, with
                        // no target.
                        battleAction.targetCard = null;
                    }
                }
                // An enemy targeted minion also drops its target when none is valid at resolve
                // time.
                if (!battleAction.actingCard.isPlayer && battleAction.actingCard.targeted && !IsThereValidUnitTarget(battleAction.actingCard))
                {
                    battleAction.targetCard = null;
                }

                if (costUnpaid)
                {
                    PayCardCost(battleAction.actingCard);
                    CustomDebug.Log("Postponed PayCardCost");
                }

                // The played minion gets its own ResolveCardPlayed call here. BroadcastCardPlayed
                // later skips the acting card.
                battleAction.actingCard.ResolveCardPlayed(battleAction.actingCard, battleAction.targetCard);
                break;

            case CardTypeOptions.Whispers:
            case CardTypeOptions.Tactic:
                // Targeted Whispers and Tactic cards coming from the enemy hand first draw a
                // targeting line from the enemy hero to the target, then stop that animation.
                if (battleAction.actingCard.targeted)
                {
                    if (battleAction.fromEnemyHand)
                    {
                        yield return StartCoroutine(EnemyTargettingAnim(GetHeroPos(false), battleAction.targetCard.transform.position));
                        if (this == null)
                        {
                            yield break;
                        }
                        StopTargetedSpellAnim();
                    }
                    battleAction.actingCard.TargetedSpellPlayed(battleAction.actingCard, battleAction.targetCard);
                }
                else
                {
                    PlaySound(BattleSounds.PlaySpell);
                    if (this == null)
                    {
                        yield break;
                    }
                    yield return StartCoroutine(battleAction.actingCard.NonTargetSpellPlayed(globalVars.timeToDissolveSpellCard));
                }
                // tacticsPlayed counts both Whispers and Tactic cards, credited by the action's
                // side.
                if (battleAction.isPlayer)
                {
                    playerBattleStats.tacticsPlayed++;
                }
                else
                {
                    enemyBattleStats.tacticsPlayed++;
                }
                break;
        }
        CommunicateBattleAction(battleAction);
        // The card's effects are copied before its cost effects are removed, and the copy is what
        // the hand receives.
        List<CardEffect> cardEffects = battleAction.actingCard.GetCopyOfCardEffects();
        battleAction.actingCard.RemoveCostEffects();
        handMgr.CardPlayedWithEffects(cardEffects);

        BroadcastCardPlayed(battleAction.actingCard, battleAction.targetCard);
        // Only the local player's plays go into playerData, keyed by play mode.
        if (battleAction.actingCard.isPlayer)
        {
            playerData.PlayedCard(matchData.playMode, battleAction.actingCard.rawCardData);
        }

        CemeteryAction newCemeteryAction = new CemeteryAction();
        newCemeteryAction.actionType = CemeteryActionType.playCard;
        newCemeteryAction.actingCard = battleAction.actingCard.rawCardData;
        newCemeteryAction.actingCardIsPlayer = battleAction.actingCard.isPlayer;
        // The cemetery record includes a target only if one exists. Untargeted spells and minions
        // with no target leave those fields unset.
        if (battleAction.targetCard != null)
        {
            newCemeteryAction.targetCard = battleAction.targetCard.rawCardData;
            newCemeteryAction.targetCardIsPlayer = battleAction.targetCard.isPlayer;
        }
        cemeteryManager.AddActionToCemetery(newCemeteryAction);
        FinishResolvingAction(true);
    }

    /// <summary>
    /// Notifies all cards in play except the card being played, and then every card in hand.
    /// </summary>
    void BroadcastCardPlayed(CardScript actingCard, CardScript targetCard)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay(true);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (cardsInPlay[i] != actingCard)
            {
                cardsInPlay[i].ResolveCardPlayed(actingCard, targetCard);
            }
        }
        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].ResolveCardPlayed(actingCard, targetCard);
        }
    }

    /// <summary>
    /// Runs the death trigger of a unit waiting to die, then lets the other cards react to the
    /// death.
    /// </summary>
    IEnumerator ResolveBackLash(BattleAction battleAction)
    {
        // If something else already moved the unit out of waitingToDie, the backlash is dropped.
        if (battleAction.targetCard.cardState != CardStateOptions.waitingToDie)
        {
            // No longer needed, minion was destroyed by other card effect
            FinishResolvingAction(false);
            yield break;
        }
        AddReassembleMinionsOrder(battleAction.targetCard.isPlayer);

        // The dying card resolves its own death first, and its return value decides whether the
        // resolver waits two seconds. The broadcast that follows skips this card.
        bool waitForBacklash = battleAction.targetCard.ResolveDeadCard(battleAction.actingCard, battleAction.targetCard, battleAction.deathType);
        BroadcastDeadUnit(battleAction.actingCard, battleAction.targetCard, battleAction.deathType);
        if (waitForBacklash)
        {
            yield return twoSecDelay;
            if (this == null)
            {
                yield break;
            }
        }
        FinishResolvingAction(false);
    }

    /// <summary>
    /// Calls ResolveDeadCard on every other card in play and on every card in hand.
    /// </summary>
    void BroadcastDeadUnit(CardScript actingCard, CardScript unitDead, UnitDeathType deathType)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay(false);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            if (cardsInPlay[i] != unitDead)
            {
                cardsInPlay[i].ResolveDeadCard(actingCard, unitDead, deathType);
            }
        }
        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].ResolveDeadCard(actingCard, unitDead, deathType);
        }
        // A killer that has left play, and is not the dead unit itself, is notified separately
        // because it is missing from the in-play snapshot.
        if (actingCard != null && actingCard != unitDead && !actingCard.IsInPlay())
        {
            // Resolve dead cards
            actingCard.ResolveDeadCard(actingCard, unitDead, deathType);
        }
    }

    /// <summary>
    /// Board reordering is queued at instant priority rather than run inline, so it resolves as its
    /// own action after the current one.
    /// </summary>
    void AddReassembleMinionsOrder(bool isPlayer)
    {
        BattleAction battleAction = new BattleAction();
        battleAction.actionType = BattleActionType.reorderMinionsInPlay;
        battleAction.isPlayer = isPlayer;
        AddAutoActionToQueue(battleAction, globalVars.instantPriority);
    }

    /// <summary>
    /// Removes a unit that is waiting to die from its side's board, plays its death animation, and
    /// updates kill statistics.
    /// </summary>
    IEnumerator ResolveMinionDeath(BattleAction battleAction)
    {
        // As in backlash, a unit that is no longer waitingToDie is not killed again.
        if (battleAction.targetCard.cardState != CardStateOptions.waitingToDie)
        {
            // No longer needed, minion was destroyed by other card effect
            CustomDebug.LogWarning("actingMinion can't die because state is " + battleAction.targetCard.cardState);
            FinishResolvingAction(false);
            yield break;
        }
        MinionManager minionMgr = battleAction.targetCard.isPlayer ? playerMinionManager : enemyMinionManager;
        // The unit leaves the minion manager and unitsInPlay before its death animation, and the
        // reorder is queued at the same point.
        minionMgr.RemoveMinion(battleAction.targetCard);
        unitsInPlay.Remove(battleAction.targetCard);
        AddReassembleMinionsOrder(battleAction.targetCard.isPlayer);

        // The death animation runs only if the unit's GameObject is still active; otherwise it is
        // skipped and the stats are still updated.
        if (battleAction.targetCard.gameObject.activeSelf)
        {
            yield return StartCoroutine(battleAction.targetCard.MinionDeath());
            if (this == null)
            {
                yield break;
            }
        }

        // An enemy unit's death counts as a kill for the local player, both in playerData and in
        // the player's stats. A player unit's death increments enemyTroopsDied in the enemy's
        // stats, so each side counts the other side's losses.
        if (!battleAction.targetCard.isPlayer)
        {
            playerData.KilledUnit(matchData.playMode, battleAction.targetCard.rawCardData);
            playerBattleStats.enemyTroopsDied++;
        }
        else
        {
            enemyBattleStats.enemyTroopsDied++;
        }
        // Both hands refresh their card effects after the board has changed.
        playerHand.UpdateCardEffects(false);
        enemyHand.UpdateCardEffects(false);
        FinishResolvingAction(false);
    }

    /// <summary>
    /// Reorders one side's minions and waits exactly as long as the reorder reports before
    /// finishing.
    /// </summary>
    IEnumerator ResolveReassembleMinions(bool isPlayerY)
    {
        MinionManager minionMgr = isPlayerY ? playerMinionManager : enemyMinionManager;
        float waitTime = minionMgr.ReassembleMinions(null);
        yield return new WaitForSeconds(waitTime);
        if (this == null)
        {
            yield break;
        }
        FinishResolvingAction(false);
    }

    /// <summary>
    /// Applies the action's damageInfo to each unit in multiTargetCard. All hits except the last
    /// run in parallel, and the last one is awaited.
    /// </summary>
    IEnumerator ResolveMultiDamage(BattleAction battleAction)
    {
        if (battleAction.multiTargetCard.Count == 0)
        {
            FinishResolvingAction(false);
            yield break;
        }
        // The death type is worked out once and shared by every target.
        UnitDeathType deathType = GetDeathType(battleAction);
        for (int i = 0; i < battleAction.multiTargetCard.Count; i++)
        {
            // Targets that have left play are skipped with a warning; the rest still take damage.
            if (!battleAction.multiTargetCard[i].IsInPlay())
            {
                CustomDebug.LogWarning("Can't deal damage to card " + battleAction.multiTargetCard[i].cardName + " in state " + battleAction.multiTargetCard[i].cardState);
                continue;
            }
            // Each target adjusts the shared damageInfo itself, so the broadcast value can differ
            // per target.
            DamageInfo damage = battleAction.multiTargetCard[i].GetAdjustedDamage(battleAction.damageInfo);
            BroadcastUnitDamaged(battleAction.multiTargetCard[i], damage);
            // With 3 targets, indices 0 and 1 start their damage without waiting and index 2 is
            // awaited with a sound. If the last target is skipped as out of play, no hit is
            // awaited and no sound plays.
            if (i < battleAction.multiTargetCard.Count - 1)
            {
                StartCoroutine(battleAction.multiTargetCard[i].ReceiveDamage(deathType, damage));
            }
            else
            {
                // Last damage action
                // Damage
                PlaySound(damage.damageValue < 8 ? BattleSounds.ResolveSneakAttackSmall : BattleSounds.ResolveSneakAttackBig);
                yield return StartCoroutine(battleAction.multiTargetCard[i].ReceiveDamage(deathType, damage));
                if (this == null)
                {
                    yield break;
                }
            }
        }

        FinishResolvingAction(false);
    }

    /// <summary>
    /// Chooses the death type for indirect damage. Any spell-type acting or caster card makes it
    /// tactic. SentencedCombat damage is attacker or defender by turn. Anything else is ability.
    /// </summary>
    UnitDeathType GetDeathType(BattleAction battleAction)
    {
        UnitDeathType deathType = UnitDeathType.undefined;
        bool isTactic = (battleAction.actingCard != null && SupportMethods.IsSpellType(battleAction.actingCard.cardType)) || (battleAction.casterCard != null && SupportMethods.IsSpellType(battleAction.casterCard.cardType));
        if (isTactic)
        {
            deathType = UnitDeathType.tactic;
        }
        else if (battleAction.damageInfo.damageType == DamageType.SentencedCombat)
        {
            // The death is combatAttacker when the acting card's side matches whose turn it is.
            // For example, a player card on the player's turn gives combatAttacker. With a null
            // acting card, or off-turn, it is combatDefender.
            deathType = battleAction.actingCard != null && battleAction.actingCard.isPlayer == IsPlayerTurn() ? UnitDeathType.combatAttacker : UnitDeathType.combatDefender;
        }
        else
        {
            deathType = UnitDeathType.ability;
        }
        return deathType;
    }

    /// <summary>
    /// Notifies every card in play and in hand of the damage before it is applied, then credits the
    /// damage to the dealer's side.
    /// </summary>
    void BroadcastUnitDamaged(CardScript damagedUnit, DamageInfo damageInfo)
    {
        List<CardScript> cardsInPlay = GetAllCardsInPlay(false);
        for (int i = 0; i < cardsInPlay.Count; i++)
        {
            cardsInPlay[i].ResolveDamageDealt(damagedUnit, damageInfo);
        }
        List<CardScript> cardsInHand = GetAllCardsInHand();
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            cardsInHand[i].ResolveDamageDealt(damagedUnit, damageInfo);
        }
        // Damage with no acting card is broadcast but adds to neither side's damageDone. The
        // adjusted value is counted whether or not the unit survives.
        if (damageInfo.actingCard != null)
        {
            AddDamageStat(damageInfo.actingCard.isPlayer, damageInfo.damageValue);
        }
    }

    /// <summary>
    /// Adds the value to the damageDone total of the side given by isPlayer.
    /// </summary>
    void AddDamageStat(bool isPlayer, int damageValue)
    {
        if (isPlayer)
        {
            playerBattleStats.damageDone += damageValue;
        }
        else
        {
            enemyBattleStats.damageDone += damageValue;
        }
    }
}
