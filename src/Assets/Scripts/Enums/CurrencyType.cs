/// <summary>
/// Currency kinds where gems is zero, unlike GameCurrency, where coins is zero.
/// </summary>
public enum CurrencyType {
	gems = 0,
	coins = 10,
	ticket = 20,
}
