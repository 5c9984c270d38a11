/*
 * Drives the guild screen of the main menu and switches between two modes: guild search and
 * creation with global chat for players outside a guild, and a member list with guild chat for
 * members. SetupMenu must run first, because every shortcut property and most handlers read
 * through the GuildMenuManager it stores. Requests such as create, join, leave, kick, rally and
 * leadership go through PlayerDataManager with success and failure callbacks. Each request raises
 * the manager's shade or blocks raycasts first and clears it again in both callbacks. Practice
 * offers are sent as targeted chat events on the player's guild channel.
 */
using System;
using TMPro;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using Firebase.Database;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using PlayFab.Json;

/// <summary>
/// A badge or region picked in the shared option picker comes back through
/// CloseObjectSelectionMenu, which reopens whichever window the picker replaced.
/// </summary>
public class GuildSubMenu : MonoBehaviour
{
    public GameObject createWindow;
    public GameObject searchWindow;
    public GameObject guildWindow;
    public GuildsSearchMenu searchScreen;
    public GuildOptionPicker optionPicker;

    public ClickButtonNavigationSwitchable regionButton;
    public GameObject regionObject;
    public GameObject[] searchObjects;
    public SpriteRenderer regionSprite;

    public TMP_InputField guildNameInput;
    public TMP_InputField descriptionInput;

    public GameObject openButton;
    public GameObject closeButton;

    public ClickButtonNavigationSwitchable createButton;
    public TextMeshPro createButtonText;
    public SpriteRenderer badgeIcon;
    public SpriteRenderer regionIcon;

    /// <summary>
    /// Indices chosen in the create window's pickers and sent with the create request; both start
    /// at 0.
    /// </summary>
    private int selectedBadge;
    private int selectedRegion;
    /// <summary>
    /// Starts true, so a new guild is created open unless the player toggles it closed.
    /// </summary>
    private bool isOpen = true;
    private bool foundClan;

    public GuildMembersList guildMembers;
    public TextMeshPro guildMembersText;
    public TextMeshPro guildMembersTitleText;
    public ClickButtonNavigationSwitchable editButton;
    public ClickButtonNavigationSwitchable rallyButton;
    public ClickButtonNavigationSwitchable practiceButton;
    public ClickButtonNavigationSwitchable askLeaderButton;

    public EditGuildMenu editGuildWindow;
    public GameObject rallyGuildWindow;

    public TMP_InputField rallyInput;
    public TMP_InputField rallyInputTitle;

    /// <summary>
    /// These shortcuts go through manager, so they fail with a null reference until SetupMenu has
    /// assigned it.
    /// </summary>
    public SharedGroupData guildGroupData { get { return manager.playerData.guildGroupData; } }
    public PlayerDataManager playerData { get { return manager.playerData; } }
    public GameMenuManager gameMenuManager { get { return manager.manager; } }
    public MenuSprites menuSprites { get { return manager.manager.menuSprites; } }
    public GuildSprites guildSprites { get { return manager.manager.guildSprites; } }

    public GuildMenuManager manager;

    /// <summary>
    /// Region whose guilds the search list shows. It starts at 0, so picking region 0 first
    /// triggers no reload.
    /// </summary>
    private int currentSearchRegion;

    private static Action<bool> awt;

    /// <summary>
    /// The manager is assigned before anything else because the playerData property used on the
    /// next line depends on it. The menu also registers itself on the player data so other code can
    /// reach it.
    /// </summary>
    public void SetupMenu(GuildMenuManager mgr)
    {
        manager = mgr;
        playerData.guildMenu = this;
        // Picks the initial mode from membership. RefreshGuildMenu later updates the member view
        // without rebuilding it.
        if (playerData.isInGuild)
        {
            DisplayGuild();
        }
        else
        {
            DisplayNoGuild();
        }
        guildMembers.SetManager(manager);
    }

    /// <summary>
    /// Resets the create window to the current badge, region and open/closed choice. The create
    /// button stays inactive unless the player has at least 100 coins, the same price shown on the
    /// label: 99 coins leaves it disabled and 100 enables it.
    /// </summary>
    private void SetupGuildCreate()
    {
        badgeIcon.sprite = guildSprites.GetGuildBadge(selectedBadge);
        regionIcon.sprite = guildSprites.GetGuildRegion(selectedRegion);
        SetOpenGuild();
        createButton.inactiveState = true;
        for (int i = 0; i < searchScreen.guildEntries.Count; i++)
        {
            if (searchScreen.guildEntries[i].StatValue != 0)
                break;
        }
        createButtonText.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/Create")+" 100  <sprite name=Gold>";
        if (manager.playerData.playerCoins >= 100)
            createButton.inactiveState = false;
    }

    /// <summary>
    /// Configures the picker and search list for joining and shows the region selector, every
    /// search object and the list.
    /// </summary>
    public void SetupJoin()
    {
        optionPicker.Setup(this);
        searchScreen.Setup(manager);
        regionObject.SetActive(true);
        for (int i = 0; i < searchObjects.Length; i++)
        {
            searchObjects[i].SetActive(true);
        }
        searchScreen.gameObject.SetActive(true);
    }

    public void DisplayNoGuild()
    {
        DisplayGuildSearch();
        DisplayChatGlobal();
    }
    public void DisplayGuild()
    {
        DisplayGuildMembersList();
        DisplayChatGuild();
    }

    /// <summary>
    /// Opens the member panel with the edit and rally sub-windows hidden. The rally button is
    /// hidden outright for a legionary rank. The counter reads like "12/" followed by the static
    /// maximum. The title uses the clan name only when the menu title has a TextMeshPro and clan
    /// data exists, and otherwise keeps its text.
    /// </summary>
    private void DisplayGuildMembersList()
    {
        createWindow.SetActive(false);
        searchWindow.SetActive(false);
        guildWindow.SetActive(true);
        optionPicker.gameObject.SetActive(false);
        editGuildWindow.gameObject.SetActive(false);
        rallyGuildWindow.gameObject.SetActive(false);
        editButton.inactiveState = false;
        rallyButton.inactiveState = false;
        if (manager.playerData.IsMyMemberLegionary)
            rallyButton.gameObject.SetActive(false);
        guildMembers.gameObject.SetActive(true);
        guildMembers.Setup(manager);

        guildMembersTitleText.text = LocalizationManager.GetTermTranslation("MainMenu/Guild/GuildMembers");
        guildMembersText.text = guildGroupData.membersData.members.Count.ToString()+"/" + GameStaticData.guildMaxUsers.ToString();
        TextMeshPro menuTitle = manager.menuTitle.GetComponent<TextMeshPro>();
        if (menuTitle != null && guildGroupData != null && guildGroupData.clanData != null)
        {
            menuTitle.text = guildGroupData.clanData.name;
        }
        

        // The ask-leader button is shown only for a leaderless guild that this player is allowed
        // to claim.
        SetAskingLeaderButton(ShouldShowAskLeaderButton());
    }
    private void DisplayChatGuild()
    {
        manager.guildChat.SetupGuildChat();
    }

    private void DisplayChatGlobal()
    {
        manager.guildChat.SetupGlobalChat();
    }

    /// <summary>
    /// Search mode hides the create, member and picker windows and resets the title to the generic
    /// guild label.
    /// </summary>
    private void DisplayGuildSearch()
    {
        createWindow.SetActive(false);
        searchWindow.SetActive(true);
        guildWindow.SetActive(false);
        optionPicker.gameObject.SetActive(false);
        SetupJoin();
        manager.menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Guild");
    }

    /// <summary>
    /// The edit and announcement panels replace the member list inside the guild window. Each
    /// disables its own tab button and re-enables the other, so only one tab is inactive at a time.
    /// </summary>
    private void DisplayEditGuild()
    {
        optionPicker.gameObject.SetActive(false);
        editButton.inactiveState = true;
        editGuildWindow.gameObject.SetActive(true);
        guildMembers.gameObject.SetActive(false);
        rallyGuildWindow.gameObject.SetActive(false);
        rallyButton.inactiveState = false;
        editGuildWindow.Setup(this);
    }

    private void DisplayGuildAnnouncement()
    {
        optionPicker.gameObject.SetActive(false);
        rallyButton.inactiveState = true;
        editButton.inactiveState = false;
        rallyGuildWindow.gameObject.SetActive(true);
        editGuildWindow.gameObject.SetActive(false);
        guildMembers.gameObject.SetActive(false);
    }
    /// <summary>
    /// The region button is made active again here because ClickOpenRegion disables it while the
    /// search picker is open.
    /// </summary>
    public void DisplayGuildCreate()
    {
        createWindow.SetActive(true);
        searchWindow.SetActive(false);
        guildWindow.SetActive(false);
        regionButton.inactiveState = false;
        optionPicker.gameObject.SetActive(false);
        SetupGuildCreate();
    }

    private void SetAskingLeaderButton(bool value)
    {
        askLeaderButton.gameObject.SetActive(value);
    }

    public void ClickOpenGuild()
    {
        isOpen = true;
        SetOpenGuild();
    }

    public void ClickGuildClose()
    {
        isOpen = false;
        SetOpenGuild();
    }

    /// <summary>
    /// Exactly one of the two toggle buttons is visible, mirroring isOpen.
    /// </summary>
    private void SetOpenGuild()
    {
        openButton.gameObject.SetActive(isOpen);
        closeButton.gameObject.SetActive(!isOpen);
    }

    public void CloseGuildEdit()
    {
        DisplayGuild();
    }

    /// <summary>
    /// Picker openers hide the window they came from and tag the picker with a selection type.
    /// CloseObjectSelectionMenu uses that type to restore the same window and store the value.
    /// </summary>
    public void ClickOpenRegionCreate()
    {
        createWindow.SetActive(false);
        optionPicker.Setup(this, GuildObjectSelectionType.Region);
        optionPicker.gameObject.SetActive(true);
    }

    public void ClickOpenBadges()
    {
        createWindow.SetActive(false);
        optionPicker.Setup(this, GuildObjectSelectionType.Badge);
        optionPicker.gameObject.SetActive(true);
    }

    public void ClickOpenRegionCreateEdit()
    {
        editGuildWindow.gameObject.SetActive(false);
        optionPicker.Setup(this, GuildObjectSelectionType.RegionEdit);
        optionPicker.gameObject.SetActive(true);
    }

    public void ClickOpenBadgesEdit()
    {
        editGuildWindow.gameObject.SetActive(false);
        optionPicker.Setup(this, GuildObjectSelectionType.BadgeEdit);
        optionPicker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Closing the create window returns to search mode and global chat.
    /// </summary>
    public void ClickClose()
    {
        DisplayNoGuild();
    }

    /// <summary>
    /// Both fields are checked first. On failure a localized message is shown and its callback
    /// lowers the shade; nothing is sent to the server.
    /// </summary>
    public void ClickCreateGuild()
    {
        if (IsValidGuildName(guildNameInput.text) && IsValidGuildDesc(descriptionInput.text))
        {
            CreateGuild((done) =>
            {
                CustomDebug.Log("Guild creation " + done);
            });
        }
        else
        {
            gameMenuManager.DisplayMessage(LocalizationManager.GetTermTranslation("MainMenu/Guild/InvalidChars"),
            () =>
            {
                manager.shade.SwitchShade(false, false);
            });
        }
    }
    /// <summary>
    /// Null or empty names are rejected here, while an empty description passes because
    /// IsValidGuildDesc only runs the character check.
    /// </summary>
    public bool IsValidGuildName(string newGuildName)
    {
        if (String.IsNullOrEmpty(newGuildName))
        {
            CustomDebug.Log("IsNullOrEmpty guildName " + newGuildName);
            return false;
        }
        if (HasInvalidGuildChars(newGuildName))
        {
            CustomDebug.Log("Invalid chars on guildName " + newGuildName);
            return false;
        }
        return true;
    }
    public bool IsValidGuildDesc(string newGuildDesc)
    {
        if (HasInvalidGuildChars(newGuildDesc))
        {
            CustomDebug.Log("Invalid chars on guild desc " + newGuildDesc);
            return false;
        }
        return true;
    }
    private bool HasInvalidGuildChars(string newGuildNameOrDesc)
    {
        return false;
    }

    /// <summary>
    /// Opens the picker for the search region, reusing whatever selection type it was last set up
    /// with by SetupJoin. The region button stays disabled until SelectSearchRegion re-enables it.
    /// </summary>
    public void ClickOpenRegion()
    {
        regionButton.inactiveState = true;
        searchScreen.gameObject.SetActive(false);
        optionPicker.gameObject.SetActive(true);
    }

    public void ClickEditClan()
    {
        DisplayEditGuild();
    }

    public void ClickSendRally()
    {
        DisplayGuildAnnouncement();
    }
    /// <summary>
    /// The success callback can arrive after the menu was destroyed. Unity's overloaded == reports
    /// a destroyed object as null, so the check stops the handler from touching dead components.
    /// After posting the rally to chat the screen returns to the member list.
    /// </summary>
    public void SendRally()
    {
        playerData.OnSendRally(rallyInputTitle.text, rallyInput.text, () =>
        {
            if (this == null)
                return;
            manager.guildChat.SendRally();
            CloseGuildEdit();
        }, null);
    }

    /// <summary>
    /// The string "null" marks a clan without a leader; there a normal request is made, otherwise
    /// the forced variant is used. The button is disabled for the duration and re-enabled by either
    /// callback.
    /// </summary>
    public void ClickAskForLeader()
    {
        askLeaderButton.inactiveState = true;
        if (playerData.guildGroupData.clanData.associatedId == "null")
        {
            AskGuildLeadership();
        }
        else
        {
            ForceAskGuildLeadership();
        }
    }
    public void ClickSendPractice()
    {
        if (gameMenuManager.CheckAssetsDownloadOnDemand())
        {
            return;
        }

        CustomDebug.Log("Send practice offer");
        practiceButton.inactiveState = true;
        gameMenuManager.ChallengeMatchStart(PlayModes.PracticeLodge);
        manager.isWaitingPractice = true;
        ChatMessageData chatEvent = playerData.chatGlobalManager.CreateChatEvent(ChatMessageType.Practice, "");
        playerData.chatGlobalManager.SendChatEvent(chatEvent, playerData.playerGuildId);
    }
    /// <summary>
    /// The two leadership requests differ only in the call used. Both raise the shade, and on
    /// success ChangeLeaderProcess clears it, while on failure the callback clears it and
    /// re-enables the button.
    /// </summary>
    private void AskGuildLeadership()
    {
        string guildId = manager.manager.playerData.playerGuildId;
        manager.shade.SwitchShade(true, false);
        playerData.OnGuildAskLeadership(guildId, () => { ChangeLeaderProcess(); }, () =>
        {
            askLeaderButton.inactiveState = false;
            manager.shade.SwitchShade(false, false);
        });
    }

    private void ForceAskGuildLeadership()
    {
        string guildId = manager.manager.playerData.playerGuildId;
        manager.shade.SwitchShade(true, false);
        playerData.OnGuildForceAskLeadership(guildId, () => { ChangeLeaderProcess(); }, () =>
        {
            askLeaderButton.inactiveState = false;
            manager.shade.SwitchShade(false, false);
        });
    }

    /// <summary>
    /// After a successful claim the button is hidden, user data is reloaded and the chat manager is
    /// told this player now leads.
    /// </summary>
    private void ChangeLeaderProcess()
    {
        askLeaderButton.inactiveState = false;
        SetAskingLeaderButton(false);
        manager.manager.RefreshUserData();
        playerData.chatGlobalManager.SetMeAsLeader();
        manager.shade.SwitchShade(false, false);
    }
    /// <summary>
    /// Raycasts are blocked while the confirmation dialog is up and restored whatever the answer.
    /// Leaving only starts on confirmation.
    /// </summary>
    public void LeaveGuildFromUserAction()
    {
        manager.BlockRaycasts(false);
        gameMenuManager.DisplayConfirmationMessage(LocalizationManager.GetTermTranslation("MainMenu/Guild/LeaveConfirmation"),
            (ok) =>
            {
                manager.BlockRaycasts(true);
                if(ok == true)
                    LeaveGuild();

            }
        );
    }
    /// <summary>
    /// The request sends the name and description fields, the open flag and the picked badge and
    /// region. On success the view switches to the member list, currencies are refreshed after the
    /// purchase and the new guild channel is subscribed. The optional callback receives true or
    /// false and the shade is cleared in both paths.
    /// </summary>
    void CreateGuild(Action<bool> guildCreatedCallback = null)
    {
        manager.shade.SwitchShade(true, false);
        playerData.OnGuildCreate(guildNameInput.text, descriptionInput.text, isOpen, selectedBadge, selectedRegion, () =>
        {
            DisplayGuild();
            gameMenuManager.SetGemsAndMoney();
            gameMenuManager.PlaySound(MenuSounds.GuildJoin);
            playerData.chatGlobalManager.SucribeNewChannel(playerData.playerGuildId);
            if (guildCreatedCallback != null)
                guildCreatedCallback(true);
            manager.shade.SwitchShade(false, false);
        },
        () => {
            CustomDebug.LogWarning("Error creating new guild");
            if (guildCreatedCallback != null)
                guildCreatedCallback(false);
            manager.shade.SwitchShade(false, false);
        });
    }

    /// <summary>
    /// Shows the ask-leader button when the given player is the current leader, is in the known
    /// member data and was last seen more than two weeks ago. The constant is in milliseconds:
    /// 14*24*60*60*1000 = 1,209,600,000. A leader last online 15 days ago gives 1,296,000,000,
    /// which is larger, so the button appears.
    /// </summary>
    public void CheckNotConnectingLeader(string playerId)
    {
        if (playerData.guildGroupData.clanData.associatedId == "null") //no hay lider
            return;
        if (playerData.guildGroupData.clanData.associatedId != playerId) //no es el lider
            return;
        if (!playerData.otherPlayersData.ContainsKey(playerId)) //El lider no esta en el clan
            return;

        long time = playerData.currentServerTime - playerData.otherPlayersData[playerId].lastLoginTime;
        long time2Weeks = 14L * 24L * 60L * 60L * 1000L;

        if (time > time2Weeks)
            SetAskingLeaderButton(true);
    }

    /// <summary>
    /// The guild id is read before the request. The success callback unsubscribes using that stored
    /// value rather than rereading playerGuildId. A pending practice offer of this player is
    /// cancelled so it does not linger in the old guild's chat.
    /// </summary>
    void LeaveGuild()
    {
        manager.shade.SwitchShade(true, false);
        var guildID = playerData.playerGuildId;
        playerData.OnGuildLeave(playerData.playerGuildId, () =>
        {
            DisplayNoGuild();
            guildMembers.ResetPractice();
            if(manager.isWaitingPractice)
            {
                CancelOwnPracticeMatch();
                manager.guildChat.RemovePlayerPracticeOffer();
            }
            playerData.chatGlobalManager.UnsucribeNewChannel(guildID);
            manager.shade.SwitchShade(false, false);
        },
        () =>
        {
            manager.shade.SwitchShade(false, false);
        }
        );
    }

    /// <summary>
    /// A spotsLeft of exactly 0 shows the full-guild message without contacting the server; any
    /// other value, including negatives, goes ahead with the join.
    /// </summary>
    public void JoinGuild(string id, bool fromInvite, int spotsLeft)
    {
        if (spotsLeft == 0)
        {
            gameMenuManager.DisplayMessage(LocalizationManager.GetTermTranslation("MainMenu/Profile/GuildFull"), null);
            return;
        }
        manager.shade.SwitchShade(true, false);
        manager.playerData.OnGuildJoin(id, fromInvite, () =>
        {
            DisplayGuild();
            gameMenuManager.PlaySound(MenuSounds.GuildJoin);
            playerData.chatGlobalManager.SucribeNewChannel(id);
            manager.shade.SwitchShade(false, false);
            NotificationsCheck();
        }, () =>
        {
            manager.shade.SwitchShade(false, false);
        }
        );
    }


    /// <summary>
    /// Prompts only while notifications are off. Accepting turns them on, sets up FCM and saves the
    /// player data; declining leaves the flag false.
    /// </summary>
    void NotificationsCheck()
    {
        if (!GameStaticData.notificationsOn)
        {
            manager.BlockRaycasts(false);
            gameMenuManager.DisplayConfirmationMessage(LocalizationManager.GetTranslation("MainMenu/Guild/NotificationsCheck"),
                (ok) =>
                {
                    manager.BlockRaycasts(true);
                    if (ok == true)
                    {
                        GameStaticData.notificationsOn = true;
                        manager.playerData.SetupFcm();
                        playerData.SavePlayerData();
                    }
                    else
                    {
                        GameStaticData.notificationsOn = false;
                    }
                }
            );
        }
    }

    /// <summary>
    /// Raycasts stay blocked after confirmation until the kick request reports back, and the member
    /// list is refreshed only on success. A declined dialog restores them at once.
    /// </summary>
    public void KickMember(string kickedPlayerId, string kickedPlayerName)
    {
        manager.BlockRaycasts(false);
        gameMenuManager.DisplayConfirmationMessage(LocalizationManager.GetTermTranslation("MainMenu/Guild/ConfirmKick"),
            (ok) =>
            {
                if (ok == true)
                {
                    playerData.OnKickMember(kickedPlayerId, kickedPlayerName, () =>
                    {
                        guildMembers.RefreshMembers();
                        manager.BlockRaycasts(true);
                    },
                    () =>
                    {
                        manager.BlockRaycasts(true);
                    });
                }
                else
                {
                    manager.BlockRaycasts(true);
                }
            }
        );
    }
    /// <summary>
    /// For members, re-offers the ask-leader button when the guild has lost its leader. It never
    /// hides the button here, and it refreshes the member rows.
    /// </summary>
    public void RefreshGuildMenu()
    {
        if (playerData.isInGuild)
        {
            if (guildGroupData.clanData.associatedId == "null" && CanPlayerAskForLeadership())
            {
                SetAskingLeaderButton(true);
            }
            guildMembers.RefreshMembers();
        }
    }
    public void RemovePlayerPracticeState(string playerId)
    {
        guildMembers.RemovePlayerPracticeState(playerId);
    }

    /// <summary>
    /// A player whose rank is not legionary may always ask. A legionary may ask only if every
    /// listed member is also legionary, so one higher rank anywhere blocks it. An empty member list
    /// allows it.
    /// </summary>
    private bool CanPlayerAskForLeadership()
    {
        if (!playerData.IsMyMemberLegionary)
            return true;

        for (int i = 0; i < manager.playerData.guildMembers.Count; i++)
        {
            if (!GameStaticData.IsLegionary(manager.playerData.guildMembers[i].position))
                return false;
        }
        return true;
    }

    public void ResetMemberEditOpen()
    {
        guildMembers.ResetMembersSize();
    }

    private bool ShouldShowAskLeaderButton()
    {
        if (guildGroupData.clanData.associatedId == "null")
        {
             if (CanPlayerAskForLeadership())
                return true;
        }
        return false;
    }

    public void ActivatePracticeButton()
    {
        practiceButton.inactiveState = false;
    }

    /// <summary>
    /// A negative value reopens the originating window but keeps the previous choice. NoType is the
    /// default and belongs to the search region picker.
    /// </summary>
    public void CloseObjectSelectionMenu(int newSelectionValue, GuildObjectSelectionType objectType = GuildObjectSelectionType.NoType)
    {
        optionPicker.gameObject.SetActive(false);

        switch (objectType)
        {
            case GuildObjectSelectionType.NoType:
                SelectSearchRegion(newSelectionValue);
                break;
            case GuildObjectSelectionType.RegionEdit:
                editGuildWindow.gameObject.SetActive(true);
                if (newSelectionValue >= 0)
                {
                    editGuildWindow.currentRegion = newSelectionValue;
                    editGuildWindow.regionIcon.sprite = guildSprites.GetGuildRegion(newSelectionValue); 
                }
                break;
            case GuildObjectSelectionType.BadgeEdit:
                editGuildWindow.gameObject.SetActive(true);
                if (newSelectionValue >= 0)
                {
                    editGuildWindow.currentBadge = newSelectionValue;
                    editGuildWindow.badgeIcon.sprite = guildSprites.GetGuildBadge(newSelectionValue);
                }
                break;
            case GuildObjectSelectionType.Region:
                createWindow.SetActive(true);
                if (newSelectionValue >= 0)
                {
                    selectedRegion = newSelectionValue;
                    regionIcon.sprite = guildSprites.GetGuildRegion(selectedRegion);
                }
                break;
            case GuildObjectSelectionType.Badge:
                createWindow.SetActive(true);
                if (newSelectionValue >= 0)
                {
                    selectedBadge = newSelectionValue;
                    badgeIcon.sprite = guildSprites.GetGuildBadge(selectedBadge);
                }
                break;
        }
    }

    /// <summary>
    /// The guild list reloads only when the region actually changes. Re-picking the current region
    /// just closes the picker.
    /// </summary>
    void SelectSearchRegion(int newRegionValue)
    {   
        regionButton.inactiveState = false;
        searchScreen.gameObject.SetActive(true);
        optionPicker.gameObject.SetActive(false);

        if (currentSearchRegion != newRegionValue)
        {
            currentSearchRegion = newRegionValue;
            regionSprite.sprite = guildSprites.GetGuildRegion(currentSearchRegion);
            searchScreen.ReloadGuilds(newRegionValue);
        }
    
    }

    /// <summary>
    /// Reverses ClickSendPractice: clears the waiting flag, broadcasts a DeletePractice event
    /// targeted at this player on the guild channel, removes the offer from chat, re-enables the
    /// practice button and cancels matchmaking.
    /// </summary>
    public void CancelOwnPracticeMatch()
    {
        manager.isWaitingPractice = false;
        ChatMessageData chatEvent = playerData.chatGlobalManager.CreateChatEventWithTarget(ChatMessageType.DeletePractice, playerData.playFabId, playerData.playerName, "");
        playerData.chatGlobalManager.SendChatEvent(chatEvent, manager.playerData.playerGuildId);
        manager.guildChat.RemovePlayerPracticeOffer();
        ActivatePracticeButton();
        gameMenuManager.CancelSearch();
    }

    /// <summary>
    /// Both methods publish an event about another player on this player's guild channel; only the
    /// message type differs.
    /// </summary>
    public void CancelOtherPracticeMatch(string playerId, string playerName)
    {
        ChatMessageData chatEvent = playerData.chatGlobalManager.CreateChatEventWithTarget(ChatMessageType.DeletePractice, playerId, playerName, "");
        playerData.chatGlobalManager.SendChatEvent(chatEvent, manager.playerData.playerGuildId);
    }
    public void SendPracticeMatchStarted(string playerId, string playerName)
    {
        ChatMessageData chatEvent = playerData.chatGlobalManager.CreateChatEventWithTarget(ChatMessageType.PracticeMatchStarted, playerId, playerName, "");
        playerData.chatGlobalManager.SendChatEvent(chatEvent, manager.playerData.playerGuildId);
    }
}
