using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum AvailableAchievements
{
	PlayRank,
	WinRank,
	CollectCards,
	Guild,
	CollectCosmetics,
	Campaign,
	LoginBonus,
	Events
}

public class Achievements
{
	/// <summary>
	/// Map with Achievement name as key and current achievement rank as value
	/// </summary>
	/// <returns>The achievements data.</returns>
	public static Dictionary<string, int> CreateAchievementsData()
	{
		var achievements = new Dictionary<string, int>();
		// Keys come from the enum member names, so renaming a member changes the key under which
		// stored ranks are found.
		foreach (AvailableAchievements achievement in System.Enum.GetValues(typeof(AvailableAchievements)))
		{
			// Every achievement starts at rank 0, the unclaimed state.
			achievements.Add(achievement.ToString(), 0);
		}
		return achievements;
	}

	public static Dictionary<string, int> CreateAchievementsCurrentData()
	{
		// Unlike the rank map, these keys are fixed strings, not enum names, and all start at 0.
		var achievements = new Dictionary<string, int>();
		achievements.Add("rankedMatchesPlayed", 0);
		achievements.Add("rankedMatchesWon", 0);
		achievements.Add("eventMatchesWon", 0);
		achievements.Add("userConsecutiveLogins", 0);
		achievements.Add("guildAchievementAdvance", 0);
		return achievements;
	}

	/// <summary>
	/// Updates the data of an achievement claim
	/// </summary>
	/// <returns>The achievement claim updated data.</returns>
	/// <param name="currentData">Current data.</param>
	/// <param name="achievementClaimed">Achievement claimed.</param>
	public static Dictionary<string, int> UpdateAchievementClaim(Dictionary<string, int> currentData, AvailableAchievements achievementClaimed)
	{
		// This is the same dictionary as currentData, not a copy, so the caller's map is changed
		// in place and then returned.
		var dataToUpdate = currentData;
		foreach (AvailableAchievements achievement in System.Enum.GetValues(typeof(AvailableAchievements)))
		{
			// Backfills any achievement missing from older data with rank 0, so the indexer below
			// never throws for a known type.
			if (!dataToUpdate.ContainsKey(achievement.ToString()))
			{
				dataToUpdate.Add(achievement.ToString(), 0);
			}
			if (achievement == achievementClaimed)
			{
				var currentRank = dataToUpdate[achievement.ToString()];
				// Ranks run from 0 to 3. A claim at 3 (completed) or on a negative rank is logged
				// and skipped, leaving the rank unchanged.
				if (currentRank >= 3 || currentRank < 0)
				{
					CustomDebug.LogError("Trying to claim achievement " + achievement + " where current rank is " + currentRank);
					continue;
				}
				dataToUpdate[achievement.ToString()] = currentRank + 1;
				CustomDebug.Log("UpdateAchievementClaim for " + achievement + " to rank " + dataToUpdate[achievement.ToString()]);
			}
		}
		return dataToUpdate;
	}

	/// <summary>
	/// Gets the achievement progress list other a player data provided only with the achievement rank data
	/// </summary>
	/// <returns>The achievement progress list other.</returns>
	/// <param name="achievementsData">Achievements data.</param>
	public static List<AchievementProgress> GetAchievementProgressListOther(Dictionary<string, int> achievementsData)
	{
		// A null map is allowed here. Every achievement is then listed at rank 0.
		if (achievementsData != null)
		{
			CustomDebug.Log("GetAchievementProgressListOther with keys " + achievementsData.Keys.Count);
		}
		else
		{
			CustomDebug.Log("GetAchievementProgressListOther is null");
		}
		var achievementProgressListOther = new List<AchievementProgress>();
		foreach (AvailableAchievements achievement in System.Enum.GetValues(typeof(AvailableAchievements)))
		{
			var currentRank = 0;
			if (achievementsData != null && achievementsData.ContainsKey(achievement.ToString()))
			{
				currentRank = achievementsData[achievement.ToString()];
			}
			// Only achievement and rank are set. Progress and target stay 0 because another
			// player's counters are not available.
			var achievementProgress = new AchievementProgress();
			achievementProgress.achievement = achievement;
			achievementProgress.currentRank = currentRank;
			achievementProgressListOther.Add(achievementProgress);
		}
		return achievementProgressListOther;
	}

	/// <summary>
	/// Gets the achievement progress list.
	/// </summary>
	/// <returns>The achievement progress list.</returns>
	public static List<AchievementProgress> GetAchievementProgressList(PlayerDataManager playerData)
	{
		var achievementProgressList = new List<AchievementProgress>();
		foreach (AvailableAchievements achievement in System.Enum.GetValues(typeof(AvailableAchievements)))
		{
			var currentRank = playerData.GetAchievementRank(achievement);
			achievementProgressList.Add(GetAchievementProgress(achievement, currentRank, playerData));
		}
		return achievementProgressList;
	}

	/// <summary>
	/// Gets the achievement progress.
	/// </summary>
	/// <returns>The achievement progress.</returns>
	/// <param name="achievement">The achievement type.</param>
	/// <param name="currentRank">The current rank of that achievement.</param>
	public static AchievementProgress GetAchievementProgress(AvailableAchievements achievement, int currentRank, PlayerDataManager playerData)
	{
		var achievementProgress = new AchievementProgress();
		achievementProgress.achievement = achievement;
		achievementProgress.currentRank = currentRank;
		achievementProgress.currentProgress = GetCurrentAchievementProgress(achievement, playerData);
		// Target depends on the rank just set, so the rank must be assigned first.
		achievementProgress.currentTarget = GetAchievementTarget(achievement, achievementProgress.currentRank);
		achievementProgress.showProgress = ShouldShowAchievementProgress(achievement, achievementProgress.currentRank);
		return achievementProgress;
	}

	/// <summary>
	/// Gets the achievements pending to claim.
	/// </summary>
	/// <returns>The achievements pending to claim.</returns>
	public static int GetAchievementsPendingToClaim(PlayerDataManager playerData)
	{
		var achievementProgressList = GetAchievementProgressList(playerData);
		int achievementsPendingToClaim = 0;
		// Counts over every enum value, so a newly added achievement is included automatically.
		for (int i = 0; i < achievementProgressList.Count; i++)
		{
			if (CanClaimAchievement(achievementProgressList[i]))
			{
				achievementsPendingToClaim++;
			}
		}
		return achievementsPendingToClaim;
	}

	/// <summary>
	/// Returns true if an achievement can be clamed
	/// </summary>
	/// <returns><c>true</c>, if the achievement can be claimed, <c>false</c> otherwise.</returns>
	/// <param name="achievementProgress">Achievement progress.</param>
	public static bool CanClaimAchievement(AchievementProgress achievementProgress)
	{
		// Claimable once progress reaches the target for the current rank, and never at rank 3.
		// For example, PlayRank at rank 1 with 50 ranked matches gives 50 >= 50.
		return achievementProgress.currentProgress >= achievementProgress.currentTarget && !AchievementCompleted(achievementProgress);
	}

	/// <summary>
	/// Whether the achievement is completed.
	/// </summary>
	/// <returns><c>true</c>, if the achievement is completed, <c>false</c> otherwise.</returns>
	/// <param name="achievementProgress">Achievement progress.</param>
	public static bool AchievementCompleted(AchievementProgress achievementProgress)
	{
		return achievementProgress.currentRank >= 3;
	}

	/// <summary>
	/// Gets the next rank of a achievement.
	/// </summary>
	/// <returns>The next rank.</returns>
	/// <param name="achievementProgress">Achievement progress.</param>
	public static int GetNextRank(AchievementProgress achievementProgress)
	{
		// Not capped: a completed achievement at rank 3 yields 4.
		return achievementProgress.currentRank + 1;
	}

	/// <summary>
	/// Gets the global achievement id.
	/// </summary>
	/// <returns>The global achievement identifier.</returns>
	/// <param name="achievementType">Achievement type.</param>
	/// <param name="rank">Rank.</param>
	public static string GetGlobalAchievementId(AvailableAchievements achievementType, int rank)
	{
		// Only ranks 1 and 2 have their own ids. Any other rank, including 0 and 3, maps to the
		// DEFAULT id.
		switch (achievementType)
		{
			case AvailableAchievements.Campaign:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_CAMPAIGN_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_CAMPAIGN_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_CAMPAIGN_DEFAULT";
				}

			case AvailableAchievements.PlayRank:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_PLAYRANK_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_PLAYRANK_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_PLAYRANK_DEFAULT";
				}

			case AvailableAchievements.WinRank:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_WINRANK_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_WINRANK_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_WINRANK_DEFAULT";
				}
				
			case AvailableAchievements.CollectCards:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCARDS_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCARDS_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCARDS_DEFAULT";
				}

			case AvailableAchievements.CollectCosmetics:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCOSMETICS_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCOSMETICS_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_COLLECTCOSMETICS_DEFAULT";
				}
				
			case AvailableAchievements.LoginBonus:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_LOGINBONUS_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_LOGINBONUS_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_LOGINBONUS_DEFAULT";
				}
				
			case AvailableAchievements.Guild:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_GUILD_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_GUILD_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_GUILD_DEFAULT";
				}
				
			case AvailableAchievements.Events:
				switch (rank)
				{
					case 1:
						return "GPGS_ACHIEVEMENT_ID_EVENTS_RANK_1";
					case 2:
						return "GPGS_ACHIEVEMENT_ID_EVENTS_RANK_2";
					default:
						return "GPGS_ACHIEVEMENT_ID_EVENTS_DEFAULT";
				}
		}
		// Reached only for an enum value without a case above, for example an out-of-range cast.
		// Callers get an empty id.
		CustomDebug.LogError("Can't find GetGlobalAchievementId for achievementType " + achievementType);
		return string.Empty;
	}

	/// <summary>
	/// Gets the current value of an Achievement.
	/// </summary>
	/// <returns>The achievement progress.</returns>
	/// <param name="achievementType">Achievement type.</param>
	/// <param name="playerData">Player data.</param>
	public static int GetCurrentAchievementProgress(AvailableAchievements achievementType, PlayerDataManager playerData)
	{
		switch (achievementType)
		{
			// max value 3 (completed)
			case AvailableAchievements.Campaign:
				// Progress is counted in ranks 0 to 3 here. Stage index 3 to 5 gives 1, 6 or more
				// gives 2, and campaign completion gives 3.
				if (playerData.isCampaignCompleted)
					return 3;
				if (playerData.tipsData.campaignStageIndex >= 6)
					return 2;
				if (playerData.tipsData.campaignStageIndex >= 3)
					return 1;
				return 0;

			case AvailableAchievements.PlayRank:
				return playerData.rankedMatchesPlayed;

			case AvailableAchievements.WinRank:
				return playerData.rankedMatchesWon;
				
			case AvailableAchievements.Events:
				return playerData.maxEventVictories;
				
			case AvailableAchievements.CollectCosmetics:
				return playerData.ownedCosmetics.Count;

			case AvailableAchievements.CollectCards:
				// Counts each owned entry that has at least one copy. Entries whose copies dropped
				// to 0 do not count.
				var uniqueCards = 
					(from card in playerData.ownedCardsCollection.ownedCards
					where card.numberOfCopies > 0
					select card.cardScript.uniqueId
					).Count();
				return uniqueCards;
				
			case AvailableAchievements.LoginBonus:
				return playerData.userConsecutiveLogins;
				
			case AvailableAchievements.Guild:
				// Steps are cumulative: each one needs the previous one, so an online account
				// without guild progress still yields 0.
				var progress = 0;
				// Once rank 1 has been claimed, leaving the guild does not drop progress below 1.
				if (playerData.isInGuild || playerData.GetAchievementRank(AvailableAchievements.Guild) >= 1)
				{
					progress = 1;
				}
				if (progress == 1 && playerData.hasOnlineAccount)
				{
					progress = 2;
				}
				if (progress == 2 && playerData.tipsData.suscribedGameFlag)
				{
					progress = 3;
				}
				return progress;
		}
		CustomDebug.LogError("Undefined GetAchievementProgress for " + achievementType);
		return 0;
	}

	/// <summary>
	/// Returns if the achievement type should be pushed to GPGS as a steped or standard achievement
	/// </summary>
	/// <returns><c>true</c>, if it is a stepped GPGS achievement, <c>false</c> otherwise.</returns>
	/// <param name="achievementType">Achievement type.</param>
	public static bool IsSteppedGPGSAchievement(AvailableAchievements achievementType)
	{
		// These four report raw counters, which fit a stepped achievement. The rest map to
		// standard ones.
		switch (achievementType)
		{
			case AvailableAchievements.PlayRank:
			case AvailableAchievements.WinRank:
			case AvailableAchievements.LoginBonus:
			case AvailableAchievements.Events:
				return true;
		}
		return false;
	}


	/// <summary>
	/// Gets the achievement target.
	/// </summary>
	/// <returns>The achievement target.</returns>
	/// <param name="achievementType">Achievement type.</param>
	/// <param name="currentRank">Current rank claimed.</param>
	public static int GetAchievementTarget(AvailableAchievements achievementType, int currentRank)
	{
		switch (achievementType)
		{
			// The inner default covers rank 2 and any higher rank, so a completed achievement
			// still reports the last target.
			case AvailableAchievements.PlayRank:
				switch (currentRank)
				{
					case 0: return 3;
					case 1: return 50;
					default: return 500;
				}
				
			case AvailableAchievements.WinRank:
				switch (currentRank)
				{
					case 0: return 5;
					case 1: return 100;
					default: return 1000;
				}
				
			case AvailableAchievements.Events:
				switch (currentRank)
				{
					case 0: return 3;
					case 1: return 8;
					default: return 12;
				}

			case AvailableAchievements.LoginBonus:
				switch (currentRank)
				{
					case 0: return 3;
					case 1: return 10;
					default: return 30;
				}
				
			case AvailableAchievements.CollectCards:
				switch (currentRank)
				{
					case 0: return 100;
					case 1: return 150;
					default: return 250;
				}
				
			case AvailableAchievements.CollectCosmetics:
				switch (currentRank)
				{
					case 0: return 20;
					case 1: return 50;
					default: return 120;
				}
				
			
			// For some achievements the progress counts ranks, so the target is the next rank. E.g. Campaign, Guild
			default:
				// Campaign and Guild progress already counts ranks, so at rank 0 the target is 1,
				// and at rank 2 it is 3.
				return currentRank + 1;
		}
	}

	/// <summary>
	/// Whether the achievement progress should be displayed. Currently always true.
	/// </summary>
	/// <returns><c>true</c>, if achievement progress should be shown, <c>false</c> otherwise.</returns>
	/// <param name="achievementType">Achievement type.</param>
	/// <param name="currentRank">Current rank.</param>
	private static bool ShouldShowAchievementProgress(AvailableAchievements achievementType, int currentRank)
	{
		return true;
	}
}

/// <summary>
/// Achievement progress.
/// </summary>
public class AchievementProgress
{
	/// <summary>
	/// Type of achievement
	/// </summary>
	public AvailableAchievements achievement;

	/// <summary>
	/// How ranked up is this achievement (starts in 0)
	/// </summary>
	public int currentRank;

	/// <summary>
	/// Current progress of the current rank.
	/// </summary>
	public int currentProgress;

	/// <summary>
	/// Target of the current rank
	/// </summary>
	public int currentTarget;
	
	/// <summary>
	/// Whether displaying the progress bar or not
	/// </summary>
	public bool showProgress;
}

/// <summary>
/// Online achievement rank data.
/// </summary>
public class AchievementOnlineData
{
	/// <summary>
	/// Global achievement id, as built by GetGlobalAchievementId.
	/// </summary>
	public string id;

	public int rank;
}

/// <summary>
/// Online achievement count data.
/// </summary>
public class AchievementOnlineCurrentData
{
	public string id;

	/// <summary>
	/// Raw counter value, as opposed to the rank in AchievementOnlineData.
	/// </summary>
	public int count;
}
