/// <summary>
/// Only one priority, Instant, explicitly 1, so zero has no name.
/// </summary>
public enum ActionPriority {
    Instant = 1
}
