/*
 * Holds the live state of one card entity and derives its current values from three sources: the
 * static card data in rawCardData, the protected base flags and counters, and the lists of active
 * effects and enchantments. Boolean traits are read through the current properties, which combine
 * a base flag with any matching addTrait effect. Triggered abilities also count an enchantment
 * with the matching trigger. Numeric stats sum the matching effects' change fields onto a base and
 * floor the result at zero. The show properties merge static card flags with current state for
 * keyword info, and many getters read activeEffects without a null check, so it must be assigned
 * before they run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TMPro;

public class EntityScript : MonoBehaviour
{
    public TextMeshPro placeholderArt;
    public SpriteRenderer cardImage;
    /// <summary>
    /// Static card definition behind nearly every derived getter; apart from cardType, those
    /// getters read it without a null check, so it must be assigned first.
    /// </summary>
    public RawCardScript rawCardData {get;set;}
    public CardScript parentEntity {get;set;}

    public string cardName
    {
        get{ return rawCardData.cardName;}
    }

    public CardTypeOptions cardType
    {
        // A missing card definition falls back to Minion here instead of failing.
        get{ if(rawCardData) {return rawCardData.cardType;} else {return CardTypeOptions.Minion;}}
    }

    public Keyword cardRace
    {
        get
        {
            //doing it backwards, since first activeEffect is 'base', most important
            for (int i = activeEffects.Count - 1; i >=0 ; i--)
            {
                // Scanning from the end means the highest-index changeRace effect wins: with
                // effects [changeRace A, changeRace B] the race is B.
                if (activeEffects[i].buffType == BuffType.changeRace)
                    return activeEffects[i].newRace;
            }
            // With no changeRace effect, the race stored on the card data is used.
            return rawCardData.keyword;
        }
    }

    public SpellType spellType
    {
        get {return rawCardData.spellType;}
    }
    public DamageType attackDamageType
    {
        get {return rawCardData.attackDamageType;}
    }
    public bool isPlayer {get;set;}

    public int orderInPlay {get; set;}

    public int attacksThisTurn {get; protected set;}
    public bool sneak {get; protected set;}
    public bool covert {get; protected set;}
    public bool fast {get; protected set;}
    public bool coward {get; protected set;}
    public bool stealth {get; protected set;}
    public bool stunned {get; protected set;}
    public bool waitToMissStunnedTurn {get; protected set;}
    public bool syphon {get; protected set;}
    public SummonSickness summonSickness {get; protected set;}

    public bool hasSummonSickness
    {
        get
        {
            // True only for the summonSickness value of the enum; any other SummonSickness value
            // gives false.
            return summonSickness == SummonSickness.summonSickness;
        }
    }
    public bool jammed {get; protected set;}
    public bool cantAttack {get; protected set;}
    public bool tainted {get; protected set;}
    public bool frontLine {get; protected set;}
    public bool unstoppable {get; protected set;}
    public bool flying {get; protected set;}
    public bool poisoned {get; protected set;}
    public bool growth {get; protected set;}
    public bool bloodThirst {get; protected set;}
    public bool dropPod {get; protected set;}
    public bool shield {get; protected set;}
    public bool unstunnable {get; protected set;}
    public bool alwaysPerfection {get; protected set;}
    public bool doubleRage {get; protected set;}
    public bool invulnerable {get; protected set;}
    public bool corrupt {get; protected set;}
    public bool giantKiller {get; protected set;}
    public int cleave {get; protected set;}
    public bool berzerk {get; protected set;}
    public int maintenance {get; protected set;}
    public bool poisonous {get; protected set;}
    public bool whileInPlay {get; protected set;}
    public int survivor {get; protected set;}
    public bool survivorSpent {get; protected set;}
    public bool triggeredAbility {get; protected set;}
    public bool flank {get; protected set;}

    //for things without native backlash, can add via enchantment
    public bool currentBacklash
    {
        get
        {
            // Because && binds tighter than ||, a jam suppresses only the card's native backlash;
            // an enchantment with a ThisUnitDeath trigger still gives backlash while jammed.
            return rawCardData.HasBacklash() && !jammed || HasEnchantment(AbilityTrigger.ThisUnitDeath);
        }
    }
    public bool currentSyphon
    {
        get
        {
            // Each of these traits is the entity's own base flag or any addTrait effect naming the
            // trait, so removing the effect removes the trait unless the base flag is also set.
            return syphon || HasActiveEffect(DefinedTrait.syphon);
        }
    }
    public bool currentCovert
    {
        get
        {
            return covert || HasActiveEffect(DefinedTrait.covert);
        }
    }
    public bool currentCoward
    {
        get
        {
            return coward || HasActiveEffect(DefinedTrait.coward);
        }
    }
    public bool currentSneak
    {
        get
        {
            return sneak || HasActiveEffect(DefinedTrait.sneak);
        }
    }
    public bool currentFast
    {
        get
        {
            return fast || HasActiveEffect(DefinedTrait.fast);
        }
    }
    public bool currentCantAttack
    {
        get
        {
            return cantAttack || HasActiveEffect(DefinedTrait.cantAttack);
        }
    }
    public bool currentTainted
    {
        get
        {
            return tainted || HasActiveEffect(DefinedTrait.tainted);
        }
    }
    public bool currentFrontLine
    {
        get
        {
            return frontLine || HasActiveEffect(DefinedTrait.frontLine);
        }
    }
    public bool currentUnstoppable
    {
        get
        {
            return unstoppable || HasActiveEffect(DefinedTrait.unstoppable);
        }
    }
    public bool currentFlying
    {
        get
        {
            return flying || HasActiveEffect(DefinedTrait.flying);
        }
    }
    public bool currentPoisoned
    {
        get
        {
            return poisoned || HasActiveEffect(DefinedTrait.poisoned);
        }
    }
    public bool currentGrowth
    {
        get
        {
            return growth || HasActiveEffect(DefinedTrait.growth);
        }
    }
    public bool currentBloodThirst
    {
        get
        {
            return bloodThirst || HasActiveEffect(DefinedTrait.bloodThirst);
        }
    }
    public bool currentDropPod
    {
        get
        {
            return dropPod || HasActiveEffect(DefinedTrait.dropPod);
        }
    }
    public bool currentShield
    {
        get
        {
            return shield || HasActiveEffect(DefinedTrait.shield);
        }
    }
    public bool currentUnstunnable
    {
        get
        {
            return unstunnable || HasActiveEffect(DefinedTrait.unstunnable);
        }
    }
    public bool currentDoubleRage
    {
        get
        {
            return doubleRage || HasActiveEffect(DefinedTrait.doubleRage);
        }
    }
    public bool currentAlwaysPerfection
    {
        get
        {
            return alwaysPerfection || HasActiveEffect(DefinedTrait.alwaysPerfection);
        }
    }
    public bool currentInvulnerable
    {
        get
        {
            return invulnerable || HasActiveEffect(DefinedTrait.invulnerable);
        }
    }
    public bool currentCorrupt
    {
        get
        {
            return corrupt || HasActiveEffect(DefinedTrait.corrupt);
        }
    }
    public int currentMarkOfChaos     //count, so how many mark of choas are there
    {
        get
        {
            // Counts entries, not kinds: two effects carrying the same mark give 2.
            return GetMarksOfChaos().Count;
        }
    }
    public bool currentGiantKiller
    {
        get
        {
            return giantKiller || HasActiveEffect(DefinedTrait.giantKiller);
        }
    }
    public bool currentBerzerk
    {
        get
        {
            return berzerk || HasActiveEffect(DefinedTrait.berzerk);
        }
    }
    public bool currentPoisonous
    {
        get
        {
            return poisonous || HasActiveEffect(DefinedTrait.poisonous);
        }
    }
    public bool currentWhileInPlay
    {
        get
        {
            // Unlike the other traits, no effect can add this one; only the base flag counts.
            return whileInPlay;
        }
    }
    public bool currentFlank
    {
        get
        {
            return flank || HasActiveEffect(DefinedTrait.flank);
        }
    }
    public bool currentSacrifice
    {
        get
        {
            // Same shape as currentBacklash: the native ability counts only while unjammed, while
            // an enchantment with the matching trigger counts regardless of a jam.
            return rawCardData.HasSacrifice() && !jammed || HasEnchantment(AbilityTrigger.Sacrifice);
        }
    }
    public bool currentRelentless
    {
        get
        {
            return rawCardData.HasRelentless() && !jammed || HasEnchantment(AbilityTrigger.Relentless);
        }
    }
    public bool currentBattleHonour
    {
        get
        {
            return rawCardData.HasBattleHonour() && !jammed || HasEnchantment(AbilityTrigger.BattleHonour);
        }
    }
    public bool currentRage
    {
        get
        {
            return rawCardData.HasRage() && !jammed || HasEnchantment(AbilityTrigger.Rage);
        }
    }

    //for keyword info bools
    public bool showRally
    {
        get {return rawCardData.showRally;}
    }
    public bool showBacklash
    {
        get {return rawCardData.showBacklash;}
    }
    public bool showStun
    {
        // Stun and jam are also shown while the entity is currently stunned or jammed, not only
        // when the card data asks for them.
        get {return rawCardData.showStun || stunned;}
    }
    public bool showJam
    {
        get {return rawCardData.showJam || jammed;}
    }
    public bool showCoward
    {
        get {return rawCardData.coward || rawCardData.showCoward || currentCoward;}
    }
    public bool showFast
    {
        get {return rawCardData.fast || rawCardData.showFast || currentFast;}
    }
    public bool showSneak
    {
        get {return rawCardData.sneak || rawCardData.showSneak || currentSneak;}
    }
    public bool showStealth
    {
        get {return rawCardData.stealth || rawCardData.showStealth || stealth;}
    }
    public bool showSyphon
    {
        get {return rawCardData.syphon || rawCardData.showSyphon || currentSyphon;}
    }
    public bool showCovert
    {
        get {return rawCardData.covert || rawCardData.showCovert || currentCovert;}
    }
    public bool showCantAttack
    {
        get {return rawCardData.cantAttack || rawCardData.showCantAttack || currentCantAttack;}
    }
    public bool showTainted
    {
        get {return rawCardData.tainted || rawCardData.showTainted || currentTainted;}
    }
    public bool showFrontLine
    {
        get {return rawCardData.frontLine || rawCardData.showFrontLine || currentFrontLine;}
    }
    public bool showUnstoppable
    {
        // Flying also shows the unstoppable keyword, whether it comes from the card data or from a
        // current flying trait.
        get {return rawCardData.unstoppable || rawCardData.showUnstoppable || currentUnstoppable || rawCardData.flying || currentFlying;}
    }
     public bool showPoisoned
    {
        // Unlike its neighbours, no card-data poisoned flag is read here; only the show flag and
        // the current state count.
        get {return rawCardData.showPoisoned || currentPoisoned;}
    }
    public bool showGrowth
    {
        get {return rawCardData.growth || rawCardData.showGrowth || currentGrowth;}
    }
    public bool showBloodThirst
    {
        get {return rawCardData.bloodThirst || rawCardData.showBloodThirst || currentBloodThirst;}
    }
    public bool showDropPod
    {
        get {return rawCardData.dropPod || rawCardData.showDropPod || currentDropPod;}
    }
    public bool showShield
    {
        get {return rawCardData.shield || rawCardData.showShield || currentShield;}
    }
    public bool showUnstunnable
    {
        get {return rawCardData.unstunnable || rawCardData.showUnstunnable || currentUnstunnable;}
    }
    public bool showBattleHonour
    {
        // Read from the card data alone, so neither a jam nor an enchantment changes whether it is
        // shown.
        get {return rawCardData.showBattleHonour || rawCardData.HasBattleHonour();}
    }
    public bool showPerfection
    {
        get {return rawCardData.showPerfection || rawCardData.HasPerfection() || rawCardData.HasPerfectionOthers();}
    }
    public bool showRage
    {
        get {return rawCardData.showRage || rawCardData.HasRage();}
    }
    public bool showInvulnerable
    {
        get {return rawCardData.invulnerable || rawCardData.showInvulnerable || currentInvulnerable;}
    }
    public bool showCorrupt
    {
        get {return rawCardData.corrupt || rawCardData.showCorrupt || currentCorrupt;}
    }
    public bool showMarkOfChaos
    {
        // Shown when the card asks for it or at least one mark of chaos is currently present.
        get {return rawCardData.showMarkOfChaos || currentMarkOfChaos > 0;}
    }
    public bool showCleave
    {
        get {return rawCardData.showCleave || currentCleave > 0;}
    }
    public bool showBerzerk
    {
        get {return rawCardData.showBerzerk || currentBerzerk ;}
    }
    public bool showMaintenance
    {
        get {return rawCardData.showMaintenance || currentMaintenance > 0;}
    }
    public bool showPoisonous
    {
        get {return rawCardData.showPoisonous || currentPoisonous;}
    }
    public bool showSurvivor
    {
        get {return rawCardData.showSurvivor || currentSurvivor > 0;}
    }
    public bool showRelentless
    {
        get {return rawCardData.showRelentless || HasEnchantment(AbilityTrigger.Relentless);}
    }
    public bool showFlank
    {
        get {return rawCardData.showFlank || currentFlank;}
    }
    public bool showSacrifice
    {
        get {return rawCardData.showSacrifice || HasEnchantment(AbilityTrigger.Sacrifice);}
    }
    public bool showSentenced
    {
        get {return rawCardData.showSentenced || currentSentenced > 0;}
    }
     public bool showReload
    {
        get {return rawCardData.showReload;}
    }
    //if the card has any custom text
    public bool showCustomAbility
    {
        // A jam hides all custom text, including an active ability.
        get {return !jammed && (rawCardData.HasCustomAbility() || rawCardData.hasActiveAbility);}
    }

    //var stats chane
    public int currentCost
    {
        get
        {
            if(activeEffects != null)
            {
                // Sums costChange over every changeCost effect and floors at 0: manaCost 3 with
                // effects -2 and -4 gives max(0, -3) = 0.
                int costMod = activeEffects.Where(x=> x.buffType == BuffType.changeCost).Select(x=> x.costChange).Sum();
                return Mathf.Max(0, rawCardData.manaCost + costMod);
            }
            // Without an effect list the stored mana cost is returned without flooring.
            return rawCardData.manaCost;
        }
    }
    public int currentAttack
    {
        get
        {
            // Only addStats effects change attack, added onto the stored base attack and floored
            // at 0: base 2 with +3 and -1 gives 4.
            int addStatsMod = activeEffects.Where(x=> x.buffType == BuffType.addStats).Select(x=> x.attackChange).Sum();
            return Mathf.Max(0, currentBaseAttack + addStatsMod);
        }
    }
    public int currentCombatAttack
    {
        get
        {
            // A drop pod trait replaces the attack used in combat with a fixed value, whatever the
            // buffs.
            if (currentDropPod)
                return GameStaticData.dropPodAttack;
            else
                return currentAttack;
        }
    }
    public int currentIntrinsicAttack
    {
        get
        {
            // Removes the extrinsic share of addStats buffs: base 2 with an intrinsic +3 and an
            // extrinsic +1 gives currentAttack 6 and an intrinsic attack of 5.
            int sum = activeEffects.Where(x=> x.extrinsic && x.buffType == BuffType.addStats).Select(x=> x.attackChange).Sum();
            return currentAttack - sum;
        }
    }
    public int currentIntrinsicHealth
    {
        get
        {
            // Health works like attack, except currentHealth is stored rather than derived, so the
            // extrinsic healthChange sum is taken off the stored value.
            int sum = activeEffects.Where(x=> x.extrinsic && x.buffType == BuffType.addStats).Select(x=> x.healthChange).Sum();
            return currentHealth - sum;
        }
    }
    /// <summary>
    /// Stored stats, changed only within this class or its subclasses; currentAttack is derived
    /// from currentBaseAttack rather than stored itself.
    /// </summary>
    public int currentHealth {get; protected set;}
    public int currentBaseAttack {get; protected set;}
    public int currentMaxHealth {get; protected set;}
    public int currentDropPodHealth {get; protected set;}
    public int currentMaintenance
    {
        get
        {
            // addTrait effects reuse the stat fields as amounts: maintenance reads costChange,
            // cleave reads attackChange, survivor reads healthChange and sentenced reads
            // attackChange.
            int costMod = activeEffects.Where(x=> x.buffType == BuffType.addTrait && x.trait == DefinedTrait.maintenance).Select(x=> x.costChange).Sum();
            return Mathf.Max(0, maintenance + costMod);
        }
    }

    public int currentCleave
    {
        get
        {
            int attackMod = activeEffects.Where(x=> x.buffType == BuffType.addTrait && x.trait == DefinedTrait.cleave).Select(x=> x.attackChange).Sum();
            return Mathf.Max(0, cleave + attackMod);
        }
    }
    public int currentSurvivor
    {
        get
        {
            int healthMod = activeEffects.Where(x=> x.buffType == BuffType.addTrait && x.trait == DefinedTrait.survivor).Select(x=> x.healthChange).Sum();
            return Mathf.Max(0, survivor + healthMod);
        }
    }
    public int currentSentenced
    {
        get
        {
            int attackMod = activeEffects.Where(x=> x.buffType == BuffType.addTrait && x.trait == DefinedTrait.sentenced).Select(x=> x.attackChange).Sum();
            // Sentenced has no base counter, so it is only the effect sum floored at 0.
            return Mathf.Max(0, attackMod);
        }
    }

    //resolution stats
    public List<DamageInfo> pendingDamage {get; protected set;}
    public List<HealInfo> pendingHealing {get; protected set;}

    //active ability related
    public int currentAbilityCost
    {
        get
        {
            if (rawCardData.activeAbility != null && activeEffects != null)
            {
                int costMod = activeEffects.Where(x=> x.buffType == BuffType.changeAbilityCost).Select(x=> x.costChange).Sum();
                int finalCost = Mathf.Max(0, rawCardData.activeAbility.manaCost + costMod);
                // With effects present the cost is clamped to 0..10: an ability costing 8 with +5
                // in changes gives 13, capped to 10.
                if (finalCost > 10)    //set a cap
                    finalCost = 10;
                return finalCost;
            }
            // Without an effect list the ability's own cost is returned unclamped, and a card with
            // no active ability costs 0.
            return rawCardData.activeAbility != null?rawCardData.activeAbility.manaCost:0;
        }
    }

    public int cardRarity
    {
        get
        {
            return rawCardData.cardRarity;
        }
    }

    //buff/debuff effects
    public List<CardEffect> activeEffects {get;protected set;}
    public List<RawCardScript> activeEnchantments {get;protected set;}

    public bool targeted
    {
        get
        {
            return rawCardData.IsTargetedCard();
        }
    }

    public bool HasActiveEffect(DefinedTrait trait)
    {
        // Reads activeEffects without a null check, unlike HasEnchantment, so the list must exist;
        // only addTrait effects are matched.
        for (int i = 0; i < activeEffects.Count; i++)
        {
            if (activeEffects[i].buffType == BuffType.addTrait && activeEffects[i].trait == trait)
                return true;
        }
        return false;
    }
    public bool HasEnchantment(AbilityTrigger trigger)
    {
        // A missing enchantment list is treated as having no enchantments.
        if (activeEnchantments == null)
            return false;
        for (int i = 0; i < activeEnchantments.Count; i++)
        {
            if (activeEnchantments[i].HasAbilityType(trigger))
                return true;
        }
        return false;
    }

    public List<MarkOfChaosType> GetMarksOfChaos()
    {
        // Builds a fresh list on each call in effect order, keeping duplicates, so callers may
        // change it without touching the effects.
        List<MarkOfChaosType> markList = new List<MarkOfChaosType>();
        for (int i = 0; i < activeEffects.Count; i++)
        {
            if (activeEffects[i].markOfChaosType != MarkOfChaosType.none)
            markList.Add(activeEffects[i].markOfChaosType);
        }
        return markList;

    }
}
