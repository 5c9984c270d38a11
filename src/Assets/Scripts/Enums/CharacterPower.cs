/// <summary>
/// Two power levels with explicit values four and eight; zero unnamed.
/// </summary>
public enum CharacterPower {
    MidPower = 4,
    HighPower = 8
}
