/// <summary>
/// Three sickness states; noSickness is zero, so it is the default.
/// </summary>
public enum SummonSickness {
    noSickness,
    summonSickness,
    flankSickness
}
