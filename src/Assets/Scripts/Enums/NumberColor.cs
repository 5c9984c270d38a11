/// <summary>
/// Display color states for a number, implicitly numbered zero, one and two.
/// </summary>
public enum NumberColor {
	baseColor,
	enhancedColor,
	damagedColor
}
