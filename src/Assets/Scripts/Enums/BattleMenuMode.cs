/// <summary>
/// Three battle menu modes; normal is explicitly zero, the default value.
/// </summary>
public enum BattleMenuMode {
    normal = 0,
    campaign,
    tutorial
}
