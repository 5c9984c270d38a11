/// <summary>
/// Thirteen scripted action kinds, DrawCard as zero to TapCard as twelve.
/// </summary>
public enum ScriptedActionType {
    DrawCard,
    Attack,
    PlayCard,
    ActiveAbility,
    EndTurn,
    AiChat,
    PlayerChat,
    RadioMessage,
    SmallTip,
    ShowManaAura,
    ResolveCard,
    ClickCard,
    TapCard
}
