/// <summary>
/// Twelve play modes numbered zero to eleven, Tutorial being zero.
/// </summary>
public enum PlayModes {
    Tutorial = 0,
    TutorialReplay,
    Campaign,
    CutScene,
    Ranked,
    RankedFriendly,
    Duel,
    PracticeLodge,
    OfflinePractice,
    ClosedDeck,
    Dungeon,
    Replay
}
