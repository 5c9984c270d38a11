/// <summary>
/// Shop item categories numbered zero to six, with BasicCrate first and the default.
/// </summary>
public enum ShopItemCategory
{
	BasicCrate = 0,
	Coins = 1,
	Tickets = 2,
	IndividualCards = 3,
	XpBoost = 4,
	Cosmetic = 5,
	DeckIAP = 6,
}
