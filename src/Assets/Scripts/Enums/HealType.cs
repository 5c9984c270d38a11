/// <summary>
/// Healing modes, with Normal as the zero default.
/// </summary>
public enum HealType {
	Normal = 0,
	Syphon = 1,
	autoHealFullDamage = 2
}
