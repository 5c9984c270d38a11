/// <summary>
/// Constants for id reference in GooglePlayGames || GameCenter.
/// </summary>
public static class GPGSIds
{
	/// <summary>
	/// Each entry is a compile-time const string, so its value is copied into any code that reads
	/// it, and a changed value only reaches that code once it is rebuilt.
	/// </summary>
	public const string achievement_born_to_lead_2 = "YOUR_ACHIEVEMENT_ID_BORN_TO_LEAD_2";
	public const string achievement_born_to_lead_3 = "YOUR_ACHIEVEMENT_ID_BORN_TO_LEAD_3";
	public const string achievement_member_of_society_3 = "YOUR_ACHIEVEMENT_ID_MEMBER_OF_SOCIETY_3";
	public const string achievement_member_of_society_1 = "YOUR_ACHIEVEMENT_ID_MEMBER_OF_SOCIETY_1";
	public const string achievement_victorious_1 = "YOUR_ACHIEVEMENT_ID_VICTORIOUS_1";
	public const string achievement_victorious_2 = "YOUR_ACHIEVEMENT_ID_VICTORIOUS_2";
	public const string achievement_victorious_3 = "YOUR_ACHIEVEMENT_ID_VICTORIOUS_3";
	/// <summary>
	/// The member_of_society_2 entry is declared after _3 and _1; code refers to each entry by
	/// name, so declaration order has no effect.
	/// </summary>
	public const string achievement_member_of_society_2 = "YOUR_ACHIEVEMENT_ID_MEMBER_OF_SOCIETY_2";
	public const string achievement_explorer_1 = "YOUR_ACHIEVEMENT_ID_EXPLORER_1";
	public const string achievement_explorer_2 = "YOUR_ACHIEVEMENT_ID_EXPLORER_2";
	public const string achievement_explorer_3 = "YOUR_ACHIEVEMENT_ID_EXPLORER_3";
	/// <summary>
	/// The contender entries are split, with _3 here and _1 and _2 further down; moving lines
	/// changes nothing for callers.
	/// </summary>
	public const string achievement_contender_3 = "YOUR_ACHIEVEMENT_ID_CONTENDER_3";
	public const string achievement_gladiator_1 = "YOUR_ACHIEVEMENT_ID_GLADIATOR_1";
	public const string achievement_gladiator_2 = "YOUR_ACHIEVEMENT_ID_GLADIATOR_2";
	public const string achievement_gladiator_3 = "YOUR_ACHIEVEMENT_ID_GLADIATOR_3";
	/// <summary>
	/// The collector entries run to six numbers, while every other prefix stops at three.
	/// </summary>
	public const string achievement_collector_1 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_1";
	public const string achievement_collector_2 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_2";
	public const string achievement_collector_3 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_3";
	public const string achievement_collector_4 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_4";
	public const string achievement_collector_5 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_5";
	public const string achievement_collector_6 = "YOUR_ACHIEVEMENT_ID_COLLECTOR_6";
	public const string achievement_contender_1 = "YOUR_ACHIEVEMENT_ID_CONTENDER_1";
	public const string achievement_contender_2 = "YOUR_ACHIEVEMENT_ID_CONTENDER_2";
	/// <summary>
	/// The born_to_lead_1 entry sits last, apart from its _2 and _3 siblings at the top.
	/// </summary>
	public const string achievement_born_to_lead_1 = "YOUR_ACHIEVEMENT_ID_BORN_TO_LEAD_1";
}
