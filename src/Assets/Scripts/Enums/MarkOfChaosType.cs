/// <summary>
/// Marks of Chaos spaced by ten, with none as the zero default.
/// </summary>
public enum MarkOfChaosType {
	none = 0,
	Khorne = 10,
	Nurgle = 20,
	Slaanesh = 30,
	Tzeentch = 40,
}
