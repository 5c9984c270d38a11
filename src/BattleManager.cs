using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.Json;
using System.IO;
using Random = UnityEngine.Random;
using TMPro;
using PlayFab.ClientModels;
using PlayFab;
using PlayFab.DataModels;
using DG.Tweening;

/// <summary>
/// The BattleManager is the "brains" of a battle match. It is responsible for managing all of the
/// following clases:
/// * PlayerManager: Each player has their own PlayerManager. The information contained in here includes
///   things like who the hero is, how much mana the player has, etc.
/// * MinionManager: Each player has their own MinionManager. The information contained in here includes
///   the minions each player has in the field.
/// * PlayerHand: Each player has their own "hand" manager. The information contained in here includes
///   the cards each player has in their hand.
/// * DeckManager: Each player has their own DeckManager. The information contained in here includes the
///   size of each player's deck.
/// 
/// It also exchanges player actions with the opponent and routes them to the battle action queue.
/// </summary>
public partial class BattleManager : MonoBehaviour
{
    #region Parameters
    [Header("Prefabs")]
    public GameObject cardPrefab;

    [Header("Variables")]
    public Enchantments enchantments;
    public TutorialTipLibrary tutorialTipLibrary;
    public CardSprites cardSprites;
    public GuildSprites guildSprites;
    public BattleAnims battleAnims;
    public VarsDevice desktopVariables;
    public VarsDevice mobileVariables;
    public ScenarioVariables defaultScenarioVars;
    public ScenarioVariables tutorialScenarioVars;
    public ScenarioVariables editorScenarioVars;
    public ScenarioVariables scenarioVariables {
        get {
            #if UNITY_EDITOR
            bool USE_EDITOR_VAR = true;
            #else
            bool USE_EDITOR_VAR = false;
            #endif
            return IsTutorialMatch() ? tutorialScenarioVars : USE_EDITOR_VAR ? editorScenarioVars : defaultScenarioVars;
        }
    }
    public VarsGlobal globalVars { get { return playerData != null ? playerData.globalVars : null; } }

    public SoundAssetCollection soundCollection { get { return playerData != null ? playerData.soundCollection : null; } }
    
    [Header("External Classes")]
    public PhotonView photonView;
    public AudioSource audioSource;
    public BattleCommsManager commsManager;
    public Camera mainCamera;
    public CameraShake camShake;
    public FadingAudioSource bgAudioSource;

    [Header("Battle Managers")]
    public PlayerManager playerManager;
    public PlayerManager enemyManager;
    public PlayerHand playerHand;
    public PlayerHand enemyHand;

    public MinionManager playerMinionManager;
    public MinionManager enemyMinionManager;
    public DeckManager playerDeck;
    public DeckManager enemyDeck;
    public CemeteryManager cemeteryManager;
    public ClockManager clockManager;
    public YourTurnUI yourTurn;
    public ChatPopupMenu chatPopup;
    public ChatBox playerChat;
    public ChatBox enemyChat;

    [Header("Battle HUD")]
    public SpriteRenderer battleBg;
    public TextMeshPro startText;
    public ClickButtonSwitchable settingsButton;
    public ClickButtonSwitchable chatButton;
    public GameObject redCross;
    public GameObject redLine;
    public GameObject rightHUD;
    public GameObject leftHUD;
    public TextMeshPro targetingText;
    public GameObject shareButton;
    public FatigueCard fatigueCard;
    public ActiveSkillDisplay activeSkillDesc; // used when player or enemy has played an active skill (displayed in bottom right)
    
    [Header("Battle Display")]
    public SpriteRenderer badgePlayer;
    public SpriteRenderer badgeEnemy;
    public BattleCardDisplay cardToDisplay;
    public TraitDefinitionDisplay cardToDisplayAbilities;
    
    [Header("Error Display")] 
    public PopupMenu reconnectPopup;
    public PopupMenu disconnectPopup;
    public MessagePopup messagePopup;
    public TextMeshPro disconnectText;
    public TextMeshPro disconnectTimerText;
    [DelayedAssetType(typeof(PopupMenuTip))]
    public DelayedAsset menuTipPopupPrefab;

    [Header("Settings")]
    public BattleSettingsPopup settingsPopup;

    [Header("Mulligan")]
    public MulliganManager mulliganManager;

    [Header("Tutorial")]
    public TutorialTipScript tutorialTip;
    public RadioMessageScript radioMessage;
    public TutorialPointer tutorialPointer;
    public GameObject initTutorialObject;
    
    [Header("Shade")]
    public Shade shade;
    public Shade inGameShade;

    [Header("Debugging")]
    public GameObject settingsTestButtons;
    public GameObject devButtons;
    #endregion
    #region Variables
    private bool duringBattleFlag = false;
    public bool allowPlayerActionsFlag { get; private set; }
    private bool duringScriptedActionsFlag = false;
    private bool playerTurnFlag = false;
    private bool resolvingActionFlag = false;
    public bool resolvingTurnEndFlag { get; private set; }
    private bool enemyTargettingFlag = false;
    public bool allowEnemyActionsFlag { get; private set; }
    public bool playerGoesFirst { get; private set; }
    public MatchType matchType { get { return matchData.matchType; } }
    public DeckAndWarlordData playerRawBattleData { get { return GameMenuManager.matchData.playerRawBattleData; } }
    public DeckAndWarlordData enemyRawBattleData { get { return GameMenuManager.matchData.enemyRawBattleData; } }
    public List<PlayerAction> playerActionsLog { get { return matchData.playerActionsLog; } }
    public List<PlayerAction> enemyActionsLog { get { return matchData.enemyActionsLog; } }
    private AI aiManager = new AI();
    private AiScripted aiScriptedmanager = new AiScripted();
    private BattleNetworkManager battleNetworkManager { get { return BattleNetworkManager.singletonManager; } }
    private List<BattleAction> actionQueue = new List<BattleAction>();
    private List<BattleAction> instantQueue = new List<BattleAction>();
    private List<BattleAction> delayedInstantQueue = new List<BattleAction>();
    private List<BattleAction> interruptQueue = new List<BattleAction>();
    private List<string> tipQueue = new List<string>();
    #endregion
    #region Battle State
    private UIstateOptions UIstate;//the UIstate updates buttons accessible to the player.
    private UIstateOptions savedUIState;
    private BattleStage _battleStage;
    public BattleStage battleStage {
        get { return _battleStage;}
        private set { CustomDebug.Log("battleStage changed from " + _battleStage + " to " + value); _battleStage = value; }
    }
    public int turnCounter { get; private set; }
    public float targetMusicVolume = 1.0f;
    // Tracking required by script function
    private CardScript cardTracked;
    // ActiveAbility Card waiting for target
    private CardScript cardSelected;
    private bool waitingToResolveActiveAbilityFlag;
    private CardScript targetedUnitTarget;
    private GameObject targetedSpellAnim;
    // misc
    private Vector2 pointerCursorStart = Vector2.zero;
    private Collider2D[] targetOnTouchUp = new Collider2D[1];
    private int playerFatigue = 0;
    public bool chatMuted = false;
    #endregion
    #region Match State
    private bool waitingForTutorialTipFlag = false;
    private bool popupOpen = false;
    private int playerDisconnects = 0;
    private int enemyDisconnects = 0;
    private bool receivedEnemyMulligan = false;
    private bool receivedMulliganAck = false;
    private List<CardScript> playerShuffledDeck;
    private List<CardScript> enemyShuffledDeck;
    private int enemyFatigue = 0;
    private int unitInPlayCounter = 0; //This makes sure that each unit gets served in the correct order
    #endregion
    private int cardUniqueIDCounter = 0;
    private int thisTurnActionCounter = 0; //counts actions resolved this turn (resets every turn)
    private int totalSentActionCounter = 0; //counts actions player has sent to their opponent (doesn't resets every turn)
    private DateTime matchStartTime;
    #region Globals And Data Sources
    public PlayerDataManager playerData {
        get {
            return PlayerDataManager.singletonManager;
        }
    }

    private string playerName {
        get {
            return string.IsNullOrEmpty(playerData.playerName) ? I2.Loc.LocalizationManager.GetTranslation("MenuLogin/Guest") : playerData.playerName;
        }
    }
    
    public BlockingOverlay blockingOverlay {
        get {
            return playerData != null ? playerData.blockingOverlay : null;
        }
    }
    public MatchData matchData {
        get {
            return GameMenuManager.matchData;
        }
    }
    
    private List<CardScript> unitsInPlay = new List<CardScript>();
    private List<CardScript> allCardsInGame = new List<CardScript>();
    public long battleStartMillis { get; private set; }

    #endregion

    #region Stats
    public PlayerBattleStats playerBattleStats { get; private set; }
    public PlayerBattleStats enemyBattleStats { get; private set; }
    #endregion

    #region Battle Door
    private BattleDoor battleDoor;
    #endregion

    // Re-usable commonly used delays
    WaitForSeconds oneSecDelay = new WaitForSeconds(1f);
    WaitForSeconds twoSecDelay = new WaitForSeconds(2f);
    WaitForSeconds secFractionDelay = new WaitForSeconds(0.3f);
    WaitForSeconds minDelay = new WaitForSeconds(0.1f);

    private PopupMenuTip menuTipPopup;
    private bool finishedOwnMulligan = false;

    // used for campaign result reporting
    private bool finishedRecordMatchResult = false;
    private RankedMatchResult _rankedMatchResult;

    private bool alreadyCancelledMatch = false;

    #region Unity Functions 
    void Start()
    {
        CustomDebug.Log("Starting battleManager");
        DOTween.Init(false, true, LogBehaviour.Default).SetCapacity(200,10);

        GameMenuManager.currentScene = CurrentScene.Battle;
        matchStartTime = DateTime.Now;
        SetupInitialState();
        SetupResolutionDependentElements();
        SetupSettingsPopup();
        SetupDoor();
        SetupBoardPhase();
        SetupTestButtons();
        SetupErrorHandlers();
        playerData.chatGlobalManager.SetOnlineStatus(GameStaticData.chatInvisibleModeOn ? ChatPlayerStatus.Away : ChatPlayerStatus.Connected);        
        playerData.battleManager = this; //push self to playerData so we can trigger stuff from other scene
    }

    private void SetupInitialState()
    {
        battleNetworkManager.SetupBattleManager(this);
        settingsButton.switchedState = false;

        settingsPopup.gameObject.SetActive(false);
        settingsTestButtons.gameObject.SetActive(false);

        chatButton.switchedState = false;
        chatPopup.gameObject.SetActive(false);
        playerChat.gameObject.SetActive(false);
        enemyChat.gameObject.SetActive(false);
        chatPopup.SetupChatOptions(matchData);

        cardToDisplay.gameObject.SetActive(false);
        activeSkillDesc.gameObject.SetActive(false);
        activeSkillDesc.InitialSetup();
        cardToDisplayAbilities.gameObject.SetActive(false);

        fatigueCard.transform.localScale = Vector3.one * .01f;
        fatigueCard.gameObject.SetActive(false);
        tutorialTip.gameObject.SetActive(false);
        radioMessage.gameObject.SetActive(false);

        disconnectPopup.gameObject.SetActive(false);
        mulliganManager.Setup();

        yourTurn.gameObject.SetActive(true);
        yourTurn.Setup();

        cemeteryManager.gameObject.SetActive(false);
        cemeteryManager.Setup();

        turnCounter = 0;
        thisTurnActionCounter = 0;
        battleStartMillis = playerData.currentMillis();

        playerBattleStats = new PlayerBattleStats();
        enemyBattleStats = new PlayerBattleStats();

        playerDeck.DisplayDeckSize(false, 0);
        enemyDeck.DisplayDeckSize(false, 0);
    }

    private void SetupErrorHandlers() 
    {
        playerData.cloudscriptHandler.CustomErrorCallback = DisplayCustomError;
        playerData.cloudscriptHandler.PlayfabErrorCallback = DisplayPlayfabError;
    }

    private void SetupSettingsPopup()
    {
        settingsPopup.Setup(this);
    }

    private void SetupResolutionDependentElements() 
    {
        var resolutionAdjustment = GameStaticData.aspectAdjustNorm * 0.95f;
        playerHand.transform.position = (new Vector2(playerHand.transform.position.x, playerHand.transform.position.y - resolutionAdjustment));
        enemyHand.transform.position = (new Vector2(enemyHand.transform.position.x, enemyHand.transform.position.y + resolutionAdjustment));
        var unitOffsetAdjust = GameStaticData.aspectAdjustNorm * DeviceVariables().unitYOffsetAdjFactor;
        startText.transform.position = (new Vector2(startText.transform.position.x, startText.transform.position.y + unitOffsetAdjust));
        
        mulliganManager.SetupResolutionDependentElements(resolutionAdjustment, unitOffsetAdjust);
    }

    private void SetupTestButtons() 
    {
        devButtons.SetActive(false);

        settingsTestButtons.SetActive(playerData.showDevTools());
    }

    // Board Setup
    private void SetupDoor() {
        if (battleAnims.battleDoorPrefab != null)
        {
            var doorObject = Instantiate (battleAnims.battleDoorPrefab, Vector2.zero, Quaternion.identity);
            battleDoor = doorObject.GetComponent<BattleDoor>();
            battleDoor.SetupDoor(true, BattleWinner.Undefined, matchData.matchType);
        }
    }

    private void SetupBoardPhase()
    {
        SetupMusic ();

        playerData.gameAnalytics.SaveMatchStartInAnalytics(matchData);
        
        playerGoesFirst = GetPlayerGoesFirstWithInitiative(matchData.playerRawBattleData.deckWarlord, matchData.enemyRawBattleData.deckWarlord);
        battleBg.sprite = SelectBattleBg(playerGoesFirst);

        // Setup Battle Data for each Player about their hero, mana, initial hand card, and opponent hero
        if(playerGoesFirst) 
        {
            SetPlayerData(playerRawBattleData, true);
            SetPlayerData(enemyRawBattleData, false);
        }
        else 
        {
            SetPlayerData(enemyRawBattleData, false);
            SetPlayerData(playerRawBattleData, true);
        }

        // Setup Player's Starting Troops and Deck
        SetupPlayerDeckAndHero(playerGoesFirst);//setting player 1
        SetupPlayerDeckAndHero(!playerGoesFirst);//setting player 2
        if (IsTutorialMatch()) {
            TutorialSetup();
        }

        StartCoroutine(StartBattleSequence());
    }

    private void SetupPlayerDeckAndHero(bool isPlayer) {
        SetUnitOrderInPlay(GetHero(isPlayer));
        CreatePlayerDeck(isPlayer);
        SetupInitialMana(isPlayer);
    }

    private void SetupMusic() {
        if (matchType == MatchType.EventAI && enemyRawBattleData.deckWarlord.specialBossMusic)
        {
            CustomDebug.Log("Special Boss music");
            bgAudioSource.Clip = soundCollection.bossEventMusic.clip;
            targetMusicVolume = soundCollection.bossEventMusic.volume;
        }    
        else if (matchType == MatchType.EventAI && playerData.GetEnemyAIDeck(GameMenuManager.eventStageData.EnemyDeckID).specialBattleAudio != null  &&
            playerData.GetEnemyAIDeck(GameMenuManager.eventStageData.EnemyDeckID).specialBattleAudio.clip != null)
        {
            CustomDebug.Log("Special battle audio");
            bgAudioSource.Clip = playerData.GetEnemyAIDeck(GameMenuManager.eventStageData.EnemyDeckID).specialBattleAudio.clip;
            targetMusicVolume = playerData.GetEnemyAIDeck(GameMenuManager.eventStageData.EnemyDeckID).specialBattleAudio.volume;
        }    
        else{
            CustomDebug.Log("Normal battle audio");
        }
        if(GameStaticData.musicOn) bgAudioSource.Play(targetMusicVolume);
    }

    private void CreatePlayerDeck(bool isPlayer) {
        DeckAndWarlordData dataSource = isPlayer? playerRawBattleData : enemyRawBattleData;
        DeckManager deckManager = isPlayer ? playerDeck : enemyDeck;
        List<CardScript> shuffledDeck = CreateDeck(dataSource.shuffledCardLibrary, cardPrefab, isPlayer, dataSource.deckWarlord);
        
        // Shuffles and adds cards to initial deck if needed
        if (MatchData.ShouldShuffleDeck(matchType)) {
            shuffledDeck = ShuffleDeck(shuffledDeck);
        }
        if (dataSource.deckWarlord.startingCardInHand!=null) {
            AddInitialCardToDeck(dataSource.deckWarlord.startingCardInHand, cardPrefab, isPlayer, dataSource.deckWarlord, ref shuffledDeck);
        }

        // Saves the shuffled deck
        if (isPlayer) {
            playerShuffledDeck = shuffledDeck;
        } else {
            enemyShuffledDeck = shuffledDeck;
        }
        
        // Setup Deck Objects
        float deckScale = isPlayer? globalVars.deckPlayerScale : globalVars.deckEnemyScale;
        Vector3 deckRotation = isPlayer? globalVars.deckPlayerRotation : globalVars.deckEnemyRotation;
        deckManager.SetupDeck(GetCardback(isPlayer), deckScale, deckRotation);

        // Update Deck Objects
        UpdateDeckDisplay(shuffledDeck, isPlayer);

    }
    private void UpdateDeckDisplay(List<CardScript> deck, bool isPlayer) {
        deck[0].gameObject.SetActive(true);// Activate card back in the deck
        DeckManager deckManager = isPlayer ? playerDeck : enemyDeck;
        deckManager.SetupDeckDepth(deck.Count);
    }

    private void SetPlayerData(DeckAndWarlordData deckData, bool isPlayer) {
        SetupFullHero(deckData, isPlayer);
        PlayerManager playerManager = isPlayer? this.playerManager : this.enemyManager;
        StartCoroutine(playerManager.heroCard.ActivateTraitsOnSummon(false));
        playerManager.SetName(deckData.deckName);
        SpriteRenderer badge = isPlayer ? badgePlayer : badgeEnemy;
        badge.sprite = GetBadge(isPlayer);
    }

    private void SetupStartingTroops()
    {
        TutorialStage currentStage = GetCurrentTutorialStage();
        if(currentStage == null) return;

        if(currentStage.playerStartingTroops != null && currentStage.playerStartingTroops.Count > 0) CreateStartingTroops(currentStage.playerStartingTroops, true);
        if(currentStage.enemyStartingTroops != null && currentStage.enemyStartingTroops.Count > 0) CreateStartingTroops(currentStage.enemyStartingTroops, false);

    }

    private void CreateStartingTroops(List<RawCardScript> troops, bool isPlayer)
    {
        for(int i = 0; i < troops.Count; i++) 
        {
            CreateStartingTroop(troops[i], isPlayer);
        }
        MinionManager manager = isPlayer ? playerMinionManager : enemyMinionManager;
        manager.ReassembleMinions(null);
    }

    private void CreateStartingTroop(RawCardScript troopData, bool isPlayer) {
        MinionManager manager = isPlayer ? playerMinionManager : enemyMinionManager;
        // Create Card Object
        var cardObject = CreateCard(cardPrefab, troopData, isPlayer, GetHero(isPlayer).rawCardData.cardArmy, GetHero(isPlayer).rawCardData.faction);
        // Add card to the player's minion manager
        cardObject.gameObject.SetActive(true);
        cardObject.SetAsUnitInPlay();
        cardObject.SetUnitInPlayLayer();
        SetUnitOrderInPlay(cardObject);
        cardObject.transform.localScale = GetUnitSizeInPlay(cardObject.cardType, isPlayer);
        manager.MoveMinionIntoSlot(cardObject, 0, true);
        unitsInPlay.Add (cardObject);
    }

    /// <summary>
    /// Set the order in which the card was put into play. It is used to call the ActiveAbility and OnSummon 
    /// abilities in the right order when they are both triggered.
    /// </summary>
    /// <param name="card"></param>
    private void SetUnitOrderInPlay(CardScript card)
    {
        card.orderInPlay = unitInPlayCounter;
        unitInPlayCounter++;
        RegisterCardInPlay(card);
    }

    /// <summary>
    /// Register the CardScript in the list of all cards in game and set the unique
    /// id. The id is used to target specific cards in multiplayer
    /// so use the same counter than the units
    /// </summary>
    /// <param name="card"></param>
    private void RegisterCardInPlay(CardScript card)
    {
        allCardsInGame.Add(card);
        card.SetInBattleId(cardUniqueIDCounter);
        cardUniqueIDCounter++;
    }

    /// <summary>
    /// Get the scale at which a Card should be on the board depending on its type.
    /// </summary>
    /// <param name="cardType"></param>
    /// <returns></returns>
    public Vector3 GetUnitSizeInPlay(CardTypeOptions cardType, bool isPlayer)
    {
        return (cardType == CardTypeOptions.Hero)? (Vector3.one *
            globalVars.heroInPlayScale * GetUnitSizeRatio(isPlayer)) : (Vector3.one *
            globalVars.minionInPlayScale * GetUnitSizeRatio(isPlayer));
    }

    private void SetupInitialMana(bool isPlayer) 
    {
        PlayerManager playerManager = isPlayer ? this.playerManager : this.enemyManager;
        int initialMana = scenarioVariables.startingMana + GetHero(isPlayer).rawCardData.initialManaModifier;
        playerManager.ResetMana(initialMana);
    }

    public Sprite GetBadge(bool isPlayer) 
    {
        CosmeticItem opponentBadge = isPlayer ? playerData.GetCosmeticItem(playerRawBattleData.badge) 
                                                : playerData.GetCosmeticItem(enemyRawBattleData.badge);
        if (opponentBadge != null) return opponentBadge.cosmeticSprite;
        return playerData.fullCosmeticCollection.FindLast(x => x.type == CosmeticType.badge).cosmeticSprite;
        
    }

    public string GetWarcry(bool isPlayer) 
    {
        CosmeticItem opponentWarcry = isPlayer ? playerData.GetCosmeticItem(playerRawBattleData.warcry)
                                                : playerData.GetCosmeticItem(enemyRawBattleData.warcry);
        if (opponentWarcry != null) return I2.Loc.LocalizationManager.GetTranslation("Chat_Messages/warcry-" + opponentWarcry.uniqueId);
        return I2.Loc.LocalizationManager.GetTranslation("Chat_Messages/warcry-default");
    }

    public Sprite GetCardback(bool isPlayer)
    {
        CosmeticItem playerCardback = isPlayer ? playerData.GetCosmeticItem(playerRawBattleData.cardback) 
                                    : playerData.GetCosmeticItem(enemyRawBattleData.cardback);
        if (playerCardback != null) return playerCardback.cosmeticSprite;
            
        return cardSprites.loyalistCardback.Load() as Sprite;
    }
    
    private void SetupFullHero(DeckAndWarlordData fullHero, bool isPlayer){
        // Create Card Object for DeckWarlord Object
        var cardObject = Instantiate(cardPrefab);
        CardScript fullHeroCard = cardObject.GetComponent<CardScript>();
        // Add RawCardData and CardAbilities to CardScript in HeroObject
        fullHeroCard.SetRawCardData(this, fullHero.deckWarlord, cardSprites);
        // Create the card scene for it based on its raw data
        fullHeroCard.CardSetup(this, cardSprites, isPlayer, fullHero.deckWarlord.cardArmy, fullHero.deckWarlord.faction, false);
        unitsInPlay.Add(fullHeroCard);
        PlayerManager playerManager = isPlayer? this.playerManager : this.enemyManager;
        playerManager.SetupFullHero(fullHeroCard);

        if (IsTutorialMatch()) {
            CustomDebug.Log("Cancelling warlord active ability in tutorial");
            fullHeroCard.HideWarlordActiveAbilityForTutorial();
        }
    }
    #endregion

    #region Player Information
    private bool GetPlayerGoesFirstWithInitiative(RawCardScript playerWarlord, RawCardScript enemyWarlord) {
        switch (matchType) {
            case MatchType.EventAI:
                return true;
            case MatchType.Campaign:
                return playerData.currentCampaignStage.playerStarts;
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return playerData.currentTutorialStage.playerStarts;
            default:
                CustomDebug.Log("Player goes first? player initiative" + playerWarlord.initiative + " enemy initiative" + enemyWarlord.initiative);
                if (playerWarlord.initiative > enemyWarlord.initiative){
                    return true;
                } else if (playerWarlord.initiative < enemyWarlord.initiative){
                    return false;
                } else {
                    int coin = matchData.GetRandomInt(0,2);
                    return matchData.firstPlayerInPvProom ? coin > 0 : coin == 0;
                } 
        }
        
    }
    private bool GetPlayerGoesFirst() {
        switch (matchType) {
            case MatchType.EventAI:
                return true;
            case MatchType.Campaign:
                return playerData.currentCampaignStage.playerStarts;
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
                return playerData.currentTutorialStage.playerStarts;
            default:
                int coin = matchData.GetRandomInt(0,2);
                return matchData.firstPlayerInPvProom ? coin > 0 : coin == 0;
        }
        
    }
    #endregion

    #region Board Management Functions
    //Buttons

    public void FinishedLeavingBattle() {
        CustomDebug.Log("FinishedLeavingBattle; battleStage " + battleStage + ", UIstate " + UIstate);
        if (GameStaticData.musicOn) {
            bgAudioSource.FadeOut(globalVars.timeToShowHero);
        }
        if (battleStage == BattleStage.PostBattle)
        {    
            UIstate = UIstateOptions.postBattle;
        } else {
            UnityEngine.SceneManagement.SceneManager.LoadScene ("GameMenu");
        }
    }

    #endregion

    #region Public Functions
    public void ReceiveEnemyMulligan(int[] mulliganCardsToDiscardId){
        if (mulliganCardsToDiscardId == null){
            CustomDebug.LogError("ReceiveEnemyMulligan with null param");
        } else {
            CustomDebug.LogWarning("ReceiveEnemyMulligan");
            matchData.enemyMulligan = mulliganCardsToDiscardId;
            commsManager.ConfirmMulliganReceived(mulliganCardsToDiscardId);
            receivedEnemyMulligan = true;
        }
    }

    public void ReceiveMulliganAck(int[] mulliganCardsToDiscardId){
        receivedMulliganAck = true;
        CustomDebug.Log("Mulligan sent & ack received; receivedEnemyMulligan? = " + receivedEnemyMulligan);
    }
    public void ReceivePlayerAction(PlayerAction sentAction){
        if (matchType != MatchType.Replay) enemyActionsLog.Add(sentAction);
        CreateRemoteAction(sentAction, false);
    }

    public void DisconnectedDuringBattle(bool isPlayer)
    {
        CustomDebug.Log("Disconnected during battle on stage " + battleStage);
        switch (battleStage)
        {
            case BattleStage.PostBattle:
                return;
            case BattleStage.Mulligan:
            case BattleStage.MatchProper:
                break;
            default:
                CustomDebug.LogWarning("DisconnectedDuringBattle on unexpected battleStage " + battleStage);
                break;
        }
        disconnectText.text = isPlayer? I2.Loc.LocalizationManager.GetTermTranslation("Battle/HUD/LostConnectionMsg"): I2.Loc.LocalizationManager.GetTermTranslation("Battle/HUD/WaitOpponentConnectionMsg");
        disconnectTimerText.text = isPlayer ? I2.Loc.LocalizationManager.GetTermTranslation("Battle/HUD/PleaseWaitConnection") : string.Empty;
        disconnectPopup.gameObject.SetActive(true);
        //close any card popus
        cardToDisplay.gameObject.SetActive(false);
        if (!isPlayer) clockManager.PauseClock();//pause clock on disconnect
        StartCoroutine(disconnectPopup.OpenPopup());
        savedUIState = UIstate;
        UIstate = UIstateOptions.inactive;
        if (isPlayer) StartCoroutine("AttemptReconnect");
        else StartCoroutine("ForfeitDisconnectedEnemy");
    }
    #endregion
    #region BattleScriptFunctions

    private PlayerAction ParsePlayerAction(BattleAction battleAction){
        PlayerAction playerAction = new PlayerAction();
        playerAction.typ = (int)battleAction.actionType;
        if (battleAction.isPlayer) totalSentActionCounter++;
        playerAction.num = totalSentActionCounter;
        if (battleAction.actingCard != null) playerAction.act = battleAction.actingCard.uniqueInGameID;
        if (battleAction.targetCard != null){
            playerAction.tget = battleAction.targetCard.uniqueInGameID;
            playerAction.tgtd = true;
        }
        else playerAction.tgtd = false;
        if (battleAction.actionType == BattleActionType.playCardFromHand) playerAction.pos = battleAction.actionValue;
        return playerAction;
    }

    private BattleAction ParseEnemyAction(PlayerAction playerAction, bool isPlayer){
        BattleAction battleAction = new BattleAction();
        battleAction.actionType = (BattleActionType)playerAction.typ;
        battleAction.isPlayer = isPlayer;
        switch (battleAction.actionType){
            case BattleActionType.attack:
                battleAction.actingCard = GetCardFromUniqueId(playerAction.act);
                battleAction.targetCard = GetCardFromUniqueId(playerAction.tget);
                battleAction.displayInCemeteryFlag = true;
                break;
            case BattleActionType.playCardFromHand:
                battleAction.actingCard = GetCardFromUniqueId(playerAction.act);
                if (playerAction.tgtd == true) battleAction.targetCard = GetCardFromUniqueId(playerAction.tget);
                battleAction.actionValue = playerAction.pos;
                battleAction.displayInCemeteryFlag = true;
                battleAction.fromEnemyHand = true;
                break;
            case BattleActionType.playActiveAbility:
                battleAction.actingCard = GetCardFromUniqueId(playerAction.act);
                if (playerAction.tgtd == true) battleAction.targetCard = GetCardFromUniqueId(playerAction.tget);
                battleAction.displayInCemeteryFlag = true;
                battleAction.actingCard.SetupActiveAbility();
                break;
            case BattleActionType.endTurn:
                break;
            default:
                CancelMatchWithVictory("Parsing unrecognized enemy action: " + (BattleActionType)playerAction.typ);
                battleAction.actionType = BattleActionType.undefined;
                break;
        }
        return battleAction;
    }

    private CardScript GetCardFromUniqueId(int uniqueId){
        for (int i=0; i<allCardsInGame.Count; i++) {
            if (allCardsInGame[i].uniqueInGameID == uniqueId){
                return allCardsInGame[i];
            }
        }
        CustomDebug.LogError("Can't GetCardFromUniqueId with id " + uniqueId);
        CancelMatchWithVictory("Can't GetCardFromUniqueId");
        return allCardsInGame[0];
    }

    private void CommunicateBattleAction(BattleAction battleAction){
        PlayerAction playerAction = ParsePlayerAction(battleAction);
        if (matchType == MatchType.Replay) return; // a replay plays its logs back; it must not add to them
        if (battleAction.isPlayer){
            playerActionsLog.Add(playerAction);
                if(IsNetworkedGame()) commsManager.RemoteSendPlayerAction(playerAction);
        }
        else{
                if(!IsNetworkedGame()) enemyActionsLog.Add(playerAction);
        }
    }
    private void CreateRemoteAction(PlayerAction sentAction, bool isPlayer){
        BattleAction battleAction = new BattleAction();
        battleAction.actionType = BattleActionType.remotePlayerAction;
        battleAction.playerAction = sentAction;
        battleAction.isPlayer = isPlayer;
        AddAutoActionToQueue(battleAction);
    }
    #endregion

    #region Replay Match
    private int replayPlayerActionsIndex;
    private int replayEnemyActionsIndex;
    private bool playerActionHappened;
    #endregion


    #region Debug Buttons
    bool showingDeckSize = false;
    Vector2 mousePos;
    CardScript targetCard;

    #endregion

    private bool chatAvailable = true;

    #region Display Error Messages

    private int waitCycles;
    private bool showingErrorSavingMatchMessage;

    List<SoundAsset> soundsToPlay = new List<SoundAsset>();

    #endregion
}
