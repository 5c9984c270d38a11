/*
 * Turns battle requests into queued BattleAction records and answers read-only questions about the
 * board, hands, decks, cemetery and match type. Each Add…, Deal…, Destroy… and similar request
 * method fills in a BattleAction and hands it to AddAutoActionToQueue with a priority, so the
 * effect happens later, when the queue runs. A few methods also change state at once: they record
 * pending damage, mark units destroyed or create a hidden card object. The query methods filter
 * the shared unitsInPlay, hand, deck and cemetery lists through IsCardIncluded.
 * GetAvailableActions builds on those queries to list every legal move for one side. The targeting
 * helpers at the end set UIstate and the tracked card when the player starts a spell, an attack or
 * an active ability.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using I2.Loc;
using TMPro;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Records the damage an attack will deal before the attack action runs. The target takes the
    /// attacker's combat attack. The attacker takes the target's attack back unless it has sneak.
    /// With cleave, each unit next to the target on the target's own side takes the cleave value.
    /// Example: an attacker with 3 attack and cleave 2 hits a unit with two neighbours. The target
    /// records 3, each neighbour records 2, and the attacker records the target's attack.
    /// </summary>
    void RecordAttackPendingDamage(CardScript actingCard, CardScript targetCard)
    {
        targetCard.RecordPendingDamage(new DamageInfo(actingCard, actingCard.currentCombatAttack, DamageType.Attack, -1, false));

        if (!actingCard.currentSneak)
        {
            actingCard.RecordPendingDamage(new DamageInfo(targetCard, targetCard.currentCombatAttack, DamageType.Attack, -1, false));
        }

        if (actingCard.currentCleave > 0)
        {
            // Neighbours come from the target's side, so cleave spreads across the defender's row
            // and not the attacker's.
            List<CardScript> adjacentMinions = GetMinionManager(targetCard.isPlayer).GetAdjacentUnits(targetCard);

            for (int i = 0; i < adjacentMinions.Count; i++)
            {
                adjacentMinions[i].RecordPendingDamage(new DamageInfo(actingCard, actingCard.currentCleave, DamageType.Cleave, -1, false));
            }
        }
    }

    public void RemoveExtrinsicEffectsFrom(CardScript actingCard, int priority)
    {
        // The action clears effects that actingCard placed on other cards, once the queue reaches
        // it at the given priority.
        BattleAction removeEffect = new BattleAction(BattleActionType.removeEffectsFrom, false, actingCard, false);
        removeEffect.actingCard = actingCard;

        AddAutoActionToQueue(removeEffect, priority);
    }

    public void AddHandEffect(bool isPlayer, HandEffect newEffect, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction addhandEffect = new BattleAction(BattleActionType.addHandEffect, checkIfCasterInPlay, casterCard, blockPlayerActions);
        addhandEffect.handEffect = newEffect;
        addhandEffect.isPlayer = isPlayer;
        // The caster's raw card data is stored next to the caster itself, or null when no caster
        // is passed. Every request method that takes a caster repeats this pattern.
        addhandEffect.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;

        AddAutoActionToQueue(addhandEffect, priority);
    }

    /// <summary>
    /// Queues the card's return to hand. A minion is also marked destroyed at once, at queue time,
    /// so board checks made before the action runs already treat it as gone.
    /// </summary>
    public void AddRecallToHand(CardScript recalledCard, bool targetPlayer, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction recallToHand = new BattleAction(BattleActionType.recallToHand, checkIfCasterInPlay, casterCard, blockPlayerActions);
        recallToHand.targetCard = recalledCard;
        recallToHand.isPlayer = targetPlayer;
        recallToHand.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;

        AddAutoActionToQueue(recallToHand, priority);

        // Only minions are marked. Other card types are queued without any immediate change.
        if (recalledCard.cardType == CardTypeOptions.Minion)
        {
            recalledCard.SetAsUnitDestroyed();
        }
    }

    /// <summary>
    /// Built with an object initializer and no caster, so the caster-in-play check and caster
    /// fields keep whatever BattleAction sets by default. The same holds for every other
    /// initializer-built action below.
    /// </summary>
    public void AddDiscardFromHand(CardScript discardedCard, int priority, bool blockPlayerActions = false)
    {
        BattleAction discardFromHand = new BattleAction
        {
            actionType = BattleActionType.discardFromHand,
            targetCard = discardedCard,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(discardFromHand, priority);
    }

    public void AddStealFromHand(CardScript stolenCard, CardScript actingCard, int priority, bool blockPlayerActions = false)
    {
        BattleAction stealFromHand = new BattleAction
        {
            actionType = BattleActionType.stealFromHand,
            actingCard = actingCard,
            targetCard = stolenCard,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(stealFromHand, priority);
    }

    public void AddStealMinion(CardScript stolenCard, int priority, bool blockPlayerActions = false)
    {
        BattleAction stealMinion = new BattleAction
        {
            actionType = BattleActionType.stealMinion,
            targetCard = stolenCard,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(stealMinion, priority);
    }

    /// <summary>
    /// The two minions are stored in multiTargetCard in argument order, minion1 at index 0 and
    /// minion2 at index 1.
    /// </summary>
    public void AddExchangeMinions(CardScript actingCard, CardScript minion1, CardScript minion2, int priority, bool blockPlayerActions = false)
    {
        BattleAction exchangeMinion = new BattleAction
        {
            actionType = BattleActionType.exchangeMinion,
            actingCard = actingCard,
            multiTargetCard = new List<CardScript>(),
            blockPlayerActions = blockPlayerActions
        };

        exchangeMinion.multiTargetCard.Add(minion1);
        exchangeMinion.multiTargetCard.Add(minion2);

        AddAutoActionToQueue(exchangeMinion, priority);
    }

    /// <summary>
    /// summonPos travels in actionValue as the board slot for the new unit. cardEffect is optional
    /// and is passed along with the action.
    /// </summary>
    public void AddSummonUnit(RawCardScript summonedCard, int summonPos, bool isPlayer, int priority, bool checkIfCasterInPlay, CardScript casterCard, CardEffect cardEffect = null, bool blockPlayerActions = false)
    {
        BattleAction summonUnit = new BattleAction(BattleActionType.summonUnit, checkIfCasterInPlay, casterCard, blockPlayerActions);
        summonUnit.newCardData = summonedCard;
        summonUnit.actionValue = summonPos;
        summonUnit.isPlayer = isPlayer;
        summonUnit.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;
        summonUnit.cardEffect = cardEffect;

        AddAutoActionToQueue(summonUnit, priority);
    }

    public void AddAutoPlayFromHand(CardScript targetCard, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction playFromHand = new BattleAction(BattleActionType.autoPlayFromHand, checkIfCasterInPlay, casterCard, blockPlayerActions);

        playFromHand.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;
        playFromHand.targetCard = targetCard;

        AddAutoActionToQueue(playFromHand, priority);
    }

    /// <summary>
    /// Creates the card object right away and returns it, but the action that moves it into the
    /// hand runs later. The object starts inactive, at 0.01 scale, at createAtPos with z = -1.
    /// Callers get a reference to a card that is not yet visible. Army and faction are copied from
    /// that side's hero.
    /// </summary>
    public CardScript AddNewCardToHand(RawCardScript createdCard, CardScript actingCard, bool isPlayer, Vector2 createAtPos, Vector2 moveToPos, int priority, bool blockPlayerActions = false)
    {
        CardScript newCard = CreateCard(cardPrefab, createdCard, isPlayer, GetHero(isPlayer).rawCardData.cardArmy, GetHero(isPlayer).rawCardData.faction);
        newCard.transform.localScale = Vector3.one * 0.01f;
        newCard.transform.position = new Vector3(createAtPos.x, createAtPos.y, -1);
        newCard.gameObject.SetActive(false);

        // createdBy is only set when a creating card exists. Cards made with no source keep the
        // default.
        if (actingCard != null)
        {
            newCard.createdBy = actingCard;
            CustomDebug.LogWarning("new card created by " + actingCard.cardName);
        }

        BattleAction createCardInHand = new BattleAction
        {
            actionType = BattleActionType.createHandCard,
            newCardData = createdCard,
            targetCard = newCard,
            targetPosition = moveToPos,
            isPlayer = isPlayer,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(createCardInHand, priority);

        return newCard;
    }

    public void CopyUnitInCemetery(CardScript targetCard, int priority, bool blockPlayerActions = false)
    {
        BattleAction summonUnit = new BattleAction
        {
            actionType = BattleActionType.copyUnitInCemetery,
            targetCard = targetCard,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(summonUnit, priority);
    }

    /// <summary>
    /// keepEffects is passed to the transform action, which decides whether the target's current
    /// effects carry over to the new card data.
    /// </summary>
    public void AddTransformCard(CardScript targetCard, RawCardScript transformedIntoCard, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool keepEffects, bool blockPlayerActions = false)
    {
        BattleAction summonUnit = new BattleAction(BattleActionType.transformUnit, checkIfCasterInPlay, casterCard, blockPlayerActions);
        summonUnit.targetCard = targetCard;
        summonUnit.newCardData = transformedIntoCard;
        summonUnit.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;
        summonUnit.keepEffects = keepEffects;

        AddAutoActionToQueue(summonUnit, priority);
    }

    /// <summary>
    /// Swaps the hero power of one side. There is no caster check and no blockPlayerActions option,
    /// so both keep the BattleAction defaults.
    /// </summary>
    public void ReplaceHeroPower(RawCardScript newPower, bool isPlayer, int priority)
    {
        BattleAction replacePower = new BattleAction
        {
            actionType = BattleActionType.replaceHeroPower,
            newCardData = newPower,
            isPlayer = isPlayer
        };

        AddAutoActionToQueue(replacePower, priority);
    }

    public void JamUnit(CardScript jammedCard, int priority, bool blockPlayerActions = false)
    {
        BattleAction jamUnit = new BattleAction
        {
            actionType = BattleActionType.jamUnit,
            targetCard = jammedCard,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(jamUnit, priority);
    }

    public void AddManaBuff(bool isPlayer, ManaBuff manaBuff, int priority, bool blockPlayerActions = false)
    {
        BattleAction newManaBuff = new BattleAction
        {
            actionType = BattleActionType.manaBuff,
            isPlayer = isPlayer,
            manaBuff = manaBuff,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(newManaBuff, priority);
    }

    public void AddStun(CardScript targetCard, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction stun = new BattleAction(BattleActionType.stun, checkIfCasterInPlay, casterCard, blockPlayerActions);
        stun.targetCard = targetCard;

        AddAutoActionToQueue(stun, priority);
    }

    public void AddResetActions(CardScript targetCard, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction stun = new BattleAction(BattleActionType.resetActions, checkIfCasterInPlay, casterCard, blockPlayerActions);
        stun.targetCard = targetCard;

        AddAutoActionToQueue(stun, priority);
    }

    public void AddForceAttack(CardScript targetCard, int priority = 0, bool checkIfCasterInPlay = false, CardScript casterCard = null, bool blockPlayerActions = false)
    {
        BattleAction forceAttack = new BattleAction(BattleActionType.forceAttack, checkIfCasterInPlay, casterCard, blockPlayerActions);
        forceAttack.targetCard = targetCard;

        AddAutoActionToQueue(forceAttack, priority);
    }

    public void AddDisappearUnit(CardScript targetCard, int priority, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        BattleAction disappearUnit = new BattleAction(BattleActionType.disappearUnit, checkIfCasterInPlay, casterCard, blockPlayerActions);
        disappearUnit.targetCard = targetCard;

        CustomDebug.Log("AddDisappearUnit " + targetCard.cardName);

        AddAutoActionToQueue(disappearUnit, priority);
    }

    /// <summary>
    /// A plain draw leaves targetCard unset. AddDrawSpecificCard below uses the same drawCard
    /// action type with targetCard filled in.
    /// </summary>
    public void AddDrawCard(bool isPlayer, int priority, bool checkIfCasterInPlay = false, CardScript casterCard = null, bool blockPlayerActions = false)
    {
        var playerDraw = new BattleAction(BattleActionType.drawCard, checkIfCasterInPlay, casterCard, blockPlayerActions);
        playerDraw.isPlayer = isPlayer;

        AddAutoActionToQueue(playerDraw, priority);
    }

    public void AddDrawSpecificCard(bool isPlayer, int priority, CardScript targetCard, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
    {
        var playerDraw = new BattleAction(BattleActionType.drawCard, checkIfCasterInPlay, casterCard, blockPlayerActions);
        playerDraw.isPlayer = isPlayer;
        playerDraw.targetCard = targetCard;

        AddAutoActionToQueue(playerDraw, priority);
    }

    /// <summary>
    /// Both ends of the animation are given as Transforms, and rotateTowards orients it.
    /// waitForAnim controls whether the queue pauses for the animation. The caster is also stored
    /// as actingCard.
    /// </summary>
    public void AddCardAnim(AnimInfo animInfo, Transform startPos, Transform endPos, Transform rotateTowards, bool waitForAnim, int priority, bool checkIfCasterInPlay, CardScript casterCard, CardScript targetCard, bool skipSound, bool blockPlayerActions = false)
    {
        BattleAction animAction = new BattleAction(BattleActionType.playAnim, checkIfCasterInPlay, casterCard, blockPlayerActions);
        animAction.animInfo = animInfo;
        animAction.startParent = startPos;
        animAction.endParent = endPos;
        animAction.rotateTowards = rotateTowards;
        animAction.waitForAnim = waitForAnim;
        animAction.actingCard = casterCard;
        animAction.targetCard = targetCard;
        animAction.skipSound = skipSound;
        animAction.blockPlayerActions = blockPlayerActions;

        AddAutoActionToQueue(animAction, priority);
    }

    /// <summary>
    /// Queues the small ability icon animation tied to the given trigger on the card.
    /// </summary>
    public void PlayIconAnim(CardScript card, bool waitForAnim, AbilityTrigger trigger, int priority, bool blockPlayerActions = false)
    {
        BattleAction iconAction = new BattleAction
        {
            actionType = BattleActionType.abilityIconAnim,
            actingCard = card,
            waitForAnim = waitForAnim,
            trigger = trigger,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(iconAction, priority);
    }

    public void PlayActiveAbilityAnim(CardScript card, bool waitForAnim, int priority, bool blockPlayerActions = false)
    {
        BattleAction playActiveAnim = new BattleAction
        {
            actionType = BattleActionType.playActiveAbilityAnim,
            actingCard = card,
            waitForAnim = waitForAnim,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(playActiveAnim, priority);
    }

    /// <summary>
    /// Queues one action that hits every card in targetList with the same DamageInfo. It then
    /// records pending damage on each target at once, before the action runs. The action holds the
    /// caller's list object itself, so later changes to that list are also seen by the queued
    /// action.
    /// </summary>
    public void DealMultiDamage(DamageInfo damageInfo, List<CardScript> targetList, int priority, bool checkIfCasterInPlay = false, CardScript casterCard = null, bool blockPlayerActions = false)
    {
        BattleAction dealDamageAction = new BattleAction(BattleActionType.doMultiDamage, checkIfCasterInPlay, casterCard, false);
        dealDamageAction.multiTargetCard = targetList;
        dealDamageAction.damageInfo = damageInfo;
        dealDamageAction.blockPlayerActions = blockPlayerActions;

        AddAutoActionToQueue(dealDamageAction, priority);

        for (int i = 0; i < targetList.Count; i++)
        {
            targetList[i].RecordPendingDamage(damageInfo);
        }
    }

    /// <summary>
    /// Like AddRecallToHand, marks the target destroyed at queue time, after the action is added,
    /// so later queries see it as no longer alive.
    /// </summary>
    public void DestroyUnit(CardScript actingCard, CardScript targetCard, int priority, UnitDeathType deathType, bool blockPlayerActions = false)
    {
        BattleAction destroyUnit = new BattleAction
        {
            actionType = BattleActionType.destroyUnit,
            actingCard = actingCard,
            targetCard = targetCard,
            deathType = deathType,
            blockPlayerActions = blockPlayerActions
        };

        AddAutoActionToQueue(destroyUnit, priority);

        targetCard.SetAsUnitDestroyed();
    }

    /// <summary>
    /// Returns the first numCards entries of the side's shuffled deck list, from index 0, without
    /// checking card state. If the deck is shorter, fewer are returned. Example: a deck of 2 with
    /// numCards 3 gives 2 cards. A count of 0 or less gives an empty list.
    /// </summary>
    public List<CardScript> GetNextCardsInDeck(bool isPlayer, int numCards)
    {
        List<CardScript> deckToTake = GetDeck(isPlayer);
        List<CardScript> toRet = new List<CardScript>();

        for (int i = 0; i < numCards; i++)
        {
            if (i < deckToTake.Count)
            {
                toRet.Add(deckToTake[i]);
            }
        }

        return toRet;
    }

    /// <summary>
    /// The value comes from the AI manager's scoring of a card on the board.
    /// </summary>
    public float GetValueInPlay(CardScript card)
    {
        return aiManager.GetCardValueInPlay(this, card);
    }

    /// <summary>
    /// Does nothing when sound effects are off or no sound collection is loaded. Otherwise the
    /// asset is added to soundsToPlay to be played from that list. An unknown BattleSounds value is
    /// only logged.
    /// </summary>
    public void PlaySound(BattleSounds battleSound)
    {
        if (!GameStaticData.soundFxOn || soundCollection == null)
        {
            return;
        }

        SoundAsset soundAsset = SoundSupport.GetBattleSoundAsset(soundCollection, battleSound);
        if (soundAsset != null)
        {
            soundsToPlay.Add(soundAsset);
        }
        else
        {
            CustomDebug.Log("Can't find sound file for battleSound " + battleSound);
        }
    }

    /// <summary>
    /// Coroutine that waits, then plays the sound. The this == null check uses Unity's overloaded
    /// equality, which reports a destroyed component as null, so a manager destroyed during the
    /// wait plays nothing.
    /// </summary>
    public IEnumerator PlaySoundDelayed(BattleSounds battleSound, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (this == null)
        {
            yield break;
        }
        PlaySound(battleSound);
    }

    public void PlaySoundAsset(SoundAsset soundAsset)
    {
        if (soundAsset == null || soundAsset.clip == null)
        {
            return;
        }

        soundsToPlay.Add(soundAsset);
    }

    /// <summary>
    /// Returns how long to wait for the chat line: the clip length plus 0.3 seconds, or 0 when
    /// there is no clip. Example: a 1.2 second clip returns 1.5.
    /// </summary>
    public float PlayChatSound(bool isPlayer, ChatMessage chatMsgIndex)
    {
        var soundAsset = ChatManager.GetChatSoundAsset(this, chatMsgIndex, isPlayer);
        if (soundAsset == null || soundAsset.clip == null)
        {
            return 0;
        }

        PlaySoundAsset(soundAsset);

        return soundAsset.clip.length + 0.3f;
    }

    /// <summary>
    /// True for an empty list. False as soon as any card is not in play.
    /// </summary>
    bool AllUnitsInPlay(List<CardScript> cards)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (!cards[i].IsInPlay())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// heroes, minions and sides are chosen by the flags. Spells and whispers are always excluded
    /// here. A card normally counts only if IsInPlay is true. With includeDying, cards in
    /// waitingToDie are added too.
    /// </summary>
    public List<CardScript> GetUnitsInPlayList(bool inclHero, bool inclMinions, bool inclPlayer, bool inclEnemy, bool includeDying = false)
    {
        List<CardScript> result = new List<CardScript>();
        for (int i = 0; i < unitsInPlay.Count; i++)
        {
            if (IsCardIncluded(unitsInPlay[i], inclHero, inclMinions, false, false, inclPlayer, inclEnemy))
            {
                if (unitsInPlay[i].IsInPlay() || (includeDying && unitsInPlay[i].cardState == CardStateOptions.waitingToDie))
                {
                    result.Add(unitsInPlay[i]);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the live unitsInPlay list itself, not a filtered copy. Changing it changes the board
    /// state every other query reads.
    /// </summary>
    public List<CardScript> GetUnitsInPlayRef()
    {
        return unitsInPlay;
    }

    public List<CardScript> GetAllCardsInPlay(bool includeDying=false)
    {
        return GetUnitsInPlayList(true, true, true, true, includeDying);
    }

    /// <summary>
    /// Heroes are never included in hand queries, since inclHero is always passed as false.
    /// </summary>
    public List<CardScript> GetAllCardsInHand()
    {
        return GetCardsInHandList(true, true, true, true, true);
    }

    public List<CardScript> GetEnemyMinionsInPlay()
    {
        return GetUnitsInPlayList(false, true, false, true, false);
    }

    public List<CardScript> GetPlayerMinionsInPlay()
    {
        return GetUnitsInPlayList(false, true, true, false, false);
    }

    /// <summary>
    /// Enemy cards are added before player cards, so the result lists the enemy hand first, each in
    /// hand order.
    /// </summary>
    public List<CardScript> GetCardsInHandList(bool inclMinions, bool inclSpells, bool inclWhispers, bool inclPlayer, bool inclEnemy)
    {
        List<CardScript> result = new List<CardScript>();

        if (inclEnemy)
        {
            for (int i = 0; i < enemyHand.currentHand.Count; i++)
            {
                if (IsCardIncluded(enemyHand.currentHand[i], false, inclMinions, inclSpells, inclWhispers, inclPlayer, inclEnemy))
                {
                    result.Add(enemyHand.currentHand[i]);
                }
            }
        }

        if (inclPlayer)
        {
            for (int i = 0; i < playerHand.currentHand.Count; i++)
            {
                if (IsCardIncluded(playerHand.currentHand[i], false, inclMinions, inclSpells, inclWhispers, inclPlayer, inclEnemy))
                {
                    result.Add(playerHand.currentHand[i]);
                }
            }
        }

        return result;
    }

    public List<CardScript> GetCardsInCemetery(bool inclMinions, bool inclSpells, bool inclWhispers, bool inclPlayer, bool inclEnemy)
    {
        List<CardScript> result = new List<CardScript>();

        for (int i = 0; i < cemeteryManager.cemeteryCardList.Count; i++)
        {
            if (IsCardIncluded(cemeteryManager.cemeteryCardList[i], false, inclMinions, inclSpells, inclWhispers, inclPlayer, inclEnemy))
            {
                result.Add(cemeteryManager.cemeteryCardList[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Only cards still in the inDeck state count. Whispers are always excluded. Player deck
    /// entries come before enemy ones.
    /// </summary>
    public List<CardScript> GetCardsInDeck(bool inclMinions, bool inclSpells, bool inclPlayer, bool inclEnemy)
    {
        List<CardScript> result = new List<CardScript>();

        for (int i = 0; i < playerShuffledDeck.Count; i++)
        {
            if (playerShuffledDeck[i].cardState == CardStateOptions.inDeck && IsCardIncluded(playerShuffledDeck[i], false, inclMinions, inclSpells, false, inclPlayer, inclEnemy))
            {
                result.Add(playerShuffledDeck[i]);
            }
        }

        for (int i = 0; i < enemyShuffledDeck.Count; i++)
        {
            if (enemyShuffledDeck[i].cardState == CardStateOptions.inDeck && IsCardIncluded(enemyShuffledDeck[i], false, inclMinions, inclSpells, false, inclPlayer, inclEnemy))
            {
                result.Add(enemyShuffledDeck[i]);
            }
        }

        return result;
    }

    public List<CardScript> GetAdjacentUnits(CardScript referenceCard)
    {
        MinionManager minionManager = referenceCard.isPlayer ? playerMinionManager : enemyMinionManager;
        return minionManager.GetAdjacentUnits(referenceCard);
    }

    /// <summary>
    /// Side filters are checked first, then type filters. A card whose type is none of Hero,
    /// Minion, Tactic or Whispers passes every type check. With both side flags false, nothing
    /// passes.
    /// </summary>
    private bool IsCardIncluded(CardScript card, bool inclHero, bool inclMinions, bool inclSpells, bool inclWhispers, bool inclPlayer, bool inclEnemy)
    {
        if (!inclPlayer && card.isPlayer)
        {
            return false;
        }

        if (!inclEnemy && !card.isPlayer)
        {
            return false;
        }

        if (!inclHero && card.cardType == CardTypeOptions.Hero)
        {
            return false;
        }

        if (!inclMinions && card.cardType == CardTypeOptions.Minion)
        {
            return false;
        }

        if (!inclSpells && card.cardType == CardTypeOptions.Tactic)
        {
            return false;
        }

        if (!inclWhispers && card.cardType == CardTypeOptions.Whispers)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks uniformly from the valid targets, with an index from 0 up to but not including Count,
    /// using the match's random source. Returns null when no target is valid.
    /// </summary>
    public CardScript GetRandomAttackTarget(CardScript attacker)
    {
        List<CardScript> availableTargets = GetAvailableAttackTargets(attacker);

        if (availableTargets.Count > 0)
        {
            int index = matchData.GetRandomInt(0, availableTargets.Count);
            return availableTargets[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Starts from every card in play on both sides, dying ones excluded. It walks backwards so
    /// that removing an entry does not shift the ones still to be checked.
    /// </summary>
    public List<CardScript> GetAvailableAttackTargets(CardScript attacker)
    {
        List<CardScript> potentialAttackTargets = GetAllCardsInPlay(false);

        for (int i = potentialAttackTargets.Count - 1; i >= 0; i--)
        {
            if (!IsValidAttackTarget(attacker, potentialAttackTargets[i], false))
            {
                potentialAttackTargets.Remove(potentialAttackTargets[i]);
            }
        }

        return potentialAttackTargets;
    }

    public int GetSlotsLeftInBattlefield(bool isPlayer)
    {
        MinionManager minionManager = isPlayer ? playerMinionManager : enemyMinionManager;
        return minionManager.AvailableSlotsCount();
    }

    /// <summary>
    /// Returns the world position of the hero's card image. The implicit conversion to Vector2
    /// drops z.
    /// </summary>
    public Vector2 GetHeroPos(bool playerHeroY)
    {
        if (playerHeroY)
        {
            return playerManager.heroCard.cardImage.transform.position;
        }
        else
        {
            return enemyManager.heroCard.cardImage.transform.position;
        }
    }

    public CardScript GetHero(bool playerHeroY)
    {
        return playerHeroY ? playerManager.heroCard : enemyManager.heroCard;
    }

    public DeckManager GetDeckManager(bool playerHeroY)
    {
        return playerHeroY ? playerDeck : enemyDeck;
    }

    public List<CardScript> GetDeck(bool playerHeroY)
    {
        return playerHeroY ? playerShuffledDeck : enemyShuffledDeck;
    }

    public int GetRandomInt(int minValueIncl, int maxValueExcl)
    {
        return matchData.GetRandomInt(minValueIncl, maxValueExcl);
    }

    public bool IsNetworkedGame()
    {
        // These five match types count as networked. Their bot counterparts do not.
        return matchType == MatchType.Ranked || matchType == MatchType.Practice || matchType == MatchType.ClosedDeck || matchType == MatchType.Duel || matchType == MatchType.Unranked;
    }

    public static bool IsClosedDeckGame(MatchType chosenMatchType)
    {
        return chosenMatchType == MatchType.ClosedDeck || chosenMatchType == MatchType.ClosedDeckBot;
    }

    public static bool IsGameAlteringELO(MatchType matchType)
    {
        return matchType == MatchType.Ranked || matchType == MatchType.RankedBot || matchType == MatchType.Tutorial || matchType == MatchType.Campaign;
    }

    public bool IsTutorialMatch()
    {
        return matchType == MatchType.Tutorial || matchType == MatchType.TutorialReplay;
    }

    public bool IsTutorialOrCampaignMatch()
    {
        return matchType == MatchType.Tutorial || matchType == MatchType.Campaign || matchType == MatchType.TutorialReplay;
    }

    public bool IsDesiredHumanOpponent()
    {
        return matchType == MatchType.Ranked || matchType == MatchType.RankedBot || matchType == MatchType.Practice || matchType == MatchType.ClosedDeck || matchType == MatchType.ClosedDeckBot ||
            matchType == MatchType.Duel || matchType == MatchType.Unranked || matchType == MatchType.UnrankedBot;
    }

    /// <summary>
    /// Only offline practice skips result recording. Every other match type, including any added
    /// later, records results.
    /// </summary>
    public bool RequiresResultRecording()
    {
        switch (matchType)
        {
            case MatchType.PracticeOffline:
                return false;
            default:
                return true;
        }
    }

    public bool IsAgainstExpectedAI()
    {
        return matchType == MatchType.PracticeOffline || matchType == MatchType.EventAI || matchType == MatchType.Tutorial || matchType == MatchType.Campaign || matchType == MatchType.TutorialReplay;
    }

    /// <summary>
    /// Types in the human-opponent list that are not networked. With the lists above, that is
    /// RankedBot, ClosedDeckBot and UnrankedBot.
    /// </summary>
    public bool IsAgainstOnlineBot()
    {
        return IsDesiredHumanOpponent() && !IsNetworkedGame();
    }

    public bool IsAgainstAI()
    {
        switch (matchType)
        {
            case MatchType.RankedBot:
            case MatchType.PracticeOffline:
            case MatchType.EventAI:
            case MatchType.Tutorial:
            case MatchType.ClosedDeckBot:
            case MatchType.Campaign:
            case MatchType.TutorialReplay:
            case MatchType.UnrankedBot:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The exact complement of IsAgainstAI, so any match type missing from that switch counts as
    /// human.
    /// </summary>
    public bool IsAgainstHuman()
    {
        return !IsAgainstAI();
    }

    /// <summary>
    /// Unity calls this when the app is paused or resumed. The destroyed-object check and the
    /// playerData guard keep it from acting on a manager or player data that no longer exist.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (this == null)
        {
            return;
        }

        if (playerData == null)
        {
            CustomDebug.LogWarning("OnApplicationPause called with playerData == null");
            return;
        }

        if (pause)
        {
            // the app is being paused. Record the time.

            playerData.pauseTime = System.DateTime.Now;
        }
        else
        {
            // the app is being unpaused. Check if the app should log out.

            double interruptedTimeMins = (System.DateTime.Now - playerData.pauseTime).TotalMinutes;
            // On resume, the paused minutes are passed with the login time to the session check.
            // Example: 45 minutes away gives 45.0. If the session has expired, the player data
            // object is destroyed and the Intro scene is loaded.
            if (GameStaticData.IsSessionTimeExceeded(playerData.localLoginTime, interruptedTimeMins))
            {
                Destroy(playerData.gameObject);
                SceneManager.LoadScene("Intro");
            }
        }
    }

    /// <summary>
    /// On quit, a forfeit is sent only in networked games, and only when a comms manager exists.
    /// </summary>
    void OnApplicationQuit()
    {
        if (this == null)
        {
            return;
        }

        if (IsNetworkedGame() && commsManager != null)
        {
            commsManager.SendForfeit();
        }
    }

    /// <summary>
    /// Lists every move one side can make now. If auto actions are not allowed and that side's
    /// action flag is off, an empty list is returned, without even endTurn. Otherwise the list
    /// holds, in order: playable hand cards, attacks, then active abilities, with endTurn always
    /// last.
    /// </summary>
    public List<AvailableAction> GetAvailableActions(bool isPlayer, bool allowAutoActions = false)
    {
        if (!allowAutoActions)
        {
            // && binds tighter than ||, so this reads as (player and player actions blocked) or
            // (enemy and enemy actions blocked).
            if (isPlayer && !allowPlayerActionsFlag || !isPlayer && !allowEnemyActionsFlag)
            {
                return new List<AvailableAction>();
            }
        }

        List<AvailableAction> list = new List<AvailableAction>();

        PlayerHand playerHand = GetPlayerHand(isPlayer);

        List<CardScript> targets = new List<CardScript>();

        for (int i = 0; i < playerHand.NumCardsInHand(); i++)
        {
            CardScript card = playerHand.GetCardInPos(i);

            if (!CanPlayCard(card, false, false, false))
            {
                continue;
            }

            // A targeted card adds one entry per valid target at the card's current cost. Example:
            // three valid targets add three playCard entries. A targeted card with no valid target
            // adds none.
            if (card.rawCardData.IsTargetedCard())
            {
                targets = card.rawCardData.GetValidTargets(this, card);

                for (int j = 0; j < targets.Count; j++)
                {
                    list.Add(new AvailableAction(PlayerActions.playCard, card, targets[j], card.currentCost));
                }
            }
            else
            {
                list.Add(new AvailableAction(PlayerActions.playCard, card, null, card.currentCost));
            }
        }

        // The side's own units, hero included and dying units left out, supply both the attack and
        // the ability entries.
        List<CardScript> playerUnits = GetUnitsInPlayList(true, true, isPlayer, !isPlayer);

        for (int i = 0; i < playerUnits.Count; i++)
        {
            list.AddRange(GetAvailableAttackActions(playerUnits[i], allowAutoActions));
        }

        for (int i = 0; i < playerUnits.Count; i++)
        {
            if (playerUnits[i].hasActiveAbility && CanUseActiveAbility(playerUnits[i], false, false))
            {
                if (playerUnits[i].IsActiveAbilityTargeted())
                {
                    // then add each target separately
                    List<CardScript> potentialTargets = GetAllCardsInPlay();

                    // Candidates for a targeted ability are all cards in play on both sides. Each
                    // one that passes IsValidActiveAbilityTarget becomes its own entry at the
                    // unit's ability cost.
                    for (int k = 0; k < potentialTargets.Count; k++)
                    {
                        if (IsValidActiveAbilityTarget(playerUnits[i], potentialTargets[k]))
                        {
                            list.Add(new AvailableAction(PlayerActions.activeAbility, playerUnits[i], potentialTargets[k], playerUnits[i].currentAbilityCost));
                        }
                    }
                }
                else
                {
                    list.Add(new AvailableAction(PlayerActions.activeAbility, playerUnits[i], null, playerUnits[i].currentAbilityCost));
                }
            }
        }

        list.Add(new AvailableAction(PlayerActions.endTurn, null, null, 0));

        return list;
    }

    /// <summary>
    /// Attack targets are the opposing side's units in play, hero included. Each valid pair gives
    /// an attack entry with cost 0. CanAttackCard does not depend on the target, so if it is false
    /// the list is empty.
    /// </summary>
    public List<AvailableAction> GetAvailableAttackActions(CardScript actingCard, bool allowAutoActions = false)
    {
        List<AvailableAction> list = new List<AvailableAction>();

        List<CardScript> targets = GetUnitsInPlayList(true, true, !actingCard.isPlayer, actingCard.isPlayer);

        for (int i = 0; i < targets.Count; i++)
        {
            if (CanAttackCard(actingCard, allowAutoActions) && IsValidAttackTarget(actingCard, targets[i], false))
            {
                list.Add(new AvailableAction(PlayerActions.attack, actingCard, targets[i], 0));
            }
        }

        return list;
    }

    /// <summary>
    /// Stores the start point for the pointer trail and shows the red cross marker there.
    /// </summary>
    void StartTrackingFrom(Vector2 pos)
    {
        pointerCursorStart = pos;

        redCross.SetActive(true);
        redCross.transform.position = pointerCursorStart;
    }

    /// <summary>
    /// Only player cards can be tracked. When a different card replaces the tracked one and that
    /// one is still in the inHandShowing state, its hand preview is closed first. For an enemy
    /// card, an error is logged and cardTracked stays unchanged.
    /// </summary>
    public void SetCardTracked(CardScript card)
    {
        if (card.isPlayer)
        {
            if (cardTracked != null)
            {
                if (cardTracked != card)
                {
                    if (cardTracked.cardState == CardStateOptions.inHandShowing)
                    {
                        cardTracked.StopShowingCardInHand();
                    }
                }
            }
            cardTracked = card;
        }
        else
        {
            CustomDebug.LogError("Trying to Set opponent card tracked");
        }
    }

    public void StartSpellFrom(CardScript card, Vector2 pos)
    {
        SetCardTracked(card);

        StartTrackingFrom(pos);

        if (card.isPlayer)
        {
            ShowPotentialTargets(card, TargetingReason.CardFromHand);
        }
    }

    /// <summary>
    /// Tracking always starts. The minionAttacking UI state and target highlights only turn on when
    /// the player began the attack.
    /// </summary>
    public void StartAttackFrom(CardScript card, Vector2 pos, bool playerInitiated)
    {
        SetCardTracked(card);

        StartTrackingFrom(pos);

        if (playerInitiated)
        {
            UIstate = UIstateOptions.minionAttacking;

            ShowPotentialTargets(card, TargetingReason.Attack);
        }
    }

    /// <summary>
    /// Returns true only when an untargeted ability is queued at once. A targeted ability returns
    /// false even when target choosing starts, because it resolves later by click. It also returns
    /// false when no target exists, in which case a tip is shown. In both started cases
    /// waitingToResolveActiveAbilityFlag is set.
    /// </summary>
    public bool TryUsingActiveAbility()
    {
        if (!CanUseActiveAbility(cardSelected, true, true))
        {
            CustomDebug.Log("Can't UseActiveAbility");
            return false;
        }

        if (cardSelected.IsActiveAbilityTargeted())
        {
            if (IsThereValidAbilityTarget(cardSelected))
            {
                waitingToResolveActiveAbilityFlag = true;
                activeSkillDesc.ShowActingLight();
                StartChoosingAbilityTargetByClick(cardSelected);
            }
            else
            {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/NoTargetAvailable", true, 0, true, false, null, null));
            }
            return false;
        }
        else
        {
            waitingToResolveActiveAbilityFlag = true;
            ExecuteActiveAbility(cardSelected, null);
            return true;
        }
    }

    /// <summary>
    /// The ability is queued at the player-action priority and resolves when the queue reaches it.
    /// The usable light is turned off and the card's ability is set up right after queuing, before
    /// the action runs.
    /// </summary>
    void ExecuteActiveAbility(CardScript actingCard, CardScript targetCard)
    {
        BattleAction basicAttackAction = new BattleAction
        {
            actionType = BattleActionType.playActiveAbility,
            isPlayer = actingCard.isPlayer,
            actingCard = actingCard,
            targetCard = targetCard
        };

        AddAutoActionToQueue(basicAttackAction, globalVars.playerActionPriority);

        activeSkillDesc.DisableUsableLight();
        actingCard.SetupActiveAbility();
    }

    /// <summary>
    /// Switches the UI into ability-target choosing and highlights the targets this ability can
    /// reach.
    /// </summary>
    void StartChoosingAbilityTargetByClick(CardScript actingCard)
    {
        UIstate = UIstateOptions.choosingAbilityTarget;
        ShowPotentialTargets(actingCard, TargetingReason.ActiveAbility);
    }
}
