/// <summary>
/// Fifteen battle interface states, numbered from inactive (zero, the default) to postBattle
/// (fourteen).
/// </summary>
public enum UIstateOptions {
    inactive = 0,
    mulliganSetup,
    mulligan,
    mulliganFinished,
    normalBattle,
    minionAttacking,
    movingHandCard,
    playingMinion,
    playingNonTargetSpell,
    playingTargetedSpell,
    targetedActiveAbility,
    choosingUnitTarget,
    choosingAbilityTarget,
    waitForOpponent,
    postBattle
}
