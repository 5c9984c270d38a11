/// <summary>
/// Twelve kinds of buff, addStats as zero to skipCardDraw as eleven.
/// </summary>
public enum BuffType {
    addStats,
    addTrait,
    removeTrait,
    removeExtrinsic,
    setHealth,
    swapStats,
    changeCost,
    changeAbilityCost,
    changeRace,
    enchantment,
    markOfChaos,
    skipCardDraw
}
