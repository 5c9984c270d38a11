using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ScoringCriteria
{
    public enum ScoringOption
    {
        FixedValue,                                 // Not based on units, check fixedValue below
        Count,                                      // Count units that satisfy target criteria
        SumValueInPlay,                             // Sum the all chosen heroes attack and health
        SumValueOfDamage,                           // Sum the current design value of all damage dealt during ability activation
        SumValueOfHealing,                          // Sum the current design value of all healing done during ability activation
        ValueOfBuffingAttack,                       // Sum the attack value of all buffs affecting units that satisfy target criteria
        CurrentAttack,                              // Sum the current attack value of units that satisfy target criteria
        SumValueOfJam,                              // Sum the current design value of all jam done during ability activation
        RandomValue,                                // Sum a random number between 1 and the cards MaxDesignLevel
        FixedValueIfCountGreaterThanBaseEnemy,       // Works exactly as Count, but also checks fixedValue below
        FixedValueIfCountLowerThanBaseEnemy,         // Works exactly as Count, but also checks fixedValue below
        ValueOfBuffing,                              // Sum of attack and health from buffs to units that satisfy target criteria
        ValueOfBuffingCost,                          // Sum of cost from buffs to units that satisfy target criteria
        ValueOfBuffingMana,                          // Sum of mana generation from buffs to units that satisfy target criteria
        SumValueOfStun,                              // Sum the current design value of all stun done during ability activation
        SumValueOfPoison = 20,                        // Sum the current design value of all Poison done during ability activation
        SumValueOfReturnToHand = 25                  // Sum the current design value of all units returned to Hand during ability activation
    };

    //Used to limit bot play when it doesnt have any valid targets for an ability with these filters
    //Different scoring criteria should use different filters, but only one of them is supposed to have one
    [Tooltip("baseValue is always added if targetCriteria finds at least one target")]
    public float baseValueFriend = 0;                   // Value to be added to the scored choice if targetCriteria is defined player wide and have at least one valid target
    public float baseValueEnemy = 0;                   // Value to be added to the scored choice if targetCriteria is defined player wide and have at least one valid target
    public ScoringOption scoringOption;                 // Wether the value is fixed or based on number of targets in play
    public TargetCriteria targetCriteria;               // Which targets should be considered if SumValueXXX or multiplier is chosen as options, or units that should be counted
    public TargetCriteria multiplierCriteria;           // Which targets should be used to define the multiplier, ignored if null
    public DamageCriteria damageCriteria;               // Used if one of the Sum...Damage options are selected. Always apply damageValue if value > 0 and targetCriteria is null (only targets hero)
    public HealCriteria healCriteria;                   // Used if SumValueOfHealing is selected. Always apply healValue if value > 0 and targetCriteria is null (only targets hero)
    public float multiplyByFriend = 1;                  // How much should the scoring multiply if targetCriteria returns friendly targets
    public float multiplyByEnemy = -1;                  // How much should the scoring multiply if targetCriteria returns enemy targets
    public CardEffect buffEffect;                       // Alternative way of setting what buff will be considered for the ValueOfBuffing option
    public HandEffect handEffect;
    public bool perfectionEffect;                       // Set to true if the ability is supposed to check for a perfection buff
}

[System.Serializable]
public class ActiveAbility
{
    public string abilityName;                              //Name of the ability
    public string abilityDesc;                              //Effect of the ability, auto-generated. ALL filters and conditions should be properly reflected here
    public int minHeroLevel;                                //Minimum level of the player to unlock this ability
    public int manaCost;                                    //Current mana cost, should be updated after being used
    public Sprite abilitySprite;                            //Abilities sprite to reflect its type
    public bool targeted;                                   //True if any available target is player's choice. Used to define if confirmation can be disabled
    public bool playAnim;                                   //Play the attack animation of the sprite using it
    public bool needsLoading;                               //True if declared card hasnt loaded its active ability yet. If this flag is set, load it before using this ability
    public RawCardScript loadingAbilityLogic;               //Card used to load the ability above, its a reference to the original card where the original ability comes from       
    public TargetCriteria targetCriteria;                   //Overall description of how the ability picks ANY target, used to decide if a unit should be playable
    public List<AbilityLogic> activeAbilityLogic;           //Detailed ability guide, must be always up to date, must declare all on cast effects
    public List<ScoringCriteria> cardTargetScoringCriteria; //Used to determine the score of this ability. Check the options to understand the differences, ignored if bot is using a chancellor card
    public List<ScoringCriteria> nonTargetScoringCriteria;  //Used to determine new filters and resources gained from this ability. Check the options to understand the differences, ignored if bot is using a chancellor card

    public ActiveAbility ShallowCopy()
    {
        return (ActiveAbility)this.MemberwiseClone();
    }
}

[System.Serializable]
public class TargetCriteria
{
    [Tooltip("'Any' disregards all other filters")]
    public TargetsAffected targetsAffected;
    public bool friendlyUnits;
    public bool enemyUnits;
    public bool includeHero;
    public bool includeMinions;
    public bool includeSpells;
    public bool includeSelf;
    public bool excludeSimilarCards;
    public bool excludeTargetted;
    public Keyword raceFilter;
    [Tooltip("False => target units with this Race; True => target units without this race")]
    public bool excludeRace;
    [Tooltip("Only applies if either onlySelectedArmy or excludeArmy are chosen")]
    public CardArmy chosenArmy;
    public ArmyFilterOptions armyFilter;
    //Enabled traitFilter bans all units without any traits, use allTraits to include all of them safely
    public UnitTraits traitsFilter;
    [Tooltip("False => Filter units with Trait; True => without trait")]
    public bool excludeTrait;
    [Tooltip("Ignored if equal or lower than 0")]
    public int maxTargets;
    [Tooltip("Only applies if more available targets than maxTargets")]
    public TargetSelectMethod targetSelectMethod;
    [Tooltip("Only applies if attackFilterOption different from NotApplicable")]
    public int attackFilter;
    public StatFilterOptions attackFilterOption;
    [Tooltip("Only applies if healthFilterOption different from NotApplicable")]
    public int currentHealthFilter;
    public StatFilterOptions currentHealthFilterOption;
    [Tooltip("Only applies if manaCostFilterOption different from NotApplicable")]
    public int manaCostFilter;
    public StatFilterOptions manaCostFilterOption;
    //Used only for the AttachSpell ability subtype
    public SpellType spellType;
    //Used in case there are any exceptional cases and the regular filters werent enough
    public List<RawCardScript> filterSpecificCards;
}
