/// <summary>
/// Promotion kinds spaced by ten, with none as the zero default.
/// </summary>
public enum Promotions
{
	none = 0,
	Referral = 10,
	Registration = 20,
	FreeArena = 30
}
