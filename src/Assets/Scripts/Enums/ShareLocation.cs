/// <summary>
/// Places a share can start from, spaced by ten after undefined.
/// </summary>
public enum ShareLocation {
	undefined = 0,
	endMatch = 10,
	deck = 20,
	storeBox = 30,
	storeBooster = 40,
	referral = 50,
	profile = 60,
}
