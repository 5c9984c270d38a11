/// <summary>
/// Unit death causes: undefined is zero, then five named causes follow.
/// </summary>
public enum UnitDeathType {
    undefined = 0,
    combatAttacker,
    combatDefender,
    tactic,
    ability,
    poison
}
