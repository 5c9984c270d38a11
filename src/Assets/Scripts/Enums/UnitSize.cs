/// <summary>
/// Three unit sizes: small zero, medium one, big two.
/// </summary>
public enum UnitSize {
    small,
    medium,
    big
}
