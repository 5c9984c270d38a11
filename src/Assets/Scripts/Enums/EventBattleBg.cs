/// <summary>
/// Battle backgrounds for events; RandomBg is zero, and Undefined1 through Undefined5 occupy 120
/// through 160.
/// </summary>
public enum EventBattleBg {

	RandomBg = 0,
	Tutorial = 5,
	Calth = 10,
	IstvanV = 20,
	IstvanIII = 30,
	Mars = 40,
	Prospero = 50,
	Terra = 60,
	Eisenstein = 100,
	Luna = 110,
	Undefined1 = 120,
	Undefined2 = 130,
	Undefined3 = 140,
	Undefined4 = 150,
	Undefined5 = 160,
}
