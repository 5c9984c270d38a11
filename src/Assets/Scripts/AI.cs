/*
 * Picks and queues one move per call for a computer-controlled side in a card battle, and scores
 * cards for mulligans and effects. PlayTurn and SelectBestAttackAction ask BattleManager for
 * candidate actions, score each through GetActionScore, and choose one with SelectBestAction and
 * IsBetterAction. Scoring fans out into per-effect helpers (damage, healing, jam, stun, poison,
 * return to hand, hand cost buffs) that ScoreFromCriteria combines according to each card's
 * ScoringCriteria data. Only ExecuteAction changes game state, by queuing BattleActions on the
 * manager; the scoring methods read card and board state without changing it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class AI {

    // ---------- Actions -------- //
    public bool PlayTurn(BattleManager manager, bool isPlayer = false)
    {
        // The second argument is false here but true in SelectBestAttackAction; the scores written
        // below are stored on the returned AvailableAction objects.
        List<AvailableAction> actions = manager.GetAvailableActions(isPlayer, false);

        for (int i = 0; i < actions.Count; i++)
            actions[i].actionScore = GetActionScore(manager, actions[i]);

        // An empty list gives null, which makes the method return false without executing
        // anything.
        AvailableAction selectedAction = SelectBestAction(actions);

        if (selectedAction != null && selectedAction.actionType != PlayerActions.endTurn)
            ExecuteAction(manager, selectedAction);

        // True means a real action was queued; false means the side chose to end its turn or had
        // no action at all.
        return selectedAction != null ? selectedAction.actionType != PlayerActions.endTurn : false;
    }

    private void ExecuteAction(BattleManager manager, AvailableAction action)
    {
        // One BattleAction object is reused for both the card-play and the active-ability
        // branches; each branch fills in only the fields it needs.
        BattleAction playCardFromHand = new BattleAction();

        switch (action.actionType)
        {
            case PlayerActions.playCard:
                playCardFromHand.actionType = BattleActionType.playCardFromHand;
                playCardFromHand.actingCard = action.actingCard;
                playCardFromHand.targetCard = action.targetCard;
                // The side is taken from the acting card, so the same path serves cards played
                // from either hand.
                playCardFromHand.fromEnemyHand = !action.actingCard.isPlayer;
                // The action starts from wherever the card currently sits, for example its place
                // in the hand.
                playCardFromHand.targetPosition = action.actingCard.transform.position;
                if (action.actingCard.cardType == CardTypeOptions.Minion)
                    playCardFromHand.actionValue = manager.GetMinionManager(action.actingCard.isPlayer).GetNextSlotWithoutDisplacing();
                playCardFromHand.displayInCemeteryFlag = true;

                manager.AddAutoActionToQueue(playCardFromHand, manager.globalVars.playerActionPriority);
                break;
            case PlayerActions.attack:
                // Attacks bypass the BattleAction built above and go through the manager's own
                // attack helper at the same priority.
                manager.AddAttackAction(action.actingCard, action.targetCard, manager.globalVars.playerActionPriority);
                break;
            case PlayerActions.activeAbility:
                // SetupActiveAbility is called before the action is queued, so the card is
                // prepared when the queued ability resolves.
                action.actingCard.SetupActiveAbility();
                playCardFromHand.actionType = BattleActionType.playActiveAbility;
                playCardFromHand.isPlayer = action.actingCard.isPlayer;
                playCardFromHand.displayInCemeteryFlag = true;
                playCardFromHand.actingCard = action.actingCard;
                playCardFromHand.targetCard = action.targetCard;

                manager.AddAutoActionToQueue(playCardFromHand, manager.globalVars.playerActionPriority);
                break;
            default:
                // Any other action type, including endTurn, lands here; PlayTurn already filters
                // endTurn out before calling.
                CustomDebug.LogError("Can't ExecuteAction for type " + action.actionType);
                break;
        }
    }

    /// <summary>
    /// Returns the highest-scoring attack for one specific attacker, or null when that card has no
    /// attack available.
    /// </summary>
    public AvailableAction SelectBestAttackAction(BattleManager manager, CardScript attacker)
    {
        List<AvailableAction> actions = manager.GetAvailableActions(attacker.isPlayer, true);
        List<AvailableAction> attackActions = new List<AvailableAction>();

        for (int i = 0; i < actions.Count; i++)
        {
            // Only this attacker's attack actions are scored; all other actions returned by the
            // manager are ignored and left unscored.
            if (actions[i].actingCard == attacker && actions[i].actionType == PlayerActions.attack)
            {
                actions[i].actionScore = GetActionScore(manager, actions[i]);
                attackActions.Add(actions[i]);
            }
        }

        if (attackActions.Count > 0)
            return SelectBestAction(attackActions);

        return null;
    }

    // ---------- PreCombat ---------- //
    public int[] GetAiMulliganCards(PlayerHand hand)
    {
        List<int> cardsToDiscard = new List<int>();
        for (int i = 0; i < hand.currentMulligan.Count; i++)
        {
            // A card is discarded when it costs more than 4 mana, unless its mulligan option is
            // whispersOfChaos; a 5-cost card goes back, a 4-cost card stays.
            bool discard = hand.currentMulligan[i].mulliganOption != MulliganOptions.whispersOfChaos && hand.currentMulligan[i].rawCardData.manaCost > 4;
            if (discard)
                cardsToDiscard.Add(hand.currentMulligan[i].uniqueInGameID);

            CustomDebug.Log("%%%% Analyzing card " + hand.currentMulligan[i].cardName + " for mulligan, discard: " + discard);
        }

        // The result holds uniqueInGameID values, not indices into currentMulligan; an empty array
        // keeps the whole hand.
        return cardsToDiscard.ToArray();
    }

    // ---------- SCORING ---------- //

    public float GetCardValueInPlay(BattleManager manager, CardScript card)
    {
        // Base value plus half the stat changes of non-extrinsic buffs, scaled down below for
        // damage and stun.
        float value = GetCardReferenceValueInPlay(card);
        value += ValueOfEnchantments(card);

        if (card.currentHealth < card.currentMaxHealth)
            value *= (0.5f + 0.5f * (float)card.currentHealth / (float)card.currentMaxHealth);

        if (card.stunned)
            value *= 0.8f;

        return value;
    }

    public float GetCardReferenceValueInPlay(CardScript card)
    {
        // A manual value from the card data replaces mana cost when overrideDefaultValueInPlay is
        // set.
        float refValue = card.rawCardData.overrideDefaultValueInPlay ? card.rawCardData.manualValueInPlay : card.rawCardData.manaCost;
        // For example, a 3-mana card gives 1 + 3 × 2 = 7.
        return 1 + (refValue * 2);
    }
    
    public AvailableAction SelectBestAction(List<AvailableAction> availableActions)
    {
        // endTurn is preferred as the starting choice, and GetActionScore scores it 0, so any
        // other action must beat that to be picked.
        AvailableAction defaultAction = availableActions.Where((action) => action.actionType == PlayerActions.endTurn).FirstOrDefault();

        // If endTurn is not available, just take the first possible action
        if (defaultAction == null && availableActions.Count > 0)
            defaultAction = availableActions[0];

        for (int i = 0; i < availableActions.Count; i++)
        {
            // Comparison is strict, so on equal scores the earlier action in the list is kept.
            if (IsBetterAction(availableActions[i], defaultAction))
                defaultAction = availableActions[i];
        }

        return defaultAction;
    }

    private void DebugActions(List<AvailableAction> availableActions, AvailableAction bestAction)
    {
        // Builds one log line listing every action with its acting card, target and score.
        string msg = string.Empty;
        for (int i = 0; i < availableActions.Count; i++)
        {
            msg += availableActions[i].actionType;
            // These checks use Unity's object truthiness, which is false for null or destroyed
            // cards.
            if (availableActions[i].actingCard)
                msg += ": " + availableActions[i].actingCard.cardName;
            if (availableActions[i].targetCard)
                msg += " to " + availableActions[i].targetCard.cardName;
            msg += "value=" + availableActions[i].actionScore + " // ";
        }
        CustomDebug.Log(msg);
    }
    
    /// <summary>
    /// Returns true when the candidate should replace the current best. A non-endTurn action wins
    /// on a strictly higher score; endTurn itself can never win this way.
    /// </summary>
    private bool IsBetterAction(AvailableAction action, AvailableAction currentBestAction)
    {
        if (action.actionType != PlayerActions.endTurn && action.actionScore > currentBestAction.actionScore)
            return true;

        // Even with a score that isn't higher, an attack can still replace ending the turn. This
        // makes ordinary units attack rather than pass, while cards with reasons to hold back are
        // left idle.
        if (currentBestAction.actionType == PlayerActions.endTurn && action.actionType == PlayerActions.attack)
        {
            // Berzerk units always attack instead of ending the turn.
            if (action.actingCard.currentBerzerk)
                return true;

            // Stealth, front-line, special-scoring and hero cards don't attack by default; they
            // need a strictly better score to be chosen.
            if (action.actingCard.stealth ||
                action.actingCard.currentFrontLine ||
                action.actingCard.HasSpecialAttackScoring() ||
                action.actingCard.cardType == CardTypeOptions.Hero)
                return false;

            return true;
        }
        return false;
    }

    public List<AvailableAction> GetPotentialBuffedAttackActions(BattleManager manager, CardScript actingCard, CardEffect buff)
    {
        List<AvailableAction> attackActions = new List<AvailableAction>();

        // Defending targets
        List<CardScript> defendingUnits = manager.GetUnitsInPlayList(true, true, !actingCard.isPlayer, actingCard.isPlayer, false);
        for (int i = 0; i < defendingUnits.Count; i++)
        {
            // MightAttackBuffedCard does not depend on the defender, so it gives the same answer
            // for every unit; IsValidAttackTarget is checked per defender.
            if (manager.MightAttackBuffedCard(actingCard, buff) && manager.IsValidAttackTarget(actingCard, defendingUnits[i], false))
            {
                attackActions.Add(new AvailableAction(PlayerActions.attack, actingCard, defendingUnits[i]));

                // Every entry is an attack, so the count is 1 only on the iteration that adds the
                // first action, and only that first action gets the +10 bonus.
                var attackActionsSoFar = attackActions.Where((action) => action.actionType == PlayerActions.attack).ToList();
                if (attackActionsSoFar.Count == 1)
                    attackActionsSoFar[0].actionScore += 10;
            }
        }

        // The scores stored here are not read by ScoreFromBestAttack, which recomputes each
        // target's value with ScoreFromBuffedAttack.
        return attackActions;
    }

    private float GetActionScore(BattleManager manager, AvailableAction action)
    {
        float score = 0;

        switch (action.actionType)
        {
            case PlayerActions.attack:
                score += ScoreFromAttack(manager, action.actingCard, action.targetCard);
                break;

            case PlayerActions.playCard:
                score += ScoreFromPlayingCard(manager, action.actingCard, action.targetCard);
                break;

            case PlayerActions.activeAbility:
                // For abilities, the non-target criteria are always summed; the target criteria
                // are added only when the action has a target card.
                for (int i = 0; i < action.actingCard.GetActiveAbility().nonTargetScoringCriteria.Count; i++)
                    score += ScoreFromCriteria(manager, action.actingCard, action.targetCard, action.actingCard.GetActiveAbility().nonTargetScoringCriteria[i]);

                if (action.targetCard != null)
                    for (int i = 0; i < action.actingCard.GetActiveAbility().cardTargetScoringCriteria.Count; i++)
                        score += ScoreFromCriteria(manager, action.actingCard, action.targetCard, action.actingCard.GetActiveAbility().cardTargetScoringCriteria[i]);

                break;

            default:
                // endTurn and any other types score 0, which is the baseline that SelectBestAction
                // compares against.
                score = 0;
                break;
        }

        return score;
    }

    /// <summary>
    /// Spells are valued only by their immediate effects; other cards add their lasting value in
    /// play as well. targetCard may be null, as when ScoreFromHandBuff scores a card it might play.
    /// </summary>
    private float ScoreFromPlayingCard(BattleManager manager, CardScript actingCard, CardScript targetCard)
    {
        float value = 0;

        if (SupportMethods.IsSpellType(actingCard.cardType))
            value += ScoreFromPlayingNow(manager, actingCard, targetCard);

        else
        {
            value += actingCard.GetValueInPlay();
            value += ScoreFromPlayingNow(manager, actingCard, targetCard);
        }
        return value;
    }

    public float ScoreFromAttack(BattleManager manager, CardScript actingCard, CardScript targetCard)
    {
        // Empty CardEffect objects mean no stat changes on either side, so this is the plain
        // attack trade.
        float value = ScoreFromBuffedAttack(actingCard, targetCard, new CardEffect(), new CardEffect());
        // Special attack criteria normally add to the trade value; for sacrifice units they are
        // used only in the branch below.
        if (actingCard.HasSpecialAttackScoring() && !actingCard.currentSacrifice)
            value += ScoreFromCriteria(manager, actingCard, targetCard, actingCard.rawCardData.attackScoringCriteria);

        // A sacrifice unit scores its criteria, or a flat 2, only when the defender's
        // counterattack is enough to kill it and no shield absorbs the hit. For example, 4
        // counterattack against 3 health qualifies.
        if (actingCard.currentSacrifice && targetCard.currentCombatAttack >= actingCard.currentHealth && !actingCard.currentShield)
        {
            if (actingCard.HasSpecialAttackScoring())
                value += ScoreFromCriteria(manager, actingCard, targetCard, actingCard.rawCardData.attackScoringCriteria);
            else
                value += 2; // value getting the droppod
        }

        return value;
    }

    public float ScoreFromBuffedAttack(CardScript actingCard, CardScript targetCard, CardEffect actingCardBuff, CardEffect targetCardBuff)
    {
        float value = 0;
        // Buff attack changes are added to the base attack values; a buff with no stat changes
        // leaves them as they are.
        DamageInfo damageToTarget = new DamageInfo(actingCard, actingCard.currentAttack + actingCardBuff.attackChange, actingCard.attackDamageType);
        DamageInfo damagetoBack = new DamageInfo(targetCard, targetCard.currentCombatAttack + targetCardBuff.attackChange, targetCard.attackDamageType);

        // The gain from hitting the target is counted first; the attacker's own loss from the
        // counterattack is then subtracted.
        value += ScoreFromDamagingBuffedUnit(targetCard, damageToTarget, targetCardBuff);

        // If the attacker does not have sneak, then we need to include the damage taken
        if (!actingCard.currentSneak)
            value -= ScoreFromDamagingBuffedUnit(actingCard, damagetoBack, actingCardBuff, true);

        value += actingCard.rawCardData.extraScoreFromAttacking;
        value += targetCard.rawCardData.extraScoreFromTargetingOnAttack;

        // Add value based on the poisonous trait
        if (actingCard.currentPoisonous &&
            !targetCard.currentShield &&
            !targetCard.currentDropPod &&
            targetCard.currentHealth > damageToTarget.damageValue) // This last condition is a workaround until I find a better way to check
            value += 0.7f * ScoreFromPoisoning(targetCard);

        return value;
    }

    public float ScoreFromDamagingUnit(CardScript unitDamaged, DamageInfo damageInfo)
    {
        // Convenience form with no buff and droppods counted.
        return ScoreFromDamagingBuffedUnit(unitDamaged, damageInfo, new CardEffect(), false);
    }

    public float ScoreFromDamagingBuffedUnit(CardScript unitDamaged, DamageInfo damageInfo, CardEffect buff, bool ignoreDroppod = false)
    {
        float value = 0;
        int damageValue = damageInfo.damageValue;
        int buffedMaxHealth = unitDamaged.currentMaxHealth + buff.healthChange;

        // Both the base and the buffed max health must be positive, since the minion branch
        // divides by buffedMaxHealth; otherwise the method logs an error and returns 0.
        if (unitDamaged.currentMaxHealth <= 0 | buffedMaxHealth <= 0)
        {
            CustomDebug.LogError("Trying to divide by 0! in ScoreFromDamagingUnit: currentMaxHealth " + unitDamaged.currentMaxHealth + ", buffedMaxHealth " + buffedMaxHealth);
            return 0;
        }

        // Shield
        if (unitDamaged.currentShield)
            return 1 + unitDamaged.currentAttack / 3f; // Hacking shield needs to be worth more

        // DropPod
        if (unitDamaged.currentDropPod && !ignoreDroppod)
            return 0.5f;

        // Sentenced
        if (unitDamaged.currentSentenced > 0 && !GameStaticData.IsSentencedDamage(damageInfo.damageType))
        {
            // Sentenced units take extra damage from any non-sentenced damage type. For example, a
            // 2 damage hit on a unit with sentenced 1 is scored as 3.
            damageValue += unitDamaged.currentSentenced;
        }

        int buffedHealth = unitDamaged.currentHealth + buff.healthChange;

        switch (unitDamaged.cardType)
        {
            case CardTypeOptions.Hero:

                if (damageValue >= buffedHealth)
                    value = 1000000; // It should win the game
                else
                    value = buffedHealth-damageValue > 15 ? 1.2f * damageValue : 1.8f * damageValue; // Avoid overdamaging heroes, to not make it too dependant of the combat
                break;

            case CardTypeOptions.Minion:

                if (damageValue >= buffedHealth)
                    value = unitDamaged.currentSurvivor > 0 ? 0.8f * unitDamaged.GetValueInPlay() : unitDamaged.GetValueInPlay(); // Survivor rant
                else
                    value = 0.6f * unitDamaged.GetValueInPlay() * ((float)damageValue / (float)buffedMaxHealth);
                break;
        }

        // Extra scores
        value += unitDamaged.rawCardData.extraScoreFromDamaging;
        if (damageValue >= buffedHealth)
            value += unitDamaged.rawCardData.extraScoreFromKilling;

        return value;
    }

    public float ScoreFromHealingUnit(CardScript unitHealed, int healValue)
    {
        float value = 0;
        // Healing beyond the unit's current damage adds nothing. For example, healing 5 on a unit
        // missing 2 health counts as 2.
        int usefulHealing = Mathf.Min(healValue, unitHealed.GetCurrentDamage());

        if (usefulHealing <= 0)
            return 0;

        // Heroes are a special case. Also, healing <= 0 has no use
        if (unitHealed.cardType == CardTypeOptions.Hero)
        {
            // Heroes at 10 health or less score double per point healed.
            if (unitHealed.currentHealth <= 10) // Emergency situation
                value = 2 * usefulHealing;
            else
                value = usefulHealing;
        }

        else if (unitHealed.currentMaxHealth > 0)
        {
            // For example, value 7, 2 useful healing and max health 4 give 3.5 plus the card's
            // healing extra.
            value = unitHealed.GetValueInPlay() * ((float)(usefulHealing) / ((float)unitHealed.currentMaxHealth));
            value += unitHealed.rawCardData.extraScoreFromHealing;
        }
        else
        {
            value = 0;
            CustomDebug.LogError("Trying to divide by 0! in ScoreFromHealingUnit");
        }

        return value;
    }

    public float ScoreFromBestAttack(BattleManager manager, CardScript actingCard, CardEffect actingCardBuff, CardEffect targetCardBuff)
    {
        // Starting from 0 means the result is never negative, and no valid targets gives 0.
        float value = 0;
        List<AvailableAction> potentialTargets = GetPotentialBuffedAttackActions(manager, actingCard, actingCardBuff);

        for (int i = 0; i < potentialTargets.Count; i++)
        {
            // The +10 bonus stored on the first action is not used; each target is rescored here
            // with both buffs applied.
            float attackValue = ScoreFromBuffedAttack(actingCard, potentialTargets[i].targetCard, actingCardBuff, targetCardBuff);
            if (attackValue > value)
                value = attackValue;
        }
        return value;
    }

    // This value includes the negative actions derived from "bad" extrinsic effects like jam, stuns, poison, ...
    public float ScoreFromJam(CardScript targetCard)
    {
        // Jamming removes buffs and traits, so their current worth is what the jam takes away.
        float value = 0;
        // First of all, buffs
        value += ValueOfEnchantments(targetCard);
        value += ValueOfTraits(targetCard);

        // Negative scores
        if (!targetCard.jammed)
            value += targetCard.rawCardData.extraScoreFromJamming;
        return value;
    }

    public float ScoreFromStun(CardScript targetCard)
    {
        // Infuriated cards won't be affected
        float value = 0;

        // A card already waiting to miss its turn from a stun gains nothing from another stun.
        if (targetCard.waitToMissStunnedTurn)
            return value;

        // A card that can't attack and has no active ability loses nothing by being stunned.
        if (targetCard.currentCantAttack && !targetCard.hasActiveAbility)
            return value;

        if (targetCard.currentUnstunnable) // Unstable cards (random ability) also belong to this category
            return value;

        if (FilterMethods.MeetsTraitCriteria(targetCard, UnitTraits.mightAttack, true))
            return targetCard.hasActiveAbility ? targetCard.GetValueInPlay() * 0.2f : 0;

        // Lost attack, not able to attack
        value += targetCard.cardType == CardTypeOptions.Hero ? targetCard.currentAttack : targetCard.currentAttack * 0.5f;

        return value;
    }

    public float ScoreFromBuff(CardScript targetCard, CardEffect cardEffect)
    {
        // Always returns 0, so the ValueOfBuffing option in ScoreFromCriteria adds nothing to the
        // base value.
        CustomDebug.LogError("Score from buff undefined");
        return 0;
    }

    public float ScoreFromPoisoning(CardScript targetCard)
    {
        // Only minions that aren't already poisoned can gain from poison.
        if (targetCard.currentPoisoned || targetCard.cardType != CardTypeOptions.Minion)
            return 0;

        float value = 0;
        // The factor is 0.8 for a card that will already miss its next turn, 0.2 for a card that
        // can still attack and has 2 or less health, and 0.5 otherwise. It is then applied to the
        // value in play.
        if (targetCard.waitToMissStunnedTurn)
            value = 0.8f;

        else if (!targetCard.cantAttack && targetCard.currentHealth <= 2)
            value = 0.2f;

        else
            value = 0.5f;

        return value * targetCard.GetValueInPlay();
    }

    public float ScoreFromReturnToHand(CardScript targetCard)
    {
        // This is the difference between the card's fresh reference value and its current value,
        // weighted by 1.5. For example, reference 7 and current 5.25 give 2.625.
        float value = 1.5f * (GetCardReferenceValueInPlay(targetCard) - targetCard.GetValueInPlay());
        // Cards with rally or perfection each add 2 to the maintenance cost.
        float maintenanceCost = targetCard.rawCardData.HasRally() ? 2 : 0;
        if (targetCard.rawCardData.HasPerfection())
            maintenanceCost += 2;

        // For example, cost 3, value 2.625 and no rally or perfection give 0.375.
        float finalScore = targetCard.currentCost - value - maintenanceCost;
        return finalScore;
    }

    public float ScoreFromHandBuff(BattleManager manager, CardScript thisCard, List<CardScript> possibleTargets, ScoringCriteria criteria)
    {
        // Each point of cost change is worth 2.
        float valueOfStat = 2;
        if (criteria.handEffect == null || criteria.handEffect.cardEffect == null)
            return 0;
        float totalImpact = 0;

        // Filter by friendly and unfriendly units
        List<CardScript> eligibleFriendlyUnits = new List<CardScript>();
        List<CardScript> eligibleEnemyUnits = new List<CardScript>();
        // Targets are split by whether they share this card's side.
        for (int i = 0; i < possibleTargets.Count; i++)
        {
            if (possibleTargets[i].isPlayer == thisCard.isPlayer)
                eligibleFriendlyUnits.Add(possibleTargets[i]);
            else
                eligibleEnemyUnits.Add(possibleTargets[i]);
        }

        int manaLeft = BoardAnalysis.GetManaLeft(manager, thisCard.isPlayer); // Could include future gains
        float bestActionValue = 0;
        int opportunities = 0;
        for (int i = 0; i < eligibleFriendlyUnits.Count; i++)
        {
            // This finds the best friendly card that costs too much now but would become playable
            // after the cost change. For example, with 3 mana left and a cost change of -2, a
            // 5-cost card qualifies, since 5 > 3 and 5 <= 5.
            if (eligibleFriendlyUnits[i] != thisCard && eligibleFriendlyUnits[i].currentCost > manaLeft && eligibleFriendlyUnits[i].currentCost <= (manaLeft - criteria.handEffect.cardEffect.costChange))
            {
                float actionValue = ScoreFromPlayingCard(manager, eligibleFriendlyUnits[i], null);
                if (actionValue > bestActionValue)
                    bestActionValue = actionValue;
            }

            // Each other friendly card that is already affordable counts as an opportunity, and
            // costs 3 points below.
            if (eligibleFriendlyUnits[i] != thisCard && eligibleFriendlyUnits[i].currentCost <= manaLeft )
                opportunities += 1;
        }

        
        // The bonus for newly playable cards is reduced by 3 per card that could already be
        // played.
        totalImpact += (bestActionValue - 3*opportunities); // Bad scenario basically

        // Only lasting cost changes earn the per-card value below; changes that end with the turn
        // rely on the calculation above.
        if (!criteria.handEffect.cardEffect.untilEndOfTurn)
        {
            if (criteria.handEffect.limitedUses)
            {
                // With limited uses, the counts are capped by numberOfUses. For example, a cost
                // change of -1 with multiplyByFriend 1, four friendly targets and 2 uses gives 2 ×
                // 1 × min(3, 2) = 4.
                totalImpact += criteria.multiplyByFriend * valueOfStat * (-criteria.handEffect.cardEffect.costChange)* Mathf.Min((eligibleFriendlyUnits.Count - 1), criteria.handEffect.numberOfUses);
                totalImpact += criteria.multiplyByEnemy * valueOfStat * (-criteria.handEffect.cardEffect.costChange) * Mathf.Min(eligibleEnemyUnits.Count, criteria.handEffect.numberOfUses);
            }

            else
            {
                totalImpact += criteria.multiplyByFriend * valueOfStat * (-criteria.handEffect.cardEffect.costChange) * (eligibleFriendlyUnits.Count - 1); // -1 to avoid counting this card, in case it ends up in hand
                totalImpact += criteria.multiplyByEnemy * valueOfStat * (-criteria.handEffect.cardEffect.costChange) * (eligibleEnemyUnits.Count);
            }
        }

        return totalImpact;
    }

    /// <summary>
    /// Only addStats buffs count, at half the sum of their attack and health changes; a +2/+2 buff
    /// adds 2. Other buff types add nothing.
    /// </summary>
    public float ValueOfEnchantments(CardScript targetCard)
    {
        float value = 0;
        for (int i = 0; i < targetCard.activeEffects.Count; i++)
        {
            // Extrinsics are already accounted for raws, like jam, poison, charge and stun
            if (targetCard.activeEffects[i].extrinsic)
                continue;

            switch (targetCard.activeEffects[i].buffType)
            {
                case BuffType.addStats:
                    value += 0.5f * (targetCard.activeEffects[i].attackChange + targetCard.activeEffects[i].healthChange);
                    break;
                    // Add when needed
                case BuffType.addTrait:
                default:
                    break;
            }
        }
        return value;
    }

    public float ValueOfTraits(CardScript targetCard)
    {
        // Each trait adds a fixed amount or an amount based on the card's stats. For example, a
        // unit with shield, poisonous and 3 attack with bloodthirst scores 2 + 3 + 3 = 8.
        float value = 0;
        if (targetCard.stealth)
            value += 1.5f;
        if (targetCard.currentFrontLine)
            value += 2;
        if (targetCard.currentBloodThirst)
            value += targetCard.currentAttack; // This plus the normal attack effectively  doubles the attack
        if (targetCard.currentSyphon)
            value += 1.5f;
        if (targetCard.currentCantAttack) // Work on how cards can't attack can be improved
            value -= 2;
        if (targetCard.currentCleave > 0)
            value += targetCard.currentCleave; // At least it counts one target per clever, even if the number of targets can be superior
        if (targetCard.currentCovert)
            value += 1.5f;
        if (targetCard.currentUnstoppable || targetCard.currentFlying)
            value += 1;
        if (targetCard.currentSneak)
            value += 1.5f;
        if (targetCard.currentTainted)
            value += 1f;
        if (targetCard.currentCoward)
            value -= 1;
        if (targetCard.currentPoisoned)
            value -= 4f;
        if (targetCard.currentPoisonous)
            value += 3f;
        // Each mark of chaos adds 1.5.
        value += (1.5f * targetCard.currentMarkOfChaos);
        if (targetCard.currentShield)
            value += 2f;
        if (targetCard.currentDropPod)
            value += 0.5f;
        if (targetCard.currentBacklash)
            value += 1;
        if (targetCard.currentBerzerk)
            value -= 0.5f;
        if (targetCard.stunned)
            value -= 1.5f;
        // Maintenance subtracts its own amount.
        if (targetCard.currentMaintenance > 0)
            value -= targetCard.currentMaintenance; // Mildly concerning
        if (targetCard.currentSurvivor > 0)
            value += 2f;
        if (targetCard.currentSentenced > 0)
            value -= 1;
        if (targetCard.currentSacrifice)
            value += 1.5f;
        if (targetCard.currentRelentless)
            value += 1;
        return value;
    }

    private float ScoreFromPlayingNow(BattleManager manager, CardScript thisCard, CardScript targetCard)
    {
        float value = 0;
        // Target criteria are used only for targeted cards with a target, and each criterion only
        // when the target passes that criterion's own targetCriteria filter.
        if (thisCard.targeted && targetCard != null)
            for (int i = 0; i < thisCard.rawCardData.cardTargetScoringCriteria.Count; i++)
            {
                if (FilterMethods.CheckIfMeetsCriteria(thisCard, targetCard, targetCard, thisCard.rawCardData.cardTargetScoringCriteria[i].targetCriteria))
                    value += ScoreFromCriteria(manager, thisCard, targetCard, thisCard.rawCardData.cardTargetScoringCriteria[i]);
            }

        // Non-target criteria are always added, whether or not a target exists.
        for (int i = 0; i < thisCard.rawCardData.nonTargetScoringCriteria.Count; i++)
        {
            value += ScoreFromCriteria(manager, thisCard, targetCard, thisCard.rawCardData.nonTargetScoringCriteria[i]);
        }

        return value;
    }

    private float ScoreFromCriteria(BattleManager manager, CardScript thisCard, CardScript targetCard, ScoringCriteria criteria)
    {
        // A null criteria counts as 0.
        if (criteria == null)
            return 0;

        // Criteria that depend on perfection are ignored when the card can't be played with
        // perfection right now.
        if (criteria.perfectionEffect && !thisCard.CanPlayWithPerfectionNow())
        {
            CustomDebug.Log("Ignoring perfection scoring for " + thisCard.cardName);
            return 0;
        }

        // The enemy base value is used only when there is a target on the other side; no target or
        // a friendly target uses the friend base value.
        float value = targetCard != null && targetCard.isPlayer != thisCard.isPlayer ? criteria.baseValueEnemy : criteria.baseValueFriend;
        float multiplier = 1;

        // The multiplier count is 1 for self-affecting criteria; otherwise it is the number of
        // units matched by multiplierCriteria. Many cases below scale their sum by it.
        int numberOfTargets = criteria.multiplierCriteria.targetsAffected == TargetsAffected.self ? 1 : AbilityLogic.GetTargets(manager, criteria.multiplierCriteria, thisCard, thisCard, targetCard).Count;
        // These are the units the criterion scores; multiplyByFriend or multiplyByEnemy is picked
        // for each one by comparing its side with this card's side.
        List<CardScript> possibleTargets = AbilityLogic.GetTargets(manager, criteria.targetCriteria, thisCard, thisCard, targetCard);

        switch (criteria.scoringOption)
        {
            case ScoringCriteria.ScoringOption.FixedValue:
                break;

            case ScoringCriteria.ScoringOption.Count:
                int friendlyTargets = possibleTargets.Where((card) => card.isPlayer == thisCard.isPlayer).Count();
                int enemyTargets = possibleTargets.Where((card) => card.isPlayer != thisCard.isPlayer).Count();
                // Operator precedence means numberOfTargets multiplies only the friendly term. For
                // example, numberOfTargets 2, friend multiplier 1 with 3 friends, and enemy
                // multiplier -1 with 2 enemies add 6 - 2 = 4.
                value += numberOfTargets * criteria.multiplyByFriend * friendlyTargets + criteria.multiplyByEnemy * enemyTargets;
                break;

            case ScoringCriteria.ScoringOption.SumValueInPlay:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += numberOfTargets * multiplier * possibleTargets[i].GetValueInPlay();
                }
                break;

            case ScoringCriteria.ScoringOption.SumValueOfDamage:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // For damage, numberOfTargets is passed to the damage average instead of
                    // multiplying the sum.
                    int damage = criteria.damageCriteria.GetAverageDamage(thisCard, possibleTargets[i], numberOfTargets);
                    DamageInfo damageInfo = new DamageInfo(thisCard, damage, criteria.damageCriteria.damageType);
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += multiplier * ScoreFromDamagingUnit(possibleTargets[i], damageInfo);
                }
                break;

            case ScoringCriteria.ScoringOption.SumValueOfHealing:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // For healing, numberOfTargets is likewise passed to the heal average instead
                    // of multiplying the sum.
                    int heal = criteria.healCriteria.GetAverageValue(thisCard, possibleTargets[i], numberOfTargets);
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += multiplier * ScoreFromHealingUnit(possibleTargets[i], heal);
                }
                break;

            case ScoringCriteria.ScoringOption.ValueOfBuffingAttack:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // This scores how much the buff improves each unit's best attack, for units
                    // that might act. Both values are at least 0, so the difference is the buff's
                    // gain in attack value.
                    if (possibleTargets[i].mightAct)
                    {
                        multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                        float buffedBestAttackValue = ScoreFromBestAttack(manager, possibleTargets[i], criteria.buffEffect, new CardEffect());
                        float unbuffedBestAttackValue = ScoreFromBestAttack(manager, possibleTargets[i], new CardEffect(), new CardEffect());
                        value += numberOfTargets * multiplier * (buffedBestAttackValue - unbuffedBestAttackValue);
                    }
                }
                break;

            case ScoringCriteria.ScoringOption.CurrentAttack:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += numberOfTargets * multiplier * possibleTargets[i].currentAttack;
                }
                break;

            case ScoringCriteria.ScoringOption.SumValueOfJam:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += numberOfTargets * multiplier * ScoreFromJam(possibleTargets[i]);
                }
                break;

            case ScoringCriteria.ScoringOption.SumValueOfStun:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += numberOfTargets * multiplier * ScoreFromStun(possibleTargets[i]);
                }
                break;

            case ScoringCriteria.ScoringOption.RandomValue:
                // multiplier is still 1 here, because no case above sets it before this point.
                value += multiplier * manager.GetRandomInt(0, 100);
                break;

            case ScoringCriteria.ScoringOption.FixedValueIfCountGreaterThanBaseEnemy:
                // The whole value is replaced here: baseValueEnemy serves as a count threshold and
                // baseValueFriend as the payout. For example, 3 targets against a threshold of 2
                // give baseValueFriend.
                value = possibleTargets.Count > criteria.baseValueEnemy ? criteria.baseValueFriend : 0;
                break;

            case ScoringCriteria.ScoringOption.FixedValueIfCountLowerThanBaseEnemy:
                // This is the mirror case: it pays baseValueFriend only when fewer targets than
                // the threshold are found, and 0 otherwise.
                value = possibleTargets.Count < criteria.baseValueEnemy ? criteria.baseValueFriend : 0;
                break;

            case ScoringCriteria.ScoringOption.ValueOfBuffing:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    // ScoreFromBuff returns 0, so this case leaves the base value unchanged.
                    value += numberOfTargets * multiplier * ScoreFromBuff(possibleTargets[i], criteria.buffEffect);
                }
                break;

            case ScoringCriteria.ScoringOption.ValueOfBuffingCost:
                // The hand-buff score is computed once over all possible targets and then scaled
                // by numberOfTargets.
                value += numberOfTargets * ScoreFromHandBuff(manager, thisCard, possibleTargets, criteria);
                break;

            case ScoringCriteria.ScoringOption.SumValueOfPoison:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    value += numberOfTargets * multiplier * ScoreFromPoisoning(possibleTargets[i]);
                }
                break;

            case ScoringCriteria.ScoringOption.SumValueOfReturnToHand:
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    multiplier = possibleTargets[i].isPlayer == thisCard.isPlayer ? criteria.multiplyByFriend : criteria.multiplyByEnemy;
                    // Return-to-hand scores can be negative, so the multiplier's sign decides
                    // whether sending a unit back helps or hurts.
                    value += numberOfTargets * multiplier * ScoreFromReturnToHand(possibleTargets[i]);
                }
                break;
            default:
                break;
        }

        return value;
    }


}
