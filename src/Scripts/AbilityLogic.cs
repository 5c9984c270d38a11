/*
 * Turns one inspector-configured card ability into effects queued on a BattleManager. PlayAbility
 * rolls the activation chance and works out a repeat factor. It then picks targets through
 * GetTargets, queues the configured animations through PlayAnim, and hands each target to the
 * matching manager call with the ability's priority. Targets are kept in
 * BattleManager.previousAbilityTargets, a static list shared by every AbilityLogic. An ability
 * whose criteria is previousAbilityTargets or previousAbilityFiltered therefore works on what the
 * ability played just before it picked, so the order of play matters. Helper methods turn the
 * configured criteria into numbers, buff amounts and cards to summon, and GetAverageValue gives an
 * estimate of a value without rolling.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable so Unity can show and save these settings as a field of the component that holds
/// this object.
/// </summary>
[System.Serializable]
public class AbilityLogic
{
    /// <summary>
    /// Selects the branch of the switch in PlayAbility; values with no case there make PlayAbility
    /// do nothing after the chance and factor steps.
    /// </summary>
    public AbilityEffect chosenAbility;

    /// <summary>
    /// Queued by PlayAbility through PlayAnim before each effect; null entries are skipped, and so
    /// are entries whose start or end needs a minion slot that is not available.
    /// </summary>
    public List<CardAnim> cardAnimations;
    /// <summary>
    /// Read by drawCard and discardWholeHand only; buffHand reads handBuff.playersAffected instead.
    /// </summary>
    [Tooltip("DrawCard, DiscardWholeHand")]
    public PlayersAffected playersAffected;
    /// <summary>
    /// Main selection passed to GetTargets by most branches; GetCardToSummon also filters its card
    /// pool with it when no explicit units are listed.
    /// </summary>
    [Tooltip("Special behaviour on BuffSelf and when summonCriteria is used")]
    public TargetCriteria targetCriteria; 
    /// <summary>
    /// When not Any, the number of cards GetTargets finds with this criteria becomes the repeat
    /// factor. Zero matches make the factor 0, so the loops that repeat by it (drawing with Any,
    /// buffing others, summoning, creating cards) do not run at all.
    /// </summary>
    [Tooltip("If different from 'Any', multiply by number of targets meeting criteria")]
    public TargetCriteria multiplier;
    /// <summary>
    /// Scales the repeat factor only when above 0; a value of 0 or below leaves it unchanged.
    /// Example: the multiplier criteria finds 3 units and furtherMultiplier is 2, so the factor is
    /// 6.
    /// </summary>
    public int furtherMultiplier = 1;
    /// <summary>
    /// Percent chance; both 0 and 100 skip the roll, so either value lets the ability run.
    /// </summary>
    [Range(0,100), Tooltip("Ignored if 0 or 100")]
    public int chanceOfHappening = 100;

    [Tooltip("DoDamage")]
    public DamageCriteria damageCriteria;

    [Tooltip("DoHeal")]
    public HealCriteria healCriteria;

    /// <summary>
    /// Also attached to units summoned by summonBuffedUnit and summonUnitDelayed. Each use asks it
    /// for a new instance and adjusts that, leaving this configured effect as it is.
    /// </summary>
    [Tooltip("Buff Self & Others")]
    public CardEffect buffEffect;

    [Tooltip("SummonUnit, CreateCard, Transform Self & Unit")]
    public SummonCriteria summonCriteria;

    [Tooltip("BuffHand")]
    public HandEffect handBuff;

    [Tooltip("BuffMana")]
    public ManaBuff manaBuff;

    /// <summary>
    /// Forwarded to the manager calls together with thisCard; what it changes is decided by the
    /// manager.
    /// </summary>
    public bool checkIfCasterInPlay;

    /// <summary>
    /// First entry of the shared target list as it stood when PlayAbility started, read by the
    /// RefCard value options. When that list is null or empty the field keeps the value from an
    /// earlier call.
    /// </summary>
    private CardScript refCard;

    /// <summary>
    /// Reads and writes the static BattleManager.previousAbilityTargets, so every instance shares
    /// one list, and an assignment here replaces it for the next ability as well.
    /// </summary>
    private List<CardScript> possibleTargets
    {
        get { return BattleManager.previousAbilityTargets;  }
        set { BattleManager.previousAbilityTargets = value; }
    }

    /// <summary>
    /// Queues draws for one side. With targetCriteria Any it queues multiplierFactor plain draws
    /// and appends the cards next in that deck to the shared list, so a following ability can refer
    /// to the drawn cards. Otherwise it replaces the shared list with the cards GetTargets picks
    /// and queues a draw of each of them, without using the factor.
    /// </summary>
    private void AddDrawCard(BattleManager manager, AbilityData abilityData, bool isPlayer, int multiplierFactor)
    {
        if (targetCriteria.targetsAffected == TargetsAffected.Any)
        {
            // No target list is passed, so an animation placed at abilityTarget cannot be played
            // by this path.
            PlayAnim(manager, abilityData, null);
            for (int i = 0; i < multiplierFactor; i++)
            {
                manager.AddDrawCard(isPlayer, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
            }
            // AddRange relies on the list PlayAbility created before the switch; when both players
            // draw, the second call appends after the first player's cards.
            possibleTargets.AddRange(manager.GetNextCardsInDeck(isPlayer, multiplierFactor));
        }
        else
        {
            // Assigns rather than appends, so when both players draw with a criteria other than
            // Any, only the second call's picks remain in the shared list.
            possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
            PlayAnim(manager, abilityData, possibleTargets);
            for (int i = 0; i < possibleTargets.Count; i++)
            {
                manager.AddDrawSpecificCard(isPlayer, abilityData.priority, possibleTargets[i], checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
            }
        }
    }

    /// <summary>
    /// Entry point for the ability. After the chance check and the factor calculation it saves
    /// refCard, resets the shared target list unless this ability reads the previous one, and
    /// dispatches on chosenAbility. The branches pass abilityData.priority and blockPlayerActions
    /// on to the manager calls that carry out each effect.
    /// </summary>
    public void PlayAbility (BattleManager manager, AbilityData abilityData)
    {
        int rng = 0;
        // Example: with chanceOfHappening 30, a roll of 30 or more returns early and a roll below
        // 30 goes on.
        if (chanceOfHappening > 0 && chanceOfHappening < 100)
        {
            rng = manager.GetRandomInt(0, 100);
            CustomDebug.Log("Checking if ability " + chosenAbility + " activates for " + abilityData.thisCard.cardName + " chances: " + chanceOfHappening + ", result " + rng);
            if (rng >= chanceOfHappening) return;
        }

        // Example: a multiplier criteria matching 3 units gives 3; Any gives 1 without running a
        // search.
        int multiplierFactor = multiplier.targetsAffected == TargetsAffected.Any ? 1 : GetTargets(manager, multiplier, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard).Count;
        if (furtherMultiplier > 0)
        {
            multiplierFactor *= furtherMultiplier;
        }
        // Must come before the reset below, because the reset would discard the previous ability's
        // targets before refCard could read them.
        if (possibleTargets != null && possibleTargets.Count > 0)
        {
            //if you have more than one target this only keeps the stats for the first, this might create problems in the future
            refCard = possibleTargets[0];
        }
        // Abilities that read previous targets keep the list. All others start from an empty list,
        // so drawCard and createCardInHand append to a clean list and the previous result is
        // replaced.
        if (targetCriteria.targetsAffected != TargetsAffected.previousAbilityTargets
            && targetCriteria.targetsAffected != TargetsAffected.previousAbilityFiltered)
        {
            possibleTargets = new List<CardScript>();
        }

        switch (chosenAbility)
        {
            case AbilityEffect.drawCard:
                // Each side draws through its own AddDrawCard call with the same factor; with
                // Both, the caster's side is queued first.
                if (playersAffected == PlayersAffected.Both || playersAffected == PlayersAffected.Self)
                {
                    AddDrawCard(manager, abilityData, abilityData.thisCard.isPlayer, multiplierFactor);
                }
                if (playersAffected == PlayersAffected.Both || playersAffected == PlayersAffected.Enemy)
                {
                    AddDrawCard(manager, abilityData, !abilityData.thisCard.isPlayer, multiplierFactor);
                }
                break;
            case AbilityEffect.discardWholeHand:
                PlayAnim(manager, abilityData, null);
                // The two flags are chosen by the side of thisCard, so the same playersAffected
                // setting selects the hands relative to whichever player owns the card.
                bool friendly = abilityData.thisCard.isPlayer ? SupportMethods.IsPlayerAffected(true, playersAffected) : SupportMethods.IsPlayerAffected(false, playersAffected);
                bool hostile = abilityData.thisCard.isPlayer ? SupportMethods.IsPlayerAffected(false, playersAffected) : SupportMethods.IsPlayerAffected(true, playersAffected);
                // The shared list becomes the discarded cards, so a following ability can act on
                // them.
                possibleTargets = manager.GetCardsInHandList(true, true, false, friendly, hostile);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddDiscardFromHand(possibleTargets[i], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.doDamage:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                // One value is computed against abilityData.targetCard and dealt to every target,
                // so a random roll is shared rather than rolled per target. With
                // RandomizedOnResolution only the minimum comes back, and maxDamage travels
                // separately in the DamageInfo.
                int dmg = GetValueFromCriteria(manager, damageCriteria.minDamage, damageCriteria.maxDamage, abilityData.thisCard, abilityData.targetCard, 
                    damageCriteria.valueOptions, multiplierFactor, refCard);
                DamageInfo dmgInfo = new DamageInfo(abilityData.thisCard, dmg, damageCriteria.damageType, damageCriteria.maxDamage, false);
                manager.DealMultiDamage(dmgInfo, possibleTargets, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                break;
            case AbilityEffect.doHeal:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                // As with damage, hp is computed once, and each target gets that same amount
                // through its own heal call.
                int hp = GetValueFromCriteria(manager, healCriteria.minValue, healCriteria.maxValue, abilityData.thisCard, abilityData.targetCard,
                    healCriteria.valueOptions, multiplierFactor, refCard);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.HealOneCharacter(abilityData.thisCard, possibleTargets[i], hp, 
                        abilityData.priority, checkIfCasterInPlay, HealType.Normal, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.buffOthers:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                // The outer loop repeats the whole pass over the targets multiplierFactor times; a
                // factor of 2 with 3 targets queues six effects.
                for (int i = 0; i < multiplierFactor; i++)
                {
                    for (int j = 0; j < possibleTargets.Count; j++)
                    {
                        // A new instance for each application, adjusted from abilityData before it
                        // is queued. Options such as TargetAttack therefore read
                        // abilityData.targetCard, not the unit being buffed.
                        CardEffect newBuffEffect = buffEffect.GetNewInstanceOfThisEffect();
                        AdjustCardEffect(ref newBuffEffect, abilityData);
                        // Effects from whileInPlay or whileInPlayVariable abilities are marked
                        // extrinsic and record thisCard as enchantingCard, which the source checks
                        // below rely on.
                        newBuffEffect.extrinsic = abilityData.whileInPlay || abilityData.whileInPlayVariable;
                        newBuffEffect.extrinsicVariable = abilityData.whileInPlayVariable;
                        newBuffEffect.enchantingCard = abilityData.thisCard;
                        // For whileInPlay, a target that already holds an extrinsic effect from
                        // thisCard is skipped, so a repeated trigger does not add the same effect
                        // again.
                        if (!(abilityData.whileInPlay && possibleTargets[j].ContainsExtrinsicEffectFrom(abilityData.thisCard)))
                        {
                            manager.AddEffect(possibleTargets[j], newBuffEffect, abilityData.priority,
                            checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                        }
                    }
                }
                // For whileInPlayVariable, each unit in play that holds an effect from thisCard
                // but is no longer in the target list gets a removeExtrinsic effect, so the buff
                // follows the current target set. These removals pass false for both the
                // caster-in-play check and blockPlayerActions.
                if (abilityData.whileInPlayVariable)
                {
                    List<CardScript> unitsInPlay = manager.GetUnitsInPlayRef();
                    // One removal effect object is queued for every unit that needs it.
                    CardEffect removeBuffEffect = new CardEffect();
                    removeBuffEffect.buffType = BuffType.removeExtrinsic;
                    removeBuffEffect.enchantingCard = abilityData.thisCard;
                    for (int i = 0; i < unitsInPlay.Count; i++)
                    {
                        if (!possibleTargets.Contains(unitsInPlay[i]) && unitsInPlay[i].ContainsExtrinsicEffectFrom(abilityData.thisCard))
                        {
                            manager.AddEffect(unitsInPlay[i], removeBuffEffect, abilityData.priority, false, abilityData.thisCard, false);
                        }
                    }
                }
                break;
            case AbilityEffect.buffSelf:
                // Here the targets only drive the loop and the value calculation; every effect is
                // added to thisCard.
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                AbilityData newAbilityData = abilityData.GetAbilityInstance();
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    CardEffect newBuffEffect = buffEffect.GetNewInstanceOfThisEffect();
                    // Setting targetCard for each target lets AdjustCardEffect read that target's
                    // stats. Example: two targets with attack 2 and 3, attackValueOptions
                    // TargetAttack and attackChange 0 give thisCard two buffs, +2 and +3.
                    newAbilityData.targetCard = possibleTargets[i];
                    newBuffEffect.enchantingCard = abilityData.thisCard;
                    newBuffEffect.extrinsic = abilityData.whileInPlay || abilityData.whileInPlayVariable;
                    newBuffEffect.extrinsicVariable = abilityData.whileInPlayVariable;
                    // Unlike buffOthers, the factor goes to AdjustCardEffect instead of repeating
                    // the loop, so it only changes amounts that use MinPlusMaxTimesMultiplier.
                    AdjustCardEffect(ref newBuffEffect, newAbilityData, multiplierFactor);
                    // The whileInPlay check looks at the target, while the effect itself is added
                    // to thisCard.
                    if (!(abilityData.whileInPlay && possibleTargets[i].ContainsExtrinsicEffectFrom(abilityData.thisCard)))
                    {
                        manager.AddEffect(abilityData.thisCard, newBuffEffect, abilityData.priority,
                        checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                    }
                }
                break;
            case AbilityEffect.summonBuffedUnit:
            case AbilityEffect.summonUnitDelayed:
            case AbilityEffect.summonUnit:
                PlayAnim(manager, abilityData, null);

                // GetCardToSummon runs again in each repetition, so a random pick can differ
                // between repetitions.
                for (int j = 0; j < multiplierFactor; j++)
                {
                    List<RawCardScript> cardsToSummon = GetCardToSummon(summonCriteria, abilityData, manager);

                    for (int i = 0; i < cardsToSummon.Count; i++)
                    {
                        // True when the unit goes to the player's board: a player card with
                        // isForEnemy true gives false, and an enemy card with isForEnemy true
                        // gives true.
                        bool isPlayer = abilityData.thisCard.isPlayer != summonCriteria.isForEnemy;
                        MinionManager minionManager = isPlayer ? manager.playerMinionManager : manager.enemyMinionManager;
                        // Default slot, kept for position options without a case below; those
                        // options log an error but still summon at this slot.
                        int slot = minionManager.GetNextSlotWithoutDisplacing();

                        switch (summonCriteria.createAtPos)
                        {
                            case PositionOption.self:
                                slot = minionManager.GetNextSlotToCard(abilityData.thisCard);
                                break;
                            case PositionOption.cardTarget:
                                slot = minionManager.GetNextSlotToCard(abilityData.targetCard);
                                break;
                            case PositionOption.friendlyHero:
                                slot = minionManager.GetNextSlotToCard(manager.GetHero(abilityData.thisCard.isPlayer));
                                break;
                            default:
                                CustomDebug.LogError("summonUnit with unsupported summonCriteria.createAtPos");
                                break;
                        }
                        Vector2 summonPos = GetPos(manager, abilityData, null, summonCriteria.createAtPos).position;
                        //will slow here until summon has resolved
                        int priority = chosenAbility == AbilityEffect.summonUnitDelayed ? 3 : abilityData.priority;
                        // Only summonUnit summons without a buff; summonBuffedUnit and
                        // summonUnitDelayed both attach an instance of buffEffect adjusted from
                        // abilityData.
                        if (chosenAbility == AbilityEffect.summonUnit)
                        {
                            manager.AddSummonUnit(cardsToSummon[i], slot, isPlayer, priority, checkIfCasterInPlay, abilityData.thisCard, null, abilityData.blockPlayerActions);
                        } else
                        {
                            CardEffect newBuffEffect = buffEffect.GetNewInstanceOfThisEffect();
                            AdjustCardEffect(ref newBuffEffect, abilityData); 
                            newBuffEffect.enchantingCard = abilityData.thisCard;
                            manager.AddSummonUnit(cardsToSummon[i], slot, isPlayer,  priority, checkIfCasterInPlay, abilityData.thisCard, newBuffEffect, abilityData.blockPlayerActions);
                        }
                        
                    }
                }
                break;
            case AbilityEffect.destroy:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                // The death counts as ability when an acting card exists and is not a spell type;
                // a null acting card or a spell gives tactic.
                UnitDeathType deathType = abilityData.actingCard != null && !SupportMethods.IsSpellType(abilityData.actingCard.cardType) ? UnitDeathType.ability : UnitDeathType.tactic;
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.DestroyUnit(abilityData.actingCard, possibleTargets[i], abilityData.priority, deathType, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.autoPlayFromHand:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // Passes false in place of checkIfCasterInPlay and uses actingCard as the
                    // source, where most branches pass thisCard.
                    manager.AddAutoPlayFromHand(possibleTargets[i], abilityData.priority, false, abilityData.actingCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.jam:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.JamUnit(possibleTargets[i], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.stun:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddStun(possibleTargets[i], abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.resetActions:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddResetActions(possibleTargets[i], abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.createCardInHand:
                PlayAnim(manager, abilityData, null);
                // Each created card is added to the shared list, so a following ability can act on
                // the new cards; the hand is thisCard's side unless isForEnemy flips it.
                for (int j = 0; j < multiplierFactor; j++)
                {
                    List<RawCardScript> cardsToSummon = GetCardToSummon(summonCriteria, abilityData, manager);
                    for (int i = 0; i < cardsToSummon.Count; i++)
                    {
                        // Positions are looked up for each card; options such as
                        // nextFriendlyMinionSpot create a new marker object on every lookup.
                        Vector2 createPos = GetPos(manager, abilityData, null, summonCriteria.createAtPos).position;
                        Vector2 movePos = GetPos(manager, abilityData, null, summonCriteria.moveToPos).position;
                        CardScript createdCard = manager.AddNewCardToHand(cardsToSummon[i], abilityData.thisCard,
                        abilityData.thisCard.isPlayer != summonCriteria.isForEnemy, createPos, movePos, abilityData.priority, abilityData.blockPlayerActions);
                        possibleTargets.Add(createdCard);
                    }
                }
                break;
            case AbilityEffect.copyUnitInCemetery:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.CopyUnitInCemetery(possibleTargets[i], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;

            case AbilityEffect.buffHand:
                // A whileInPlay hand buff only applies when the acting card is thisCard itself;
                // any other trigger ends PlayAbility here.
                if (abilityData.whileInPlay && abilityData.actingCard != abilityData.thisCard) return;
                PlayAnim(manager, abilityData, null);
                HandEffect handEffect = handBuff.GetNewInstanceOfThisEffect();
                handEffect.cardEffect.enchantingCard = abilityData.thisCard;
                // With Both, the same HandEffect object is queued for each side.
                if (handBuff.playersAffected == PlayersAffected.Self || handBuff.playersAffected == PlayersAffected.Both)
                {
                    manager.AddHandEffect(abilityData.thisCard.isPlayer, handEffect, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                if (handBuff.playersAffected == PlayersAffected.Enemy || handBuff.playersAffected == PlayersAffected.Both)
                {
                    manager.AddHandEffect(!abilityData.thisCard.isPlayer, handEffect, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.recallToOwnerHand:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // Each target returns to the hand of its own side.
                    manager.AddRecallToHand(possibleTargets[i], possibleTargets[i].isPlayer, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.recallToCasterHand:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // Targets go to the acting card's side instead, so a unit from the other side
                    // can end up in the acting side's hand.
                    manager.AddRecallToHand(possibleTargets[i], abilityData.actingCard.isPlayer, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.transformUnit:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // Fetched once per target, so each target can become a different random card.
                    // Only the first entry is used, and a target is skipped when no card
                    // qualifies.
                    List<RawCardScript> cardsToSummon = GetCardToSummon(summonCriteria, abilityData, manager);
                    if (cardsToSummon.Count > 0)
                    {
                        manager.AddTransformCard(possibleTargets[i], cardsToSummon[0], 
                            abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, summonCriteria.keepEffects, abilityData.blockPlayerActions);
                    }
                }
                break;
            case AbilityEffect.transformSelf:
                // possibleTargets here is the empty list from the reset or the previous targets,
                // depending on targetCriteria; the transform applies to actingCard, not thisCard.
                PlayAnim(manager, abilityData, possibleTargets);
                List<RawCardScript> possibleCards = GetCardToSummon(summonCriteria, abilityData, manager);
                if (possibleCards.Count > 0)
                {
                    manager.AddTransformCard(abilityData.actingCard, possibleCards[0],
                        abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, summonCriteria.keepEffects, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.discardFromHand:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddDiscardFromHand(possibleTargets[i], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.buffMana:
                PlayAnim(manager, abilityData, null);
                // Only the caster's side gets manaBuff; playersAffected is not read here.
                manager.AddManaBuff(abilityData.thisCard.isPlayer, manaBuff, abilityData.priority, abilityData.blockPlayerActions);
                break;
            case AbilityEffect.stealFromHand:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                // The animation gets no target list, so abilityTarget positions cannot be used by
                // this ability.
                PlayAnim(manager, abilityData, null);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddStealFromHand(possibleTargets[i], abilityData.actingCard, abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.exchangeSelfForMinion:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, null);
                // Only the first target is exchanged, and actingCard fills both of the first two
                // arguments of the manager call.
                if (possibleTargets.Count > 0)
                {
                    manager.AddExchangeMinions(abilityData.actingCard, abilityData.actingCard, possibleTargets[0], abilityData.priority, abilityData.blockPlayerActions);
                } else
                {
                    CustomDebug.LogWarning("Couldn't find target minion for exchangeSelfForMinion ability");
                }
                break;
            case AbilityEffect.exchangeRandomFriendlyMinion:
                PlayAnim(manager, abilityData, null);
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                // A second search for one minion on thisCard's side, separate from targetCriteria.
                List<CardScript> targetMinion = GetTargets(manager, GetRandomFriendlyMinionCriteria(), abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                // If both searches find a card, the friendly minion is exchanged with the first
                // target. If only the friendly minion is found, it is stolen. If only targets are
                // found, the first target is stolen. If neither is found, nothing is queued.
                if (targetMinion.Count > 0)
                {
                    if (possibleTargets.Count > 0)
                    {
                        manager.AddExchangeMinions(abilityData.actingCard, targetMinion[0], possibleTargets[0], abilityData.priority, abilityData.blockPlayerActions);
                    }
                    else
                    {
                        manager.AddStealMinion(targetMinion[0], abilityData.priority, abilityData.blockPlayerActions);
                    }
                } else if (possibleTargets.Count > 0)
                {
                    manager.AddStealMinion(possibleTargets[0], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.stealMinion:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddStealMinion(possibleTargets[i], abilityData.priority, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.forceAttack:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    manager.AddForceAttack(possibleTargets[i], abilityData.priority, 
                        checkIfCasterInPlay, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            case AbilityEffect.disappearUnit:
                possibleTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                PlayAnim(manager, abilityData, possibleTargets);
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    // Passes false for the caster-in-play check, whatever checkIfCasterInPlay
                    // holds.
                    manager.AddDisappearUnit(possibleTargets[i], abilityData.priority, false, abilityData.thisCard, abilityData.blockPlayerActions);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only damage, heal and buffOthers are checked for targets, returning false when GetTargets
    /// finds none; every other ability reports true. GetTargets may draw random numbers when
    /// trimming to maxTargets, so this check can use up rolls from the manager.
    /// </summary>
    public bool CanPlayAbility(BattleManager manager, AbilityData abilityData)
    {

        List<CardScript> validTargets = new List<CardScript>();
        switch (chosenAbility)
        {
            case AbilityEffect.drawCard:
                //there is no valid target check for drawCard, even if effect works 
                return true;
            case AbilityEffect.doDamage:
                //if there are no valid targets the ability will do nothing
                validTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                return validTargets.Count > 0;
            case AbilityEffect.doHeal:
                validTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                return validTargets.Count > 0;
            case AbilityEffect.buffOthers:
                validTargets = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                return validTargets.Count > 0;
            case AbilityEffect.summonUnit:
                //you can always summon or create a card
                return true;
            default:
                return true;
        }
    }

    /// <summary>
    /// Builds a candidate list from criteria.targetsAffected, filters it with
    /// FilterMethods.CheckIfMeetsCriteria, drops cards sharing thisCard's raw data when asked, and
    /// trims the result to maxTargets. Kinds with no branch below leave the candidate list empty
    /// and return an empty list.
    /// </summary>
    public static List<CardScript> GetTargets (BattleManager manager, TargetCriteria criteria, CardScript thisCard, CardScript actingCard, CardScript targetCard)
    {
        //only things with targetsAffected != any ALWAYS return a certain target, doesn't apply multipleChecks
        List<CardScript> cardsToCheck = new List<CardScript>();
        if (criteria.targetsAffected == TargetsAffected.self)
        {
            cardsToCheck.Add(thisCard);
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.target)
        {
            // A missing target gives an empty list, which callers treat as having no targets.
            if (targetCard != null)
            {
                cardsToCheck.Add(targetCard);
            }
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.friendlyHero)
        {
            // Heroes here are chosen relative to actingCard, while the filtered kinds below use
            // thisCard's side.
            cardsToCheck.Add(manager.GetHero(actingCard.isPlayer));
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.enemyHero)
        {
            cardsToCheck.Add(manager.GetHero(!actingCard.isPlayer));
            return cardsToCheck;
        }
        // Unlike target, this kind falls through, so the target card still has to pass the
        // criteria filter.
        if (criteria.targetsAffected == TargetsAffected.targetIfMeetsCriteria)
        {
            if (targetCard != null)
            {
                cardsToCheck.Add(targetCard);
            }
        }
        if (criteria.targetsAffected == TargetsAffected.actingCard)
        {
            cardsToCheck.Add(actingCard);
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.attacker)
        {
            cardsToCheck.Add(actingCard);
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.abilityOwner)
        {
            CustomDebug.LogError("GetTargets with TargetsAffected = abilityOwner not tested");
            cardsToCheck.Add(actingCard);
            return cardsToCheck;
        }
        if (criteria.targetsAffected == TargetsAffected.previousAbilityTargets)
        {
            CustomDebug.Log("GetTargets for previousAbilityTargets " + BattleManager.previousAbilityTargets.Count);
            // Returns the shared list itself, so a caller that changes the result also changes the
            // stored previous targets.
            return BattleManager.previousAbilityTargets;
        }

        if (criteria.targetsAffected == TargetsAffected.previousAbilityFiltered)
        {
            CustomDebug.Log("Filtered previousAbilityTargets " + BattleManager.previousAbilityTargets.Count);
            // The filtering below builds a new list, so the shared one is only read.
            cardsToCheck = BattleManager.previousAbilityTargets;
        }

        if (criteria.targetsAffected == TargetsAffected.Any)
        {
            // All units in play, returned unfiltered and without the maxTargets limit.
            return manager.GetUnitsInPlayList(true, true, true, true, false);
        }

        if (criteria.targetsAffected == TargetsAffected.inHandFiltered)
        {
            // Friendly and enemy flags become player-side and other-side flags through
            // thisCard.isPlayer. Example: for an enemy card with friendlyUnits true and enemyUnits
            // false, the first side flag is false and the second true, which selects the enemy
            // card's own side.
            cardsToCheck = manager.GetCardsInHandList(criteria.includeMinions, criteria.includeSpells, false,
                (thisCard.isPlayer && criteria.friendlyUnits) || (!thisCard.isPlayer && criteria.enemyUnits), (thisCard.isPlayer && criteria.enemyUnits) || (!thisCard.isPlayer && criteria.friendlyUnits));
        }
        if (criteria.targetsAffected == TargetsAffected.inCemeteryFiltered)
        {
            cardsToCheck = manager.GetCardsInCemetery(criteria.includeMinions, criteria.includeSpells, false,
                (thisCard.isPlayer && criteria.friendlyUnits) || (!thisCard.isPlayer && criteria.enemyUnits), (thisCard.isPlayer && criteria.enemyUnits) || (!thisCard.isPlayer && criteria.friendlyUnits));
        }
        if (criteria.targetsAffected == TargetsAffected.inDeckFiltered)
        {
            cardsToCheck = manager.GetCardsInDeck(criteria.includeMinions, criteria.includeSpells,
                (thisCard.isPlayer && criteria.friendlyUnits) || (!thisCard.isPlayer && criteria.enemyUnits), (thisCard.isPlayer && criteria.enemyUnits) || (!thisCard.isPlayer && criteria.friendlyUnits));
        }
        if (criteria.targetsAffected == TargetsAffected.allFiltered)
        {
            // The last argument is false here and true for inPlayOrDyingFiltered, the only
            // difference between the two kinds.
            cardsToCheck = manager.GetUnitsInPlayList(criteria.includeHero, criteria.includeMinions,
                (thisCard.isPlayer && criteria.friendlyUnits) || (!thisCard.isPlayer && criteria.enemyUnits), (thisCard.isPlayer && criteria.enemyUnits) || (!thisCard.isPlayer && criteria.friendlyUnits),false);
        }
        if (criteria.targetsAffected == TargetsAffected.inPlayOrDyingFiltered)
        {
            cardsToCheck = manager.GetUnitsInPlayList(criteria.includeHero, criteria.includeMinions,
                (thisCard.isPlayer && criteria.friendlyUnits) || (!thisCard.isPlayer && criteria.enemyUnits), (thisCard.isPlayer && criteria.enemyUnits) || (!thisCard.isPlayer && criteria.friendlyUnits), true);
        }
        if (criteria.targetsAffected == TargetsAffected.adjacentToSelfIfMeetsCriteria)
        {
            // The adjacent kinds gather neighbours without side flags; any restriction comes from
            // the filter below.
            cardsToCheck = manager.GetAdjacentUnits(thisCard);
        }
        if (criteria.targetsAffected == TargetsAffected.adjacentToTargetIfMeetsCriteria)
        {
            if (targetCard != null)
            {
                // Without a target the candidate list stays empty.
                cardsToCheck = manager.GetAdjacentUnits(targetCard);
            }
        }
        if (criteria.targetsAffected == TargetsAffected.adjacentToFriendlyWarlordIfMeetsCriteria)
        {
            cardsToCheck = manager.GetAdjacentUnits(manager.GetHero(thisCard.isPlayer));
        }
        if (criteria.targetsAffected == TargetsAffected.adjacentToEnemyWarlordIfMeetsCriteria)
        {
            cardsToCheck = manager.GetAdjacentUnits(manager.GetHero(!thisCard.isPlayer));
        }
        //loops to double-check everything listed on cardsToCheck, meaning changes how many cards possibleTargets have
        List<CardScript> possibleTargets = new List<CardScript>();
        for (int i = 0; i < cardsToCheck.Count; i++)
        {
            // thisCard and targetCard go to the filter so the criteria can compare each candidate
            // with them.
            if (FilterMethods.CheckIfMeetsCriteria(thisCard, cardsToCheck[i], targetCard, criteria))
            {
                possibleTargets.Add(cardsToCheck[i]);
            }
        }
        if (criteria.excludeSimilarCards)
        {
            // Removes candidates whose rawCardData equals thisCard's, which includes thisCard
            // itself when it is a candidate.
            possibleTargets = possibleTargets.Where(unit => unit.rawCardData != thisCard.rawCardData).ToList();
        }
        // Trimming only happens when there are more candidates than maxTargets, so the loops below
        // stay inside the list; a maxTargets of 0 means no limit.
        if (criteria.maxTargets > 0 && possibleTargets.Count > criteria.maxTargets)
        {
            List<CardScript> newPossibleTargets = new List<CardScript>();
            switch (criteria.targetSelectMethod)
            {
                case TargetSelectMethod.highestAttack:
                    // Example: attacks 5, 2 and 4 with maxTargets 2 keep the 5 and the 4; ties
                    // keep candidate order because LINQ ordering is stable.
                    possibleTargets = possibleTargets.OrderByDescending(unit => unit.currentAttack).ToList();
                    for (int i = 0; i < criteria.maxTargets; i++)
                    {
                        newPossibleTargets.Add(possibleTargets[i]);
                    }
                    break;
                case TargetSelectMethod.highestValueInPlay:
                    possibleTargets = possibleTargets.OrderByDescending(unit => unit.GetValueInPlay()).ToList();
                    for (int i = 0; i < criteria.maxTargets; i++)
                    {
                        newPossibleTargets.Add(possibleTargets[i]);
                    }
                    break;
                case TargetSelectMethod.lowestValueInPlay:
                    possibleTargets = possibleTargets.OrderBy(unit => unit.GetValueInPlay()).ToList();
                    for (int i = 0; i < criteria.maxTargets; i++)
                    {
                        newPossibleTargets.Add(possibleTargets[i]);
                    }
                    break;
                case TargetSelectMethod.lastAdded:
                    //since we add stuff from oldest to youngest, staring from the last add, everything should be added in the order they were summoned 
                    for (int i = possibleTargets.Count - 1; i >= Mathf.Max(0, possibleTargets.Count - criteria.maxTargets); i--)
                    {
                        newPossibleTargets.Add(possibleTargets[i]);
                    }
                    break;
                
                default:
                    //random
                    for (int i = 0; i < criteria.maxTargets; i++)
                    {
                        // Picks without repeats: each chosen card is removed, so the next roll
                        // covers one fewer. Example: 4 candidates with maxTargets 2 roll an index
                        // among four and then among the three left.
                        int chosenTargetIndex = manager.GetRandomInt(0, possibleTargets.Count);
                        newPossibleTargets.Add(possibleTargets[chosenTargetIndex]);
                        CustomDebug.Log("Add random target with randomInt " + chosenTargetIndex);
                        possibleTargets.RemoveAt(chosenTargetIndex);
                    }
                    break;
            }
            // Candidates beyond the limit are dropped along with the sorted list.
            possibleTargets = newPossibleTargets;
            newPossibleTargets = null;
        }

        return possibleTargets;
    }

    /// <summary>
    /// Queues each configured animation on the manager: once per ability target when any of its
    /// positions is abilityTarget, and once otherwise. A null target list combined with an
    /// abilityTarget animation logs an error and returns, so later animations in the list are not
    /// queued either.
    /// </summary>
    private void PlayAnim (BattleManager manager, AbilityData abilityData, List<CardScript> abilityTargets)
    {
        for (int i = 0; i < cardAnimations.Count; i++)
        {
            if (cardAnimations[i] == null) continue;
            // Friendly and enemy boards are chosen by thisCard's side.
            MinionManager friendlyManager = abilityData.thisCard.isPlayer ? manager.playerMinionManager : manager.enemyMinionManager;
            MinionManager enemyManager = abilityData.thisCard.isPlayer ? manager.enemyMinionManager : manager.playerMinionManager;
            // The next, second and third slot options are checked with IsAvailableSlot(1), (2) and
            // (3); on the enemy side only the next slot option is checked.
            if ((cardAnimations[i].animInfo.startPosOption == PositionOption.nextFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(1)) ||
                (cardAnimations[i].animInfo.endPosOption == PositionOption.nextFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(1)) ||
                (cardAnimations[i].animInfo.startPosOption == PositionOption.nextEnemyMinionSpot && !enemyManager.IsAvailableSlot(1)) ||
                (cardAnimations[i].animInfo.endPosOption == PositionOption.nextEnemyMinionSpot && !enemyManager.IsAvailableSlot(1)))
            {
                continue;
            }
            if ((cardAnimations[i].animInfo.startPosOption == PositionOption.secondFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(2)) ||
                (cardAnimations[i].animInfo.endPosOption == PositionOption.secondFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(2)))
            {
                continue;
            }
            if ((cardAnimations[i].animInfo.startPosOption == PositionOption.thirdFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(3)) ||
                (cardAnimations[i].animInfo.endPosOption == PositionOption.thirdFriendlyMinionSpot && !friendlyManager.IsAvailableSlot(3)))
            {
                continue;
            }
            if (cardAnimations[i].animInfo.startPosOption == PositionOption.abilityTarget || cardAnimations[i].animInfo.endPosOption == PositionOption.abilityTarget
                || cardAnimations[i].animInfo.pointTowardsOption == PositionOption.abilityTarget)
            {
                if (abilityTargets == null)
                {
                    CustomDebug.LogError("Trying to cast anim with start or end position in abilityTarget, but there are no abilityTargets defined");
                    return;
                }
                for (int j = 0; j < abilityTargets.Count; j++)
                {
                    Transform startPos = GetPos(manager, abilityData, abilityTargets[j], cardAnimations[i].animInfo.startPosOption);
                    // Reuses the start transform when start and end share an option, which avoids
                    // a second GetPos call that could create another marker object.
                    Transform endPos = cardAnimations[i].animInfo.startPosOption != cardAnimations[i].animInfo.endPosOption ?
                        GetPos(manager, abilityData, abilityTargets[j], cardAnimations[i].animInfo.endPosOption) : startPos;
                    Transform pointPos = cardAnimations[i].animInfo.pointTowardsOption != PositionOption.none ?
                        GetPos(manager, abilityData, abilityTargets[j], cardAnimations[i].animInfo.pointTowardsOption) : null;
                    // Only the animation for the last target can pause actions, so at most one
                    // pause is requested per configured animation.
                    bool pauseActions = j == abilityTargets.Count - 1 ? cardAnimations[i].animInfo.pauseDuringAnim : false;
                    // The argument j > 2 is true from the fourth target on.
                    manager.AddCardAnim(cardAnimations[i].animInfo, startPos, endPos, pointPos, pauseActions, abilityData.priority, checkIfCasterInPlay, abilityData.thisCard, abilityTargets[j], j > 2, abilityData.blockPlayerActions);
                }
            }
            else
            {
                Transform startPos = GetPos(manager, abilityData, null, cardAnimations[i].animInfo.startPosOption);
                Transform endPos = cardAnimations[i].animInfo.startPosOption != cardAnimations[i].animInfo.endPosOption ?
                    GetPos(manager, abilityData, null, cardAnimations[i].animInfo.endPosOption) : startPos;
                Transform pointPos = cardAnimations[i].animInfo.pointTowardsOption != PositionOption.none ?
                    GetPos(manager, abilityData, null, cardAnimations[i].animInfo.pointTowardsOption) : null;
                // Animations that are not aimed at targets pass abilityData.targetCard as their
                // target.
                manager.AddCardAnim(cardAnimations[i].animInfo, startPos, endPos, pointPos, cardAnimations[i].animInfo.pauseDuringAnim, abilityData.priority, 
                    checkIfCasterInPlay, abilityData.thisCard, abilityData.targetCard, false, abilityData.blockPlayerActions);
            }
        }
    }

    /// <summary>
    /// Returns the raw cards to summon, create or transform into. An explicit unitsToSummon list
    /// gives all of its entries with summonAllTargets, or one random entry otherwise. Without that
    /// list it uses targetCriteria and narrows the result to one random card unless
    /// summonAllTargets is set. The result can be empty, and callers check Count before using it.
    /// </summary>
    private List<RawCardScript> GetCardToSummon (SummonCriteria summonCriteria, AbilityData abilityData, BattleManager manager)
    {
        List<RawCardScript> cardsToSummon = new List<RawCardScript>();
        int rand;
        if (summonCriteria.unitsToSummon.Length > 0)
        {
            if (summonCriteria.summonAllTargets)
            {
                for (int i = 0; i < summonCriteria.unitsToSummon.Length; i++)
                {
                    cardsToSummon.Add(summonCriteria.unitsToSummon[i]);
                }
            }
            else
            {
                rand = manager.GetRandomInt(0, summonCriteria.unitsToSummon.Length);
                cardsToSummon.Add(summonCriteria.unitsToSummon[rand]);
            }
            
        } else
        {
            if (summonCriteria.chooseCardInPlay)
            {
                // Uses the ability's own targetCriteria, the same one that picks targets, and
                // collects the raw data of each card found.
                List<CardScript> validTargetsInPlay = GetTargets(manager, targetCriteria, abilityData.thisCard, abilityData.actingCard, abilityData.targetCard);
                CustomDebug.Log("validTargetsInPlay.Count " + validTargetsInPlay.Count);
                for (int i = 0; i < validTargetsInPlay.Count; i++)
                {
                    cardsToSummon.Add(validTargetsInPlay[i].rawCardData);
                }
            } else
            {
                // The pool comes from manager.playerData for either side; cards marked
                // cantBeRandomlyCreated are left out.
                for (int i = 0; i < manager.playerData.fullCardCollection.Count; i++)
                {
                    if (FilterMethods.CheckIfRawCardMeetsCriteria(manager.playerData.fullCardCollection[i],  targetCriteria) &&
                        !manager.playerData.fullCardCollection[i].cantBeRandomlyCreated)
                    {
                        cardsToSummon.Add(manager.playerData.fullCardCollection[i]);
                    }
                }
            }
            
            // Example: 12 cards qualify and summonAllTargets is false, so one index among the
            // twelve is rolled and the list shrinks to that card.
            if (cardsToSummon.Count > 0 && !summonCriteria.summonAllTargets)
            {
                rand = manager.GetRandomInt(0, cardsToSummon.Count);
                RawCardScript chosenCard = cardsToSummon[rand];
                cardsToSummon = new List<RawCardScript>();
                cardsToSummon.Add(chosenCard);
            }
        }
        return cardsToSummon;
    }


    /// <summary>
    /// Maps a PositionOption to a Transform for animations and summon positions. Card options read
    /// the card image, board options read objects owned by the manager, and options without a case
    /// fall back to the friendly hero's image.
    /// </summary>
    public static Transform GetPos (BattleManager manager, AbilityData abilityData, CardScript abilityTarget, PositionOption posOption)
    {
        switch (posOption)
        {
            case PositionOption.self:
                return abilityData.thisCard.cardImage.transform;
            case PositionOption.cardTarget:
                // Requires abilityData.targetCard; abilityTarget likewise requires the target
                // argument, which PlayAnim only supplies in its per-target loop.
                return abilityData.targetCard.cardImage.transform;
            case PositionOption.abilityTarget:
                return abilityTarget.cardImage.transform;

            case PositionOption.friendlyHero:
                return manager.GetHero(abilityData.thisCard.isPlayer).cardImage.transform;
            case PositionOption.enemyHero:
                return manager.GetHero(!abilityData.thisCard.isPlayer).cardImage.transform;
            case PositionOption.boardCenter:
                return manager.transform;
            case PositionOption.cemetery:
                return manager.cemeteryManager.transform;
            case PositionOption.friendlyPower:
                return manager.activeSkillDesc.transform;
            case PositionOption.nextToCemetery:
                // Markers are looked up by name in the scene on each call, so objects with exactly
                // these names must exist.
                return GameObject.Find("NextToCemeteryMarker").transform;
            case PositionOption.nextToClock:
                return GameObject.Find("NextToClockMarker").transform;
            case PositionOption.friendlyMana:
                return abilityData.thisCard.isPlayer ? GameObject.Find("PlayerMana").transform : GameObject.Find("EnemyMana").transform;
            case PositionOption.enemyMana:
                return abilityData.thisCard.isPlayer ? GameObject.Find("EnemyMana").transform : GameObject.Find("PlayerMana").transform;
            case PositionOption.nextFriendlyMinionSpot:
                Vector2 freeMinionPos = abilityData.thisCard.isPlayer ? manager.playerMinionManager.GetNextSlotPos(Vector2.zero, 1) : manager.enemyMinionManager.GetNextSlotPos(Vector2.zero, 1);
                // Each call instantiates a new battleAnims.tempObject at the slot position from
                // GetNextSlotPos, so the animation has a Transform to aim at.
                GameObject tempObject1 = Object.Instantiate(manager.battleAnims.tempObject, freeMinionPos, Quaternion.identity);
                return tempObject1.transform;
            case PositionOption.nextEnemyMinionSpot:
                Vector2 freeOtherMinionPos = abilityData.thisCard.isPlayer ? manager.enemyMinionManager.GetNextSlotPos(Vector2.zero, 1) : manager.playerMinionManager.GetNextSlotPos(Vector2.zero, 1);
                GameObject tempObject1b = Object.Instantiate(manager.battleAnims.tempObject, freeOtherMinionPos, Quaternion.identity);
                return tempObject1b.transform;
            case PositionOption.secondFriendlyMinionSpot:
                Vector2 secondMinionPos = abilityData.thisCard.isPlayer ? manager.playerMinionManager.GetNextSlotPos(Vector2.zero, 2) : manager.enemyMinionManager.GetNextSlotPos(Vector2.zero, 2);
                GameObject tempObject2 = Object.Instantiate(manager.battleAnims.tempObject, secondMinionPos, Quaternion.identity);
                return tempObject2.transform;
            case PositionOption.thirdFriendlyMinionSpot:
                Vector2 thirdMinionPos = abilityData.thisCard.isPlayer ? manager.playerMinionManager.GetNextSlotPos(Vector2.zero, 3) : manager.enemyMinionManager.GetNextSlotPos(Vector2.zero, 3);
                GameObject tempObject3 = Object.Instantiate(manager.battleAnims.tempObject, thirdMinionPos, Quaternion.identity);
                return tempObject3.transform;
            case PositionOption.friendlyHand:
                return manager.GetPlayerHand(abilityData.thisCard.isPlayer).transform;
            case PositionOption.enemyHand:
                return manager.GetPlayerHand(!abilityData.thisCard.isPlayer).transform;
            case PositionOption.playerDeck:
                return manager.GetDeckManager(abilityData.thisCard.isPlayer).transform;
            case PositionOption.enemyDeck:
                return manager.GetDeckManager(!abilityData.thisCard.isPlayer).transform;
            default:
                return manager.GetHero(abilityData.thisCard.isPlayer).cardImage.transform;
        }
    }

    /// <summary>
    /// Turns the configured minimum and maximum into one number. The stat options use minValue as a
    /// factor, with 0 meaning the stat itself. MinPlusMaxTimesMultiplier and RandomizedOnResolution
    /// return at once, and the RefCard options keep minValue when refCard is null.
    /// </summary>
    public int GetValueFromCriteria(BattleManager manager, int minValue, int maxValue, CardScript thisCard, CardScript targetCard, ChooseValueOptions valueOptions,
        int multiplierFactor = 1, CardScript refCard = null)
    {
        int newValue = minValue;
        switch (valueOptions)
        {
            case ChooseValueOptions.Normal:
                if (minValue != maxValue)
                {
                    // Example: min 2 and max 4 call GetRandomInt(2, 5). The +1 lets 4 be rolled,
                    // since GetRandomInt(0, Count) serves as an index elsewhere. Equal bounds skip
                    // the roll.
                    newValue = manager.GetRandomInt(minValue, maxValue + 1);
                }
                break;
            case ChooseValueOptions.TargetAttack:
                // Example: a target attack of 3 with minValue 2 gives 6, while minValue 0 gives 3;
                // a non-null targetCard is required.
                newValue = minValue != 0 ? targetCard.currentAttack * minValue : targetCard.currentAttack;
                break;
            case ChooseValueOptions.TargetHealth:
                newValue = minValue != 0 ? targetCard.currentHealth * minValue : targetCard.currentHealth;
                break;
            case ChooseValueOptions.ThisCardAttack:
                newValue = minValue != 0 ? thisCard.currentAttack * minValue : thisCard.currentAttack;
                break;
            case ChooseValueOptions.ThisCardHealth:
                newValue = minValue != 0 ? thisCard.currentHealth * minValue : thisCard.currentHealth;
                break;
            case ChooseValueOptions.TargetDamage:
                // Damage taken is maximum health minus current health: 10 and 7 give 3.
                int targetDamage = targetCard.currentMaxHealth - targetCard.currentHealth;
                newValue = minValue != 0 ? targetDamage * minValue : targetDamage;
                break;
            case ChooseValueOptions.ThisCardDamage:
                int thisCardDamage = thisCard.currentMaxHealth - thisCard.currentHealth;
                newValue = minValue != 0 ? thisCardDamage * minValue : thisCardDamage;
                break;
            case ChooseValueOptions.MinPlusMaxTimesMultiplier:
                // Example: min 1, max 2 and factor 3 give 1 + 2 * 3 = 7.
                return minValue + maxValue * multiplierFactor;
            case ChooseValueOptions.RandomizedOnResolution:
                // Returns only the minimum; the caller passes the maximum separately, as doDamage
                // does in its DamageInfo.
                return minValue;
            case ChooseValueOptions.RefCardAttack:
                if (refCard != null)
                {
                    // Reads currentBaseAttack rather than currentAttack, unlike the other attack
                    // options, and ignores minValue.
                    newValue = refCard.currentBaseAttack;
                }
                break;
            case ChooseValueOptions.RefCardHealth:
                if (refCard != null)
                {
                    newValue = refCard.currentHealth;
                }
                break;
            case ChooseValueOptions.RefCardCost:
                if (refCard != null)
                {
                    newValue = refCard.currentCost;
                }
                break;
            default:
                break;
        }
        return newValue;
    }

    /// <summary>
    /// Fixes the values of a stat, cost or ability-cost buff at queue time and writes them back
    /// into the effect. Other buff types, and stats whose option is Normal, pass through untouched.
    /// </summary>
    private void AdjustCardEffect(ref CardEffect basicEffect, AbilityData abilityData, int multiplier = 1)
    {
        //we need to adjust new values for the changes to happen by the time of resolution
        if (basicEffect.buffType == BuffType.addStats || basicEffect.buffType == BuffType.changeCost || basicEffect.buffType == BuffType.changeAbilityCost)
        {
            if (basicEffect.attackValueOptions != ChooseValueOptions.Normal)
            {
                // The configured change becomes the minValue argument, so attackChange 2 with
                // ThisCardAttack on a card with attack 4 becomes 8.
                basicEffect.attackChange = NewBuffStat(basicEffect.attackValueOptions, basicEffect.attackChange, abilityData, multiplier);
            }
            if (basicEffect.healthValueOptions != ChooseValueOptions.Normal)
            {
                basicEffect.healthChange = NewBuffStat(basicEffect.healthValueOptions, basicEffect.healthChange, abilityData, multiplier);
            }
            if (basicEffect.costValueOptions != ChooseValueOptions.Normal)
            {
                basicEffect.costChange = NewBuffStat(basicEffect.costValueOptions, basicEffect.costChange, abilityData, multiplier);
            }
        }
    }

    /// <summary>
    /// Works like GetValueFromCriteria but reads stats from abilityData, and treats
    /// MinPlusMaxTimesMultiplier as minValue times multiplier with no maximum term. Options without
    /// a case, including the RefCard ones, return minValue unchanged.
    /// </summary>
    private int NewBuffStat(ChooseValueOptions valueOption, int minValue, AbilityData abilityData, int multiplier)
    {
        // Target-based options without a target log an error and give 0, so that stat of the buff
        // changes nothing.
        if (abilityData.targetCard == null)
        {
            if (valueOption == ChooseValueOptions.TargetAttack || valueOption == ChooseValueOptions.TargetDamage
                || valueOption == ChooseValueOptions.TargetHealth)
            {
                CustomDebug.LogError("No targetCard defined for buff from thisCard " + abilityData.thisCard);
                return 0;
            }
        }
        switch (valueOption)
        {
            case ChooseValueOptions.TargetAttack:
                return minValue != 0 ? abilityData.targetCard.currentAttack * minValue : abilityData.targetCard.currentAttack;
            case ChooseValueOptions.TargetDamage:
                int targetDamage = abilityData.targetCard.currentMaxHealth - abilityData.targetCard.currentHealth;
                return minValue != 0 ? targetDamage * minValue : targetDamage;
            case ChooseValueOptions.TargetHealth:
                return minValue != 0 ? abilityData.targetCard.currentHealth * minValue : abilityData.targetCard.currentHealth;
            case ChooseValueOptions.ThisCardAttack:
                return minValue != 0 ? abilityData.thisCard.currentAttack * minValue : abilityData.thisCard.currentAttack;
            case ChooseValueOptions.ThisCardDamage:
                int thisCardDamage = abilityData.thisCard.currentMaxHealth - abilityData.thisCard.currentHealth;
                return minValue != 0 ? thisCardDamage * minValue : thisCardDamage;
            case ChooseValueOptions.ThisCardHealth:
                return minValue != 0 ? abilityData.thisCard.currentHealth * minValue : abilityData.thisCard.currentHealth;
            case ChooseValueOptions.MinPlusMaxTimesMultiplier:
                // Example: healthChange 2 with multiplier 3 gives 6.
                return minValue * multiplier;
            default:
                CustomDebug.Log("NewBuffStat behaviour undefined for valueOption " + valueOption);
                return minValue;
        }
    }

    /// <summary>
    /// Estimates a value without rolling or using the manager. The stat options return the raw stat
    /// and, unlike GetValueFromCriteria, do not use minValue as a factor.
    /// </summary>
    public static int GetAverageValue(ChooseValueOptions valueOptions, int minValue, int maxValue, CardScript thisCard, CardScript targetCard, int multiplierFactor)
    {
        int newValue = 0;
        switch (valueOptions)
        {
            case ChooseValueOptions.TargetAttack:
                newValue = targetCard.currentAttack;
                break;
            case ChooseValueOptions.TargetDamage:
                newValue = targetCard.currentMaxHealth - targetCard.currentHealth;
                break;
            case ChooseValueOptions.TargetHealth:
                newValue = targetCard.currentHealth;
                break;
            case ChooseValueOptions.ThisCardAttack:
                newValue = thisCard.currentAttack;
                break;
            case ChooseValueOptions.ThisCardHealth:
                newValue = thisCard.currentHealth;
                break;
            case ChooseValueOptions.ThisCardDamage:
                newValue = thisCard.currentMaxHealth - thisCard.currentHealth;
                break;
            case ChooseValueOptions.MinPlusMaxTimesMultiplier:
                return minValue + maxValue * multiplierFactor;
            case ChooseValueOptions.Normal:
            default:
                // Midpoint rounded by Mathf.RoundToInt: 2 and 5 give 3.5, which rounds to 4, while
                // 1 and 4 give 2.5, which rounds to the even 2. Options without a case, such as
                // the RefCard ones, also land here.
                newValue = Mathf.RoundToInt((minValue + maxValue) / 2f);
                break;
        }
        return newValue;
    }

    /// <summary>
    /// Criteria for at most one minion on thisCard's side, used by exchangeRandomFriendlyMinion.
    /// targetSelectMethod keeps its default value, so GetTargets trims the candidates with
    /// whichever selection that value maps to.
    /// </summary>
    public TargetCriteria GetRandomFriendlyMinionCriteria ()
    {
        return new TargetCriteria()
        {
            targetsAffected = TargetsAffected.allFiltered,
            friendlyUnits = true,
            enemyUnits = false,
            includeHero = false,
            includeMinions = true,
            includeSpells = false,
            maxTargets = 1
        };
    }
}
