/// <summary>
/// Kinds of action recorded for the cemetery, with undefined as zero.
/// </summary>
public enum CemeteryActionType
{
    undefined,

    attack = 5,
    playCard = 10,
    cardAbility = 15
}

/// <summary>
/// A default-initialized CemeteryAction has actionType undefined, null cards, false player flags
/// and zero damage.
/// </summary>
public struct CemeteryAction
{
    public CemeteryActionType actionType;

    public RawCardScript actingCard;
    public bool actingCardIsPlayer;
    public int actingCardDamage;

    public RawCardScript targetCard;
    public bool targetCardIsPlayer;
    public int targetCardDamage;
}
