/// <summary>
/// Damage kinds implicitly numbered from Normal at zero; reordering them renumbers the members.
/// </summary>
public enum DamageType {
	Normal,
	Sneak,
	Undersupplied,
	Magic,
	Attack,
	Random,
	Cleave,
    Sentenced,
    SentencedCombat
}
