/// <summary>
/// Only one timed event stage type, Battle, explicitly set to zero.
/// </summary>
public enum TimedEventStageType {
    Battle = 0
}
