/*
 * DamageInfo, a class, and HealInfo, a struct, each carry the acting card, an amount and a type
 * for one damage or heal event. DamageInfo also has a secondary value and an absorbed flag.
 */
using UnityEngine;

public class DamageInfo
{
    public CardScript actingCard;
    public int damageValue;
    public DamageType damageType;
    public int secondaryValue;
    public bool damageAbsorbed;

    /// <summary>
    /// When not passed, secondaryValue is -1 and absorbed is false.
    /// </summary>
    public DamageInfo(CardScript card, int damage, DamageType newDamageType, int secondaryValue = -1, bool absorbed = false)
    {
        this.actingCard = card;
        this.damageValue = damage;
        this.damageType = newDamageType;
        this.secondaryValue = secondaryValue;
        this.damageAbsorbed = absorbed;
    }

    public DamageInfo()
    {

    }

    /// <summary>
    /// Reads the side from actingCard. When actingCard is null, it logs an error and returns true,
    /// so the event is treated as the player's.
    /// </summary>
    public bool IsPlayer()
    {
        if (actingCard != null) return actingCard.isPlayer;
        Debug.LogError("Can't find actingCard nor actingHeroPower data in a DamageInfo struct");
        return true;
    }

}

public struct HealInfo
{
    public CardScript actingCard;
    public int healValue;
    public HealType healType;

    public HealInfo(CardScript card, int healValue, HealType healType)
    {
        this.actingCard = card;
        this.healValue = healValue;
        this.healType = healType;
    }
}
