/// <summary>
/// Sources for a chosen number, ranging from a plain value to the stats of a target, this card or a
/// referenced card.
/// </summary>
public enum ChooseValueOptions
{
	Normal = 0,
	TargetAttack = 1,
	TargetHealth = 2,
	ThisCardAttack = 3,
	ThisCardHealth = 4,
	TargetDamage = 5,
	ThisCardDamage = 6,
	MinPlusMaxTimesMultiplier = 7,
	RandomizedOnResolution = 8,
    RefCardAttack = 9,
    RefCardHealth = 10,
    RefCardCost = 11,
}
