/// <summary>
/// Movement paths: linear at zero, projectile at one and volley at two.
/// </summary>
public enum MoveMode {
	linear = 0,
	projectile = 1,
	volley = 2,
}
