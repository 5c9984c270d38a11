/*
 * Runs the main-menu scene. On Start it checks the session, then loads one major menu prefab at a
 * time under menusHolder and stacks popups under popupHolder. While popups are open, the animFlag
 * and popupOpen flags block other clicks. Player state, sounds, the spinner overlay and asset
 * bundles all come from the PlayerDataManager singleton; Start hands this manager back to that
 * singleton and to the network manager so their callbacks reach it. A battle starts by filling the
 * static matchData, playing the door animation in StartBattle and loading the Battle scene. The
 * static matchResultData and returnMenu carry the outcome and the menu to reopen into the next
 * Start, and Update drains queued notifications one at a time and routes the Escape key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using PlayFab;
using I2.Loc;
using TMPro;
using DG.Tweening;

public class GameMenuManager : MonoBehaviour
{
    public static PhotonPlayer challenger;
    public static string challengeRoomName;
    /// <summary>
    /// Static, so it outlives this component when the Battle scene is loaded. Every Start*,
    /// Click*Play*, Accept* and Challenge* method replaces it with a new MatchData for its mode
    /// before the search or StartBattle runs.
    /// </summary>
    public static MatchData matchData;

    public Camera mainCamera;
    public PhotonView photonView;
    public VarsDevice desktopVariables;
    public VarsDevice mobileVariables;
    public MainMenuPrefabs menuPrefabs;
    /// <summary>
    /// Popup prefabs held as delayed assets: each one is loaded through Load() and instantiated the
    /// first time its popup is requested. The instance is then kept in the matching private field
    /// below and reused until it is destroyed.
    /// </summary>
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset registerPopupPrefab;
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset loginPopupPrefab;
    [DelayedAssetType(typeof(ChooseNamePopup))]
    public DelayedAsset chooseNamePopupPrefab;
    [DelayedAssetType(typeof(PopupMenuTip))]
    public DelayedAsset menuTipPopupPrefab;
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset obtainedDeckPopupPrefab;
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset seasonEndPopupPrefab;
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset assetDownloadPopupPrefab;
    [DelayedAssetType(typeof(PopupMenu))]
    public DelayedAsset testAssetBundlesPrefab;
    /// <summary>
    /// Scene instances rather than prefabs. They are only switched active and animated open and
    /// closed here, never instantiated or destroyed.
    /// </summary>
    public PopupMenu offlinePopup;
    public MessagePopup messagePopup;
    public MessagePopup confirmationPopup;
    public CardSprites cardSprites;
    public Shade shade;
    public Shade shadeSupreme;
    public TextMeshPro xpBoostTimer;
    public MenuSprites menuSprites;
    public GuildSprites guildSprites;
    public DOTweenAnimation specialOfferAnim;
    /// <summary>
    /// Duration in seconds for every popup open and close animation run through OpenPopup,
    /// OpenPopupHorizontal and the close coroutines. ReconnectToPhoton also waits this long before
    /// it clears animFlag.
    /// </summary>
    public float popupOpenTime;
    public FadingAudioSource bgAudioSource;
    public AudioSource buttonAudioSource;
    public MainMenuButtons buttonsManager;
    public GameObject menusHolder;
    public GameObject popupHolder;
    /// <summary>
    /// Major menu prefabs. The one most recently loaded is kept in _currentMenuPrefab and compared
    /// by reference to decide which menu-specific component to look up on _currentMenu.
    /// </summary>
    public DelayedAsset battleMenuPrefab;
    public DelayedAsset eventMenuPrefab;
    public DelayedAsset cardsAndDeckMenuPrefab;
    public DelayedAsset shopMenuPrefab;
    public DelayedAsset guildMenuPrefab;
    public Localize menuTitle;
    public GameObject battleDoorPrefab;
    public TextMeshPro gemsText;
    public TextMeshPro coinsText;
    public TextMeshPro ticketsText;
    public GameObject coinsButton;
    public GameObject ticketButton;
    public GameObject topBar;
    public TextMeshPro pusernameText;
    public TextMeshPro experienceText;
    public Renderer experienceBar;
    public SpriteRenderer badgeImage;
    public SpriteRenderer badgeImagePressed;
    public GameObject levelLight;
    public ClickButtonNavigation infoButton;
    [DelayedAssetType(typeof(ProfilePopup))]
    public DelayedAsset profilePopup;
    /// <summary>
    /// Handed to the battle network singleton in LoadStaticObjects and used here to start and
    /// cancel opponent searches; if it is unassigned, Start shows the load error instead of
    /// building the menu.
    /// </summary>
    [SerializeField]
    private SearchOpponentManager searchOppMgr;
    [SerializeField]
    private MenuAnimController menuAnims;

    /// <summary>
    /// Reused across openings while it exists. The close paths destroy it, after which Unity's null
    /// comparison makes OpenProfilePopup instantiate a fresh one.
    /// </summary>
    private ProfilePopup currentProfilePopup;
    /// <summary>
    /// Remembered at open time so CloseProfilePopup knows whether to simply close or to return to
    /// the battle log.
    /// </summary>
    private ProfileOpenOrigin currentProfilePopupOrigin;
    /// <summary>
    /// Set just before LoadMenu is started and compared against the five menu prefabs throughout.
    /// Each Click* handler returns early when it already equals the requested prefab, so
    /// reselecting the same menu does nothing.
    /// </summary>
    private DelayedAsset _currentMenuPrefab;
    private GameObject _currentMenu;
    /// <summary>
    /// True while a popup animates or the battle start sequence runs. Together with popupOpen it
    /// gates the Click* handlers, AllowBattleClick, CanOpenNewPopup and the waits in
    /// ShowEndSeasonPopup and ShowAssetDownloadPopup.
    /// </summary>
    private bool animFlag;
    /// <summary>
    /// True from the moment a popup or message opens until a close path clears it; many openers
    /// refuse to run while it is set.
    /// </summary>
    private bool popupOpen;
    /// <summary>
    /// Set when registration is requested before the player has a name. ClickCloseNamePopup then
    /// moves on to the registration popup once a name exists.
    /// </summary>
    private bool waitingToRegisterFlag;
    /// <summary>
    /// Once the optional-download prompt has been declined, DownloadPopupShowCheck stops offering
    /// optional bundles for the rest of this menu's life; mandatory ones are still handled.
    /// </summary>
    private bool cancelledNotMandatoryDownload;
    private SettingsPopup settingsPopup;
    private MessagesPopup messagesPopup;
    private LeaderboardPopup leaderboardPopup;
    private CrateRewardPopup rewardPopup;
    private RatePopup ratePopup;
    private BattleLogPopup battlelogPopup;
    private PracticePopup practicePopup;
    private FriendsPopup friendsPopup;
    private RegisterAccountPopup registerPopup;
    private LoginAccountPopup loginPopup;
    private ChooseNamePopup chooseNamePopup;
    private PopupMenuTip menuTipPopup;
    private PopupMenu obtainedDeckPopup;
    private PopupMenu seasonEndPopup;
    private PopupMenu assetDownloadPopup;
    private PopupMenu testAssetBundlesPopup;
    /// <summary>
    /// Set by RemoveCancelButton once an opponent is being loaded. While it is set, the back key no
    /// longer navigates menus.
    /// </summary>
    private bool loadingOpponentFlag;
    /// <summary>
    /// When true, closing the reward popup goes on to offer crate notifications;
    /// ShowCrateNotificationsPopup clears it again.
    /// </summary>
    public bool rewardPopupShowingLoginBonus;
    public List<PhotonPlayer> playerList;
    /// <summary>
    /// Sent with registration analytics before it is incremented, so the first attempt reports 0
    /// and the first success after one attempt reports 1.
    /// </summary>
    private int registrationAttemptsCounter;
    /// <summary>
    /// Non-null while a queued notification is being shown. Update dequeues the next one only after
    /// the handler for the current one sets this back to null.
    /// </summary>
    private IngameNotification currentNotification;
    public UIstateOptions UIstate;
    /// <summary>
    /// Popup that OpenPopup or OpenPopupHorizontal finished opening. CloseOpenPopups closes it
    /// instantly before another popup opens, so only one tracked popup is up at a time.
    /// </summary>
    private PopupMenu currentPopupOpened;
    /// <summary>
    /// Handles to the running counter tweens. Each update kills the previous tween first, so two
    /// animations never write the same label at once.
    /// </summary>
    private Tweener coinsAnimHandler;
    private Tweener ticketsAnimHandler;
    private Tweener gemsAnimHandler;
    /// <summary>
    /// Guards PreparePracticeMatch so the preparing overlay is shown only once until
    /// CancelPracticeMatchPreparation clears it.
    /// </summary>
    private bool showingPracticeMatchPrep;
    /// <summary>
    /// While true, UpdateGemsCounter leaves the loading text in place instead of writing a number.
    /// </summary>
    private bool gemsLoading;
    /// <summary>
    /// Looping fade on the info button light. FadeTopBar completes it when the top bar is hidden.
    /// </summary>
    private Tweener infoButtonHighlight;

    /// <summary>
    /// Looked up from the singleton on every access rather than cached, so it reflects whichever
    /// manager currently exists. The properties below return null when no manager exists instead of
    /// throwing.
    /// </summary>
    public PlayerDataManager playerData
    {
        get
        {
            return PlayerDataManager.singletonManager;
        }
    }

    public VarsGlobal globalVars
    {
        get
        {
            if (playerData != null)
            {
                return playerData.globalVars;
            }
            return null;
        }
    }

    public SoundAssetCollection soundCollection
    {
        get
        {
            if (playerData != null)
            {
                return playerData.soundCollection;
            }
            return null;
        }
    }

    NetworkCustomManager photonManager
    {
        get
        {
            return playerData != null ? playerData.photonManager : null;
        }
    }

    public BlockingOverlay blockingOverlay
    {
        get
        {
            if (playerData != null)
            {
                return playerData.blockingOverlay;
            }
            return null;
        }
    }

    public AssetBundleManager bundlesManager
    {
        get
        {
            if (playerData != null)
            {
                return playerData.bundlesManager;
            }
            return null;
        }
    }
    
    public static bool reloadDungeonsAfterMatch = false;
    /// <summary>
    /// Carries the result of the last match into the next menu load. When its newResult flag is
    /// set, OnMainMenuLoaded plays the opening-door animation instead of the plain menu entry.
    /// </summary>
    public static MatchResultData matchResultData = new MatchResultData ();
    
    public static CurrentScene currentScene = CurrentScene.MainMenu;
    /// <summary>
    /// Static and starting out true. Nothing in this class assigns it;
    /// IsCurrentlyOnlineAndRegistered and OpenOfflinePopup only read it.
    /// </summary>
    public static bool currentlyOffline = true;
    /// <summary>
    /// Static, so ActivateGPGS runs at most once per process no matter how often the menu scene
    /// reloads.
    /// </summary>
    public static bool googleInitialized;

    public bool onlineFlag { get; private set; }

    /// <summary>
    /// True until the first menu load of a session has handled the network connection and sign-in.
    /// LogOut and ReloadGame set it back so the next session repeats that work.
    /// </summary>
    static bool isFirstMenuLoad = true;
    public static TimedEventStageData eventStageData;
    /// <summary>
    /// Menu to reopen after a match. LoadStartingMenu opens the events menu when this is Event and
    /// the battle menu otherwise, then resets it to Battle.
    /// </summary>
    static CurrentScene returnMenu = CurrentScene.Battle;
    public static bool showAdAfterMatch = false;

    /// <summary>
    /// Validates prerequisites before touching any UI. If the static objects are missing, the
    /// player is not logged in, or the session is already too long, it only shows an error whose
    /// button reloads the game and skips all further setup.
    /// </summary>
    private void Start()
    {
        currentScene = CurrentScene.MainMenu;
        // LoadStaticObjects fails when playerData is null, so the short-circuit below only reads
        // IsLoggedIn on a real manager.
        bool staticObjectsLoaded = LoadStaticObjects();
        if (!staticObjectsLoaded || !playerData.IsLoggedIn)
        {
            DisplayCustomError(CustomError.CantLoadMainMenuObjects, ReloadGame, string.Empty);
            return;
        }
        // Zero paused minutes is passed because the check is made at load time, not on resume.
        if (GameStaticData.IsSessionTimeExceeded(playerData.localLoginTime, 0d))
        {
            DisplayCustomError(CustomError.ExcededMaxSessionLength, ReloadGame, string.Empty);
            return;
        }
        // Gives matchData a known TutorialReplay value on every menu load so it does not keep the
        // previous match until a mode is picked.
        matchData = new MatchData(PlayModes.TutorialReplay, playerData, 1);
        SetProfileName();
        SetExperience();
        UpdateBgMusic();
        SetupHelpshiftNotifications();
        // Registers this instance with the player data manager so code holding that singleton can
        // reach the menu.
        playerData.gameMenuManager = this;
        // Runs only on the first load of a session: an existing Photon connection is dropped,
        // otherwise a new one is started. Google sign-in is also set up here.
        if (isFirstMenuLoad)
        {
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
            else
            {
                photonManager.StartConnection(playerData.playFabId, playerData.connectionSettings, null);
            }
            SetupGPGS();
            isFirstMenuLoad = false;
        }
        // Refreshes user data every refreshUserDataTime seconds, starting after 1 second.
        // InvokeRepeating calls by name, so the method name string must match RefreshUserData.
        InvokeRepeating("RefreshUserData", 1f, (float)GameStaticData.refreshUserDataTime);
        // During the early campaign the coin and ticket shortcuts are hidden and any pending
        // bundle processing is done at once.
        if (playerData.ShowEarlyCampaignMode())
        {
            coinsButton.SetActive(false);
            ticketButton.SetActive(false);
            AssetBundlesProcessCheck();
        }
        // Error handlers are installed before the news update and menu load so that failures in
        // those calls are shown by this manager.
        SetupErrorHandlers();
        playerData.UpdateTitleNews(UpdatePendingMessages);
        OnMainMenuLoaded();
        UpdateSpecialOfferSign();
    }

    public void UpdateSpecialOfferSign()
    {
        buttonsManager.ShowSpecialOfferNotification(playerData.shopDatabase.specialOffersInShop);
    }

    private void CheckFactionScore()
    {
        TimedEventMainData eventData = playerData.GetEventToDisplay();
        if (eventData != null)
        {
            playerData.firebaseDataManager.GetFactionValues(eventData.UniqueId, null);
        }
    }

    /// <summary>
    /// Counts inbox messages that are newer than the last read time, due to show at the current
    /// server time, within the player's level and not yet read. All four tests must pass. A null
    /// inbox gives a count of 0, and the badge is still updated so a stale number is cleared.
    /// </summary>
    public void UpdatePendingMessages()
    {
        int pendingCount = 0;
        if (playerData.inboxMessages != null)
        {
            for (int i = 0; i < playerData.inboxMessages.Count; i++)
            {
                if (playerData.inboxMessages[i].createdDate > playerData.lastMessageReadTime
                    && playerData.inboxMessages[i].IsShowTime(playerData.currentServerTime)
                    && playerData.inboxMessages[i].neededLevel <= playerData.currentLevel
                    && !playerData.inboxMessages[i].alreadyRead)
                {
                    pendingCount++;
                }
            }
        }
        buttonsManager.ShowMessagesNotification(pendingCount);
    }

    /// <summary>
    /// Decides whether to prompt for pending asset bundles. The cards-and-deck and shop menus never
    /// prompt, and neither does a popup that is already open. Mandatory bundles download silently
    /// on a local-network connection during the early campaign and otherwise show the mandatory
    /// popup. Optional bundles are offered only until the player has declined once.
    /// </summary>
    public void DownloadPopupShowCheck()
    {
        if (_currentMenuPrefab == cardsAndDeckMenuPrefab)
        {
            return;
        }
        if (_currentMenuPrefab == shopMenuPrefab)
        {
            return;
        }
        if (bundlesManager == null || !bundlesManager.CheckIfThereArePendingAssets())
        {
            return;
        }
        CustomDebug.LogWarning("There are pending asset bundles");
        if (assetDownloadPopup != null)
        {
            CustomDebug.Log("Download popup already open");
            return;
        }
        if (bundlesManager.CheckIfThereAreMandatoryPendingAssets())
        {
            CustomDebug.LogWarning("There are mandatory asset bundles to download");
            if (playerData.ShowEarlyCampaignMode())
            {
                CustomDebug.Log("Player in early campaign, silent download");
                // The silent download only starts on a local-area connection; on any other
                // connection nothing happens this time, and the next call checks again.
                if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                {
                    playerData.bundlesManager.StartDownloadingAssetBundles(playerData.DownloadCallback);
                }
            }
            else
            {
                StartCoroutine(ShowAssetDownloadPopup(true));
            }
            return;
        }
        if (cancelledNotMandatoryDownload)
        {
            CustomDebug.Log("Already prompted");
            return;
        }
        CustomDebug.Log("Prompt for optional download");
        StartCoroutine(ShowAssetDownloadPopup(false));
    }

    /// <summary>
    /// When the bundle manager reports it needs processing, processes it, reloads the store and
    /// drops both the chat and the Photon connection, then returns true. Callers treat true as
    /// "handled, stop here".
    /// </summary>
    private bool AssetBundlesProcessCheck()
    {
        if (playerData.bundlesManager.needsProcessing)
        {
            playerData.bundlesManager.ProcessAndInit();
            playerData.DownloadPlayfabStore();
            playerData.chatGlobalManager.chatClient.Disconnect();
            PhotonNetwork.Disconnect();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called before an action that needs assets. It returns true when the action must wait: either
    /// processing just ran, or mandatory bundles are pending, in which case the practice popup is
    /// closed and the mandatory download popup is queued. Pending optional bundles do not block and
    /// give false.
    /// </summary>
    public bool CheckAssetsDownloadOnDemand()
    {
        if (AssetBundlesProcessCheck())
        {
            return true;
        }
        if (bundlesManager == null || !bundlesManager.CheckIfThereArePendingAssets())
        {
            return false;
        }
        if (bundlesManager.CheckIfThereAreMandatoryPendingAssets())
        {
            CustomDebug.LogWarning("There are mandatory asset bundles to download");
            ClosePracticePopup(string.Empty);
            StartCoroutine(ShowAssetDownloadPopup(true));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called by the download popup when the optional prompt is declined, so DownloadPopupShowCheck
    /// stops offering it.
    /// </summary>
    public void CancelledDownloadPopup()
    {
        cancelledNotMandatoryDownload = true;
    }

    /// <summary>
    /// Routes cloudscript failures to this manager's localized error messages. Any handler
    /// installed by a previous menu instance is replaced.
    /// </summary>
    private void SetupErrorHandlers()
    {
        playerData.cloudscriptHandler.CustomErrorCallback = DisplayCustomError;
        playerData.cloudscriptHandler.PlayfabErrorCallback = DisplayPlayfabError;
    }

    /// <summary>
    /// Shows at most one startup popup, in priority order. A pending login-menu request opens the
    /// account switcher. Otherwise an error stored during the previous game run is shown and
    /// cleared when dismissed. Otherwise the name popup appears for a player without a name who
    /// already has rating above 0 and the first deck.
    /// </summary>
    private void ShowStartupPopups()
    {
        if (playerData.openLoginMenu)
        {
            playerData.openLoginMenu = false;
            SwitchAccount();
            return;
        }
        if (playerData.errorInGameRun != CustomError.Undefined)
        {
            // The callback checks for a destroyed manager because the player may dismiss the
            // message after the scene has changed.
            DisplayCustomError(playerData.errorInGameRun, () =>
            {
                if (this == null)
                {
                    return;
                }
                ClearCustomError();
            }, string.Empty);
            return;
        }
        if (string.IsNullOrEmpty(playerData.playerName) && playerData.currentEloRating > 0 && playerData.tipsData.firstDeckObtained)
        {
            ShowNamePopup();
        }
    }

    /// <summary>
    /// Starts the top shade from solid black and fades it out over 1 second while the normal shade
    /// is cleared instantly, then plays the menu entry animation.
    /// </summary>
    private void ShowMenuLoadAnims()
    {
        shadeSupreme.SwitchBlack();
        shadeSupreme.SwitchShade(false, true, 1f);
        shade.SwitchShade(false, false);
        menuAnims.LoadMenu();
    }

    /// <summary>
    /// With the battle menu open, that menu recomputes its own badge. Otherwise the shared button
    /// badge is switched on, but only after the campaign is completed.
    /// </summary>
    public void RefreshPracticeMatchNotification()
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            battleMenu.SetPracticeNotification();
        }
        else if (playerData.isCampaignCompleted)
        {
            buttonsManager.SetPracticeNotification(true);
        }
    }

    /// <summary>
    /// Updates the practice badge after a pending match from this player goes away. An open
    /// practice popup is told which player left so it can close itself. Outside the battle menu the
    /// shared badge is only cleared when no pending practice matches remain.
    /// </summary>
    public void RemovePracticeMatchNotification(string playfabId)
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            battleMenu.SetPracticeNotification();
            if (practicePopup != null && practicePopup.gameObject.activeSelf)
            {
                practicePopup.CheckIfNeedsToClose(playfabId);
            }
        }
        else if (playerData.chatGlobalManager.pendingPracticeMatches.Count == 0)
        {
            buttonsManager.SetPracticeNotification(false);
        }
    }

    /// <summary>
    /// After a match the door animation takes over, and it later loads the menu and runs the
    /// startup checks itself. Otherwise the menu, the faction score and the startup popups are
    /// handled at once.
    /// </summary>
    private void OnMainMenuLoaded()
    {
        if (matchResultData != null && matchResultData.newResult)
        {
            StartCoroutine(ShowMatchEndAnim(matchResultData));
        }
        else
        {
            LoadStartingMenu();
            CheckFactionScore();
            ShowStartupPopups();
        }
    }

    /// <summary>
    /// Opens the menu recorded in returnMenu, so a player coming back from an event match lands on
    /// the events menu, then resets returnMenu so the next load defaults to battle.
    /// </summary>
    private void LoadStartingMenu()
    {
        CustomDebug.Log("LoadStartingMenu " + returnMenu);
        if (returnMenu == CurrentScene.Event)
        {
            ClickEvents();
        }
        else
        {
            ClickBattle();
        }
        returnMenu = CurrentScene.Battle;
        ShowMenuLoadAnims();
    }

    /// <summary>
    /// Returns false if the battle network singleton, the search manager, the player data manager
    /// or its Photon manager is missing. The search manager is handed over before playerData is
    /// checked, and this manager is registered with the Photon manager only when every check
    /// passes.
    /// </summary>
    private bool LoadStaticObjects()
    {
        if (BattleNetworkManager.singletonManager == null)
        {
            return false;
        }
        if (searchOppMgr == null)
        {
            return false;
        }
        BattleNetworkManager.singletonManager.SetupSearchOpponentManager(searchOppMgr);
        if (playerData == null || playerData.photonManager == null)
        {
            return false;
        }
        photonManager.SetMenuManager(this);
        return true;
    }

    /// <summary>
    /// Applies the current notification state once, then subscribes so later changes update the
    /// info button.
    /// </summary>
    private void SetupHelpshiftNotifications()
    {
        OnNotificationChanged();
        playerData.helpshiftManager.notificationChanged = OnNotificationChanged;
    }

    /// <summary>
    /// When the help-desk manager flags a notification, shows the info button's first extra image
    /// and pulses it between normal size and 1.3 times in 0.3-second yoyo loops that never end.
    /// </summary>
    private void OnNotificationChanged()
    {
        if (this == null)
        {
            return;
        }
        if (playerData.helpshiftManager != null && playerData.helpshiftManager.notifyIcon && infoButton != null)
        {
            infoButton.extraImages[0].gameObject.SetActive(true);
            infoButton.extraImages[0].transform.DOScale(Vector3.one * 1.3f, 0.3f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    /// <summary>
    /// Shows the localized guest label when the player has no name yet.
    /// </summary>
    private void SetProfileName()
    {
        pusernameText.text = string.IsNullOrEmpty(playerData.playerName) ? LocalizationManager.GetTranslation("MenuLogin/Guest") : playerData.playerName;
    }

    /// <summary>
    /// Google Play services are activated once per process. Silent sign-in, which shows no errors,
    /// is skipped if the player has explicitly signed out before.
    /// </summary>
    private void SetupGPGS()
    {
        if (!googleInitialized)
        {
            playerData.ActivateGPGS();
            googleInitialized = true;
        }
        if (!playerData.tipsData.signedOutOfGooglePlayFlag)
        {
            SignInGPGS(false);
        }
    }

    private void ClearCustomError()
    {
        playerData.errorInGameRun = CustomError.Undefined;
    }

    /// <summary>
    /// Shows the shared one-button message and marks a popup as open until the player confirms. On
    /// confirmation the popup closes over 0.2 seconds and the callback runs straight away, without
    /// waiting for the close animation. Any running spinner is stopped first so the message can be
    /// read.
    /// </summary>
    public void DisplayMessage(string message, Action callback = null)
    {
        if (this == null)
        {
            return;
        }
        if (blockingOverlay != null)
        {
            blockingOverlay.StopSpinning();
        }
        if (messagePopup != null)
        {
            messagePopup.gameObject.SetActive(true);
            StartCoroutine(messagePopup.OpenPopup(0.2f, false));
            popupOpen = true;
            messagePopup.ShowMessage(message, (bool ok) =>
            {
                if (this == null)
                {
                    return;
                }
                popupOpen = false;
                StartCoroutine(messagePopup.ClosePopup(0.2f));
                if (callback != null)
                {
                    callback();
                }
            });
        }
    }

    /// <summary>
    /// Like DisplayMessage, but passes the player's yes or no choice to the callback. This method
    /// does not set popupOpen, so other popups are not blocked while it shows.
    /// </summary>
    public void DisplayConfirmationMessage(string message, Action<bool> callback = null)
    {
        if (blockingOverlay != null)
        {
            blockingOverlay.StopSpinning();
        }
        confirmationPopup.gameObject.SetActive(true);
        StartCoroutine(confirmationPopup.OpenPopup(0.2f, false));
        confirmationPopup.ShowMessage(message, (bool ok) =>
        {
            if (this == null)
            {
                return;
            }
            StartCoroutine(confirmationPopup.ClosePopup(0.2f));
            if (callback != null)
            {
                callback(ok);
            }
        });
    }

    /// <summary>
    /// Shows a message the player cannot dismiss. It stays up until some other code closes the
    /// message popup, such as CancelPracticeMatchPreparation or a scene change.
    /// </summary>
    public void DisplayMessageNoButtons(string message)
    {
        if (blockingOverlay != null)
        {
            blockingOverlay.StopSpinning();
        }
        messagePopup.gameObject.SetActive(true);
        StartCoroutine(messagePopup.OpenPopup(0.2f, false));
        messagePopup.ShowMessageNoButtons(message);
    }

    /// <summary>
    /// Looks up the localized text under "CustomErrors/" plus the enum name. A non-empty
    /// cloudscript trace replaces that text with the generic cloudscript error followed by the
    /// trace in small rich text on a new line.
    /// </summary>
    private void DisplayCustomError(CustomError customError, Action actionAfterError = null, string cloudscriptTrace = "")
    {
        CustomDebug.LogWarning("Display Custom Error " + customError);
        string message = LocalizationManager.GetTranslation("CustomErrors/" + customError);
        if (!string.IsNullOrEmpty(cloudscriptTrace))
        {
            message = LocalizationManager.GetTranslation("CustomErrors/ErrorCloudscript") + "\n<size=3>(" + cloudscriptTrace + ")";
        }
        DisplayMessage(message, actionAfterError);
    }

    /// <summary>
    /// Looks up the localized text under "PlayfabErrors/" plus the error code name, then shows it
    /// as a one-button message.
    /// </summary>
    private void DisplayPlayfabError(PlayFabError playFabError, Action actionAfterError = null)
    {
        CustomDebug.LogWarning("Display Playfab Error " + playFabError);
        string message = LocalizationManager.GetTranslation("PlayfabErrors/" + playFabError.Error);
        DisplayMessage(message, actionAfterError);
    }

    /// <summary>
    /// Places the closed battle door with the match outcome, waits one frame, loads the starting
    /// menu behind it, waits another frame, then opens the door. Once the door has finished
    /// opening, the result is marked as shown and the startup popups and faction score run, so they
    /// appear only after the door is gone.
    /// </summary>
    private IEnumerator ShowMatchEndAnim(MatchResultData matchResult)
    {
        GameObject battleDoorObj = Instantiate(battleDoorPrefab, Vector2.zero, Quaternion.identity);
        BattleDoor battleDoor = battleDoorObj.GetComponent<BattleDoor>();
        battleDoor.SetupDoor(true, matchResult.battleWinner, matchResult.matchType);
        battleDoor.SetupMatchResult(matchResult, playerData, true);
        yield return 1;
        LoadStartingMenu();
        yield return 1;
        bool isGameAlteringELO = BattleManager.IsGameAlteringELO(matchResult.matchType);
        CustomDebug.Log("Start open door anim. Altering elo? " + isGameAlteringELO);
        battleDoor.DoAnim(true, true, isGameAlteringELO);
        CustomDebug.Log("Play open door sound");
        PlaySound(MenuSounds.MetalDoorsRise);
        CustomDebug.Log("Wait for seconds " + battleDoor.animDuration);
        yield return new WaitForSeconds(battleDoor.animDuration);
        // The wait above can span a scene change, so stop if this manager has been destroyed.
        if (this == null)
        {
            yield break;
        }
        CustomDebug.Log("Finished Match End Anim");
        matchResultData.newResult = false;
        ShowStartupPopups();
        CheckFactionScore();
    }

    /// <summary>
    /// Drops a closing battle door over the menu and returns its animation length so StartBattle
    /// can wait exactly that long before loading the battle scene. A visible message popup is moved
    /// to layer 0 first.
    /// </summary>
    private float ShowMatchStartAnim()
    {
        if (messagePopup.gameObject.activeSelf)
        {
            messagePopup.SetLayer(0);
        }
        GameObject battleDoorObj = Instantiate(battleDoorPrefab, Vector2.zero, Quaternion.identity);
        BattleDoor battleDoor = battleDoorObj.GetComponent<BattleDoor>();
        battleDoor.SetupDoor(false, BattleWinner.Undefined, matchData.matchType);
        battleDoor.DoAnim(false, false, false);
        PlaySound(MenuSounds.MetalDoorsFall);
        return battleDoor.animDuration;
    }

    public void ShowGuildNotification(bool showMark)
    {
        buttonsManager.ShowGuildNotification(showMark);
    }

    /// <summary>
    /// Called repeatedly through InvokeRepeating. On success it checks for a season change and
    /// recounts pending messages; failures are only logged.
    /// </summary>
    public void RefreshUserData()
    {
        if (this == null)
        {
            return;
        }
        playerData.RefreshUserData(() =>
        {
            if (this == null)
            {
                return;
            }
            RefreshPlayerSeasonData();
            UpdatePendingMessages();
        }, () =>
        {
            CustomDebug.LogWarning("Error on Refresh user data call");
        });
    }

    /// <summary>
    /// Starts the new-season refresh when the player's season changed. Its success callback is
    /// empty because completion is handled elsewhere.
    /// </summary>
    private void RefreshPlayerSeasonData()
    {
        if (playerData.CheckIfSeasonChanged())
        {
            playerData.RefreshPlayerNewSeason(() => { }, null);
        }
    }

    public BaseMenu GetBaseMenu()
    {
        if (_currentMenu != null)
        {
            return _currentMenu.GetComponent<BaseMenu>();
        }
        return null;
    }

    /// <summary>
    /// Fills the level bar. The shader cutoff is mapped from progress 0..1 onto 0.06..1, so half a
    /// level gives 0.53. When the XP already reaches a higher level than currentLevel, the bar is
    /// drawn full and the level-up light is shown. The badge comes from the equipped cosmetic id,
    /// falling back to the last owned badge; with neither, the sprites are left as they are.
    /// </summary>
    public void SetExperience()
    {
        experienceText.text = playerData.currentLevel.ToString();
        float progress = globalVars.GetProgressInLevel(playerData.currentXp);
        if (globalVars.GetHeroLevel(playerData.currentXp) > playerData.currentLevel)
        {
            progress = 1f;
            levelLight.SetActive(true);
        }
        else
        {
            levelLight.SetActive(false);
        }
        experienceBar.material.SetFloat("_Cutoff", Mathf.Lerp(0.06f, 1f, progress));
        string badgeId = playerData.cosmeticsData.currentBadge;
        CosmeticItem badge = playerData.ownedCosmetics.Find(x => x.uniqueId == badgeId);
        if (badge != null)
        {
            badgeImage.sprite = badge.cosmeticSprite;
            badgeImagePressed.sprite = badge.cosmeticSprite;
        }
        else
        {
            badge = playerData.ownedCosmetics.FindLast(x => x.type == CosmeticType.badge);
            if (badge != null)
            {
                badgeImage.sprite = badge.cosmeticSprite;
                badgeImagePressed.sprite = badge.cosmeticSprite;
            }
        }
    }

    /// <summary>
    /// Opens the player's own profile from a snapshot of local data, with no origin to return to.
    /// </summary>
    public void OnClickOpenProfile()
    {
        OpenProfilePopup(new PublicPlayerProfileData(playerData), true, ProfileOpenOrigin.None);
    }

    public void OnClickOpenProfileOther(PublicPlayerProfileData otherPData, ProfileOpenOrigin from = ProfileOpenOrigin.None)
    {
        OpenProfilePopup(otherPData, false, from);
    }

    /// <summary>
    /// Builds a profile for a bot opponent from local player data under the given name, so bots can
    /// be shown in the same profile popup.
    /// </summary>
    public void OnClickOpenProfileOtherBot(string enemyName, ProfileOpenOrigin from = ProfileOpenOrigin.None)
    {
        PublicPlayerProfileData botProfile = new PublicPlayerProfileData(playerData, enemyName);
        OpenProfilePopup(botProfile, false, from);
    }

    /// <summary>
    /// Reuses the profile popup instance if one exists, otherwise instantiates it under
    /// popupHolder. Menu raycasts are blocked while it is open, and the origin is recorded for
    /// CloseProfilePopup.
    /// </summary>
    private void OpenProfilePopup(PublicPlayerProfileData otherPData, bool isOwnProfile, ProfileOpenOrigin from = ProfileOpenOrigin.None)
    {
        if (currentProfilePopup == null)
        {
            currentProfilePopup = Instantiate(profilePopup.Load() as ProfilePopup);
            currentProfilePopup.transform.parent = popupHolder.transform;
        }
        StartCoroutine(OpenPopupHorizontal(currentProfilePopup, true));
        currentProfilePopupOrigin = from;
        BlockRaycasts(false);
        currentProfilePopup.Setup(this, otherPData, isOwnProfile);
    }

    /// <summary>
    /// Closing your own profile refreshes the level bar and badge, since a cosmetic may have
    /// changed. For another player's profile the origin decides what happens: guild or friend list
    /// simply close, while the battle log reopens a new battle log popup once the profile has slid
    /// away.
    /// </summary>
    public void CloseProfilePopup(bool isOwnProfile)
    {
        if (!isOwnProfile)
        {
            if (currentProfilePopupOrigin == ProfileOpenOrigin.Guild || currentProfilePopupOrigin == ProfileOpenOrigin.FriendList)
            {
                BlockRaycasts(true);
                StartCoroutine(CloseHorizontalAndDestroyPopup(currentProfilePopup, false, null, null));
            }
            else if (currentProfilePopupOrigin == ProfileOpenOrigin.BattleLog)
            {
                GameObject popupObj = Instantiate(menuPrefabs.battlelogPopup);
                popupObj.transform.parent = popupHolder.transform;
                battlelogPopup = popupObj.GetComponent<BattleLogPopup>();
                if (battlelogPopup != null)
                {
                    battlelogPopup.Setup(this);
                    StartCoroutine(CloseHorizontalAndDestroyPopup(currentProfilePopup, true, battlelogPopup, null));
                }
                else
                {
                    StartCoroutine(CloseHorizontalAndDestroyPopup(currentProfilePopup, false, null, null));
                }
            }
        }
        else
        {
            BlockRaycasts(true);
            SetExperience();
            StartCoroutine(CloseHorizontalAndDestroyPopup(currentProfilePopup, false, null, null));
        }
    }

    public void unlockAllCards(string target)
    {
        playerData.unlockAllCards(target);
    }

    /// <summary>
    /// Closes settings immediately, then opens the asset bundle test popup, but only when dev tools
    /// are enabled. The instance is created once, kept inactive until opened, and set up again on
    /// every opening.
    /// </summary>
    public void OpenTestAssetBundlesPopup()
    {
        CloseSettingsPopup(true);
        if (playerData.showDevTools())
        {
            CustomDebug.Log("ShowAssetBundlesTestPopup");
            if (testAssetBundlesPopup == null)
            {
                testAssetBundlesPopup = Instantiate(testAssetBundlesPrefab.Load() as PopupMenu);
                testAssetBundlesPopup.transform.SetParent(popupHolder.transform);
                testAssetBundlesPopup.shade = shade;
                testAssetBundlesPopup.gameObject.SetActive(false);
            }
            TestAssetBundlesPopup testPopup = testAssetBundlesPopup.GetComponent<TestAssetBundlesPopup>();
            testPopup.Setup(this);
            StartCoroutine(OpenDelayedPopup(testAssetBundlesPopup, false));
        }
    }

    public void CloseTestAssetBundlesPopup()
    {
        if (playerData.showDevTools())
        {
            CustomDebug.Log("ShowAssetBundlesTestPopup");
            if (testAssetBundlesPopup != null)
            {
                StartCoroutine(CloseAndDestroyPopup(testAssetBundlesPopup, false, null));
            }
        }
    }

    /// <summary>
    /// Toggles only the name label of the profile group.
    /// </summary>
    public void ShowProfileGroup(bool showY)
    {
        pusernameText.gameObject.SetActive(showY);
    }

    public void ShowCurrencyGroup(bool showY)
    {
        coinsText.gameObject.SetActive(showY);
        ticketsText.gameObject.SetActive(showY);
        gemsText.gameObject.SetActive(showY);
    }

    /// <summary>
    /// Tears down the current major menu in a fixed order. Open popups are closed first, the guild
    /// menu gets its own close call while it still exists, the leaderboard closes, and only then is
    /// the menu destroyed. The shared top bar, profile and currency then come back and any menu tip
    /// closes.
    /// </summary>
    private void CloseCurrentMajorMenu()
    {
        StartCoroutine(CloseOpenPopups());
        CallCustomMenuClose();
        CloseLeaderboardPopup(false);
        DestroyCurrentMenu();
        ShowCommonMainMenuElements();
        CloseMenuTip();
    }

    /// <summary>
    /// Restores the shared header that some menus hide, such as cards-and-deck, and re-animates the
    /// currency counters.
    /// </summary>
    private void ShowCommonMainMenuElements()
    {
        topBar.SetActive(true);
        ShowProfileGroup(true);
        ShowCurrencyGroup(true);
        SetGemsAndMoney();
    }

    private void DestroyCurrentMenu()
    {
        if (_currentMenu != null)
        {
            Destroy(_currentMenu);
        }
    }

    /// <summary>
    /// The guild menu needs its own CloseMenu before it is destroyed; other menus need no extra
    /// teardown.
    /// </summary>
    private void CallCustomMenuClose()
    {
        if (_currentMenu != null && _currentMenuPrefab == guildMenuPrefab)
        {
            _currentMenu.GetComponent<GuildMenuManager>().CloseMenu();
        }
    }

    /// <summary>
    /// Instantiates the menu in _currentMenuPrefab and wires it up before any animation. The code
    /// up to the first yield runs synchronously inside StartCoroutine, so callers can use
    /// _currentMenu straight away. If the menu has a MenuAnimator, its load animation is awaited.
    /// The after-animation setup and the first-visit tip follow.
    /// </summary>
    private IEnumerator LoadMenu()
    {
        _currentMenu = Instantiate(_currentMenuPrefab.Load() as GameObject);
        _currentMenu.transform.SetParent(menusHolder.transform);
        BaseMenu baseMenu = _currentMenu.GetComponent<BaseMenu>();
        baseMenu.SetupManager(this);
        baseMenu.SetupMenu();
        MenuAnimator menuAnimator = _currentMenu.GetComponent<MenuAnimator>();
        if (menuAnimator != null)
        {
            yield return StartCoroutine(menuAnimator.LoadMenu());
        }
        MenuAnimController menuAnimController = _currentMenu.GetComponent<MenuAnimController>();
        if (menuAnimController != null)
        {
            menuAnimController.LoadMenu();
        }
        baseMenu.SetupMenuAfterAnims();
        CheckFirstmenuLoad();
    }

    /// <summary>
    /// Shows the one-time tip for the current menu unless it was already viewed. The campaign
    /// battle view is excluded.
    /// </summary>
    public void CheckFirstmenuLoad()
    {
        string menuName = GetCurrentMenuString();
        if (!string.IsNullOrEmpty(menuName) && menuName != "BattleCampaign" && !SeenTip(menuName, playerData.tipsData.menusViewed))
        {
            ShowMenuTip(menuName);
        }
    }

    /// <summary>
    /// Switching is refused when the shop is already open or during the early campaign. If a deck
    /// is being edited, the deck editor is closed first and ClickShop is called again through its
    /// callback.
    /// </summary>
    public void ClickShop()
    {
        if (_currentMenuPrefab == shopMenuPrefab)
        {
            return;
        }
        if (playerData.ShowEarlyCampaignMode())
        {
            return;
        }
        if (CheckEditDeck(ClickShop))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = shopMenuPrefab;
        StartCoroutine(LoadMenu());
        buttonsManager.SetDisable(MainMenuButtons.MainMenuButton.shop);
    }

    public void ClickOpenShopCoins()
    {
        GoToShopTabDirect(ShopTabType.CoinsShop);
    }

    public void ClickOpenShopTickets()
    {
        GoToShopTabDirect(ShopTabType.TicketsShop);
    }

    /// <summary>
    /// When the shop is already open, it only switches tab. Otherwise it loads the shop; because
    /// LoadMenu ran synchronously up to its first yield, the shop component already exists and can
    /// be told which tab to open once it has started.
    /// </summary>
    private void GoToShopTabDirect(ShopTabType shopTab)
    {
        ShopmenuManager shopManager;
        if (_currentMenuPrefab == shopMenuPrefab)
        {
            shopManager = _currentMenu.GetComponentInChildren<ShopmenuManager>();
            shopManager.ShowShopTab(shopTab, 0.1f);
            return;
        }
        if (CheckEditDeck(ClickShop))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = shopMenuPrefab;
        ShowProfileGroup(false);
        StartCoroutine(LoadMenu());
        shopManager = _currentMenu.GetComponentInChildren<ShopmenuManager>();
        StartCoroutine(shopManager.DelayedShopStart(shopTab));
        buttonsManager.SetDisable(MainMenuButtons.MainMenuButton.shop);
    }

    /// <summary>
    /// Opening the battle menu also checks for pending asset bundles, after the menu has been
    /// started.
    /// </summary>
    public void ClickBattle()
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            return;
        }
        if (CheckEditDeck(ClickBattle))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = battleMenuPrefab;
        StartCoroutine(LoadMenu());
        DownloadPopupShowCheck();
    }

    /// <summary>
    /// The guild menu needs a player name, so without one the name popup opens instead. On entry
    /// the guild badge and the new-chat flag are cleared.
    /// </summary>
    public void ClickGuild()
    {
        if (_currentMenuPrefab == guildMenuPrefab)
        {
            return;
        }
        if (string.IsNullOrEmpty(playerData.playerName))
        {
            ShowNamePopup();
            return;
        }
        if (CheckEditDeck(ClickGuild))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = guildMenuPrefab;
        StartCoroutine(LoadMenu());
        buttonsManager.SetDisable(MainMenuButtons.MainMenuButton.guild);
        ShowGuildNotification(false);
        playerData.chatGlobalManager.newGuildChatMessages = false;
    }

    /// <summary>
    /// Blocked during the early campaign. It also checks for pending bundles after the menu starts.
    /// </summary>
    public void ClickEvents()
    {
        if (_currentMenuPrefab == eventMenuPrefab)
        {
            return;
        }
        if (playerData.ShowEarlyCampaignMode())
        {
            return;
        }
        if (CheckEditDeck(ClickEvents))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = eventMenuPrefab;
        StartCoroutine(LoadMenu());
        buttonsManager.SetDisable(MainMenuButtons.MainMenuButton.events);
        DownloadPopupShowCheck();
    }

    /// <summary>
    /// The collection menu hides the profile and currency header; CloseCurrentMajorMenu shows it
    /// again on the next switch.
    /// </summary>
    public void ClickCardsAndDeck()
    {
        if (_currentMenuPrefab == cardsAndDeckMenuPrefab)
        {
            return;
        }
        if (CheckEditDeck(ClickCardsAndDeck))
        {
            return;
        }
        CloseCurrentMajorMenu();
        _currentMenuPrefab = cardsAndDeckMenuPrefab;
        StartCoroutine(LoadMenu());
        buttonsManager.SetDisable(MainMenuButtons.MainMenuButton.collection);
        ShowProfileGroup(false);
        ShowCurrencyGroup(false);
    }

    /// <summary>
    /// Returns true when the player is editing a deck in the Decks submenu. In that case the deck
    /// editor's back action runs with the callback, and the caller stops, expecting the callback to
    /// retry the navigation later. Any other state returns false and the caller goes ahead.
    /// </summary>
    public bool CheckEditDeck(Action callback)
    {
        if (_currentMenuPrefab == cardsAndDeckMenuPrefab && _currentMenu.GetComponent<CardsAndDeckMenuManager>().currentSubMenu == CardsAndDeckMenuManager.CardsSubMenu.Decks)
        {
            CardsMenuManager cardsMenu = _currentMenu.GetComponentInChildren<CardsMenuManager>();
            if (cardsMenu != null && cardsMenu.editingDeckFlag)
            {
                cardsMenu.ClickBack(callback);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the XP boost timer only while a boost is active. It refreshes every second when under
    /// 1.5 hours remain and every 60 seconds otherwise.
    /// </summary>
    private void SetupXpTimer()
    {
        if (xpBoostTimer == null)
        {
            return;
        }
        if (playerData.IsXpBoostActive())
        {
            xpBoostTimer.gameObject.SetActive(true);
            float repeatRate = (float)playerData.GetXpBoostTimeRemaining().TotalHours < 1.5f ? 1f : 60f;
            CustomDebug.Log("InvokeRepeating UpdateXpTimer every " + repeatRate + ", total hours " + playerData.GetXpBoostTimeRemaining().TotalHours);
            InvokeRepeating("UpdateXpTimer", 0f, repeatRate);
        }
        else
        {
            xpBoostTimer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Formats the remaining boost time. Under an hour it shows minutes:seconds, for example
    /// 0:45:30 becomes "45:30", and below one second the label hides and the repeating call stops.
    /// Under four days it shows total hours:minutes, so 2 days 2 hours 5 minutes becomes "50:05".
    /// Longer times show whole days such as "5 d".
    /// </summary>
    private void UpdateXpTimer()
    {
        if (xpBoostTimer == null)
        {
            return;
        }
        TimeSpan remaining = playerData.GetXpBoostTimeRemaining();
        if ((float)remaining.TotalHours < 1f)
        {
            if ((float)remaining.TotalSeconds < 1f)
            {
                xpBoostTimer.gameObject.SetActive(false);
                CancelInvoke("UpdateXpTimer");
                return;
            }
            xpBoostTimer.text = string.Format("{0}:{1}", remaining.Minutes.ToString("00"), remaining.Seconds.ToString("00"));
        }
        else if (remaining.Days < 4)
        {
            xpBoostTimer.text = string.Format("{0}:{1}", Mathf.FloorToInt((float)remaining.TotalHours).ToString("00"), remaining.Minutes.ToString("00"));
        }
        else
        {
            xpBoostTimer.text = Mathf.FloorToInt((float)remaining.TotalDays) + " d";
        }
    }

    /// <summary>
    /// Re-hides the system navigation UI each time the app regains focus.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (this == null)
        {
            return;
        }
        CustomDebug.Log("OnApplicationFocus " + focusStatus.ToString());
        if (focusStatus)
        {
            DisableSystemUI.DisableNavUI();
        }
    }

    /// <summary>
    /// Maps a menu sound to its clip and plays it once on the button source at the asset's volume.
    /// Nothing plays when sound effects are off or either source is missing. An unmapped value logs
    /// an error and returns, and a mapped but missing clip is only logged.
    /// </summary>
    public void PlaySound(MenuSounds menuSound)
    {
        if (!GameStaticData.soundFxOn || soundCollection == null || buttonAudioSource == null)
        {
            return;
        }
        SoundAsset sound = soundCollection.clickEmptyGround;
        switch (menuSound)
        {
            case MenuSounds.RevealEventPrizeCommon:
                sound = soundCollection.eventRevealCommon;
                break;
            case MenuSounds.RevealEventPrizeRare:
                sound = soundCollection.eventRevealRare;
                break;
            case MenuSounds.RevealEventPrizeEpic:
                sound = soundCollection.eventRevealEpic;
                break;
            case MenuSounds.RevealEventPrizeLegendary:
                sound = soundCollection.eventRevealLegendary;
                break;
            case MenuSounds.PayEventEntrance:
                sound = soundCollection.eventPayEntrance;
                break;
            case MenuSounds.SelectItem:
                sound = soundCollection.selectItem;
                break;
            case MenuSounds.StartBattle:
                sound = soundCollection.battleStart;
                break;
            case MenuSounds.SearchOpponent:
                sound = soundCollection.searchOpponent;
                break;
            case MenuSounds.ExitScene:
                sound = soundCollection.exitMenuScene;
                break;
            case MenuSounds.NormalButton:
                sound = soundCollection.normalButton;
                break;
            case MenuSounds.NormalButtonYellow:
                sound = soundCollection.normalButtonYellow;
                break;
            case MenuSounds.NormalButtonGreen:
                sound = soundCollection.normalButtonGreen;
                break;
            case MenuSounds.xButton:
                sound = soundCollection.xButton;
                break;
            case MenuSounds.holoButton:
                sound = soundCollection.holoButton;
                break;
            case MenuSounds.toggleButton:
                sound = soundCollection.toogle;
                break;
            case MenuSounds.RevealCardCommon:
                sound = soundCollection.cardRevealCommon;
                break;
            case MenuSounds.RevealCardRare:
                sound = soundCollection.cardRevealRare;
                break;
            case MenuSounds.RevealCardEpic:
                sound = soundCollection.cardRevealEpic;
                break;
            case MenuSounds.RevealCardLegend:
                sound = soundCollection.cardRevealLegend;
                break;
            case MenuSounds.ClickMenu:
                sound = soundCollection.menuChange1;
                break;
            case MenuSounds.ClickMenu2:
                sound = soundCollection.menuChange2;
                break;
            case MenuSounds.EnemyBeaten:
                sound = soundCollection.unitDamage;
                break;
            case MenuSounds.MetalDoorsRise:
                sound = soundCollection.metalDoorsRise;
                break;
            case MenuSounds.MetalDoorsFall:
                sound = soundCollection.metalDoorsFall;
                break;
            case MenuSounds.FoundOpponent:
                sound = soundCollection.foundOpponent;
                break;
            case MenuSounds.ChangeCosmetic:
                sound = soundCollection.changeCosmetic;
                break;
            case MenuSounds.GuildJoin:
                sound = soundCollection.guildJoin;
                break;
            case MenuSounds.GuildChatOther:
                sound = soundCollection.guildPostOther;
                break;
            case MenuSounds.GuildChatYou:
                sound = soundCollection.guildPostYou;
                break;
            case MenuSounds.Undefined:
                sound = soundCollection.clickEmptyGround;
                break;
            case MenuSounds.MoveCard:
                sound = soundCollection.moveCardIntoBattle;
                break;
            case MenuSounds.OpenDeck:
                sound = soundCollection.mulligan;
                break;
            default:
                CustomDebug.LogError("menuSound not found " + menuSound);
                return;
        }
        if (sound != null)
        {
            buttonAudioSource.PlayOneShot(sound.clip, sound.volume);
        }
        else
        {
            CustomDebug.Log("Can't find sound file for menuSound " + menuSound);
        }
    }

    /// <summary>
    /// Online means not marked offline and logged in. Passing false also rules out guest accounts.
    /// </summary>
    public bool IsCurrentlyOnlineAndRegistered(bool allowGuest = true)
    {
        return !currentlyOffline && playerData.IsLoggedIn && (allowGuest || !playerData.isGuestAccount);
    }

    public bool IsMobilePlatform()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Android and iPhone use the mobile tuning values; every other platform uses the desktop ones.
    /// </summary>
    public VarsDevice DeviceVariables()
    {
        return IsMobilePlatform() ? mobileVariables : desktopVariables;
    }

    public void GoToAchievement(AchievementProgress achievementProgress)
    {
        if (achievementProgress.achievement != AvailableAchievements.Campaign)
        {
            CustomDebug.LogError("Failed GoToAchievementLink " + achievementProgress.achievement + ", rank " + achievementProgress.currentRank);
        }
    }

    /// <summary>
    /// Battle buttons are allowed only when no popup is open and nothing is animating.
    /// </summary>
    public bool AllowBattleClick()
    {
        return !(animFlag || popupOpen);
    }

    /// <summary>
    /// When offline, opens the offline popup with a callback that retries ClickPlay once the
    /// reconnect succeeds. A failed or declined reconnect just leaves the player in the menu.
    /// </summary>
    public void ClickPlay()
    {
        if (animFlag)
        {
            return;
        }
        if (!IsCurrentlyOnlineAndRegistered(true))
        {
            StartCoroutine(OpenOfflinePopup((bool success) =>
            {
                if (success)
                {
                    ClickPlay();
                }
            }, false));
            return;
        }
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Campaign matches return to the battle menu and move into a battle room before the start
    /// sequence runs.
    /// </summary>
    public void StartPlayCampaign()
    {
        matchData = new MatchData(PlayModes.Campaign, playerData, 1);
        returnMenu = CurrentScene.Battle;
        BattleNetworkManager.singletonManager.MoveToBattleRoom();
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Starts matchmaking instead of a battle. The battle itself starts later through
    /// StartBotBattle or another caller once an opponent is found. The battle menu shows its
    /// searching state if it is the current menu.
    /// </summary>
    public void StartPlayRanked()
    {
        CustomDebug.Log("ClickPlayRanked, friendly mode: " + GameStaticData.friendlyBattle.ToString());
        CustomDebug.Log("Wait for opponent to show up");
        UIstate = UIstateOptions.waitForOpponent;
        matchData = new MatchData(PlayModes.Ranked, playerData, 1);
        searchOppMgr.SearchOpponent(PlayModes.Ranked, string.Empty);
        BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
        if (battleMenu != null)
        {
            battleMenu.SetSearching();
        }
        PlaySound(MenuSounds.SearchOpponent);
    }

    /// <summary>
    /// Offline practice against a bot at the given difficulty. The room name is "PracticeBot"
    /// followed by the player's id, so each player gets a separate room.
    /// </summary>
    public void StartPracticeBotMatch(int difficulty)
    {
        CustomDebug.Log("StartPracticeBotMatch " + difficulty.ToString());
        PlayModes playMode = PlayModes.OfflinePractice;
        matchData = new MatchData(playMode, playerData, difficulty);
        returnMenu = CurrentScene.Battle;
        matchData.matchRoomName = "PracticeBot" + playerData.playFabId;
        BattleNetworkManager.singletonManager.MoveToBattleRoom();
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Searches for a closed-deck event opponent. returnMenu is set to Event so the player comes
    /// back to the events menu afterwards. This assumes the events menu is the current menu, since
    /// its play UI is switched to searching.
    /// </summary>
    public void ClickPlayEvent()
    {
        CustomDebug.Log("ClickPlayRanked");
        if (animFlag || popupOpen)
        {
            return;
        }
        CustomDebug.Log("Wait for opponent to show up");
        returnMenu = CurrentScene.Event;
        UIstate = UIstateOptions.waitForOpponent;
        matchData = new MatchData(PlayModes.ClosedDeck, playerData, 1);
        searchOppMgr.SearchOpponent(PlayModes.ClosedDeck, string.Empty);
        _currentMenu.GetComponent<EventsMenuManager>().eventActiveUI.playEventUI.SetSearching();
        PlaySound(MenuSounds.SearchOpponent);
    }

    public void StartTutorial()
    {
        matchData = new MatchData(PlayModes.Tutorial, playerData, 1);
        BattleNetworkManager.singletonManager.MoveToBattleRoom();
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Shows a spinner and an undismissable "preparing" message while a practice match is set up.
    /// Cancelling the spinner runs CancelPracticeMatchPreparation. A second call while preparation
    /// is showing does nothing.
    /// </summary>
    public void PreparePracticeMatch()
    {
        if (showingPracticeMatchPrep)
        {
            return;
        }
        if (practicePopup != null && practicePopup.gameObject.activeSelf)
        {
            ClosePracticePopup(string.Empty);
        }
        showingPracticeMatchPrep = true;
        blockingOverlay.StartSpinning(true, true, true, CancelPracticeMatchPreparation);
        DisplayMessageNoButtons(LocalizationManager.GetTranslation("MainMenu/General/PreparingBattle"));
    }

    /// <summary>
    /// Undoes PreparePracticeMatch: clears the guard, closes open popups, stops the spinner and
    /// tells the player the match was cancelled.
    /// </summary>
    public void CancelPracticeMatchPreparation()
    {
        if (this != null)
        {
            showingPracticeMatchPrep = false;
            StartCoroutine(CloseOpenPopups());
            blockingOverlay.StopSpinning();
            DisplayMessage(LocalizationManager.GetTranslation("CustomErrors/ErrorCancelPracticeMatch"), null);
        }
    }

    /// <summary>
    /// Fades every sprite and text under the top bar to the given alpha over 0.15 seconds. Fading
    /// fully out also finishes the info button highlight at once so it does not keep looping while
    /// hidden.
    /// </summary>
    public void FadeTopBar(float newAlpha)
    {
        float fadeTime = 0.15f;
        SpriteRenderer[] sprites = topBar.GetComponentsInChildren<SpriteRenderer>();
        if (sprites != null)
        {
            foreach (SpriteRenderer sprite in sprites)
            {
                sprite.DOFade(newAlpha, fadeTime).SetEase(Ease.InCirc);
            }
        }
        TextMeshPro[] texts = topBar.GetComponentsInChildren<TextMeshPro>();
        if (texts != null)
        {
            foreach (TextMeshPro text in texts)
            {
                text.DOFade(newAlpha, fadeTime).SetEase(Ease.InCirc);
            }
        }
        if (newAlpha == 0f && infoButtonHighlight != null)
        {
            infoButtonHighlight.Complete();
        }
    }

    public void CancelSearch()
    {
        CustomDebug.Log("Cancel Search");
        UIstate = UIstateOptions.inactive;
        searchOppMgr.CancelBattleSearch();
    }

    /// <summary>
    /// Acts only while searching for a random opponent or playing offline PvP. It cancels the
    /// search in whichever menu shows it, restarts the Photon connection and tells the player the
    /// internet is unreachable.
    /// </summary>
    public void CancelSearchForDisconnect()
    {
        if (BattleNetworkManager.singletonManager.battleConnectionStatus != BattleConnectionStatus.searchingRandomOponent && BattleNetworkManager.singletonManager.battleConnectionStatus != BattleConnectionStatus.playingOfflinePvp)
        {
            CustomDebug.LogWarning("Avoid cancelling search because not searching opponent. " + BattleNetworkManager.singletonManager.battleConnectionStatus);
            return;
        }
        CustomDebug.LogWarning("Cancel search due to disconnect");
        CancelSearchAfterOpponent();
        photonManager.ConnectToPhoton();
        DisplayMessage(LocalizationManager.GetTranslation("CustomErrors/InternetUnreachable"), null);
    }

    /// <summary>
    /// Cancels the search through the visible menu's own cancel button logic. That way the menu's
    /// UI is reset as well as the search, either in the battle menu or in the event play panel when
    /// it is searching.
    /// </summary>
    public void CancelSearchAfterOpponent()
    {
        CustomDebug.LogWarning("Cancel search after opponent");
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            CustomDebug.Log("Cancel search in normal battle " + (battleMenu != null));
            if (battleMenu != null)
            {
                battleMenu.ClickCancelSearch();
            }
        }
        else if (_currentMenuPrefab == eventMenuPrefab)
        {
            EventsMenuManager eventsMenu = _currentMenu.GetComponent<EventsMenuManager>();
            if (eventsMenu != null && eventsMenu.eventActiveUI.playEventUI.IsSearchingBattle())
            {
                eventsMenu.eventActiveUI.playEventUI.ClickCancelSearch();
            }
        }
    }

    /// <summary>
    /// Called once an opponent is being loaded: the cancel option is removed from whichever menu is
    /// searching, and the back key stops navigating. In the guild menu, which has no search panel,
    /// the practice "preparing" overlay is shown instead.
    /// </summary>
    public void RemoveCancelButton()
    {
        loadingOpponentFlag = true;
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.RemoveCancel();
            }
        }
        else if (_currentMenuPrefab == eventMenuPrefab)
        {
            EventsMenuManager eventsMenu = _currentMenu.GetComponent<EventsMenuManager>();
            if (eventsMenu != null)
            {
                eventsMenu.eventActiveUI.playEventUI.RemoveCancel();
            }
        }
        else if (_currentMenuPrefab == guildMenuPrefab)
        {
            PreparePracticeMatch();
        }
    }

    /// <summary>
    /// Swaps the found or pending opponent for a bot and moves to the battle room. The battle
    /// itself is started separately by StartBotBattle.
    /// </summary>
    public void ChangeToBotBattle()
    {
        CustomDebug.Log("Change to bot battle");
        matchData.SetBotOpponent(playerData);
        BattleNetworkManager.singletonManager.MoveToBattleRoom();
    }

    public void StartBotBattle()
    {
        CustomDebug.Log("Start bot battle");
        RemoveCancelButton();
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Runs the battle start sequence and loads the Battle scene. Ranked and closed-deck matches
    /// record their start, and practice, tutorial and replay modes prepare the battle menu. After
    /// 0.5 seconds the found-opponent sound plays and the enemy deck is shown, with a further
    /// 2-second pause for campaign, ranked and unranked matches. Music then fades, the spinner
    /// stops, and the scene loads once the door has closed. animFlag is never reset because the
    /// scene changes.
    /// </summary>
    public IEnumerator StartBattle()
    {
        // Null when the current menu is not the battle menu, for example events or guild; the
        // helpers below check for that.
        BattleMenuManager battleMenuManager = _currentMenu.GetComponent<BattleMenuManager>();
        animFlag = true;
        ProcessBattleStartPreAnim(battleMenuManager);
        yield return new WaitForSeconds(0.5f);
        PlaySound(MenuSounds.FoundOpponent);
        ProcessBattleStartShowEnemy(battleMenuManager);
        if (WaitAfterShowingOpponent())
        {
            yield return new WaitForSeconds(2f);
        }
        CustomDebug.Log("Starting battle in mode " + matchData.playMode + " match type " + matchData.matchType);
        PlaySound(MenuSounds.ExitScene);
        if (GameStaticData.musicOn)
        {
            bgAudioSource.FadeOut(shade.defaultTimeToSwitch);
        }
        blockingOverlay.StopSpinning();
        float doorAnimDuration = ShowMatchStartAnim();
        yield return new WaitForSeconds(doorAnimDuration);
        CustomDebug.Log("LoadScene Battle");
        SceneManager.LoadScene("Battle");
    }

    /// <summary>
    /// Only these five match types give the player 2 seconds to look at the opponent; practice,
    /// tutorial, replay and closed-deck matches go straight on.
    /// </summary>
    private bool WaitAfterShowingOpponent()
    {
        return matchData.matchType == MatchType.Campaign
            || matchData.matchType == MatchType.Ranked
            || matchData.matchType == MatchType.RankedBot
            || matchData.matchType == MatchType.Unranked
            || matchData.matchType == MatchType.UnrankedBot;
    }

    /// <summary>
    /// Ranked and closed-deck matches, including bot variants, save the match start on the server.
    /// A failed save calls RetrySavingMatchStart. Practice, tutorial and replay modes only reset
    /// the battle menu for the battle, when it is the current menu.
    /// </summary>
    private void ProcessBattleStartPreAnim(BattleMenuManager battleMenuManager)
    {
        switch (matchData.matchType)
        {
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.ClosedDeck:
            case MatchType.ClosedDeckBot:
                playerData.SaveMatchStarted(matchData, null, RetrySavingMatchStart);
                break;
            case MatchType.PracticeOffline:
            case MatchType.Tutorial:
            case MatchType.TutorialReplay:
            case MatchType.Replay:
                if (battleMenuManager != null)
                {
                    battleMenuManager.PrepMenuForBattle();
                    battleMenuManager.PrepMenuForBattleSearch();
                }
                break;
        }
    }

    /// <summary>
    /// Failure callback for SaveMatchStarted. Each failure schedules another save attempt 0.3
    /// seconds later with this same callback, so saving keeps retrying for as long as the manager
    /// exists and the save keeps failing.
    /// </summary>
    public void RetrySavingMatchStart()
    {
        if (this == null)
        {
            return;
        }
        StartCoroutine(RetrySavingMatchStartRoutine());
    }

    private IEnumerator RetrySavingMatchStartRoutine()
    {
        yield return new WaitForSeconds(0.3f);
        if (this == null)
        {
            yield break;
        }
        CustomDebug.LogWarning("Retry Saving Match Start");
        playerData.SaveMatchStarted(matchData, null, RetrySavingMatchStart);
    }

    /// <summary>
    /// Shows the enemy hero art: the current campaign stage's AI deck for campaign matches, or the
    /// opponent's warlord for ranked and unranked matches. Other match types show nothing.
    /// </summary>
    private void ProcessBattleStartShowEnemy(BattleMenuManager battleMenuManager)
    {
        switch (matchData.matchType)
        {
            case MatchType.Campaign:
                if (battleMenuManager != null)
                {
                    battleMenuManager.SetEnemyDeck(playerData.currentCampaignStage.aiDeck.deckHero.fullHeroSprite);
                }
                break;
            case MatchType.Ranked:
            case MatchType.RankedBot:
            case MatchType.Unranked:
            case MatchType.UnrankedBot:
                if (battleMenuManager != null)
                {
                    battleMenuManager.SetEnemyDeck(matchData.enemyRawBattleData.deckWarlord.fullHeroSprite);
                }
                break;
        }
    }

    /// <summary>
    /// Opens a fresh settings popup on every click. The previous one is destroyed when it closes,
    /// and menu raycasts stay blocked until CloseSettingsPopup.
    /// </summary>
    public void ClickSettings()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.settingsPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.settingsPopup);
            popupObj.transform.parent = popupHolder.transform;
            settingsPopup = popupObj.GetComponent<SettingsPopup>();
            if (settingsPopup != null)
            {
                settingsPopup.Setup(this);
                StartCoroutine(OpenPopupHorizontal(settingsPopup, true));
                BlockRaycasts(false);
            }
        }
    }

    /// <summary>
    /// Turns raycast blocking on the current menu's canvases on or off, so input behind a popup is
    /// ignored. Only the deck editor, the collection and the guild menu have canvases handled here;
    /// other menus are left as they are.
    /// </summary>
    public void BlockRaycasts(bool block)
    {
        if (_currentMenuPrefab == cardsAndDeckMenuPrefab && _currentMenu.GetComponent<CardsAndDeckMenuManager>().currentSubMenu == CardsAndDeckMenuManager.CardsSubMenu.Decks)
        {
            CardsMenuManager cardsMenu = _currentMenu.GetComponentInChildren<CardsMenuManager>();
            for (int i = 0; i < cardsMenu.canvases.Length; i++)
            {
                cardsMenu.canvases[i].blocksRaycasts = block;
            }
        }
        if (_currentMenuPrefab == cardsAndDeckMenuPrefab && _currentMenu.GetComponent<CardsAndDeckMenuManager>().currentSubMenu == CardsAndDeckMenuManager.CardsSubMenu.Collection)
        {
            CollectionmenuManager collectionMenu = _currentMenu.GetComponentInChildren<CollectionmenuManager>();
            for (int i = 0; i < collectionMenu.canvases.Length; i++)
            {
                collectionMenu.canvases[i].blocksRaycasts = block;
            }
        }
        if (_currentMenuPrefab == guildMenuPrefab)
        {
            GuildMenuManager guildMenu = _currentMenu.GetComponentInChildren<GuildMenuManager>();
            for (int i = 0; i < guildMenu.canvases.Length; i++)
            {
                guildMenu.canvases[i].blocksRaycasts = block;
            }
        }
    }

    public void ClickMessages()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.messagesPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.messagesPopup);
            popupObj.transform.parent = popupHolder.transform;
            messagesPopup = popupObj.GetComponent<MessagesPopup>();
            if (messagesPopup != null)
            {
                messagesPopup.Setup(this);
                StartCoroutine(OpenPopupHorizontal(messagesPopup, true));
                BlockRaycasts(false);
            }
        }
    }

    /// <summary>
    /// The leaderboard takes over the screen: the current menu and the top bar are hidden and the
    /// title changes. CloseLeaderboardPopup reverses all three.
    /// </summary>
    public void ClickLeaderboard()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.leaderboardPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.leaderboardPopup);
            popupObj.transform.parent = popupHolder.transform;
            leaderboardPopup = popupObj.GetComponent<LeaderboardPopup>();
            if (leaderboardPopup != null)
            {
                leaderboardPopup.Setup(this);
                StartCoroutine(OpenPopup(leaderboardPopup, false));
                BlockRaycasts(false);
                _currentMenu.gameObject.SetActive(false);
                topBar.gameObject.SetActive(false);
                menuTitle.SetTerm("MainMenu/Leaderboards/TopLabel");
            }
        }
    }

    public void ClickBattleLog()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.battlelogPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.battlelogPopup);
            popupObj.transform.parent = popupHolder.transform;
            battlelogPopup = popupObj.GetComponent<BattleLogPopup>();
            if (battlelogPopup != null)
            {
                battlelogPopup.Setup(this);
                StartCoroutine(OpenPopupHorizontal(battlelogPopup, true));
            }
        }
    }

    /// <summary>
    /// Opens the practice popup showing the first pending practice match, or with no match when
    /// none are pending.
    /// </summary>
    public void ClickPracticePopup()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.practicePopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.practicePopup);
            popupObj.transform.parent = popupHolder.transform;
            practicePopup = popupObj.GetComponent<PracticePopup>();
            if (practicePopup != null)
            {
                PracticeMatchPending pendingMatch = null;
                if (playerData.chatGlobalManager.pendingPracticeMatches.Count > 0)
                {
                    pendingMatch = playerData.chatGlobalManager.pendingPracticeMatches[0];
                }
                practicePopup.Setup(this, pendingMatch);
                StartCoroutine(OpenPopup(practicePopup, true));
            }
        }
    }

    public void ClickFriendsPopup()
    {
        if (animFlag || popupOpen)
        {
            return;
        }
        if (menuPrefabs.friendsPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.friendsPopup);
            popupObj.transform.parent = popupHolder.transform;
            friendsPopup = popupObj.GetComponent<FriendsPopup>();
            if (friendsPopup != null)
            {
                friendsPopup.Setup(this);
                StartCoroutine(OpenPopup(friendsPopup, true));
            }
        }
    }

    /// <summary>
    /// Rebuilds the friend list only while the friends popup exists and is active.
    /// </summary>
    public void RefreshFriendList()
    {
        if (friendsPopup != null && friendsPopup.gameObject != null && friendsPopup.gameObject.activeSelf)
        {
            friendsPopup.FillInFriendsContainer();
        }
    }

    /// <summary>
    /// Creates the crate reward popup for the given tier, army and expansion. The rewarded items
    /// arrive later through SetupRewardsMenu.
    /// </summary>
    public void OpenRewardsMenu(int tier = 0, CardArmy crateArmy = CardArmy.Neutral, CardExpansionType expansion = CardExpansionType.NoExpansion)
    {
        if (menuPrefabs.rewardsPopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.rewardsPopup);
            popupObj.transform.parent = popupHolder.transform;
            rewardPopup = popupObj.GetComponent<CrateRewardPopup>();
            if (rewardPopup != null)
            {
                rewardPopup.Setup(this, tier, crateArmy, expansion);
                StartCoroutine(OpenPopup(rewardPopup, false));
            }
        }
    }

    /// <summary>
    /// Closes the player's own profile, then creates the rate popup from its prefab. The rated flag
    /// is set and uploaded even if no prefab is assigned, so the player is treated as prompted
    /// either way.
    /// </summary>
    public void OpenRateMenu()
    {
        CloseProfilePopup(true);
        if (menuPrefabs.ratePopup != null)
        {
            GameObject popupObj = Instantiate(menuPrefabs.ratePopup);
            popupObj.transform.parent = popupHolder.transform;
            ratePopup = popupObj.GetComponent<RatePopup>();
            ratePopup.Setup(this);
        }
        playerData.tipsData.ratedGameFlag = true;
        playerData.UploadOnlineTipsStatus();
    }

    public void CloseRatePopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseRatePopup");
        if (ratePopup != null)
        {
            StartCoroutine(CloseAndDestroyPopup(ratePopup, skipAnim, null));
        }
    }

    /// <summary>
    /// Closes the rate popup and waits until the end of the frame before opening the store rating
    /// URL; a missing URL is logged instead.
    /// </summary>
    public IEnumerator RateGame()
    {
        CloseRatePopup(false);
        yield return new WaitForEndOfFrame();
        CustomDebug.Log("Opening external link to Rate game");
        bool iosRequestAvailable = false;
        if (!iosRequestAvailable)
        {
            if (!string.IsNullOrEmpty(playerData.storeRateUrl))
            {
                Application.OpenURL(playerData.storeRateUrl);
            }
            else
            {
                CustomDebug.LogError("Can't find storeRateUrl");
            }
        }
    }

    /// <summary>
    /// Only the battle menu shows the assorted crate, so other menus are ignored.
    /// </summary>
    public void RefreshAssortedCrate()
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.UpdateAssortedCrate();
            }
        }
    }

    public void RefreshHeroImage()
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.RefreshHeroImage();
            }
        }
    }

    /// <summary>
    /// Fills the already open reward popup with the items and reports the crate opening to
    /// analytics. Nothing happens if no reward popup exists.
    /// </summary>
    public void SetupRewardsMenu(List<ObtainableItemReward> rewardedItems, int newCardsInDeck = 0)
    {
        if (rewardPopup != null)
        {
            rewardPopup.DelayedSetup(rewardedItems, newCardsInDeck);
            playerData.gameAnalytics.SendOpenCrate(rewardedItems);
        }
    }

    /// <summary>
    /// Animates each counter from its last recorded temp value to the current value, then syncs the
    /// stored values. For example, coins going from 100 to 150 count up over timeToUpdateCounter
    /// seconds.
    /// </summary>
    public void SetGemsAndMoney()
    {
        int oldCoins = playerData.tempPlayerCoins;
        int oldGems = playerData.tempPlayerGems;
        int oldTickets = playerData.tempPlayerTickets;
        UpdateCoinsCounter(oldCoins, playerData.playerCoins);
        UpdateGemsCounter(oldGems, playerData.playerGems);
        UpdateTicketsCounter(oldTickets, playerData.playerTickets);
        playerData.SyncGemsAndMoney();
    }

    /// <summary>
    /// Shows the old value at once, then tweens a float from old to new and writes it rounded.
    /// Equal values just show the number. Any previous coin tween is killed first so it cannot
    /// overwrite the new one.
    /// </summary>
    public void UpdateCoinsCounter(int oldValue, int newValue)
    {
        if (coinsAnimHandler != null)
        {
            coinsAnimHandler.Kill(false);
        }
        coinsText.text = oldValue.ToString();
        if (newValue != oldValue)
        {
            coinsAnimHandler = DOTween.To(new DG.Tweening.Core.DOSetter<float>(SetCoinsValue), (float)oldValue, (float)newValue, GameStaticData.timeToUpdateCounter);
        }
    }

    /// <summary>
    /// Stops any gem tween and shows the loading text. Gem updates are ignored until
    /// FinishGemsLoading is called.
    /// </summary>
    public void SetGemsLoading()
    {
        if (gemsAnimHandler != null)
        {
            gemsAnimHandler.Kill(false);
        }
        gemsLoading = true;
        gemsText.text = LocalizationManager.GetTermTranslation("MainMenu/General/LoadingGems");
    }

    /// <summary>
    /// Only clears the flag; the next UpdateGemsCounter or SetGemsAndMoney call redraws the number.
    /// </summary>
    public void FinishGemsLoading()
    {
        gemsLoading = false;
    }

    public void UpdateGemsCounter(int oldValue, int newValue)
    {
        if (gemsLoading)
        {
            CustomDebug.LogWarning("Gems still loading");
            return;
        }
        if (gemsAnimHandler != null)
        {
            gemsAnimHandler.Kill(false);
        }
        gemsText.text = oldValue.ToString();
        if (newValue != oldValue)
        {
            gemsAnimHandler = DOTween.To(new DG.Tweening.Core.DOSetter<float>(SetGemsValue), (float)oldValue, (float)newValue, GameStaticData.timeToUpdateCounter);
        }
    }

    public void UpdateTicketsCounter(int oldValue, int newValue)
    {
        if (ticketsAnimHandler != null)
        {
            ticketsAnimHandler.Kill(false);
        }
        ticketsText.text = oldValue.ToString();
        if (newValue != oldValue)
        {
            ticketsAnimHandler = DOTween.To(new DG.Tweening.Core.DOSetter<float>(SetTicketsValue), (float)oldValue, (float)newValue, GameStaticData.timeToUpdateCounter);
        }
    }

    private void SetCoinsValue(float newValue)
    {
        coinsText.text = Mathf.RoundToInt(newValue).ToString();
    }

    private void SetGemsValue(float newValue)
    {
        gemsText.text = Mathf.RoundToInt(newValue).ToString();
    }

    private void SetTicketsValue(float newValue)
    {
        ticketsText.text = Mathf.RoundToInt(newValue).ToString();
    }

    /// <summary>
    /// Joins a friend's practice room. The room name is built from the friend's id, which is the
    /// same name the friend's ChallengeMatchStart builds from their own id, so both sides meet in
    /// one room. The default Duel mode is used for matchData, while the search itself always uses
    /// Duel.
    /// </summary>
    public void AcceptPracticeChallenge(string friendPlayFabId, PlayModes mode = PlayModes.Duel)
    {
        CustomDebug.Log("Accept Practice from " + friendPlayFabId);
        matchData = new MatchData(mode, playerData, 1);
        string roomName = BattleNetworkManager.GetPracticeRoomName(friendPlayFabId);
        searchOppMgr.SearchOpponent(PlayModes.Duel, roomName);
        matchData.opponentId = friendPlayFabId;
        PreparePracticeMatch();
    }

    /// <summary>
    /// Hosts a practice room named after the player's own id, so a friend who accepts builds the
    /// same name. Any running search is cancelled first.
    /// </summary>
    public void ChallengeMatchStart(PlayModes mode = PlayModes.Duel)
    {
        CancelSearch();
        string roomName = BattleNetworkManager.GetPracticeRoomName(playerData.playFabId);
        matchData = new MatchData(mode, playerData, 1);
        searchOppMgr.SearchOpponent(PlayModes.Duel, roomName);
    }

    /// <summary>
    /// Waits 0.2 seconds, then opens the popup. The second argument is passed on as OpenPopup's
    /// useShade.
    /// </summary>
    private IEnumerator OpenDelayedPopup(PopupMenu popup, bool prizeSound = false)
    {
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(OpenPopup(popup, prizeSound));
    }

    /// <summary>
    /// Opening order matters. The popup is prepared, any tracked popup is closed instantly, and the
    /// shade is optionally shown. popupOpen and animFlag are set before the animation, and the
    /// popup becomes currentPopupOpened once it has finished opening, at which point animFlag
    /// clears. A null popup is only logged.
    /// </summary>
    private IEnumerator OpenPopup(PopupMenu popup, bool useShade = false)
    {
        if (popup == null)
        {
            CustomDebug.LogError("Missing popup to open");
            yield break;
        }
        popup.SetupPreOpenPopup();
        yield return StartCoroutine(CloseOpenPopups());
        if (this == null)
        {
            yield break;
        }
        if (useShade)
        {
            shade.SwitchShade(true, true);
        }
        popupOpen = true;
        animFlag = true;
        popup.gameObject.SetActive(true);
        yield return popup.OpenPopup(popupOpenTime, false);
        if (this == null)
        {
            yield break;
        }
        currentPopupOpened = popup;
        animFlag = false;
    }

    /// <summary>
    /// Same flow as OpenPopup, but with the horizontal slide animation and no pre-open setup, and
    /// the shade is used by default.
    /// </summary>
    public IEnumerator OpenPopupHorizontal(PopupMenu popup, bool useShade = true)
    {
        yield return StartCoroutine(CloseOpenPopups());
        if (this == null)
        {
            yield break;
        }
        if (useShade)
        {
            shade.SwitchShade(true, true);
        }
        popupOpen = true;
        animFlag = true;
        popup.gameObject.SetActive(true);
        yield return popup.OpenPopupHorizontal(popupOpenTime, false);
        if (this == null)
        {
            yield break;
        }
        currentPopupOpened = popup;
        animFlag = false;
    }

    /// <summary>
    /// Closes the tracked popup with zero duration, which also clears the open and animating flags.
    /// Popups that were never tracked here are not affected.
    /// </summary>
    private IEnumerator CloseOpenPopups()
    {
        if (currentPopupOpened != null)
        {
            CustomDebug.LogWarning("Closing Popup externally");
            yield return ClosePopup(currentPopupOpened, 0f);
        }
    }

    /// <summary>
    /// Returns whether a new popup may open. The warning is logged only when opening is refused and
    /// a message is given.
    /// </summary>
    public bool CanOpenNewPopup(string warningMessage = "")
    {
        bool canOpen = !popupOpen && !animFlag;
        if (!canOpen && !string.IsNullOrEmpty(warningMessage))
        {
            CustomDebug.LogWarning(warningMessage);
        }
        return canOpen;
    }

    /// <summary>
    /// When the app really is offline or has no network, a reconnect or the offline popup follows.
    /// Being called while online and reachable is treated as an inconsistent state: the player data
    /// object is destroyed and the game restarts at the Intro scene.
    /// </summary>
    public IEnumerator OpenOfflinePopup(Action<bool> callback, bool requireRegistration = false)
    {
        CustomDebug.Log("OpenOfflinePopup, currentlyOffline = " + currentlyOffline + ", IsLoggedIn = " + playerData.IsLoggedIn);
        if (currentlyOffline || Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return ReconnectToPhoton(callback);
        }
        else
        {
            CustomDebug.LogError("Offline popup shouldn't open if we are online with a registered account, currentlyOffline = " + currentlyOffline + ", IsLoggedIn = " + playerData.IsLoggedIn);
            Destroy(playerData.gameObject);
            SceneManager.LoadScene("Intro");
            yield return null;
        }
    }

    /// <summary>
    /// A player who is not logged in sees the offline popup, and after popupOpenTime the callback
    /// gets false. A logged-in player gets a spinner and a new Photon connection, and the callback
    /// gets true once connected. A connection that never completes never calls back.
    /// </summary>
    private IEnumerator ReconnectToPhoton(Action<bool> callback)
    {
        if (!playerData.IsLoggedIn)
        {
            popupOpen = true;
            animFlag = true;
            offlinePopup.gameObject.SetActive(true);
            StartCoroutine(offlinePopup.OpenPopup(popupOpenTime, false));
            yield return new WaitForSeconds(popupOpenTime);
            animFlag = false;
            if (callback != null)
            {
                callback(false);
            }
        }
        else
        {
            blockingOverlay.StartSpinning(true, false, false, null);
            photonManager.StartConnection(playerData.playFabId, playerData.connectionSettings, () =>
            {
                if (this == null)
                {
                    return;
                }
                if (callback != null)
                {
                    callback(true);
                }
            });
        }
    }

    /// <summary>
    /// Each Close*Popup method returns input to the menu canvases where it restores it, and the
    /// popup is destroyed so the next click builds a fresh one.
    /// </summary>
    public void CloseSettingsPopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseSettingsPopup");
        if (settingsPopup != null)
        {
            StartCoroutine(CloseHorizontalAndDestroyPopup(settingsPopup, skipAnim, null, null));
            BlockRaycasts(true);
        }
    }

    public void CloseMessagesPopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseMessagesPopup");
        if (messagesPopup != null)
        {
            StartCoroutine(CloseHorizontalAndDestroyPopup(messagesPopup, skipAnim, null, null));
            BlockRaycasts(true);
        }
    }

    /// <summary>
    /// Besides closing, it shows the menu and top bar again and resets the title to the Battle
    /// label, whatever title was showing before.
    /// </summary>
    public void CloseLeaderboardPopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseLeaderboardPopup");
        if (leaderboardPopup != null)
        {
            StartCoroutine(CloseAndDestroyPopup(leaderboardPopup, skipAnim, null));
            BlockRaycasts(true);
            _currentMenu.gameObject.SetActive(true);
            topBar.gameObject.SetActive(true);
            menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Battle");
        }
    }

    /// <summary>
    /// Closing rewards also refreshes whichever menu shows them: campaign tips in the battle menu,
    /// the event display in the events menu. It re-animates currencies, checks whether to ask for a
    /// rating when the campaign achievement rank is 3, and offers crate notifications after a login
    /// bonus.
    /// </summary>
    public void CloseRewardsPopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseRewardsPopup");
        if (rewardPopup != null)
        {
            StartCoroutine(CloseAndDestroyPopup(rewardPopup, skipAnim, null));
        }
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.ShowCampaignTipsAfterCrate();
            }
        }
        if (_currentMenuPrefab == eventMenuPrefab)
        {
            EventsMenuManager eventsMenu = _currentMenu.GetComponent<EventsMenuManager>();
            if (eventsMenu != null)
            {
                eventsMenu.RefreshEventDisplay();
            }
        }
        SetGemsAndMoney();
        if (playerData.GetAchievementRank(AvailableAchievements.Campaign) == 3)
        {
            playerData.CheckShowRateGame();
        }
        if (rewardPopupShowingLoginBonus)
        {
            ShowCrateNotificationsPopup();
        }
    }

    /// <summary>
    /// Asks once whether to enable crate notifications. It only asks when notifications in general
    /// are on, crate notifications are off, and the prompt was never shown. Either answer marks the
    /// prompt as shown, and only a yes turns the notifications on and saves.
    /// </summary>
    private void ShowCrateNotificationsPopup()
    {
        rewardPopupShowingLoginBonus = false;
        if (!GameStaticData.notificationsOn)
        {
            return;
        }
        if (GameStaticData.crateNotificationsOn)
        {
            return;
        }
        if (playerData.tipsData.activateNotificationsShowed)
        {
            return;
        }
        DisplayConfirmationMessage(LocalizationManager.GetTermTranslation("MainMenu/Quests/NotificationActivation"), (bool ok) =>
        {
            if (ok)
            {
                GameStaticData.crateNotificationsOn = true;
                playerData.SetupCrateNotifications();
                playerData.SavePlayerData();
            }
            playerData.tipsData.activateNotificationsShowed = true;
            playerData.UploadOnlineTipsStatus();
        });
    }

    public void CloseBattleLogPopup(bool skipAnim = false)
    {
        CustomDebug.Log("CloseBattleLogPopup");
        if (battlelogPopup != null)
        {
            StartCoroutine(CloseHorizontalAndDestroyPopup(battlelogPopup, skipAnim, null, null));
        }
    }

    /// <summary>
    /// After the close animation, an error key is shown as a message. Without one, the practice
    /// popup reopens when more pending practice matches are waiting. With no popup open, only the
    /// error, if any, is shown.
    /// </summary>
    public void ClosePracticePopup(string errorKey = "")
    {
        CustomDebug.Log("ClosePracticePopup");
        if (practicePopup != null)
        {
            StartCoroutine(CloseAndDestroyPopup(practicePopup, false, () =>
            {
                if (this == null)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(errorKey))
                {
                    DisplayMessage(LocalizationManager.GetTranslation(errorKey), null);
                }
                else if (playerData.chatGlobalManager.pendingPracticeMatches.Count > 0)
                {
                    ClickPracticePopup();
                }
            }));
        }
        else if (!string.IsNullOrEmpty(errorKey))
        {
            DisplayMessage(LocalizationManager.GetTranslation(errorKey), null);
        }
    }

    /// <summary>
    /// Like ClosePracticePopup but without reopening; only the optional error message follows the
    /// close.
    /// </summary>
    public void CloseFriendsPopup(string errorKey = "")
    {
        CustomDebug.Log("CloseFriendsPopup");
        if (friendsPopup != null)
        {
            StartCoroutine(CloseAndDestroyPopup(friendsPopup, false, () =>
            {
                if (this == null)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(errorKey))
                {
                    DisplayMessage(LocalizationManager.GetTranslation(errorKey), null);
                }
            }));
        }
        else if (!string.IsNullOrEmpty(errorKey))
        {
            DisplayMessage(LocalizationManager.GetTranslation(errorKey), null);
        }
    }

    /// <summary>
    /// The language popup closes elsewhere; here only menu input is restored.
    /// </summary>
    public void CloseLanguagePopup()
    {
        BlockRaycasts(true);
    }

    /// <summary>
    /// Closes over the full popup duration, then hides the shade. The popup instance is kept for
    /// reuse.
    /// </summary>
    private IEnumerator ClosePopup(PopupMenu popup)
    {
        yield return ClosePopup(popup, popupOpenTime);
        shade.SwitchShade(false, true);
    }

    /// <summary>
    /// A skipped animation also makes the shade switch instantly. popupOpen is cleared and the
    /// callback runs only after the popup is destroyed, so a callback may open the next popup right
    /// away.
    /// </summary>
    private IEnumerator CloseAndDestroyPopup(PopupMenu popup, bool skipAnim = false, Action callback = null)
    {
        CustomDebug.Log("CloseAndDestroyPopup. skipAnim? " + skipAnim);
        if (popup != null && !skipAnim)
        {
            yield return ClosePopup(popup, popupOpenTime);
        }
        shade.SwitchShade(false, !skipAnim);
        if (popup != null)
        {
            Destroy(popup.gameObject);
        }
        popupOpen = false;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Slides the popup away unless skipAnim is set, hides the shade, destroys the popup and clears
    /// the open state. A given newPopup is then opened horizontally, which is how a profile returns
    /// to the battle log, and the callback runs after that open has been started.
    /// </summary>
    public IEnumerator CloseHorizontalAndDestroyPopup(PopupMenu popup, bool skipAnim = false, PopupMenu newPopup = null, Action callback = null)
    {
        CustomDebug.Log("CloseHorizontalAndDestroyPopup. skipAnim? " + skipAnim);
        if (popup != null && !skipAnim)
        {
            yield return ClosePopupHorizontal(popup, popupOpenTime);
        }
        shade.SwitchShade(false, !skipAnim);
        if (popup != null)
        {
            Destroy(popup.gameObject);
        }
        popupOpen = false;
        currentPopupOpened = null;
        if (newPopup != null)
        {
            StartCoroutine(OpenPopupHorizontal(newPopup, true));
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Holds animFlag for the close animation, then clears all popup state. A null popup clears the
    /// state without animating.
    /// </summary>
    private IEnumerator ClosePopup(PopupMenu popup, float closeTime)
    {
        CustomDebug.Log("Start ClosePopup");
        animFlag = true;
        if (popup != null)
        {
            yield return popup.ClosePopup(closeTime);
        }
        animFlag = false;
        popupOpen = false;
        currentPopupOpened = null;
        CustomDebug.Log("Finish ClosePopup");
    }

    private IEnumerator ClosePopupHorizontal(PopupMenu popup, float closeTime)
    {
        CustomDebug.Log("Start ClosePopup");
        animFlag = true;
        if (popup != null)
        {
            yield return popup.ClosePopupHorizontal(closeTime);
        }
        animFlag = false;
        popupOpen = false;
        currentPopupOpened = null;
        CustomDebug.Log("Finish ClosePopup");
    }

    /// <summary>
    /// Animates the popup closed but leaves popupOpen and currentPopupOpened untouched, unlike
    /// ClosePopup.
    /// </summary>
    private IEnumerator ClosePopupWhileAnotherIsOpen(PopupMenu popup)
    {
        animFlag = true;
        yield return StartCoroutine(popup.ClosePopup(popupOpenTime));
        animFlag = false;
    }

    /// <summary>
    /// Closes settings and opens the login popup, creating it once. Menu input stays blocked until
    /// the popup is closed.
    /// </summary>
    public void SwitchAccount()
    {
        CustomDebug.Log("Click Swith Account");
        CloseSettingsPopup(false);
        if (loginPopup == null)
        {
            loginPopup = Instantiate(loginPopupPrefab.Load() as LoginAccountPopup);
            loginPopup.transform.SetParent(popupHolder.transform);
            loginPopup.shade = shade;
        }
        loginPopup.Setup(this);
        StartCoroutine(OpenPopup(loginPopup, false));
        BlockRaycasts(false);
        popupOpen = true;
    }

    /// <summary>
    /// Signs out of Google, clears local data, destroys the player data object after a short wait
    /// and reloads the Intro scene. isFirstMenuLoad is reset so the next session reconnects.
    /// </summary>
    private IEnumerator LogOut()
    {
        playerData.SignOutGPGS();
        playerData.ClearLocalPlayerData();
        yield return new WaitForSeconds(0.3f);
        Destroy(playerData.gameObject);
        yield return new WaitForSeconds(0.1f);
        isFirstMenuLoad = true;
        SceneManager.LoadScene("Intro");
    }

    public void UnlinkAccount()
    {
    }

    /// <summary>
    /// Restarts from the Intro scene with the player data object destroyed, if one exists, and the
    /// first-load flag reset.
    /// </summary>
    public void ReloadGame()
    {
        isFirstMenuLoad = true;
        if (playerData != null)
        {
            Destroy(playerData.gameObject);
        }
        SceneManager.LoadScene("Intro");
    }

    /// <summary>
    /// Resets the tutorial progress and starts it again as a replay match.
    /// </summary>
    public void ReplayTutorial()
    {
        CloseSettingsPopup(false);
        playerData.ResetTutorial();
        matchData = new MatchData(PlayModes.TutorialReplay, playerData, 1);
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Fetches the named recording and starts a replay battle from it. A missing recording starts
    /// nothing.
    /// </summary>
    public void PlayBattleRecording(string matchName)
    {
        CloseBattleLogPopup(true);
        playerData.RecoverMatchRecording(matchName, (BattleRecordData matchRecording) =>
        {
            if (this == null)
            {
                return;
            }
            if (matchRecording != null)
            {
                CustomDebug.Log("Found match recording");
                matchData = new MatchData(PlayModes.Replay, playerData, 1);
                matchData.SetMatchRecording(matchRecording, playerData);
                StartCoroutine(StartBattle());
            }
        }, string.Empty);
    }

    /// <summary>
    /// Logged-in players reconnect with a spinner, and the offline popup closes on success. Players
    /// who are not logged in restart the game instead.
    /// </summary>
    public void ClickTryConnect()
    {
        if (playerData.IsLoggedIn)
        {
            blockingOverlay.StartSpinning(true, true, true, null);
            photonManager.StartConnection(playerData.playFabId, playerData.connectionSettings, () =>
            {
                if (this == null)
                {
                    return;
                }
                StartCoroutine(ClosePopup(offlinePopup));
            });
        }
        else
        {
            ReloadGame();
        }
    }

    public void ClickCloseOfflinePopup()
    {
        StartCoroutine(ClosePopup(offlinePopup));
    }

    public void ClickCloseRegisterPopup()
    {
        StartCoroutine(ClosePopup(registerPopup));
        BlockRaycasts(true);
    }

    public void ClickCloseLoginPopup()
    {
        StartCoroutine(ClosePopup(loginPopup));
        BlockRaycasts(true);
        popupOpen = false;
    }

    /// <summary>
    /// The current login is backed up before logging out, so the previous credentials are still
    /// there after the switch.
    /// </summary>
    public void ClickLogin(string email, string password)
    {
        SaveCurrentLoginAsBackup();
        StartCoroutine(LogOutAndSetNewUser(email, password, false));
    }

    public void ClickLoginGoogle()
    {
        SaveCurrentLoginAsBackup();
        StartCoroutine(LogOutAndSetNewUser(string.Empty, string.Empty, true));
    }

    /// <summary>
    /// Copies the active login name, password and Google flag into the previous* fields before they
    /// are replaced.
    /// </summary>
    private void SaveCurrentLoginAsBackup()
    {
        GameStaticData.previousLoginName = GameStaticData.loginName;
        GameStaticData.previousLoginPassword = GameStaticData.loginPassword;
        GameStaticData.previousLoginWithGoogle = GameStaticData.loginWithGoogle;
        CustomDebug.Log("Save backup login " + GameStaticData.previousLoginName);
    }

    /// <summary>
    /// The new credentials are stored and saved only after LogOut has cleared the old local data.
    /// </summary>
    private IEnumerator LogOutAndSetNewUser(string email, string password, bool loginWithGoogle = false)
    {
        yield return StartCoroutine(LogOut());
        playerData.SetLoginData(email, password, loginWithGoogle);
        playerData.SavePlayerData();
    }

    /// <summary>
    /// If the name popup was opened on the way to registration and a name is now set, registration
    /// continues; the waiting flag is cleared either way.
    /// </summary>
    public void ClickCloseNamePopup()
    {
        CustomDebug.Log("ClickCloseNamePopup");
        StartCoroutine(ClosePopup(chooseNamePopup));
        if (!string.IsNullOrEmpty(playerData.playerName) && waitingToRegisterFlag)
        {
            ShowRegistrationPopup(false);
        }
        waitingToRegisterFlag = false;
    }

    /// <summary>
    /// True after the fourth campaign stage, when the index is above 3, or when the player belongs
    /// to a guild.
    /// </summary>
    private bool ShouldShowNoMandatoryBundlesPopup()
    {
        return playerData.tipsData.campaignStageIndex > 3 || playerData.isInGuild;
    }

    /// <summary>
    /// Points the button's navigation target at this manager's object so its clicks reach these
    /// handlers.
    /// </summary>
    private ClickButtonNavigation InstantiateButton(GameObject prefab)
    {
        GameObject buttonObj = Instantiate(prefab);
        ClickButtonNavigation button = buttonObj.GetComponentInChildren<ClickButtonNavigation>();
        if (button != null)
        {
            button.target = gameObject;
        }
        return button;
    }

    private MessagePopup InstantiateMessagePopup(GameObject prefab, Shade shade)
    {
        GameObject popupObj = Instantiate(prefab);
        MessagePopup popup = popupObj.GetComponentInChildren<MessagePopup>();
        if (shade != null)
        {
            popup.shade = shade;
        }
        return popup;
    }

    private void FinishedAnim()
    {
        animFlag = false;
    }

    /// <summary>
    /// Fades the menu music in over 1 second when music is on, otherwise cuts it at once.
    /// </summary>
    public void UpdateBgMusic()
    {
        if (GameStaticData.musicOn)
        {
            bgAudioSource.Fade(menuSprites.mainMenuSoundFx, 1f, true);
        }
        else
        {
            bgAudioSource.FadeOut(0f);
        }
    }

    /// <summary>
    /// Registration needs a name, so without one the name popup opens first. Its guards are cleared
    /// beforehand so ShowNamePopup is not refused, and the waiting flag lets ClickCloseNamePopup
    /// come back here. The register popup is created and set up once and kept. skipWait opens it
    /// without the 0.2-second delay.
    /// </summary>
    public void ShowRegistrationPopup(bool skipWait = false)
    {
        CustomDebug.Log("Click ShowRegistrationPopup with onlineName " + playerData.playerName);
        CloseSettingsPopup(skipWait);
        if (string.IsNullOrEmpty(playerData.playerName))
        {
            popupOpen = false;
            animFlag = false;
            ShowNamePopup();
            waitingToRegisterFlag = true;
            return;
        }
        if (registerPopup == null)
        {
            registerPopup = Instantiate(registerPopupPrefab.Load() as RegisterAccountPopup);
            registerPopup.transform.SetParent(popupHolder.transform);
            registerPopup.shade = shade;
            registerPopup.Setup(this);
            registerPopup.gameObject.SetActive(false);
        }
        if (!skipWait)
        {
            StartCoroutine(OpenDelayedPopup(registerPopup, false));
        }
        else
        {
            StartCoroutine(OpenPopup(registerPopup, false));
        }
        BlockRaycasts(false);
    }

    /// <summary>
    /// Offers the newsletter by confirmation. A yes sends the account confirmation email, and input
    /// is restored afterwards whatever the answer.
    /// </summary>
    public void ShowNewsletterPopup()
    {
        CustomDebug.Log("Click ShowNewsletterPopup " + playerData.playFabEmail);
        CloseSettingsPopup(true);
        BlockRaycasts(false);
        DisplayConfirmationMessage(LocalizationManager.GetTranslation("MainMenu/Register/SuscribeNewsletter"), (bool result) =>
        {
            if (this == null)
            {
                return;
            }
            if (result)
            {
                StartCoroutine(playerData.SendAccountConfirmationEmail());
            }
            BlockRaycasts(true);
        });
    }

    /// <summary>
    /// Refused while another popup is open or animating. Settings and an open register popup are
    /// closed first. The popup is created once, with the default instructions text; later error
    /// texts replace it.
    /// </summary>
    public void ShowNamePopup()
    {
        CustomDebug.Log("ShowNamePopup");
        if (!CanOpenNewPopup("Can't open name popup"))
        {
            return;
        }
        CloseSettingsPopup(true);
        if (registerPopup != null && registerPopup.isActiveAndEnabled)
        {
            ClickCloseRegisterPopup();
        }
        if (chooseNamePopup == null)
        {
            chooseNamePopup = Instantiate(chooseNamePopupPrefab.Load() as ChooseNamePopup);
            chooseNamePopup.transform.SetParent(popupHolder.transform);
            chooseNamePopup.shade = shade;
            chooseNamePopup.gameObject.SetActive(false);
            chooseNamePopup.Setup(this);
            chooseNamePopup.chooseNameInstructionsText.text = LocalizationManager.GetTranslation("MainMenu/Register/PleaseChooseName");
        }
        StartCoroutine(OpenDelayedPopup(chooseNamePopup, false));
    }

    /// <summary>
    /// Reuses one obtained-deck popup and sets it up again for each deck, with the optional shop
    /// flag and rewards.
    /// </summary>
    public void ShowObtainedDeckPopup(PrebuiltDeck deck, bool fromShop = false, List<ObtainableItemReward> rewards = null)
    {
        CustomDebug.Log("ShowObtainedDeckPopup");
        if (obtainedDeckPopup == null)
        {
            obtainedDeckPopup = Instantiate(obtainedDeckPopupPrefab.Load() as PopupMenu);
            obtainedDeckPopup.transform.SetParent(popupHolder.transform);
            obtainedDeckPopup.shade = shade;
            obtainedDeckPopup.gameObject.SetActive(false);
        }
        ObtainedDeckPopup deckPopup = obtainedDeckPopup.GetComponent<ObtainedDeckPopup>();
        deckPopup.audioSource = buttonAudioSource;
        deckPopup.Setup(this, deck, fromShop, rewards);
        StartCoroutine(OpenDelayedPopup(obtainedDeckPopup, false));
    }

    /// <summary>
    /// The very first deck closed at campaign stage 0, before the campaign is complete, is treated
    /// as the starter deck and rebuilds the menu around the battle screen.
    /// </summary>
    public void CloseObtainedDeckpopup()
    {
        StartCoroutine(CloseAndDestroyPopup(obtainedDeckPopup, false, null));
        BlockRaycasts(true);
        if (!playerData.tipsData.firstDeckObtained && playerData.tipsData.campaignStageIndex == 0 && !playerData.tipsData.campaignCompleted)
        {
            SetMenuAfterStarterDeck();
        }
    }

    /// <summary>
    /// Records that the starter deck was obtained and replaces the current menu with a fresh battle
    /// menu, restoring the shared header on the way.
    /// </summary>
    public void SetMenuAfterStarterDeck()
    {
        CustomDebug.Log("SetMenuAfterStarterDeck");
        playerData.tipsData.firstDeckObtained = true;
        playerData.UploadOnlineTipsStatus();
        if (_currentMenu != null)
        {
            Destroy(_currentMenu);
        }
        topBar.SetActive(true);
        ShowProfileGroup(true);
        ShowCurrencyGroup(true);
        SetGemsAndMoney();
        CloseMenuTip();
        _currentMenuPrefab = battleMenuPrefab;
        StartCoroutine(LoadMenu());
    }

    /// <summary>
    /// Season results are ignored until the campaign is completed. Otherwise the popup is queued
    /// and the battle menu's rating is refreshed straight away.
    /// </summary>
    public void ProcessEndSeason(OnlineUpdateSeasonResult data)
    {
        if (!playerData.isCampaignCompleted)
        {
            CustomDebug.LogWarning("Season changed. Ignoring popup while in campaign");
            return;
        }
        StartCoroutine(ShowEndSeasonPopup(data));
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.UpdateELO();
            }
        }
    }

    /// <summary>
    /// Waits frame by frame until no popup is open or animating, then sets up and opens the
    /// season-end popup.
    /// </summary>
    private IEnumerator ShowEndSeasonPopup(OnlineUpdateSeasonResult data)
    {
        CustomDebug.Log("ShowSeasonEndPopup check anim tips popup flag");
        while (animFlag || popupOpen)
        {
            yield return null;
        }
        CustomDebug.Log("ShowSeasonEndPopup");
        if (seasonEndPopup == null)
        {
            seasonEndPopup = Instantiate(seasonEndPopupPrefab.Load() as PopupMenu);
            seasonEndPopup.transform.SetParent(popupHolder.transform);
            seasonEndPopup.shade = shade;
            seasonEndPopup.gameObject.SetActive(false);
        }
        EndSeasonPopup endPopup = seasonEndPopup.GetComponent<EndSeasonPopup>();
        endPopup.audioSource = buttonAudioSource;
        endPopup.Setup(this, data);
        StartCoroutine(OpenDelayedPopup(seasonEndPopup, false));
    }

    /// <summary>
    /// Polls every 0.1 seconds until no popup is open or animating, and cancels any opponent search
    /// so the download cannot clash with a match. The popup is created once and set up as mandatory
    /// or optional on each call.
    /// </summary>
    private IEnumerator ShowAssetDownloadPopup(bool isMandatory)
    {
        CustomDebug.Log("ShowAssetDownloadPopup check anim tips popup flag");
        while (animFlag || popupOpen)
        {
            yield return new WaitForSeconds(0.1f);
        }
        CancelSearchAfterOpponent();
        CustomDebug.Log("ShowAssetDownloadPopup. mandatory? " + isMandatory);
        if (assetDownloadPopup == null)
        {
            assetDownloadPopup = Instantiate(assetDownloadPopupPrefab.Load() as PopupMenu);
            assetDownloadPopup.transform.SetParent(popupHolder.transform);
            assetDownloadPopup.shade = shade;
            assetDownloadPopup.gameObject.SetActive(false);
        }
        AssetDownloadPopup downloadPopup = assetDownloadPopup.GetComponent<AssetDownloadPopup>();
        downloadPopup.audioSource = buttonAudioSource;
        if (isMandatory)
        {
            downloadPopup.SetupMandatoryDownload(this);
        }
        else
        {
            downloadPopup.SetupOptionalDownload(this);
        }
        StartCoroutine(OpenDelayedPopup(downloadPopup, false));
    }

    public void CloseAssetDownloadPopup()
    {
        StartCoroutine(CloseAndDestroyPopup(assetDownloadPopup, false, null));
        BlockRaycasts(true);
    }

    /// <summary>
    /// Closes the season-end popup without destroying it, so a later season change can reuse it.
    /// </summary>
    public void CloseEndSeasonPopup()
    {
        StartCoroutine(ClosePopup(seasonEndPopup));
        BlockRaycasts(true);
    }

    /// <summary>
    /// Clears the help notification marker before opening the FAQ. If ShowFAQ returns false, a
    /// fixed fallback message is shown instead.
    /// </summary>
    public void OnClickShowGeneralInfo()
    {
        CustomDebug.Log("OnClickShowGeneralInfo, helpshiftManager == null " + (playerData.helpshiftManager == null));
        if (playerData.helpshiftManager != null)
        {
            infoButton.extraImages[0].gameObject.SetActive(false);
            playerData.helpshiftManager.notifyIcon = false;
            bool faqShown = playerData.helpshiftManager.ShowFAQ();
            if (!faqShown)
            {
                DisplayMessage("FAQ is temporarily unavailable. Please try again in a few hours, or contact support@studio.example", null);
            }
        }
        else
        {
            CustomDebug.LogError("playerData.helpshiftManager is missing");
        }
    }

    /// <summary>
    /// Names the current menu for tip lookup. These strings are used as keys in the viewed-tips
    /// dictionary and in the "Tips/MiniDesc/" localization terms. A battle menu in any mode other
    /// than normal or campaign, or no menu at all, gives an empty string.
    /// </summary>
    private string GetCurrentMenuString()
    {
        string menuName = string.Empty;
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuMode menuMode = BattleMenuMode.normal;
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                menuMode = battleMenu.GetMenuMode();
            }
            if (menuMode == BattleMenuMode.normal)
            {
                menuName = "Battle";
            }
            else if (menuMode == BattleMenuMode.campaign)
            {
                menuName = "BattleCampaign";
            }
        }
        else if (_currentMenuPrefab == eventMenuPrefab)
        {
            menuName = "Event";
        }
        else if (_currentMenuPrefab == cardsAndDeckMenuPrefab && _currentMenu.GetComponent<CardsAndDeckMenuManager>().currentSubMenu == CardsAndDeckMenuManager.CardsSubMenu.Collection)
        {
            menuName = "Cards";
        }
        else if (_currentMenuPrefab == cardsAndDeckMenuPrefab && _currentMenu.GetComponent<CardsAndDeckMenuManager>().currentSubMenu == CardsAndDeckMenuManager.CardsSubMenu.Decks)
        {
            menuName = "Deck";
        }
        else if (_currentMenuPrefab == guildMenuPrefab)
        {
            menuName = "Lodge";
        }
        else if (_currentMenuPrefab == shopMenuPrefab)
        {
            menuName = "Shop";
        }
        return menuName;
    }

    /// <summary>
    /// Shows the localized tip for the menu, flashes the info button and marks the tip as viewed.
    /// An empty name does nothing.
    /// </summary>
    public void ShowMenuTip(string menu)
    {
        if (string.IsNullOrEmpty(menu))
        {
            return;
        }
        CustomDebug.Log("ShowMenuTip " + menu);
        ShowMenuTipPopup(LocalizationManager.GetTranslation("Tips/MiniDesc/" + menu));
        HighlightInfoButton();
        UpdateTipsData(menu, playerData.tipsData.menusViewed);
    }

    public void ShowCollectionButtonTip()
    {
        CustomDebug.Log("ShowMenuTip CollectionButton");
        ShowMenuTipPopup(LocalizationManager.GetTranslation("Tips/MiniDesc/CollectionButton"));
        UpdateTipsData("CollectionButton", playerData.tipsData.menusViewed);
    }

    /// <summary>
    /// Campaign tips are recorded in their own cpgViewed dictionary rather than the menu one. The
    /// optional highlight action runs right after the tip appears.
    /// </summary>
    public void ShowCampaignTip(string tip, Action highlightAction = null)
    {
        CustomDebug.Log("ShowCampaignTip " + tip);
        ShowMenuTipPopup(LocalizationManager.GetTranslation("Tips/MiniDesc/" + tip));
        if (highlightAction != null)
        {
            highlightAction();
        }
        UpdateTipsData(tip, playerData.tipsData.cpgViewed);
    }

    /// <summary>
    /// Marks the tip viewed and uploads the tips status only the first time, so repeated views
    /// cause no extra uploads.
    /// </summary>
    public void UpdateTipsData(string tipName, Dictionary<string, bool> tipsContainer)
    {
        if (!SeenTip(tipName, tipsContainer))
        {
            tipsContainer[tipName] = true;
            playerData.UploadOnlineTipsStatus();
        }
    }

    /// <summary>
    /// A tip counts as seen only when its key is present and its value is true.
    /// </summary>
    public bool SeenTip(string tipName, Dictionary<string, bool> tipsContainer)
    {
        if (tipsContainer == null)
        {
            tipsContainer = new Dictionary<string, bool>();
        }
        if (tipsContainer.ContainsKey(tipName) && tipsContainer[tipName])
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Re-instantiates the tip popup after CloseMenuTip has destroyed it, slides it in, and starts
    /// a 5-second timer to close it.
    /// </summary>
    public void ShowMenuTipPopup(string tipText)
    {
        if (menuTipPopup == null)
        {
            menuTipPopup = Instantiate(menuTipPopupPrefab.Load() as PopupMenuTip);
            menuTipPopup.transform.SetParent(popupHolder.transform);
        }
        menuTipPopup.Setup(this, tipText);
        StartCoroutine(menuTipPopup.OpenPopupHorizontal(popupOpenTime, false));
        StartCoroutine(MenuTipTimer());
    }

    private IEnumerator MenuTipTimer()
    {
        yield return new WaitForSeconds(5f);
        CloseMenuTip();
    }

    /// <summary>
    /// Does nothing when no tip is showing. Otherwise the tip closes without animation and is
    /// destroyed.
    /// </summary>
    public void CloseMenuTip()
    {
        if (menuTipPopup == null || !menuTipPopup.gameObject.activeSelf)
        {
            return;
        }
        StartCoroutine(CloseHorizontalAndDestroyPopup(menuTipPopup, true, null, null));
    }

    /// <summary>
    /// Shows the info button light at full alpha and fades it to 0 and back in 20 loops of 0.2
    /// seconds, about 4 seconds in all. When it finishes, the light is reset to full alpha and
    /// hidden.
    /// </summary>
    public void HighlightInfoButton()
    {
        CustomDebug.Log("HighlightInfoButton");
        infoButton.pressedSpriteLight.gameObject.SetActive(true);
        SupportMethods.SetSpriteAlpha(infoButton.pressedSpriteLight, 1f);
        infoButtonHighlight = infoButton.pressedSpriteLight.DOFade(0f, 0.2f)
            .SetLoops(20, LoopType.Yoyo)
            .SetEase(Ease.InOutCirc)
            .OnComplete(() =>
            {
                if (this == null)
                {
                    return;
                }
                SupportMethods.SetSpriteAlpha(infoButton.pressedSpriteLight, 1f);
                infoButton.pressedSpriteLight.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Reports the attempt before counting it, then registers with a spinner. Any PlayFab error is
    /// shown as a localized message; success finishes the registration.
    /// </summary>
    public void ClickRegister(string email, string password)
    {
        playerData.gameAnalytics.SendRegistrationAttempt(playerData.playerName, registrationAttemptsCounter);
        registrationAttemptsCounter++;
        blockingOverlay.StartSpinning(true, true, true, null);
        playerData.RegisterToPlayFab(playerData.playFabId, password, email, (bool success, PlayFabError error) =>
        {
            if (this == null)
            {
                return;
            }
            if (error != null)
            {
                CustomDebug.Log("ClickRegister / RegisterToPlayFab had an error");
                blockingOverlay.StopSpinning();
                DisplayMessage(GameStaticData.GetLocalizedPlayfabError(error.Error), null);
            }
            else
            {
                blockingOverlay.StopSpinning();
                CompletePlayerRegistration();
            }
        });
    }

    /// <summary>
    /// After a successful registration the register popup closes and Photon reconnects with the
    /// account. A non-tutorial battle menu refreshes its achievements and crate, and the newsletter
    /// offer follows.
    /// </summary>
    private void CompletePlayerRegistration()
    {
        CustomDebug.Log("CompletePlayerRegistration");
        playerData.gameAnalytics.SendRegistrationSuccessful(playerData.playerName, registrationAttemptsCounter);
        ClickCloseRegisterPopup();
        photonManager.StartConnection(playerData.playFabId, playerData.connectionSettings, null);
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null && battleMenu.battleMenuMode != BattleMenuMode.tutorial)
            {
                battleMenu.CheckClaimableAchievements();
                battleMenu.UpdateAssortedCrate();
            }
        }
        ShowNewsletterPopup();
    }

    /// <summary>
    /// A successful name change closes the name popup and updates the label. A failure keeps the
    /// popup open with an error text picked from the PlayFab error code; unlisted codes show the
    /// profane-name text.
    /// </summary>
    public void ClickChooseName(string name)
    {
        CustomDebug.Log("ClickChooseName " + name);
        blockingOverlay.StartSpinning(true, true, true, null);
        playerData.SetPlayfabDisplayName(name, (bool result, PlayFabError error) =>
        {
            if (this == null)
            {
                return;
            }
            blockingOverlay.StopSpinning();
            if (result)
            {
                ClickCloseNamePopup();
                SetProfileName();
            }
            else if (error != null)
            {
                switch (error.Error)
                {
                    case PlayFabErrorCode.InvalidParams:
                        chooseNamePopup.chooseNameInstructionsText.text = LocalizationManager.GetTranslation("MainMenu/Register/NameError/InvalidParams");
                        break;
                    case PlayFabErrorCode.UsernameNotAvailable:
                        chooseNamePopup.chooseNameInstructionsText.text = LocalizationManager.GetTranslation("MainMenu/Register/NameError/UsernameNotAvailable");
                        break;
                    case PlayFabErrorCode.ProfaneDisplayName:
                        chooseNamePopup.chooseNameInstructionsText.text = LocalizationManager.GetTranslation("MainMenu/Register/NameError/ProfaneDisplayName");
                        break;
                    default:
                        chooseNamePopup.chooseNameInstructionsText.text = LocalizationManager.GetTranslation("MainMenu/Register/NameError/ProfaneDisplayName");
                        break;
                }
            }
        });
    }

    /// <summary>
    /// An already authenticated Google user is offered a sign-out instead; otherwise sign-in runs
    /// with errors shown.
    /// </summary>
    public void StartGPGSSignIn()
    {
        CloseSettingsPopup(true);
        if (Social.localUser != null && Social.localUser.authenticated)
        {
            CustomDebug.Log("%% User already authenticated; offering to sign out instead");
            DisplayConfirmationMessage(LocalizationManager.GetTranslation("MainMenu/GooglePlay/ConfirmSignOut"), (bool ok) =>
            {
                if (this == null)
                {
                    return;
                }
                if (ok)
                {
                    SignOutGPGS();
                }
            });
        }
        else
        {
            SignInGPGS(true);
        }
    }

    /// <summary>
    /// If the Google account belongs to another game account, the player chooses between switching
    /// to it through the Google login or signing out of Google. Other failures show their error
    /// only when showErrors is set and an error text is present.
    /// </summary>
    public void SignInGPGS(bool showErrors = true)
    {
        playerData.SignInGPGS((bool success, string error, bool switchAccount) =>
        {
            playerData.UploadOnlineTipsStatus();
            if (switchAccount)
            {
                DisplayConfirmationMessage(LocalizationManager.GetTranslation("MainMenu/GooglePlay/LinkToAnotherAccount"), (bool ok) =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    if (ok)
                    {
                        ClickLoginGoogle();
                    }
                    else
                    {
                        playerData.SignOutGPGS();
                    }
                });
            }
            else if (!success && !string.IsNullOrEmpty(error) && showErrors)
            {
                DisplayMessage(error, null);
            }
        });
    }

    /// <summary>
    /// Records the sign-out, so SetupGPGS skips silent sign-in on later sessions, and confirms it
    /// to the player.
    /// </summary>
    public void SignOutGPGS()
    {
        CloseSettingsPopup(true);
        playerData.SignOutGPGS();
        playerData.tipsData.signedOutOfGooglePlayFlag = true;
        playerData.UploadOnlineTipsStatus();
        DisplayMessage(LocalizationManager.GetTranslation("MainMenu/GooglePlay/SignedOut"), null);
    }

    public void ClickGoogleAchievements()
    {
        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// The battle menu and the shared menu animations both have particles, so both are switched.
    /// </summary>
    public void ChangeParticleFXState(bool disableParticles)
    {
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null)
            {
                battleMenu.ChangeParticleFXState(disableParticles);
            }
        }
        SupportMethods.ChangeParticleFXStateAnimController(menuAnims.gameObject, disableParticles);
    }

    public void ExitGame()
    {
        playerData.QuitApplication();
    }

    /// <summary>
    /// Ignores the player's own id. Otherwise it opens the other player's profile once the data is
    /// available, then runs the optional callback.
    /// </summary>
    public void ShowOtherPlayerProfile(string playerId, ProfileOpenOrigin fromMenu, Action callback = null)
    {
        if (playerId == playerData.playFabId)
        {
            return;
        }
        CustomDebug.Log("ShowOtherPlayerProfile " + playerId);
        GetOtherPlayerProfileData(playerId, (PublicPlayerProfileData result) =>
        {
            if (this == null)
            {
                return;
            }
            OnClickOpenProfileOther(result, fromMenu);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Uses cached profile data when present. Otherwise the shade stays up during the download and
    /// the result is passed on even if it is null after an error.
    /// </summary>
    private void GetOtherPlayerProfileData(string playerId, Action<PublicPlayerProfileData> resultCallback)
    {
        if (playerData.otherPlayersData.ContainsKey(playerId))
        {
            resultCallback(playerData.otherPlayersData[playerId]);
        }
        else
        {
            shade.SwitchShade(true, false);
            playerData.DownloadUserReadData(playerId, (PublicPlayerProfileData result, PlayFabError error) =>
            {
                if (this == null)
                {
                    return;
                }
                shade.SwitchShade(false, false);
                resultCallback(result);
            });
        }
    }

    /// <summary>
    /// Handles one queued notification at a time: the next one is dequeued only after the current
    /// handler resets currentNotification. The back key is ignored while the spinner runs.
    /// </summary>
    private void Update()
    {
        if (currentNotification == null && playerData != null && playerData.notificationQueue != null && playerData.notificationQueue.Count > 0)
        {
            currentNotification = playerData.notificationQueue.Dequeue();
            switch (currentNotification.notificationType)
            {
                case IngameNotification.EType.TextMessage:
                    ShowNotificationTextMessage();
                    break;
                case IngameNotification.EType.WatchAd:
                    StartCoroutine(ShowNotificationWatchAd());
                    break;
                case IngameNotification.EType.SeasonChange:
                    StartCoroutine(ShowNotificationSeasonChange());
                    break;
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (blockingOverlay == null || !blockingOverlay.isSpinning)
            {
                EscapeKeyProcess();
            }
        }
    }

    /// <summary>
    /// Closes the topmost popup in a fixed priority order, starting with register, name, message
    /// and confirmation. Only one is closed per key press. With no popup open, the key goes to the
    /// current menu.
    /// </summary>
    private void EscapeKeyProcess()
    {
        if (registerPopup != null && registerPopup.isActiveAndEnabled)
        {
            ClickCloseRegisterPopup();
        }
        else if (chooseNamePopup != null && chooseNamePopup.isActiveAndEnabled)
        {
            ClickCloseNamePopup();
        }
        else if (messagePopup != null && messagePopup.isActiveAndEnabled)
        {
            messagePopup.OnOkClick();
        }
        else if (confirmationPopup != null && confirmationPopup.isActiveAndEnabled)
        {
            confirmationPopup.OnCancelClick();
        }
        else if (settingsPopup != null && settingsPopup.isActiveAndEnabled)
        {
            CloseSettingsPopup(false);
        }
        else if (messagesPopup != null && messagesPopup.isActiveAndEnabled)
        {
            CloseMessagesPopup(false);
        }
        else if (leaderboardPopup != null && leaderboardPopup.isActiveAndEnabled)
        {
            CloseLeaderboardPopup(false);
        }
        else if (ratePopup != null && ratePopup.isActiveAndEnabled)
        {
            CloseRatePopup(false);
        }
        else if (battlelogPopup != null && battlelogPopup.isActiveAndEnabled)
        {
            CloseBattleLogPopup(false);
        }
        else if (rewardPopup != null && rewardPopup.isActiveAndEnabled)
        {
            rewardPopup.ClickCloseSettingsPopup();
        }
        else if (currentProfilePopup != null && currentProfilePopup.isActiveAndEnabled)
        {
            currentProfilePopup.ClickCloseProfilePopup();
        }
        else if (practicePopup != null && practicePopup.isActiveAndEnabled)
        {
            practicePopup.ClickClosePopup();
        }
        else
        {
            EscapeKeyMenuProcess();
        }
    }

    /// <summary>
    /// With the battle menu open, back cancels a running search or quits the game. The events and
    /// guild menus cancel their search or return to the battle menu, and any other menu returns to
    /// battle. Nothing happens once an opponent is loading.
    /// </summary>
    private void EscapeKeyMenuProcess()
    {
        if (loadingOpponentFlag)
        {
            CustomDebug.Log("Back button pressed while loading opponent. Ignoring");
            return;
        }
        if (_currentMenuPrefab == battleMenuPrefab)
        {
            BattleMenuManager battleMenu = _currentMenu.GetComponent<BattleMenuManager>();
            if (battleMenu != null && battleMenu.IsSearchingBattle())
            {
                battleMenu.ClickCancel();
            }
            else
            {
                CustomDebug.Log("Back button pressed with no menu open. Closing game");
                ExitGame();
            }
        }
        else if (_currentMenuPrefab == eventMenuPrefab)
        {
            EventsMenuManager eventsMenu = _currentMenu.GetComponent<EventsMenuManager>();
            if (eventsMenu != null && eventsMenu.eventActiveUI.playEventUI.IsSearchingBattle())
            {
                eventsMenu.eventActiveUI.playEventUI.ClickCancelSearch();
            }
            else
            {
                ClickBattle();
            }
        }
        else if (_currentMenuPrefab == guildMenuPrefab)
        {
            GuildMenuManager guildMenu = _currentMenu.GetComponent<GuildMenuManager>();
            if (guildMenu != null && guildMenu.IsSearchingBattle())
            {
                guildMenu.ClickCancelSearch();
            }
            else
            {
                ClickBattle();
            }
        }
        else
        {
            ClickBattle();
        }
    }

    /// <summary>
    /// Records the time on pause. On resume, the minutes spent paused are added to the session
    /// check, and an over-long session forces a reload through an error message.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (this == null)
        {
            return;
        }
        CustomDebug.Log("OnApplicationPause " + pause.ToString());
        if (playerData == null)
        {
            CustomDebug.LogWarning("OnApplicationPause called with playerData == null");
            return;
        }
        if (pause)
        {
            playerData.pauseTime = DateTime.Now;
            return;
        }
        double pausedMinutes = (DateTime.Now - playerData.pauseTime).TotalMinutes;
        if (GameStaticData.IsSessionTimeExceeded(playerData.localLoginTime, pausedMinutes))
        {
            DisplayCustomError(CustomError.ExcededMaxSessionLength, ReloadGame, string.Empty);
        }
    }

    /// <summary>
    /// The notification is cleared only when the message is dismissed, which lets Update move on to
    /// the next one.
    /// </summary>
    private void ShowNotificationTextMessage()
    {
        DisplayMessage(currentNotification.data.ToString(), () =>
        {
            if (this == null)
            {
                return;
            }
            currentNotification = null;
        });
    }

    /// <summary>
    /// Only waits until no popup is open, then releases the queue.
    /// </summary>
    private IEnumerator ShowNotificationWatchAd()
    {
        while (popupOpen)
        {
            yield return null;
        }
        currentNotification = null;
    }

    /// <summary>
    /// Holds the queue while the season-end popup is showing. If ProcessEndSeason ignored the
    /// result, no popup is active and the queue is released straight away.
    /// </summary>
    private IEnumerator ShowNotificationSeasonChange()
    {
        OnlineUpdateSeasonResult data = (OnlineUpdateSeasonResult)currentNotification.data;
        ProcessEndSeason(data);
        while (seasonEndPopup != null && seasonEndPopup.isActiveAndEnabled)
        {
            yield return null;
        }
        currentNotification = null;
    }
}
