/*
 * Decides whether a card passes an ability's TargetCriteria, either as a live CardScript in battle
 * or as a RawCardScript card definition. Each public check runs a chain of early-return tests, and
 * the first failing test rejects the card. The private helpers each test one facet (card type,
 * race, spell type, traits, stats, excluded cards, army) and pass the card when their filter is
 * unset. The live check first resolves targeting modes that compare against the acting card, the
 * chosen target, or the static BattleManager.previousAbilityTargets list, which is shared state
 * read here.
 */
using UnityEngine;

public static class FilterMethods
{
    /// <summary>
    /// Returns whether evaluatedCard qualifies, where thisCard is the card owning the ability and
    /// targetCard is its chosen target. Several targetsAffected modes return at once and skip every
    /// later filter, so where a mode sits in this chain decides whether the generic filters apply
    /// to it. previousAbilityFiltered and targetIfMeetsCriteria only reject non-matching cards and
    /// then fall through to the full filter chain.
    /// </summary>
    public static bool CheckIfMeetsCriteria(CardScript thisCard, CardScript evaluatedCard, CardScript targetCard, TargetCriteria targetCriteria)
    {
        // No targets affected: every card passes without further checks.
        if (targetCriteria.targetsAffected == TargetsAffected.none)
        {
            return true;
        }

        if (targetCriteria.targetsAffected == TargetsAffected.self)
        {
            return thisCard == evaluatedCard;
        }

        if (targetCriteria.targetsAffected == TargetsAffected.target)
        {
            return evaluatedCard == targetCard;
        }

        // Acting-card mode accepts any evaluated card here, with no comparison to thisCard or
        // targetCard.
        if (targetCriteria.targetsAffected == TargetsAffected.actingCard)
        {
            return true;
        }

        // A null list rejects every card instead of throwing.
        if (targetCriteria.targetsAffected == TargetsAffected.previousAbilityTargets)
        {
            return BattleManager.previousAbilityTargets != null && BattleManager.previousAbilityTargets.Contains(evaluatedCard);
        }

        // Filtered mode narrows to cards in the previous targets list, then sends those cards
        // through the generic filters below. For example, a previous target that is a friendly
        // unit still fails if friendlyUnits is false.
        if (targetCriteria.targetsAffected == TargetsAffected.previousAbilityFiltered && !BattleManager.previousAbilityTargets.Contains(evaluatedCard))
        {
            return false;
        }

        // Owner and attacker modes both accept only thisCard, the same test as self.
        if (targetCriteria.targetsAffected == TargetsAffected.abilityOwner)
        {
            return evaluatedCard == thisCard;
        }

        if (targetCriteria.targetsAffected == TargetsAffected.attacker)
        {
            return evaluatedCard == thisCard;
        }

        // Only the chosen target can pass, and it must still satisfy every filter that follows.
        if (targetCriteria.targetsAffected == TargetsAffected.targetIfMeetsCriteria && evaluatedCard != targetCard)
        {
            return false;
        }

        // Cards built from the same RawCardScript definition as thisCard, thisCard included, are
        // rejected when excludeSimilarCards is set.
        if (targetCriteria.excludeSimilarCards && evaluatedCard.rawCardData == thisCard.rawCardData)
        {
            return false;
        }

        // Side is decided by isPlayer equality with thisCard. thisCard itself therefore counts as
        // friendly, so it needs friendlyUnits set as well as includeSelf.
        if (thisCard.isPlayer == evaluatedCard.isPlayer && !targetCriteria.friendlyUnits)
        {
            return false;
        }

        if (thisCard.isPlayer != evaluatedCard.isPlayer && !targetCriteria.enemyUnits)
        {
            return false;
        }

        if (thisCard == evaluatedCard && !targetCriteria.includeSelf)
        {
            return false;
        }

        if (!MeetsCardTypeCriteria(evaluatedCard.cardType, targetCriteria))
        {
            return false;
        }

        if (!MeetsRaceCriteria(evaluatedCard.cardRace, targetCriteria))
        {
            return false;
        }


        if (!MeetsSpellTypeCriteria(evaluatedCard.spellType, targetCriteria))
        {
            return false;
        }

        if (!MeetsTraitCriteria(evaluatedCard, targetCriteria.traitsFilter, targetCriteria.excludeTrait))
        {
            return false;
        }

        // Stat filters compare the evaluated card's current attack, health and cost. Each passes
        // thisCard.currentAttack as the reference value, used only by the
        // EqualOrLowerToThisUnitAttack option.
        if (!MeetsStatCriteria(evaluatedCard.currentAttack, thisCard.currentAttack, targetCriteria.attackFilter, targetCriteria.attackFilterOption))
        {
            return false;
        }

        if (!MeetsStatCriteria(evaluatedCard.currentHealth, thisCard.currentAttack, targetCriteria.currentHealthFilter, targetCriteria.currentHealthFilterOption))
        {
            return false;
        }

        if (!MeetsStatCriteria(evaluatedCard.currentCost, thisCard.currentAttack, targetCriteria.manaCostFilter, targetCriteria.manaCostFilterOption))
        {
            return false;
        }

        // filterSpecificCards acts as an exclusion list matched against the evaluated card's
        // definition.
        if (!MeetsSpecificCardCriteria(evaluatedCard.rawCardData, targetCriteria))
        {
            return false;
        }

        // Army is read from the card definition, not from the live card.
        if (!FilterMethods.MeetsArmyCriteria(evaluatedCard.rawCardData.cardArmy, targetCriteria.chosenArmy, targetCriteria.armyFilter))
        {
            return false;
        }

        return true;

    }

    /// <summary>
    /// Runs the same filter chain for a card definition that has no battle context. Side, self,
    /// similar-card and targeting-mode checks are skipped, except that targetsAffected none still
    /// passes everything.
    /// </summary>
    public static bool CheckIfRawCardMeetsCriteria(RawCardScript evaluatedCard, TargetCriteria targetCriteria)
    {
        if (targetCriteria.targetsAffected == TargetsAffected.none)
        {
            return true;
        }

        if (!MeetsCardTypeCriteria(evaluatedCard.cardType, targetCriteria))
        {
            return false;
        }

        // RawCardScript stores its race in keyword, which is compared against raceFilter.
        if (!MeetsRaceCriteria(evaluatedCard.keyword, targetCriteria))
        {
            return false;
        }


        if (!MeetsSpellTypeCriteria(evaluatedCard.spellType, targetCriteria))
        {
            return false;
        }

        if (!RawCardMeetsTraitCriteria(evaluatedCard, targetCriteria))
        {
            return false;
        }

        // A reference stat of 0 is passed because there is no acting unit, so
        // EqualOrLowerToThisUnitAttack only passes stats of 0 or below. Health is checked against
        // maxHealth because a definition has no current health.
        if (!MeetsStatCriteria(evaluatedCard.attack, 0, targetCriteria.attackFilter, targetCriteria.attackFilterOption))
        {
            return false;
        }

        if (!MeetsStatCriteria(evaluatedCard.maxHealth, 0, targetCriteria.currentHealthFilter, targetCriteria.currentHealthFilterOption))
        {
            return false;
        }
        
        if (!MeetsStatCriteria(evaluatedCard.manaCost, 0, targetCriteria.manaCostFilter, targetCriteria.manaCostFilterOption))
        {
            return false;
        }

        if (!MeetsSpecificCardCriteria(evaluatedCard, targetCriteria))
        {
            return false;
        }

        if (!FilterMethods.MeetsArmyCriteria(evaluatedCard.cardArmy, targetCriteria.chosenArmy, targetCriteria.armyFilter))
        {
            return false;
        }

        return true;

    }

    /// <summary>
    /// Compares cardStat against the fixed statFilter or, for EqualOrLowerToThisUnitAttack, against
    /// thisCardStat. Any option not handled by the switch leaves the result true and imposes no
    /// stat limit. Example: with cardStat 3 and statFilter 2, EqualOrHigher gives 3 &gt;= 2, which
    /// is true, while EqualOrLower gives false.
    /// </summary>
    private static bool MeetsStatCriteria(int cardStat, int thisCardStat, int statFilter, StatFilterOptions statFilterOptions)
    {
        bool meetsCriteria = true;
        switch (statFilterOptions)
        {
            case StatFilterOptions.EqualTo:
                meetsCriteria = cardStat == statFilter;
                break;
            case StatFilterOptions.EqualOrHigher:
                meetsCriteria = cardStat >= statFilter;
                break;
            case StatFilterOptions.EqualOrLower:
                meetsCriteria = cardStat <= statFilter;
                break;
            case StatFilterOptions.EqualOrLowerToThisUnitAttack:
                meetsCriteria = cardStat <= thisCardStat;
                break;
        }
        return meetsCriteria;
    }

    /// <summary>
    /// Reads one trait from the live card's current state, using the definition for keyword
    /// abilities such as rally, then applies include or exclude. Only one trait can be tested per
    /// criteria.
    /// </summary>
    public static bool MeetsTraitCriteria(CardScript card, UnitTraits traitsFilter, bool excludeTrait)
    {
        bool hasTrait = false;

        switch (traitsFilter)
        {
            case UnitTraits.coward:
                hasTrait = card.currentCoward;
                break;
            case UnitTraits.fast:
                hasTrait = card.fast;
                break;
            case UnitTraits.sneak:
                hasTrait = card.currentSneak;
                break;
            case UnitTraits.stealth:
                hasTrait = card.stealth;
                break;
            case UnitTraits.syphon:
                hasTrait = card.currentSyphon;
                break;
            case UnitTraits.canAttack:
                hasTrait = card.canAct;
                break;
            case UnitTraits.mightAttack:
                hasTrait = card.mightAct;
                break;
            case UnitTraits.covert:
                hasTrait = card.currentCovert;
                break;
            case UnitTraits.stunned:
                hasTrait = card.stunned;
                break;
            case UnitTraits.cantAttack:
                hasTrait = card.currentCantAttack;
                break;
            case UnitTraits.tainted:
                hasTrait = card.currentTainted;
                break;
            case UnitTraits.frontLine:
                hasTrait = card.currentFrontLine;
                break;
            case UnitTraits.unstunnable:
                hasTrait = card.currentUnstunnable;
                break;
            case UnitTraits.unstoppable:
                // Flying also counts as unstoppable for filtering.
                hasTrait = card.currentUnstoppable || card.currentFlying;
                break;
            case UnitTraits.poisoned:
                hasTrait = card.currentPoisoned;
                break;
            case UnitTraits.damaged:
                // A damaged card counts only if its pending healing will not fully restore it, so
                // a unit about to be healed to full is treated as undamaged.
                hasTrait = card.GetCurrentDamage() > 0 && !card.EnoughPendingHealingToFull();
                break;
            case UnitTraits.rally:
                hasTrait = card.rawCardData.HasRally();
                break;
            case UnitTraits.backlash:
                hasTrait = card.rawCardData.HasBacklash();
                break;
            case UnitTraits.battleHonour:
                hasTrait = card.rawCardData.HasBattleHonour();
                break;
            case UnitTraits.perfection:
                hasTrait = card.rawCardData.HasPerfection();
                break;
            case UnitTraits.rage:
                hasTrait = card.rawCardData.HasRage();
                break;
            case UnitTraits.invulnerable:
                hasTrait = card.currentInvulnerable;
                break;
            case UnitTraits.corrupt:
                hasTrait = card.currentCorrupt;
                break;
            case UnitTraits.dropPod:
                hasTrait = card.currentDropPod;
                break;
            case UnitTraits.markOfChaos:
                hasTrait = card.currentMarkOfChaos > 0;
                break;
            case UnitTraits.cleave:
                hasTrait = card.currentCleave > 0;
                break;
            case UnitTraits.berzerk:
                hasTrait = card.currentBerzerk;
                break;
            case UnitTraits.protectedFromDamage:
                // Any of shield, invulnerability or drop pod counts as protection from damage.
                hasTrait = card.currentShield || card.currentInvulnerable || card.currentDropPod;
                break;
            case UnitTraits.vehicleOrStructure:
                hasTrait = card.cardRace == Keyword.Structure || card.cardRace == Keyword.Vehicle;
                break;
            case UnitTraits.maintenance:
                hasTrait = card.currentMaintenance > 0;
                break;
            case UnitTraits.poisonous:
                hasTrait = card.currentPoisonous;
                break;
            case UnitTraits.shield:
                hasTrait = card.currentShield;
                break;
            case UnitTraits.bloodThirst:
                hasTrait = card.currentBloodThirst;
                break;
            case UnitTraits.infantryOrAstartes:
                hasTrait = card.cardRace == Keyword.Infantry || card.cardRace == Keyword.Astartes;
                break;
            case UnitTraits.survivor:
                hasTrait = card.currentSurvivor > 0;
                break;
            case UnitTraits.hasAbility:
                hasTrait = card.hasActiveAbility;
                break;
            case UnitTraits.giantKiller:
                hasTrait = card.currentGiantKiller;
                break;
            case UnitTraits.flank:
                hasTrait = card.currentFlank;
                break;
            case UnitTraits.relentless:
                hasTrait = card.rawCardData.HasRelentless();
                break;
            case UnitTraits.sacrifice:
                hasTrait = card.rawCardData.HasSacrifice();
                break;
            case UnitTraits.sentenced:
                hasTrait = card.currentSentenced > 0;
                break;
            case UnitTraits.dealtKillDmg:
                hasTrait = card.EnoughPendingDamageToDie();
                break;
            case UnitTraits.none:
                break;
            // An unhandled trait logs an error and leaves hasTrait false, so the card fails an
            // include filter and passes an exclude filter.
            default:
                CustomDebug.LogError("Unhandled trait to check if meets criteria " + traitsFilter);
                break;
        }

        if (traitsFilter != UnitTraits.none)
        {
            // The result is true exactly when excludeTrait differs from hasTrait. With
            // excludeTrait false, a card with the trait passes; with excludeTrait true, a card
            // with the trait fails.
            bool meetsTraitCriteria = (excludeTrait && !hasTrait || (!excludeTrait && hasTrait));
            return meetsTraitCriteria;
        }

        // No trait filter is set, so every card passes.
        return true;
    }

    /// <summary>
    /// Definition counterpart of MeetsTraitCriteria, using base trait values and reading include or
    /// exclude from the criteria. It covers fewer traits, with no canAttack, mightAttack, stunned,
    /// poisoned, damaged or markOfChaos case.
    /// </summary>
    private static bool RawCardMeetsTraitCriteria(RawCardScript card, TargetCriteria criteria)
    {
        bool hasTrait = false;
        switch (criteria.traitsFilter)
        {
            case UnitTraits.coward:
                hasTrait = card.coward;
                break;
            case UnitTraits.fast:
                hasTrait = card.fast;
                break;
            case UnitTraits.sneak:
                hasTrait = card.sneak;
                break;
            case UnitTraits.stealth:
                hasTrait = card.stealth;
                break;
            case UnitTraits.syphon:
                hasTrait = card.syphon;
                break;
            case UnitTraits.covert:
                hasTrait = card.covert;
                break;
            case UnitTraits.cantAttack:
                hasTrait = card.cantAttack;
                break;
            case UnitTraits.tainted:
                hasTrait = card.tainted;
                break;
            case UnitTraits.frontLine:
                hasTrait = card.frontLine;
                break;
            case UnitTraits.unstunnable:
                hasTrait = card.unstunnable;
                break;
            case UnitTraits.unstoppable:
                // Unlike the live check, flying does not count as unstoppable here.
                hasTrait = card.unstoppable;
                break;
            case UnitTraits.rally:
                hasTrait = card.HasRally();
                break;
            case UnitTraits.backlash:
                hasTrait = card.HasBacklash();
                break;
            case UnitTraits.battleHonour:
                hasTrait = card.HasBattleHonour();
                break;
            case UnitTraits.perfection:
                hasTrait = card.HasPerfection();
                break;
            case UnitTraits.rage:
                hasTrait = card.HasRage();
                break;
            case UnitTraits.invulnerable:
                hasTrait = card.invulnerable;
                break;
            case UnitTraits.corrupt:
                hasTrait = card.corrupt;
                break;
            case UnitTraits.giantKiller:
                hasTrait = card.giantKiller;
                break;
            case UnitTraits.dropPod:
                hasTrait = card.dropPod;
                break;
            case UnitTraits.cleave:
                hasTrait = card.cleave > 0;
                break;
            case UnitTraits.berzerk:
                hasTrait = card.berzerk;
                break;
            case UnitTraits.maintenance:
                hasTrait = card.maintenance > 0;
                break;
            case UnitTraits.vehicleOrStructure:
                hasTrait = card.keyword == Keyword.Structure || card.keyword == Keyword.Vehicle;
                break;
            case UnitTraits.poisonous:
                hasTrait = card.poisonous;
                break;
            case UnitTraits.shield:
                hasTrait = card.shield;
                break;
            case UnitTraits.bloodThirst:
                hasTrait = card.bloodThirst;
                break;
            case UnitTraits.infantryOrAstartes:
                hasTrait = card.keyword == Keyword.Infantry || card.keyword == Keyword.Astartes;
                break;
            case UnitTraits.survivor:
                hasTrait = card.survivor > 0;
                break;
            case UnitTraits.flank:
                hasTrait = card.flank;
                break;
            case UnitTraits.relentless:
                hasTrait = card.HasRelentless();
                break;
            case UnitTraits.sacrifice:
                hasTrait = card.HasSacrifice();
                break;
            case UnitTraits.hasAbility:
                // A definition counts only if it has both the flag and an assigned ability.
                hasTrait = card.hasActiveAbility && card.activeAbility != null;
                break;
                // Setting hasTrait true for none has no effect, because none returns true below
                // anyway.
                case UnitTraits.none:
                hasTrait = true;
                break;
            // A definition never has these two traits, so it passes only when the trait is
            // excluded.
            case UnitTraits.sentenced:
            case UnitTraits.dealtKillDmg:
                hasTrait = false;
                break;
            // Unlisted traits such as canAttack, stunned or damaged log an error and count as
            // absent.
            default:
                CustomDebug.LogError("Checking RawCardMeetsTraitCriteria with undefined filter " + criteria.traitsFilter + " for card " + card.cardName);
                break;
        }

        if (criteria.traitsFilter != UnitTraits.none)
        {
            bool meetsTraitCriteria = (criteria.excludeTrait && !hasTrait || (!criteria.excludeTrait && hasTrait));
            return meetsTraitCriteria;
        }

        return true;
    }

    /// <summary>
    /// Each card type passes only if its include flag is set. Whispers cards are always rejected,
    /// and types not listed here pass.
    /// </summary>
    private static bool MeetsCardTypeCriteria(CardTypeOptions cardType, TargetCriteria criteria)
    {

        if (cardType == CardTypeOptions.Tactic && !criteria.includeSpells)
        {
            return false;
        }

        if (cardType == CardTypeOptions.Hero && !criteria.includeHero)
        {
            return false;
        }

        if (cardType == CardTypeOptions.Minion && !criteria.includeMinions)
        {
            return false;
        }

        if (cardType == CardTypeOptions.Whispers)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rejects the card if its definition appears in filterSpecificCards, compared by reference. A
    /// null or empty list excludes nothing.
    /// </summary>
    private static bool MeetsSpecificCardCriteria(RawCardScript card, TargetCriteria criteria)
    {
        if (criteria.filterSpecificCards != null && criteria.filterSpecificCards.Count > 0)
        {
            for (int i = 0; i < criteria.filterSpecificCards.Count; i++)
            {
                if (card == criteria.filterSpecificCards[i])
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// raceFilter none disables the race check; otherwise excludeRace chooses between requiring
    /// that race and forbidding it. Example: raceFilter Infantry with excludeRace false rejects a
    /// Vehicle, and with excludeRace true rejects an Infantry card.
    /// </summary>
    private static bool MeetsRaceCriteria(Keyword cardRace, TargetCriteria criteria)
    {
        if (criteria.raceFilter != Keyword.none && !criteria.excludeRace && cardRace != criteria.raceFilter)
        {
            return false;
        }
        if (criteria.raceFilter != Keyword.none && criteria.excludeRace && cardRace == criteria.raceFilter)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// SpellType.None in the criteria disables the check; otherwise the card's spell type must
    /// match exactly.
    /// </summary>
    private static bool MeetsSpellTypeCriteria(SpellType spellType, TargetCriteria criteria)
    {
        if (criteria.spellType != SpellType.None && spellType != criteria.spellType)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Filters the card's army against filterArmy. OnlyChosenArmyOrNeutral also admits any army
    /// that GameStaticData.IsNeutralArmy accepts. An undefined option logs an error and leaves the
    /// result true.
    /// </summary>
    private static bool MeetsArmyCriteria(CardArmy cardArmy, CardArmy filterArmy, ArmyFilterOptions criteria)
    {
        bool result = true;
        switch (criteria)
        {
            case ArmyFilterOptions.AnyArmy:
                return true;
            case ArmyFilterOptions.ExcludeChosenArmy:
                result = cardArmy != filterArmy;
                break;
            case ArmyFilterOptions.OnlyChosenArmy:
                result = cardArmy == filterArmy;
                break;
            case ArmyFilterOptions.OnlyChosenArmyOrNeutral:
                result = (cardArmy == filterArmy || GameStaticData.IsNeutralArmy(cardArmy));
                break;
            default:
                Debug.LogError("MeetsArmyCriteria undefined for " + criteria);
                break;
        }

        return result;
    }

}
