/// <summary>
/// Units a scripted action can address, with a player and an enemy entry in each block.
/// </summary>
public enum ScriptedActionUnit {

	None = 0,

	PlayerWarlord = 10,
	AiWarlord = 20,

	PlayerMinion = 30,
	EnemyMinion = 40,

	PlayerCardInHand = 50,
	EnemyCardInHand = 60,
}
