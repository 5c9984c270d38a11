/// <summary>
/// Describes one scripted action: its type and its acting and target units, each given as a kind
/// and an optional card. It then tests a live battle action against this description. The type must
/// map to the same BattleActionType, and each card must fit its unit kind.
/// </summary>
[System.Serializable]
public class ScriptedActionData
{
    public ScriptedActionType actionType;
    public ScriptedActionUnit actingUnitType;
    public RawCardScript actingUnit;
    public ScriptedActionUnit targetUnitType;
    public RawCardScript targetUnit;

    // Whether a player's action is the one this scripted step waits for. A null card means "not chosen yet".
    public bool CheckIfMatchesActionData(BattleActionType battleActionType, CardScript actingCard, CardScript targetCard)
    {
        // For example, a PlayCard step with a PlayerCardInHand acting unit and a set card matches
        // the player's playCardFromHand with that card's data, as long as targetUnitType is None
        // or the target card is null.
        return GetBattleActionType() == battleActionType
            && MatchesUnit(actingUnitType, actingUnit, actingCard)
            && MatchesUnit(targetUnitType, targetUnit, targetCard);
    }

    private BattleActionType GetBattleActionType()
    {
        switch (actionType)
        {
            case ScriptedActionType.Attack: return BattleActionType.attack;
            case ScriptedActionType.PlayCard: return BattleActionType.playCardFromHand;
            case ScriptedActionType.ActiveAbility: return BattleActionType.playActiveAbility;
            case ScriptedActionType.EndTurn: return BattleActionType.endTurn;
            // Any other ScriptedActionType maps to undefined, so it matches only an action
            // reported as undefined.
            default: return BattleActionType.undefined;
        }
    }

    private static bool MatchesUnit(ScriptedActionUnit unitType, RawCardScript unit, CardScript card)
    {
        // None accepts any card.
        if (unitType == ScriptedActionUnit.None || card == null)
        {
            return true;
        }
        switch (unitType)
        {
            // Warlords are matched by side and Hero type only; the unit field is not checked.
            case ScriptedActionUnit.PlayerWarlord: return card.isPlayer && card.cardType == CardTypeOptions.Hero;
            case ScriptedActionUnit.AiWarlord: return !card.isPlayer && card.cardType == CardTypeOptions.Hero;
            case ScriptedActionUnit.PlayerMinion:
            case ScriptedActionUnit.PlayerCardInHand: return card.isPlayer && (unit == null || card.rawCardData == unit);
            // Every remaining kind needs a card that is not the player's; a null unit accepts any
            // such card.
            default: return !card.isPlayer && (unit == null || card.rawCardData == unit);
        }
    }
}
