/// <summary>
/// Which of three skills was picked; First is zero and the default.
/// </summary>
public enum ChosenSkill {
	First,
	Second,
	Third,
}
