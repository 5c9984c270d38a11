/// <summary>
/// Five ability contexts, Play through InPlayOrDying, numbered zero to four.
/// </summary>
public enum AbilityContext {
    Play,
    Hand,
    Cemetery,
    Deck,
    InPlayOrDying
}
