/// <summary>
/// Currency kinds where coins is zero, unlike CurrencyType, where gems is zero.
/// </summary>
public enum GameCurrency {
	coins = 0,
	gems = 10,
	tickets = 20,
}
