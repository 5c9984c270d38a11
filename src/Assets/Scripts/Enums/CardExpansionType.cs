/// <summary>
/// Card expansion sets; Default is zero, which is distinct from NoExpansion at five.
/// </summary>
public enum CardExpansionType {

	Default = 0,
	NoExpansion = 5,

	isstvan5_1 = 10,
	isstvan5_2 = 20,
	calth = 30,
	prospero = 40,
	terra = 50,
	signus_prime = 60,
}
