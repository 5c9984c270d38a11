/*
 * Holds one card ability as serialized data: the event that fires it, the zone its card must be
 * in, the criteria the acting card, target and board must meet, and the logic entries to run.
 * CanTriggerAbility is the gate and runs its checks in a fixed order. It tests the trigger match,
 * then the zone context for most triggers, then perfection for the two perfection triggers. Next
 * come the acting and target criteria through FilterMethods, and last the board condition through
 * BoardAnalysis. The first failed check returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CardAbility
{
    public AbilityTrigger trigger;
    public AbilityContext abilityContext;
    public bool playIcon;
    [Header("Ability activated only if acting card and its target meet these criteria:")]
    public TargetCriteria actingCardCriteria;
    public TargetCriteria targetCriteria;
    public BoardCriteria boardCriteria;
    [Header("If true, only one ability triggered, chosen randomly. Otherwise, all are triggered in order:")]
    public bool randomAbilityChoice;
    [Header("Ability effect when triggered:")]
    public List<AbilityLogic> abilityLogic;
    public ActionPriority priority = ActionPriority.Instant;

    /// <summary>
    /// Returns true only if every check passes. thisCard is the card whose zone is tested, and
    /// whose perfection is tested for the Perfection trigger. targetCard may be null.
    /// </summary>
    public bool CanTriggerAbility(AbilityTrigger trigger, BattleManager manager, CardScript thisCard, CardScript actingCard, CardScript targetCard)
    {
        //Check trigger
        if (this.trigger != trigger)
        {
            return false;
        }

        //Check context is meant to trigger
        switch (trigger)
        {
            // These four triggers skip the zone check, so they can pass wherever thisCard
            // currently is.
            case AbilityTrigger.ThisCardPlayed:
            case AbilityTrigger.ThisUnitDeath:
            case AbilityTrigger.Perfection:
            case AbilityTrigger.Sacrifice: break;
            default:
                if (!IsRightContext(thisCard))
                {
                    return false;
                }
                break;
        }

        //Check perfection condition
        if(trigger == AbilityTrigger.Perfection)
        {
            if (!DoesCardTriggerPerfection(manager, thisCard))
            {
                return false;
            }
        }

        // For another card's perfection, the acting card is tested instead of thisCard. That card
        // must be non-null because its data is read directly.
        if (trigger == AbilityTrigger.OtherCardPerfection)
        {
            if (!DoesCardTriggerPerfection(manager, actingCard))
            {
                return false;
            }
        }

        //Check TargetCriteria
        if (!FilterMethods.CheckIfMeetsCriteria(thisCard, actingCard, targetCard, actingCardCriteria))
        {
            return false;
        }

        // The target criteria are applied with targetCard in both the acting and target slots.
        // They are skipped entirely when there is no target, so a null target never fails here.
        if (targetCard != null)
        {
            if (!FilterMethods.CheckIfMeetsCriteria(thisCard, targetCard, targetCard, targetCriteria))
            {
                return false;
            }
        }

        //Check Board Condition
        if (!BoardAnalysis.MeetsCriteria(manager, boardCriteria, thisCard, actingCard, targetCard))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Perfection holds when the card's data has perfection and either the card is flagged
    /// always-perfect or its side's mana left is zero or below. For example, 0 mana left returns
    /// true and 1 returns false.
    /// </summary>
    bool DoesCardTriggerPerfection(BattleManager manager, CardScript card)
    {
        if (!card.rawCardData.HasPerfection())
        {
            return false;
        }

        //Ignore effects that reduce perfection costs
        if (card.currentAlwaysPerfection)
        {
            return true;
        }

        //Normal perfection
        if (BoardAnalysis.GetManaLeft(manager, card.isPlayer) <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps the ability context to a zone test on thisCard. Cemetery and Deck compare cardState
    /// directly, while the other contexts use the card's own helpers.
    /// </summary>
    bool IsRightContext(CardScript thisCard)
    {
        switch (abilityContext)
        {
            case AbilityContext.Play:
                if (!thisCard.IsInPlay()) 
                {
                    return false;
                }
                break;

            case AbilityContext.Hand:
                if (!thisCard.IsInHand()) 
                {
                    return false;
                }
                break;

            case AbilityContext.Cemetery:
                if (thisCard.cardState != CardStateOptions.inCemetery)
                {
                    return false;
                }                    
                break;

            case AbilityContext.Deck:
                if (thisCard.cardState != CardStateOptions.inDeck)
                {
                    return false;
                }
                break;

            case AbilityContext.InPlayOrDying:
                if (!thisCard.IsInPlayOrDying())
                {
                    return false;
                }
                break;

            // An unlisted context logs a warning and blocks the trigger instead of allowing it.
            default:
                CustomDebug.LogWarning("Undefined TriggerAbility for abilityContext " + abilityContext);
                return false;
        }
        return true;
    }
}
