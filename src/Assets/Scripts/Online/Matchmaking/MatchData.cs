/*
 * Builds and carries the setup of one match across scenes. The constructor maps the play mode to a
 * match type, fills a shared table of random numbers, and builds the local player's deck. For
 * offline modes it also builds a bot opponent with its own deck and name. Bot setup can promote
 * the match type to a bot variant before the bot deck and shuffle rule are read from it. Replays
 * skip all of this and are filled later from a recording through SetMatchRecording. Gameplay draws
 * values through GetRandomInt, which walks the shared table, so a replay given the recorded table
 * yields the same draws for the same calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Realtime;
using ExitGames.Client.Photon;
using PlayFab.ClientModels;

// Contains all important data to be passed between scenes before starting a match.
public class MatchData
{
    // This works for closed deck matches too, since it will always be one playId
    public string matchRoomName;
    public string playerId;
    public string opponentId;

    /// <summary>
    /// Both default to the tutorial values, but the constructor always overwrites them from its
    /// playMode argument.
    /// </summary>
    public PlayModes playMode = PlayModes.Tutorial;
    public MatchType matchType = MatchType.Tutorial;

    public DeckAndWarlordData enemyRawBattleData;
    public DeckAndWarlordData playerRawBattleData;
    public int playerStartMana = 2;
    public int enemyStartMana = 2;

    public int botDifficulty = 1; // 0 = easy, 1 = medium (default used to be 0, so set medium as default)
    // This indicates the order in which players has joined a PvP-room
    public bool firstPlayerInPvProom;

    // Used for action recording
    public List<PlayerAction> playerActionsLog;
    public List<PlayerAction> enemyActionsLog;

    public int[] playerMulligan;
    public int[] enemyMulligan;

    /// <summary>
    /// This holds either the 100-entry table from GenerateRandomNumbers or the recording's table
    /// for replays. randomNumbersIndex counts draws made by GetRandomInt and is wrapped by modulo
    /// when read, so it may grow past the table length.
    /// </summary>
    public int[] randomNumbers { get; set; }
    public int randomNumbersIndex { get; set; }

    public MatchData(PlayModes playMode, PlayerDataManager playerData, int botDifficulty = 1)
    {
        this.playMode = playMode;
        matchType = GetMatchType(this.playMode);
        if (matchType == MatchType.Replay) // For replays we don't have enough info here, the data will come from a download later
        {
            // This leaves randomNumbers, both decks and both action logs null until
            // SetMatchRecording supplies them; until then GetRandomInt logs an error and returns
            // 0.
            return;
        }

        GenerateRandomNumbers();

        // The player's deck is built from the unpromoted match type, before SetBotOpponent may
        // change matchType.
        SetPlayerData(matchType, playerData);

        // This is true only for the offline modes listed in ShoultSetAiOpponent. Their match types
        // (Tutorial, EventAI, PracticeOffline, Campaign, TutorialReplay) are left unchanged by
        // SetBotMatch.
        if (ShoultSetAiOpponent(playMode))
        {
            this.botDifficulty = botDifficulty;
            SetBotOpponent(playerData);
        }

        playerActionsLog = new List<PlayerAction>();
        enemyActionsLog = new List<PlayerAction>();
    }

    /// <summary>
    /// This can also be called after construction for online match types. SetBotMatch first turns
    /// ClosedDeck, Ranked and Unranked into their Bot variants, and the deck choice, shuffle and
    /// naming below all read that updated matchType.
    /// </summary>
    public void SetBotOpponent(PlayerDataManager playerData)
    {
        opponentId = GameStaticData.botPlayfabId;
        SetBotMatch();
        PrebuiltDeck botDeck = GetBotDeck(matchType, playMode, playerData);

        SetBotOpponentDeck(botDeck, playerData);
        if (ShoulSetRandomNameForBot(matchType))
        {
            SetRandomBotName(playerData.randomNames);
        }
    }

    public void SetBotOpponentDeck(PrebuiltDeck botDeck, PlayerDataManager playerData)
    {
        CustomDebug.Log("Setting AI with deck " + botDeck.deckName);
        // Bot decks use the PrebuiltDeck constructor, and they are shuffled unless the match is a
        // tutorial type.
        enemyRawBattleData = new DeckAndWarlordData(botDeck, playerData);

        if (ShouldShuffleDeck(matchType))
        {
            enemyRawBattleData.ShuffleCardLibrary();
        }
    }

    /// <summary>
    /// Maps the next table entry into [min, max) as min + entry % (max - min), then advances the
    /// index. Example: min 2, max 5 and entry 7 give 2 + 7 % 3 = 3. A range of one value or less
    /// returns min without consuming an entry.
    /// </summary>
    public int GetRandomInt(int minValueIncl, int maxValueExcl)
    {
        if (randomNumbers == null)
        {
            CustomDebug.LogError("RandomNumbers array not defined!");
            return 0;
        }
        if (maxValueExcl <= minValueIncl + 1)
        {
            return minValueIncl;
        }

        // The % operator binds tighter than +, so only the table value is reduced. The index is
        // wrapped by the table length, so the 101st draw reuses the first entry.
        int returnedInt = minValueIncl + randomNumbers[randomNumbersIndex % randomNumbers.Length] % (maxValueExcl - minValueIncl);
        randomNumbersIndex++;
        return returnedInt;
    }

    /// <summary>
    /// Loads a downloaded recording for a replay. The recorded random table replaces the generated
    /// one, both sides' decks are rebuilt against playerData, and the action logs and mulligans are
    /// taken as stored. randomNumbersIndex is not changed here.
    /// </summary>
    public void SetMatchRecording(BattleRecordData matchRecording, PlayerDataManager playerData)
    {
        randomNumbers = matchRecording.rngNum;
        opponentId = matchRecording.oppId;
        enemyRawBattleData = new DeckAndWarlordData(matchRecording.oppData, playerData);
        playerRawBattleData = new DeckAndWarlordData(matchRecording.playerData, playerData);
        firstPlayerInPvProom = matchRecording.first;
        playerActionsLog = matchRecording.playerLog;
        enemyActionsLog = matchRecording.enemyLog;
        playerMulligan = matchRecording.playerMulligan;
        enemyMulligan = matchRecording.enemyMulligan;
    }

    #region Private Methods

    private void SetPlayerData(MatchType matchType, PlayerDataManager playerData)
    {
        playerId = playerData.playFabId;
        SetPlayerDeck(matchType, playerData);
    }

    private void SetPlayerDeck(MatchType matchType, PlayerDataManager playerData)
    {
        CardDeck playerDeck = GetPlayerDeck(matchType, playerData);
        playerRawBattleData = new DeckAndWarlordData(playerDeck);
        playerRawBattleData.SetPlayerData(playerData);

        // Tutorial types keep the card order from the tutorial stage; all other types are
        // shuffled.
        if (ShouldShuffleDeck(matchType))
        {
            playerRawBattleData.ShuffleCardLibrary();
        }
    }

    /// <summary>
    /// Tutorial and closed-deck types build a deck from a card list resolved against the full
    /// collection. Every other listed type uses the player's current deck, and unlisted types log
    /// an error and fall back to it too.
    /// </summary>
    private CardDeck GetPlayerDeck(MatchType matchType, PlayerDataManager playerData)
    {
        switch (matchType)
        {
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return new CardDeck(playerData.currentTutorialStage.playerDeck, playerData.fullCardCollection);
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
                return new CardDeck(playerData.GetPlayerClosedDeck(), playerData.fullCardCollection);
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.PracticeOffline:
            case MatchType.EventAI:
            case MatchType.Practice:
            case MatchType.Campaign:
            case MatchType.Duel:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                return playerData.currentPlayerDeck;
            default:
                CustomDebug.LogError("Can't get player deck for match type " + matchType);
                return playerData.currentPlayerDeck;
        }
    }

    /// <summary>
    /// Unity's int Random.Range excludes its upper bound, so each of the 100 entries is 0 to 999.
    /// The index is reset so draws start at the first entry.
    /// </summary>
    private void GenerateRandomNumbers()
    {
        CustomDebug.Log("GenerateRandomNumbers");
        randomNumbers = new int[100];
        for (int i = 0; i < randomNumbers.Length; i++)
        {
            randomNumbers[i] = Random.Range(0, 1000);
        }
        randomNumbersIndex = 0;
    }

    // Set vs AI for non-online matches
    private bool ShoultSetAiOpponent(PlayModes playMode)
    {
        switch (playMode)
        {
            case PlayModes.Tutorial:
            case PlayModes.CutScene:
            case PlayModes.OfflinePractice:
            case PlayModes.Campaign:
            case PlayModes.TutorialReplay:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns true only for Ranked, Duel, PracticeLodge and RankedFriendly, which GetMatchType
    /// maps to Ranked, Duel, Practice and Unranked.
    /// </summary>
    public static bool ShouldOwnCards(PlayModes playMode)
    {
        switch (playMode)
        {
            case PlayModes.Ranked:
            case PlayModes.Duel:
            case PlayModes.PracticeLodge:
            case PlayModes.RankedFriendly:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Only tutorial types keep their deck order; every other type is shuffled, including the bot
    /// variants.
    /// </summary>
    public static bool ShouldShuffleDeck(MatchType matchType)
    {
        switch (matchType)
        {
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Dungeon and CutScene both become EventAI. Unlisted modes log an error and fall back to
    /// TutorialReplay, which also turns off shuffling.
    /// </summary>
    private MatchType GetMatchType(PlayModes playMode)
    {
        switch (playMode)
        {
            case PlayModes.Duel:
                return MatchType.Duel;
            case PlayModes.PracticeLodge:
                return MatchType.Practice;
            case PlayModes.Ranked:
                return MatchType.Ranked;
            case PlayModes.RankedFriendly:
                return MatchType.Unranked;
            case PlayModes.OfflinePractice:
                return MatchType.PracticeOffline;
            case PlayModes.Dungeon:
            case PlayModes.CutScene:
                return MatchType.EventAI;
            case PlayModes.ClosedDeck:
                return MatchType.ClosedDeck;
            case PlayModes.Tutorial:
                return MatchType.Tutorial;
            case PlayModes.TutorialReplay:
                return MatchType.TutorialReplay;
            case PlayModes.Campaign:
                return MatchType.Campaign;
            case PlayModes.Replay:
                return MatchType.Replay;
            default:
                CustomDebug.LogError("Can't GetMatchType for playMode " + playMode);
                return MatchType.TutorialReplay;
        }
    }

    private void SetRandomBotName(List<string> randomNames)
    {
        // The index range excludes Count, so randomNames must be non-empty. The chosen name
        // overwrites the enemy deck's deckName and is dropped if no enemy data exists yet.
        string botName = randomNames[Random.Range(0, randomNames.Count)];
        if (enemyRawBattleData != null)
        {
            enemyRawBattleData.deckName = botName;
        }
    }

    /// <summary>
    /// Tutorial, Campaign and TutorialReplay bots keep their deck's own name; all other types get a
    /// random one.
    /// </summary>
    private bool ShoulSetRandomNameForBot(MatchType matchType)
    {
        switch (matchType)
        {
            case MatchType.Tutorial:
            case MatchType.Campaign:
            case MatchType.TutorialReplay:
                return false;
            default:
                return true;
        }
    }

    private void SetBotMatch()
    {
        // This changes the matchType field in place; other types stay as they are.
        switch (matchType)
        {
            case MatchType.ClosedDeck:
                matchType = MatchType.ClosedDeckBot;
                break;
            case MatchType.Ranked:
                matchType = MatchType.RankedBot;
                break;
            case MatchType.Unranked:
                matchType = MatchType.UnrankedBot;
                break;
            default:
                break;
        }
    }

    // For bots
    private PrebuiltDeck GetBotDeck(MatchType matchType, PlayModes playMode, PlayerDataManager playerData)
    {
        // The matchType passed in is the one left after SetBotMatch. EventAI reads the enemy deck
        // id from the static GameMenuManager.eventStageData, and unlisted types log an error and
        // fall back to a rank-based deck.
        switch (matchType)
        {
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return playerData.currentTutorialStage.aiDeck;
            case MatchType.Campaign:
                return playerData.currentCampaignStage.aiDeck;
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                return GetRankedBotPrebuiltDeck(playerData);
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
                return GetPrebuiltDeckFromCollection(playerData.GetAllClosedAvailableDecks());
            case MatchType.EventAI:
                return playerData.GetEnemyAIDeck(GameMenuManager.eventStageData.EnemyDeckID);
            case MatchType.PracticeOffline:
                return GetPracticeBotPrebuiltDeck(playMode, playerData);
            default:
                CustomDebug.LogError("Can't get bot deck for match type " + matchType);
                return GetRankedBotPrebuiltDeck(playerData);
        }
    }

    private PrebuiltDeck GetPracticeBotPrebuiltDeck(PlayModes mode, PlayerDataManager playerData)
    {
        // AI decks for practice mode
        switch (botDifficulty)
        {
            case 0:
                return GetPrebuiltDeckFromCollection(playerData.lowRankDecks.deckCollection);
            case 2:
                return GetPrebuiltDeckFromCollection(playerData.highRankDecks.deckCollection);
            default:
                return GetPrebuiltDeckFromCollection(playerData.midRankDecks.deckCollection);
        }
    }

    private PrebuiltDeck GetRankedBotPrebuiltDeck(PlayerDataManager playerData)
    {
        int playerRankTier = playerData.GetCurrentTier();
        CustomDebug.Log("Get bot for playerRankTier " + playerRankTier);
        DeckCollection decks = playerData.lowRankDecks;

        // Tier 0 uses wood decks, tiers 1 and 2 use low-rank decks, tiers 3 and 4 use mid-rank
        // decks, and tier 5 uses high-rank decks. Any other tier logs an error and keeps the
        // low-rank default.
        switch (playerRankTier)
        {
            case 0:
                decks = playerData.woodDivisionDecks;
                break;
            case 1:
            case 2:
                decks = playerData.lowRankDecks;
                break;
            case 3:
            case 4:
                decks = playerData.midRankDecks;
                break;
            case 5:
                decks = playerData.highRankDecks;
                break;
            default:
                CustomDebug.LogError("SetEnemyRandomDeckData not defined for tier " + playerRankTier);
                break;
        }
        return GetPrebuiltDeckFromCollection(decks.deckCollection);
    }

    private PrebuiltDeck GetPrebuiltDeckFromCollection(List<PrebuiltDeck> decksToChooseFrom)
    {
        // Each deck has an equal chance of being picked, and the upper bound is exclusive; an
        // empty list makes the index out of range.
        int deckPicked = Random.Range(0, decksToChooseFrom.Count);
        return decksToChooseFrom[deckPicked];
    }

    #endregion //Private Methods
}
