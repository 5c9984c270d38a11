/// <summary>
/// Where a reward came from, with undefined at zero; the value twenty is skipped.
/// </summary>
public enum RewardSource {

	undefined	=	0,

	storeCrate	=	10,
	loginBonus	=	30,
	dailyQuest	=	40,
	achievement	=	50,

	levelUp		=	60
}
