/// <summary>
/// Three tutorial pointer gestures, numbered from clickInPosition as zero.
/// </summary>
public enum TutorialPointerActions {
    clickInPosition,
    clickAndDrag,
    clickAndHold
}
