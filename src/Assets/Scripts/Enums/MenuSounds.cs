/// <summary>
/// Menu sound cue identifiers with explicit numbers, with Undefined at zero. Values cluster by
/// purpose: prize reveals at 50 to 53, button clicks at 130 to 135 and card reveals at 138 to 160.
/// This leaves gaps where new cues can take unused numbers without shifting any existing one.
/// </summary>
public enum MenuSounds
{
	Undefined	=	0,

	RevealEventPrizeCommon	=	50,
	RevealEventPrizeRare	=	51,
	RevealEventPrizeEpic	=	52,
	RevealEventPrizeLegendary	=	53,

	PayEventEntrance	=	70,
	SelectItem			=	80,
	StartBattle			=	100,
	SearchOpponent		=	110,
	ExitScene			=	120,

	NormalButton		=	130,
	NormalButtonYellow	=	131,
	NormalButtonGreen	=	132,
	xButton				=	133,
	toggleButton		=	134,
	holoButton			=	135,

	RevealCardCommon	=	138,
	RevealCardRare		=	140,
	RevealCardEpic		=	150,
	RevealCardLegend	=	160,

	ClickTab			=	170,
	ClickTab2			=	175,
	ClickMenu			=	176,
	ClickMenu2			=	177,

	EnemyBeaten			=	180,

	MetalDoorsRise		=	190,
	MetalDoorsFall		=	195,

	FoundOpponent		=	200,

	ChangeCosmetic		=	210,

	GuildJoin			=	220,
	GuildChatOther		=	221,
	GuildChatYou		=	222,

	MoveCard			=	230,

	OpenDeck			=	240,
}
