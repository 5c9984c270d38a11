/*
 * Carries out individual queued battle actions for the BattleManager. Each Resolve method takes a
 * BattleAction, or a card and a value, and applies its effect to cards, hands, minion managers or
 * the cemetery. It then hands control back to the action queue by calling FinishResolvingAction.
 * Coroutine resolvers yield on card and manager animations before finishing, and several re-check
 * `this == null` after a wait because the manager can be destroyed mid-animation. Some resolvers
 * only enqueue follow-up actions (attacks, backlash, minion death), and the Broadcast helpers let
 * every card in play and in hand react to summons, creations and jams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using I2.Loc;

public partial class BattleManager : MonoBehaviour {

    // --------------------------------------- RESOLVE ANIM STUFF

    private IEnumerator ResolveAnim(BattleAction battleAction) {

        // With particles disabled, the sound, shakes and moving object are all skipped and the
        // queue is released at once.
        if (GameStaticData.disableParticles) {
            FinishResolvingAction();
            yield break;
        }

        // When the action does not wait for its animation, the queue is released here and
        // everything below plays alongside later actions. Otherwise the release is deferred to one
        // of the two waitForAnim branches further down. Either way, exactly one finish call
        // happens on each path that runs to completion.
        if (!battleAction.waitForAnim) {
            FinishResolvingAction();
        }

        // startDelay offsets sound, shakes and the moving object from the moment resolution began.
        yield return new WaitForSeconds(battleAction.animInfo.startDelay);

        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // ends the coroutine if the BattleManager was destroyed during the wait; no finish call is
        // made in that case.
        if (this == null) {
            yield break;
        }

        if (!battleAction.skipSound) {
            SoundAsset soundAsset = new SoundAsset();
            // The clip is loaded on demand and cast with `as`, so an asset that is not an
            // AudioClip gives a null clip.
            soundAsset.clip   = battleAction.animInfo.clipDelayed.Load() as AudioClip;
            soundAsset.volume = battleAction.animInfo.volume;
            PlaySoundAsset(soundAsset);
        }

        // A shake entry with shakeSize of 0 or less counts as no screen shake.
        if (battleAction.animInfo.screenShake != null && battleAction.animInfo.screenShake.shakeSize > 0) {
            camShake.DoScreenShake(battleAction.animInfo.screenShake);
        }

        // Each unit shake runs as its own coroutine, started by name, so its delay elapses
        // independently of this animation and of the other shakes.
        if (battleAction.animInfo.unitsShake != null) {
            for (int s = 0; s < battleAction.animInfo.unitsShake.Count; s++) {
                StartCoroutine(nameof(ResolveUnitShake), new UnitShake(battleAction.animInfo.unitsShake[s], battleAction, this));
            }
        }

        // Without a prefab or either anchor transform there is nothing to move. Waiting actions
        // still sit through the full timeline before releasing the queue. For example,
        // timeAtStartPos 0.2, timeMoving 0.5 and timeAtEndPos 0.3 pause the queue for 1 second.
        GameObject animDelayed = battleAction.animInfo.animPrefabDelayed.Load() as GameObject;
        if ((animDelayed == null) || (battleAction.startParent == null) || (battleAction.endParent == null)) {
            if (battleAction.waitForAnim) {
                yield return new WaitForSeconds(battleAction.animInfo.timeAtStartPos + battleAction.animInfo.timeMoving + battleAction.animInfo.timeAtEndPos);
                if (this == null) {
                    yield break;
                }
                FinishResolvingAction();
            }
            yield break;
        }

        // The instance is spawned at the start anchor and parented to it, so it follows that
        // transform until a tween moves it.
        GameObject animObj = Instantiate(animDelayed, battleAction.startParent.position, animDelayed.transform.localRotation);
        animObj.transform.SetParent(battleAction.startParent);

        // Linear remains the ease for any move mode other than projectile and volley.
        Ease animEase = Ease.Linear;
        // By default the object's forward axis is aimed at rotateTowards. With boardCenter it
        // instead sweeps across the opposing side's minion row.
        if (battleAction.rotateTowards != null) {
            if (battleAction.animInfo.pointTowardsOption != PositionOption.boardCenter) {
                animObj.transform.forward = battleAction.rotateTowards.position - animObj.transform.position;
                CustomDebug.Log("start rotation " + animObj.transform.forward.x + " : " + animObj.transform.forward.y + " : " + animObj.transform.forward.z);
            } else {
                // The opposing row belongs to the side whose flag is the opposite of the acting
                // card's isPlayer. The up axis is first aimed at that row's leftmost position.
                Vector3 targetStart = GetMinionManager(!battleAction.actingCard.isPlayer).GetLeftMostPos();
                CustomDebug.Log("targetStart " + targetStart.x + " : " + targetStart.y + " : " + targetStart.z);
                Vector3 targetEnd = GetMinionManager(!battleAction.actingCard.isPlayer).GetRightMostPos();
                CustomDebug.Log("targetEnd " + targetEnd.x + " : " + targetEnd.y + " : " + targetEnd.z);
                CustomDebug.Log("anim pos " + animObj.transform.position.x + " : " + animObj.transform.position.y + " : " + animObj.transform.position.z);
                animObj.transform.up = targetStart - animObj.transform.position;
                Vector3 dir = targetEnd - animObj.transform.position;
                // Atan2 gives the angle of dir from the +X axis in the XY plane; subtracting 90
                // degrees turns it into a rotation of the up axis around Z. Example: dir = (1, 0)
                // gives 0 - 90 = -90 degrees, which points up along +X.
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
                CustomDebug.Log("dir2 " + dir.x + " : " + dir.y + " : " + dir.z + ", angle2 " + angle);
                Vector3 endRotation = Quaternion.AngleAxis(angle , Vector3.forward).eulerAngles;
                CustomDebug.Log("end rotation " + endRotation.x + " : " + endRotation.y + " : " + endRotation.z);
                // The sweep starts after timeAtStartPos and lasts timeMoving, the same delay and
                // duration the move tweens below use.
                animObj.transform.DORotate(endRotation, battleAction.animInfo.timeMoving).SetEase(Ease.Linear).SetDelay(battleAction.animInfo.timeAtStartPos);
            }
        }

        // Easing and path option
        switch (battleAction.animInfo.moveMode) {
        // Projectiles decelerate sharply near the end (OutQuint); volleys use OutCirc along their
        // arc.
        case MoveMode.projectile:
            animEase = Ease.OutQuint;
            break;
        case MoveMode.volley:
            animEase = Ease.OutCirc;
            break;
        }

        // If start and end anchors are the same transform, no move tween is created and the object
        // stays put for the timeline. Non-volley modes travel in a straight line; volleys take the
        // curved path below.
        if ((battleAction.endParent != battleAction.startParent) && battleAction.animInfo.moveMode != MoveMode.volley) {
            animObj.transform.DOMove(battleAction.endParent.position, battleAction.animInfo.timeMoving).SetDelay(battleAction.animInfo.timeAtStartPos).SetEase(animEase);
        } else if (battleAction.endParent != battleAction.startParent) {
            Vector3 start = battleAction.startParent.position;
            Vector3 end = battleAction.endParent.position;
            // The arc peaks 2.5 units above the average height of the two anchors. Example:
            // start.y = 0 and end.y = 1 give maxHeight 0.5 + 2.5 = 3.
            float heightOffset = 2.5f;
            float maxHeight = (start.y + end.y) / 2f + heightOffset;

            // Creating a path going from the start to the end and with a couple of additional points in between
            // Tweak the points to adjust the arc
            Vector3[] path = new Vector3[] {
                battleAction.startParent.position,
                new Vector3((start.x + 2f*end.x) / 3f, maxHeight, start.z),
                battleAction.endParent.position
            };

            // The middle point sits two thirds of the way toward the end in X and keeps the
            // start's Z. For example, start.x = 0 and end.x = 3 give a middle X of (0 + 6) / 3 =
            // 2. CatmullRom passes through all three points, PathMode.Ignore leaves rotation
            // alone, and 5 is DOTween's path resolution.
            animObj.transform.DOPath(path, battleAction.animInfo.timeMoving, PathType.CatmullRom, PathMode.Ignore, 5).SetDelay(battleAction.animInfo.timeAtStartPos).SetEase(animEase);
        }

        // The full timeline is waited out whether or not a tween was created; the tweens
        // themselves are never awaited.
        yield return new WaitForSeconds(battleAction.animInfo.timeAtStartPos + battleAction.animInfo.timeMoving + battleAction.animInfo.timeAtEndPos);

        if (this == null) {
            yield break;
        }

        // With dontKillAfterPause the object survives 5 more seconds; otherwise it is destroyed
        // immediately.
        if (battleAction.animInfo.dontKillAfterPause) {
            Destroy(animObj, 5f);
        } else {
            Destroy(animObj);
        }

        // Only waiting actions release the queue here, because non-waiting ones already did so at
        // the start.
        if (battleAction.waitForAnim) {
            FinishResolvingAction();
        }
    }


    private IEnumerator ResolveUnitShake(UnitShake unitShake) {

        // Applies one entry of animInfo.unitsShake. It never calls FinishResolvingAction, so it
        // does not hold up the queue. A delay of 0 or less shakes in the same frame.
        if (unitShake.shakeDelay > 0f) {
            yield return new WaitForSeconds(unitShake.shakeDelay);
        }

        if (this == null) {
            yield break;
        }

        // The unit may have left play during the delay, in which case the shake is dropped.
        if (unitShake.unitShaking == null || !unitShake.unitShaking.IsInPlay()) {
            yield break;
        }

        // With a source unit, the unit is pushed back away from that unit's card image, with
        // strength derived from the size. Otherwise it shakes in place.
        if (unitShake.awayFromUnit != null) {                
            unitShake.unitShaking.DoPushBack(SupportMethods.GetPushBackFactor(unitShake.shakeSize), unitShake.awayFromUnit.cardImage.transform.position, unitShake.shakeDuration, 0f);
        } else {
            int shakeAmount = 1;
            // The shake amount doubles per size step: small 2, medium 4, big 8. Any other value
            // falls back to 2, so the initial 1 is always overwritten.
            switch (unitShake.shakeSize) {
            case UnitSize.big:
                shakeAmount = 8;
                break;
            case UnitSize.medium:
                shakeAmount = 4;
                break;
            case UnitSize.small:
            default:
                shakeAmount = 2;
                break;
            }
            unitShake.unitShaking.DoUnitShake(shakeAmount, unitShake.shakeDuration);
        }
    }

    private IEnumerator ResolveAbilityIconAnim(BattleAction battleAction) {

        // The icon animation is started but not awaited; the queue is held for a fixed 0.2 seconds
        // instead.
        battleAction.actingCard.ActivateIconAnim(battleAction.trigger);

        yield return new WaitForSeconds(0.2f);

        FinishResolvingAction();
    }


    private void ResolveBloodThirstAnim(BattleAction battleAction) {
        // The highlight shows only when ActivateBloodThirst returns true. In either case the queue
        // is released immediately.
        if (battleAction.actingCard.ActivateBloodThirst()) {
            battleAction.actingCard.HighlightBloodThirst();
        }

        FinishResolvingAction();
    }


    private IEnumerator ResolveActiveAbilityAnim(BattleAction battleAction) {
        // Sound and highlight are started without waiting, followed by a fixed 0.2 second pause
        // before the queue is released.
        PlaySound(BattleSounds.ActiveAbility);
        battleAction.actingCard.HighlightAbility();

        yield return new WaitForSeconds(0.2f);

        FinishResolvingAction();            
    }


    private IEnumerator ResolvePlayActiveAbility(BattleAction battleAction) {

        // Readiness is checked again at resolve time. In a networked game, a failing action from
        // the non-player side ends the match through CancelMatchWithVictory. In every other case
        // the ability is cancelled, waitingToResolveActiveAbilityFlag is cleared and the
        // cancellation is registered.
        if (!ReadyToUseActiveAbility(battleAction.actingCard, battleAction.isPlayer, showTips: false)) {
            CustomDebug.Log("Trying to resolve active ability, but card no longer ready " + battleAction.actingCard.cardName + ", matchType " + matchType);
            if (IsNetworkedGame() && !battleAction.isPlayer) {
                CancelMatchWithVictory("Need to cancel active ability " + battleAction.actingCard.cardName);
            } else {
                battleAction.actingCard.CancelActiveAbility();
                waitingToResolveActiveAbilityFlag = false;
                RegisterPlayerActionCancelled(battleAction);
            }
            FinishResolvingAction();
            yield break;
        }

        // A targeted ability also needs its target to be valid according to the card data. The
        // failure handling splits the same way as above, with a localized tip added when the
        // acting card belongs to the player.
        if (battleAction.actingCard.IsActiveAbilityTargeted() && !battleAction.actingCard.rawCardData.IsValidActiveAbilityTarget(battleAction.actingCard, battleAction.targetCard)) {
            if (IsNetworkedGame() && !battleAction.isPlayer) {
                CancelMatchWithVictory("Need to cancel active ability " + battleAction.actingCard.cardName + " due to invalid target " + battleAction.targetCard.cardName + ", matchType " + matchType);
            } else {
                if (battleAction.actingCard.isPlayer) {
                    ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/InvalidTarget"));
                }
                battleAction.actingCard.CancelActiveAbility();
                waitingToResolveActiveAbilityFlag = false;
                RegisterPlayerActionCancelled(battleAction);
            }
            FinishResolvingAction();
            yield break;
        }

        // This line is reached only after both checks pass, so cancelled abilities are not
        // communicated.
        CommunicateBattleAction(battleAction);

        // For the non-player side's targeted abilities, the targeting animation from acting card
        // to target is fully awaited before anything is paid or applied.
        if (battleAction.actingCard.IsActiveAbilityTargeted() && !battleAction.actingCard.isPlayer) {
            yield return StartCoroutine(EnemyTargettingAnim(battleAction.actingCard.cardImage.transform.position, battleAction.targetCard.cardImage.transform.position));
            if (this == null) {
                yield break;
            }
        }


        // Cost is paid only after validation and the targeting animation, so every cancel path
        // above exits without paying.
        PayActiveAbilityCost(battleAction.actingCard);

        // Targeted abilities wait one attackStepTime before applying to their target. Untargeted
        // ones apply immediately, with the acting card passed as its own target.
        if (battleAction.actingCard.IsActiveAbilityTargeted()) {
            yield return new WaitForSeconds(globalVars.attackStepTime);
            if (this == null) {
                yield break;
            }
            battleAction.actingCard.ResolveActiveAbilityPlayed(battleAction.actingCard, battleAction.targetCard);
        } else {
            battleAction.actingCard.ResolveActiveAbilityPlayed(battleAction.actingCard, battleAction.actingCard);
        }

        // After applying, the ability is marked used and the player's ability display is hidden.
        // waitingToResolveActiveAbilityFlag is then cleared, the same flag the cancel paths reset.
        battleAction.actingCard.UsedActiveAbility();

        if (battleAction.actingCard.isPlayer) {
            StopDisplayingActiveAbility();
        }

        waitingToResolveActiveAbilityFlag            = false;

        // Records the ability in the cemetery history. The target fields are filled only when the
        // action carries a target card.
        CemeteryAction newCemeteryAction             = new CemeteryAction();
        newCemeteryAction.actionType                 = CemeteryActionType.cardAbility;
        newCemeteryAction.actingCard                 = battleAction.actingCard.rawCardData;
        newCemeteryAction.actingCardIsPlayer         = battleAction.actingCard.isPlayer;
        if (battleAction.targetCard != null) {
            newCemeteryAction.targetCard             = battleAction.targetCard.rawCardData;
            newCemeteryAction.targetCardIsPlayer     = battleAction.targetCard.isPlayer;
        }
        cemeteryManager.AddActionToCemetery(newCemeteryAction);

        // Finishes with true, as ResolveCardAutoSummoned does, while the other resolvers here call
        // it without an argument.
        FinishResolvingAction(true);
    }


    private IEnumerator ResolveHeal(BattleAction battleAction) {

        // A heal on a card no longer in play is skipped entirely, with no UnitHealed triggers.
        if (!battleAction.targetCard.IsInPlay()) {
            FinishResolvingAction();
            yield break;
        }

        yield return StartCoroutine(battleAction.targetCard.Heal(battleAction.actingCard, battleAction.healInfo));

        // After the heal coroutine completes, every card returned by GetAllCardsInPlay(false) gets
        // the UnitHealed trigger with acting and target cards; no card is excluded, healer and
        // healed included.
        List<CardScript> unitsInPlay = GetAllCardsInPlay(false);
        for (int m = 0; m < unitsInPlay.Count; m++) {
            unitsInPlay[m].rawCardData.OnTrigger(AbilityTrigger.UnitHealed, this, unitsInPlay[m], battleAction.actingCard, battleAction.targetCard);
        }

        FinishResolvingAction();
    }


    private void ResolveChangeBaseAttack(CardScript targetCard, int newAttack) {
        // Passes newAttack straight to the card and releases the queue without any animation wait.
        CustomDebug.Log("Changing baseAttack for " + targetCard.cardName + " to " + newAttack);
        targetCard.ChangeBaseAttack(newAttack);
        FinishResolvingAction();
    }


    private void ResolveChangeMaxHealth(CardScript targetCard, int newHealth) {
        CustomDebug.Log("Changing maxHealth for " + targetCard.cardName + " to " + newHealth);
        // Changes max health with healToMax turned off, then releases the queue immediately.
        targetCard.ChangeMaxHealth(newHealth, healToMax: false);
        FinishResolvingAction();
    }


    private IEnumerator ResolveAddEffect(BattleAction battleAction) {
        // The card's AddEffect coroutine is awaited before the queue is released.
        yield return StartCoroutine(battleAction.targetCard.AddEffect(battleAction.cardEffect));
        FinishResolvingAction();
    }


    private void ResolveAddHandEffect(BattleAction battleAction) {
        // The hand is chosen by battleAction.isPlayer, not by any card's owner.
        PlayerHand hand = battleAction.isPlayer ? playerHand : enemyHand;
        hand.AddHandEffect(battleAction.handEffect);
        FinishResolvingAction();
    }


    private void ResolveRemoveEffect(CardScript targetCard, CardEffect cardEffect) {
        targetCard.RemoveEffect(cardEffect);
        FinishResolvingAction();
    }


    private void ResolveRemoveEffectsFrom(CardScript actingCard) {

        // Strips extrinsic effects that actingCard applied, from every card in play and every card
        // in hand. Cards outside these two lists are not visited.
        List<CardScript> allUnits = GetAllCardsInPlay(false);
        for (int u = 0; u < allUnits.Count; u++) {
            allUnits[u].RemoveExtrinsicEffectsFrom(actingCard);
        }
        List<CardScript> allHand = GetAllCardsInHand();
        for (int h = 0; h < allHand.Count; h++) {
            allHand[h].RemoveExtrinsicEffectsFrom(actingCard);
        }
        FinishResolvingAction();
    }


    private IEnumerator ResolveStun(CardScript target) {
        // IsPlayerTurn() is read when the stun resolves, not when the action was queued.
        yield return StartCoroutine(target.Stun(IsPlayerTurn()));
        FinishResolvingAction();
    }


    private IEnumerator ResolveResetActions(CardScript target) {
        // The card's own reset coroutine is awaited before the queue is released.
        yield return StartCoroutine(target.ResetActions());
        FinishResolvingAction();
    }


    private IEnumerator ResolveForceAttack(BattleAction battleAction) {

        // This might have been received from network. Cancels
        if (!battleAction.targetCard.isPlayer && IsNetworkedGame()) {
            CustomDebug.Log("Ignore resolve force attack from opponent");
            FinishResolvingAction();
            yield break;
        }
        
        // The forced unit is targetCard, not actingCard. The AI attack selector picks its best
        // target, which must still pass IsValidAttackTarget before an attack is added.
        AvailableAction bestAttack = aiManager.SelectBestAttackAction(this, battleAction.targetCard);

        CustomDebug.Log("ResolveForceAttack by " + battleAction.targetCard.cardName);

        if (bestAttack != null && bestAttack.targetCard != null) {
            CustomDebug.Log("Suggested target by AI " + bestAttack.targetCard.cardName + " with scoring " + bestAttack.actionScore);
        }

        if (bestAttack != null && bestAttack.targetCard != null && IsValidAttackTarget(battleAction.targetCard, bestAttack.targetCard, false)) {
            CustomDebug.Log("Adding attack action by " + battleAction.targetCard.cardName + " to " + bestAttack.targetCard.cardName);
            // The attack is only queued, at instantPriority and without blocking player actions;
            // this resolver performs no damage itself.
            AddAttackAction(battleAction.targetCard, bestAttack.targetCard, priority: globalVars.instantPriority, blockPlayerActions: false);
            // Berzerk units additionally get the icon highlight, trigger animation and sound, plus
            // a short secFractionDelay pause before the queue is released.
            if (battleAction.targetCard.currentBerzerk) {
                battleAction.targetCard.HighlightIcon(DefinedTrait.berzerk);
                battleAction.targetCard.PlayTriggerAnim(battleAnims.berzerkAnim);
                PlaySound(BattleSounds.ActivateBerzerk);
                yield return secFractionDelay;
            }
        }

        // It can't be that delayed, the attack must be added to the actionqueue.
        FinishResolvingAction();
    }


    private void ResolveDestroyUnit(BattleAction battleAction) {

        // Only a target already in the waitingToDie state can be destroyed. Anything else logs a
        // warning and releases the queue.
        if (battleAction.targetCard == null || battleAction.targetCard.cardState != CardStateOptions.waitingToDie) {
            if (battleAction.targetCard == null) {
                CustomDebug.LogWarning("Can't DestroyUnit without target");
            } else {
                CustomDebug.LogWarning("Can't DestroyUnit " + battleAction.targetCard.cardName + " because state is " + battleAction.targetCard.cardState);
            }
            FinishResolvingAction();
            return;
        }

        // Create backlash action
        BattleAction backlashAction = new BattleAction();
        // Destruction is split into two queued actions at backLashPriority: the backlash, then
        // minionDeath. deathType is copied onto the backlash action only.
        backlashAction.actionType = BattleActionType.backLash;
        backlashAction.actingCard = battleAction.actingCard;
        backlashAction.targetCard = battleAction.targetCard;
        backlashAction.deathType  = battleAction.deathType;            
        AddAutoActionToQueue(backlashAction, globalVars.backLashPriority);

        // Action to send the defender to the cemetery after the backlash
        BattleAction auxDestroyUnitAction = new BattleAction();
        auxDestroyUnitAction.actionType = BattleActionType.minionDeath;
        auxDestroyUnitAction.actingCard = battleAction.actingCard;
        auxDestroyUnitAction.targetCard = battleAction.targetCard;
        AddAutoActionToQueue(auxDestroyUnitAction, globalVars.backLashPriority);

        FinishResolvingAction();
    }


    private void ResolveDisappearUnit(BattleAction battleAction) {
        if (battleAction.targetCard == null) {
            CustomDebug.LogWarning("Trying to resolve unit disappear without target");
            FinishResolvingAction();
            return;
        }

        // The disappear effect and sound play only if a prefab is assigned. The card is
        // deactivated either way, and nothing here removes it from unitsInPlay or its minion
        // manager.
        if (battleAnims.disappearUnitAnim != null) {
            Instantiate(battleAnims.disappearUnitAnim, battleAction.targetCard.transform.position, Quaternion.identity);
            PlaySound(BattleSounds.DisappearUnit);
        }

        battleAction.targetCard.gameObject.SetActive(false);

        FinishResolvingAction();
    }


    private IEnumerator ResolveSummonUnit(BattleAction battleAction) {

        // The side is taken from battleAction.isPlayer. A full board cancels the summon with just
        // a log entry.
        MinionManager minionMgr = battleAction.isPlayer ? playerMinionManager : enemyMinionManager;
        if (!minionMgr.IsAvailableSlot()) {
            CustomDebug.Log("No room available. Cancelling summon of " + battleAction.newCardData.cardName);
            FinishResolvingAction();
            yield break;
        }

        // The new card takes army and faction from the summoning side's hero.
        CardScript newCard = CreateCard(cardPrefab, battleAction.newCardData, battleAction.isPlayer, GetHero(battleAction.isPlayer).rawCardData.cardArmy, GetHero(battleAction.isPlayer).rawCardData.faction);
        newCard.gameObject.SetActive(true);
        newCard.SetAsUnitInPlay();

        // createdBy links the new unit to its caster; a missing caster is only logged.
        if (battleAction.casterCard != null) {
            newCard.createdBy = battleAction.casterCard;
        } else {
            CustomDebug.LogWarning("No created by defined");
        }

        // Placement and the played-into-field coroutine run one after the other. The latter
        // receives unitInPlayCounter before it is incremented below.
        yield return StartCoroutine(minionMgr.SummonMinion(newCard, battleAction.actionValue, globalVars.timeToScaleIntoMoving));
        yield return StartCoroutine(newCard.MinionPlayedIntoField(globalVars.timeToScaleIntoMoving, unitInPlayCounter, false, false));

        unitInPlayCounter++;
        unitsInPlay.Add(newCard);
        newCard.UpdateWhileInPlay();

        // Other cards are notified only after the unit is on the field and registered in
        // unitsInPlay.
        BroadcastUnitSummoned(newCard);

        // An effect carried by the action is attached to the new unit after the broadcast.
        if (battleAction.cardEffect != null) {
            CustomDebug.LogWarning("Adding effect to summoned card");
            AddEffect(newCard, battleAction.cardEffect, 2, false, battleAction.actingCard, false);
        }

        FinishResolvingAction();
    }


    private IEnumerator ResolveCardAutoSummoned(BattleAction battleAction) {

        if (battleAction.targetCard == null) {
            CustomDebug.LogError("No card defined to autosummon");
            FinishResolvingAction();
            yield break;
        }
        CardScript cardAutoPlayed = battleAction.targetCard;

        // The side here follows the card's own owner, not battleAction.isPlayer.
        MinionManager minionMgr = cardAutoPlayed.isPlayer ? playerMinionManager : enemyMinionManager;
        if (!minionMgr.IsAvailableSlot()) {
            CustomDebug.Log("No room available. Cancelling auto summon");
            FinishResolvingAction();
            yield break;
        }

        PlayerHand handMgr = cardAutoPlayed.isPlayer ? playerHand : enemyHand;

        // The non-player card's reveal coroutine is awaited. The player's card starts its move
        // from hand with a direct call that is not yielded on.
        if (!cardAutoPlayed.isPlayer) {
            PlaySound(BattleSounds.MoveCardIntoBattle);
            yield return StartCoroutine(cardAutoPlayed.PlayEnemyCard());
        } else {
            cardAutoPlayed.MoveIntoFieldFromHand();
        }

        CustomDebug.Log("Auto playing card " + cardAutoPlayed.cardName + "; from player " + cardAutoPlayed.isPlayer);
        PlaySound(BattleSounds.PlayMinionFromHand);

        // The slot is the next one that displaces no existing minion, and it is taken before the
        // card leaves the hand.
        int targetSlot    = minionMgr.GetNextSlotWithoutDisplacing();
        handMgr.RemoveCardFromHand(cardAutoPlayed);
        yield return StartCoroutine(minionMgr.PlayMinionFromHand(cardAutoPlayed, targetSlot, globalVars.timeToScaleIntoMoving));
        yield return StartCoroutine(cardAutoPlayed.MinionPlayedIntoField(globalVars.timeToScaleIntoMoving, unitInPlayCounter, true, false));

        unitInPlayCounter++;
        unitsInPlay.Add(cardAutoPlayed);
        // Hand cost effects are stripped once the card is registered in play.
        cardAutoPlayed.RemoveCostEffects();
        cardAutoPlayed.UpdateWhileInPlay();

        BroadcastUnitSummoned(cardAutoPlayed);

        CustomDebug.Log("Finished auto play from hand " + cardAutoPlayed.cardName + ", state " + cardAutoPlayed.cardState);

        FinishResolvingAction(true);
    }


    private void BroadcastUnitSummoned(CardScript actingCard, CardScript targetCard = null) {

        // Every unit in play except the summoned one is notified, and so is every card in hand.
        // Both callers here pass only the unit, so targetCard stays null.
        List<CardScript> allUnits = GetAllCardsInPlay(false);
        for (int m = 0; m < allUnits.Count; m++) {
            if (allUnits[m] != actingCard) {
                allUnits[m].ResolveUnitSummoned(actingCard, targetCard);
            }
        }

        List<CardScript> allInHand = GetAllCardsInHand();
        for (int m = 0; m < allInHand.Count; m++) {
            allInHand[m].ResolveUnitSummoned(actingCard, targetCard);
        }
    }
    
   

    private IEnumerator ResolveCreateHandCard(BattleAction battleAction) {
        PlayerHand hand = battleAction.isPlayer ? playerHand : enemyHand;

        // The card is activated and animated toward targetPosition with z set to -1. It is then
        // added to the hand as a card that was not drawn.
        battleAction.targetCard.gameObject.SetActive(true);
        yield return StartCoroutine(battleAction.targetCard.CreateCardInGame(Vector3.one * 1.1f, new Vector3(battleAction.targetPosition.x, battleAction.targetPosition.y, -1f), Vector3.one, globalVars.timeToDrawPlayerCard));
        yield return StartCoroutine(hand.AddCardNotDrawnToHand(battleAction.targetCard));

        BroadcastCardCreated(battleAction.targetCard);

        FinishResolvingAction();
    }


    private void BroadcastCardCreated(CardScript createdCard) {

        // Unlike the summon broadcast, no card is skipped, so the created card is notified about
        // itself if it appears in either list.
        List<CardScript> allUnits = GetAllCardsInPlay(false);
        for (int m = 0; m < allUnits.Count; m++) {
            allUnits[m].ReactToCardCreated(createdCard);
        }

        List<CardScript> allInHand = GetAllCardsInHand();
        for (int m = 0; m < allInHand.Count; m++) {
            allInHand[m].ReactToCardCreated(createdCard);
        }
    }


    private IEnumerator ResolveCopyUnitInCemetery(BattleAction battleAction) {

        // The copy uses the target's card data and owner but takes army and faction from the hero
        // of battleAction's side. It starts at near-zero scale at the target's position.
        CardScript newCard = CreateCard(cardPrefab, battleAction.targetCard.rawCardData, battleAction.targetCard.isPlayer, GetHero(battleAction.isPlayer).rawCardData.cardArmy, GetHero(battleAction.isPlayer).rawCardData.faction);
        newCard.gameObject.SetActive(true);
        newCard.transform.localScale = Vector3.one * 0.01f;
        newCard.transform.position = battleAction.targetCard.transform.position;

        // Looked up by name on every call, so the scene must contain an object named
        // NextToCemeteryMarker.
        Vector2 posNextToCemetery = GameObject.Find("NextToCemeteryMarker").transform.position;
        yield return StartCoroutine(newCard.CreateCardInGame(Vector3.one * 1.1f, posNextToCemetery, Vector3.zero, globalVars.timeToDrawPlayerCard));            
        yield return StartCoroutine(newCard.SendToCemetery());

        FinishResolvingAction();
    }


    private IEnumerator ResolveRecallToHand(BattleAction battleAction) {

        // backFromBattle is captured before the card is reset or moved, since those steps change
        // its state.
        bool backFromBattle = battleAction.targetCard.IsInPlayOrDying();
        CustomDebug.Log("ResolveRecallToHand: " + battleAction.targetCard.cardName + "; state = " + battleAction.targetCard.cardState + "; backFromBattle " + backFromBattle);
        // Heroes can never be recalled; the action is dropped with an error log.
        if (battleAction.targetCard.cardType == CardTypeOptions.Hero) {
            CustomDebug.LogError("Trying to recall warlord to hand!! " + battleAction.targetCard.cardName);
            FinishResolvingAction();
            yield break;            
        }
  
        // Recall from play
        if (backFromBattle) {
            // From play, the card's stats are reset, it is detached from its minion manager and
            // unitsInPlay, and the skill description fades before the unit turns back into a card.
            battleAction.targetCard.ResetToValuesInHand();

            MinionManager minionMgr = battleAction.targetCard.isPlayer ? playerMinionManager : enemyMinionManager;
            minionMgr.RemoveMinion(battleAction.targetCard);
            unitsInPlay.Remove(battleAction.targetCard);

            activeSkillDesc.FadeOut();

            yield return StartCoroutine(battleAction.targetCard.TransformUnitInPlayToCard());
            
        } else { // From cemetery
            CustomDebug.Log("Recalling from cemetery: " + battleAction.targetCard.cardName + " which was from player " + battleAction.targetCard.isPlayer + " and now becomes " + battleAction.isPlayer);

            // A card that is neither in play or dying nor in the cemetery is rejected here.
            if (battleAction.targetCard.cardState != CardStateOptions.inCemetery) {
                CustomDebug.LogError("Can't ResolveRecallToHand from Cemetery because card state is " + battleAction.targetCard.cardState + ". Cancelling action");
                FinishResolvingAction();
                yield break;
            }

            battleAction.targetCard.ResetToValuesInHand();            
            // Ownership switches to the side that cast the recall, so a card from either cemetery
            // joins the caster's hand.
            battleAction.targetCard.isPlayer = battleAction.isPlayer;
            object[] parms = new object[] {globalVars.timeToDrawPlayerCard, false};
            // The dissolve runs in parallel and is not awaited, while the card is animated toward
            // (-5, 0).
            StartCoroutine(battleAction.targetCard.DissolveWholeCard(parms));
            Vector2 moveToPos = new Vector2(-5f, 0f);
            cemeteryManager.RemoveFromCemeteryList(battleAction.targetCard);            
            yield return StartCoroutine(battleAction.targetCard.CreateCardInGame(Vector3.one * 1.1f, moveToPos, Vector3.zero, globalVars.timeToDrawPlayerCard));            
        }

        // The hand is chosen after the possible ownership change above.
        PlayerHand handMgr = battleAction.targetCard.isPlayer ? playerHand : enemyHand;
        yield return StartCoroutine(handMgr.AddCardNotDrawnToHand(battleAction.targetCard));

        // Only recalls from play reorder the remaining minions and tell other cards that the unit
        // was jammed.
        if (backFromBattle) {
            AddReassembleMinionsOrder(battleAction.targetCard.isPlayer);

            BroadcastUnitJammed(battleAction.targetCard);
        }

        // Both hands recompute their card effects, then the recalled card refreshes its shown
        // figures.
        playerHand.UpdateCardEffects();
        enemyHand.UpdateCardEffects();
        battleAction.targetCard.UpdateFigures();

        BroadcastCardCreated(battleAction.targetCard);

        FinishResolvingAction();
    }
    

    private void BroadcastUnitJammed(CardScript unitJammed) {
        
        // The jammed card itself is skipped in both the in-play and in-hand lists.
        List<CardScript> onField = GetAllCardsInPlay(false);
        for (int m = 0; m < onField.Count; m++) {
            if (onField[m] != unitJammed) {
                onField[m].ReactToUnitJammed(unitJammed);
            }
        }

        List<CardScript> allInHand = GetAllCardsInHand();
        for (int m = 0; m < allInHand.Count; m++) {
            if (allInHand[m] != unitJammed) {
                allInHand[m].ReactToUnitJammed(unitJammed);
            }
        }
    }


    private IEnumerator ResolveDiscardFromHand(BattleAction battleAction) {

        // Only a card still in hand can be discarded; otherwise the queue is released with a log
        // entry.
        if (!battleAction.targetCard.IsInHand()) {
            CustomDebug.Log("Failed to discard from hand " + battleAction.targetCard.cardName + " for player " + battleAction.targetCard.isPlayer + " because its state is " + battleAction.targetCard.cardState);
            FinishResolvingAction();
            yield break;
        }

        // The card is shown in the centre for 0.4 seconds and destroyed. Its cost effects and hand
        // entry are removed afterwards.
        yield return StartCoroutine(battleAction.targetCard.ShowCardInCenter(0.4f));
        yield return StartCoroutine(battleAction.targetCard.DestroyCard());
        battleAction.targetCard.RemoveCostEffects();
        GetPlayerHand(battleAction.targetCard.isPlayer).RemoveCardFromHand(battleAction.targetCard);
        FinishResolvingAction();
    }


    private IEnumerator ResolveStealFromHand(BattleAction battleAction) {

        if (!battleAction.targetCard.IsInHand()) {
            CustomDebug.LogWarning("Failed to steal from hand " + battleAction.targetCard.cardName + " for player " + battleAction.targetCard.isPlayer + " because its state is " + battleAction.targetCard.cardState);
            FinishResolvingAction();
            yield break;
        }

        CustomDebug.Log("ResolveStealFromHand " + battleAction.targetCard.cardName + " for player " + battleAction.targetCard.isPlayer + "; state is " + battleAction.targetCard.cardState);

        // The hero check comes after the in-hand check, so a hero not in hand fails on the first
        // check.
        if (battleAction.targetCard.cardType == CardTypeOptions.Hero) {
            CustomDebug.LogWarning("Can't steal a warlord!");
            FinishResolvingAction();
            yield break;            
        }

        // Cost effects are stripped while the card is still in its original owner's hand.
        battleAction.targetCard.RemoveCostEffects();

        yield return StartCoroutine(battleAction.targetCard.ShowCardInCenter(0.6f));

        // originalOwner is kept because SetAsPlayer flips isPlayer. The arguments on the
        // SetAsPlayer line are evaluated before the flip, so they already name the new owner's
        // hero for army and faction.
        bool originalOwner = battleAction.targetCard.isPlayer;
        GetPlayerHand(originalOwner).RemoveCardFromHand(battleAction.targetCard);

        battleAction.targetCard.SetAsPlayer(!battleAction.targetCard.isPlayer, cardSprites, GetHero(!battleAction.targetCard.isPlayer).rawCardData.cardArmy, GetHero(!battleAction.targetCard.isPlayer).rawCardData.faction);
        yield return StartCoroutine(GetPlayerHand(!originalOwner).AddCardNotDrawnToHand(battleAction.targetCard));
        // The in-hand state is set only after the new hand's add coroutine completes.
        battleAction.targetCard.SetStateInHand();

        FinishResolvingAction();
    }



}
