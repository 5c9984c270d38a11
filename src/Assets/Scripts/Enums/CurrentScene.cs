/// <summary>
/// Scenes the app can be in, numbered in sequence from MainMenu at zero.
/// </summary>
public enum CurrentScene {

	MainMenu = 0,
	Battle = 1,
	Tutorial = 2,
	Login = 3,
	DeckMenu = 4,
	CollectionMenu= 5,
	ShopMenu = 6,
	Event = 7,
}
