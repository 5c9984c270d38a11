/// <summary>
/// Only one timed event type, ClosedDeck, explicitly set to zero.
/// </summary>
public enum TimedEventType {
    ClosedDeck = 0
}
