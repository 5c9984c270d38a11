/// <summary>
/// Actions a player can take, numbered zero to four from playCard.
/// </summary>
public  enum PlayerActions {
	playCard	=	0,
	attack		=	1,
	useHeroPower	=	2,
	endTurn		=	3,
	activeAbility	=	4,
	
}
