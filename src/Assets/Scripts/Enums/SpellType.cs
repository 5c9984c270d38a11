/// <summary>
/// Spell kind: None is explicitly zero, and Reckoning follows as one.
/// </summary>
public enum SpellType {
    None = 0,
    Reckoning
}
