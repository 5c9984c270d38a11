/// <summary>
/// Shake strengths whose values grow unevenly: one, two, three, five and eight.
/// </summary>
public enum ShakeOptions {

	none = 0,

	tiny = 1,
	small = 2,
	medium = 3,
	big = 5,
	huge = 8,
}
