using UnityEngine;

// A crate of cards: its tier (the look and the reward size), and the army or expansion its cards come from.
public class CrateItem : ScriptableObject
{
    public string uniqueId;
    public CratePrizeSprite tier;
    public CardArmy army = CardArmy.Neutral;
    public CardExpansionType expansion = CardExpansionType.NoExpansion;
}
