/// <summary>
/// Popup sound choices whose numbers differ from the popup entries in ButtonSounds, so the two do
/// not cast directly.
/// </summary>
public enum PopupSound {
	none = 0,
	normal = 10,
	prize = 20,
	subtle = 30
}
