/*
 * CardEffect is a serializable description of one buff or enchantment: stat changes, each paired
 * with a ChooseValueOptions, plus a trait, a new race and flags for how long it lasts. HandEffect
 * wraps a CardEffect with the players it applies to, target criteria and an optional use count.
 * Both classes make fresh copies through GetNewInstanceOfThisEffect, so a copy can be changed
 * without touching the source effect. IsSameEffect compares a chosen subset of fields and checks
 * the four duration flags through SameTimingAsEffect.
 */
using UnityEngine;

[System.Serializable]
public class CardEffect
{
    //used when extrinsic. If enchanting card is null it will be ignored when creating the card effect
    [Tooltip("Ignore when creating card")]
    public CardScript enchantingCard;
    [Tooltip("Leave empty to use name of card")]
    public string effectName;
    public string effectText;
    [Tooltip("Effect is tied to acting card, not target card")]
    public bool extrinsic;
    public bool extrinsicVariable;
    [Tooltip("Trigger enchantment animation")]
    public bool triggerEnchantAnim = true;
    [Tooltip("Until end of turn")]
    public bool untilEndOfTurn;
    [Tooltip("Until start of next turn")]
    public bool untilPlayerTurnStart;
    [Tooltip("Until start of turn after next")]
    public bool untilFollowingPlayerTurnStart;
    public bool untilNextAttack;
    public BuffType buffType;
    public DefinedTrait trait;
    public Keyword newRace;
    public int attackChange;
    public ChooseValueOptions attackValueOptions;
    public int healthChange;
    public ChooseValueOptions healthValueOptions;
    public int costChange;
    public ChooseValueOptions costValueOptions;
    [Tooltip("Can't be jammed")]
    public bool permanentBuff;
    [Tooltip("Don't stack bonuses")]
    public bool doNotStack;
    public MarkOfChaosType markOfChaosType;
    public RawCardScript enchantment;

    public CardEffect() { }
    /// <summary>
    /// Copies every field the class declares, one by one, and passes the references in
    /// enchantingCard and enchantment across as they are. A field added to CardEffect must also be
    /// added here, or each copy gets that field's default value.
    /// </summary>
    public CardEffect GetNewInstanceOfThisEffect()
    {
        return new CardEffect
        {
            triggerEnchantAnim = this.triggerEnchantAnim,
            enchantingCard = this.enchantingCard,
            effectName = this.effectName,
            effectText = this.effectText,
            extrinsic = this.extrinsic,
            extrinsicVariable = this.extrinsicVariable,
            untilEndOfTurn = this.untilEndOfTurn,
            untilPlayerTurnStart = this.untilPlayerTurnStart,
            untilFollowingPlayerTurnStart = this.untilFollowingPlayerTurnStart,
            untilNextAttack = this.untilNextAttack,
            buffType = this.buffType,
            trait = this.trait,
            newRace = this.newRace,
            attackChange = this.attackChange,
            attackValueOptions = this.attackValueOptions,
            healthChange = this.healthChange,
            healthValueOptions = this.healthValueOptions,
            costChange = this.costChange,
            costValueOptions = this.costValueOptions,
            doNotStack = this.doNotStack,
            permanentBuff = this.permanentBuff,
            markOfChaosType = this.markOfChaosType,
            enchantment = this.enchantment,
        };
    }

    /// <summary>
    /// Two effects have the same timing only when all four duration flags match. For example, an
    /// effect marked untilEndOfTurn and one marked untilNextAttack return false, even if the other
    /// flags are equal.
    /// </summary>
    public bool SameTimingAsEffect(CardEffect otherEffect)
    {
        if (untilEndOfTurn != otherEffect.untilEndOfTurn) return false;
        if (untilPlayerTurnStart != otherEffect.untilPlayerTurnStart) return false;
        if (untilFollowingPlayerTurnStart != otherEffect.untilFollowingPlayerTurnStart) return false;
        if (untilNextAttack != otherEffect.untilNextAttack) return false;

        return true;
    }

    public bool IsSameEffect(CardEffect otherEffect)
    {
        //basic check to see if two effects are the same. This is not an exhaustive check. The goal is to avoid multiple buffs with the same stats being stack on one card when it doesn't make sense
        //enchantments shouldn't be added if they are the same
        //there's no need to check effect text

        if (otherEffect.buffType != buffType) return false; //means different types of buffs
        // Checked before the stat values, so the same stats applied by two different enchanting
        // cards still count as different effects.
        if (otherEffect.enchantingCard != enchantingCard) return false;
        if (otherEffect.extrinsic != extrinsic) return false;
        if (otherEffect.extrinsicVariable != extrinsicVariable) return false;
        if (!SameTimingAsEffect(otherEffect)) return false;
        // effectName, effectText, trait, newRace, permanentBuff, doNotStack, markOfChaosType,
        // enchantment and triggerEnchantAnim are never compared. Two effects that differ only in
        // these fields count as the same effect.
        if (otherEffect.attackChange != attackChange) return false;
        if (otherEffect.attackValueOptions != attackValueOptions) return false;
        if (otherEffect.healthChange != healthChange) return false;
        if (otherEffect.healthValueOptions != healthValueOptions) return false;
        if (otherEffect.costChange != costChange) return false;
        if (otherEffect.costValueOptions != costValueOptions) return false;

        return true;
    }

}

[System.Serializable]
public class HandEffect
{
    public CardEffect cardEffect; // card will provide cardEffect

    public PlayersAffected playersAffected; //effect applies if player is neutral / humanPlayer / aiPlayer
    public TargetCriteria targetCriteria;

    public bool limitedUses;
    public int numberOfUses;

    public HandEffect() { }
    /// <summary>
    /// The nested cardEffect is copied through its own GetNewInstanceOfThisEffect, so the copy owns
    /// a separate CardEffect. The other fields are assigned directly. A null cardEffect throws a
    /// NullReferenceException here.
    /// </summary>
    public HandEffect GetNewInstanceOfThisEffect()
    {
        return new HandEffect
        {
            cardEffect = this.cardEffect.GetNewInstanceOfThisEffect(),
            playersAffected = this.playersAffected,
            targetCriteria = this.targetCriteria,
            limitedUses = this.limitedUses,
            numberOfUses = this.numberOfUses,
        };
    }
}
