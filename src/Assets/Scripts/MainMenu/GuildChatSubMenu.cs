/*
 * Runs the chat panel of the guild menu. It switches between the global and guild logs and
 * rebuilds the displayed text from the chat lists held in PlayerDataManager. It also turns
 * incoming chat events into guild and practice-match updates, and handles taps on names (block
 * popup) and message bodies (translation). SetupMenu has to run first, because every helper
 * property dereferences the manager it stores. Each rendered name or message is wrapped in a
 * TextMeshPro link whose id is "origin;playerId;timestamp". OnTouchDown parses that id back, and
 * FindMessageFromKey resolves it to the log entry. Translations are cached per playerId and
 * timestamp and reapplied on every redraw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;

public class GuildChatSubMenu : MonoBehaviour
{
    /// <summary>
    /// The integer value of each member is written as the first field of a link id and cast back in
    /// OnTouchDown, so Player is 0 and Message is 1. Reordering the members would swap how taps on
    /// already rendered text are handled.
    /// </summary>
    enum ClickChatOrigin
    {
        Player,
        Message,
    }

    /// <summary>
    /// Assigned only in SetupMenu. Until then, the properties below throw NullReferenceException.
    /// </summary>
    private GuildMenuManager manager;
    
    public TMP_InputField inputText;
    public TextMeshProUGUI logText;
    public ClickButtonNavigationSwitchable buttonSend;
    public ClickButtonNavigationSwitchable buttonGlobal;
    public ClickButtonNavigationSwitchable buttonGuild;
    public GameObject newMessagesGlobal;
    public GameObject newMessagesGuild;

    public RectTransform chatTransform;

    public GameObject tapTranslateText;

    [DelayedAssetType(typeof(BlockPopup))]
    public DelayedAsset blockPopupPrefab;
    private BlockPopup blockPopup;

    /// <summary>
    /// Layout baselines captured in SetupMenu before any coroutine moves chatTransform.
    /// SetChatTransform and SetChatOriginPosition always compute from these values, not from the
    /// current ones.
    /// </summary>
    private float chatOrigPaddingTop;
    private Vector2 chatOrigPos;

    /// <summary>
    /// Practice invitations known to this panel. SetInvitationEvent dedupes them with
    /// List.Contains, which relies on ChatMessageData equality. DeletePractice events and
    /// RemovePlayerPracticeOffer remove the first entry matching a player id.
    /// </summary>
    List<ChatMessageData> practiceMatches;

    /// <summary>
    /// Translations done during this session, matched to log entries by playerId and timestamp.
    /// Nothing clears the list, so a translated message keeps showing its translation in light blue
    /// on every later redraw.
    /// </summary>
    List<TranslatedMessage> translatedMessages;

    SharedGroupData guildGroupData
    { 
        get { return manager.playerData.guildGroupData; } 
    }

    public PlayerDataManager playerData
    {
        get { return manager.playerData; }
    }

    public GameMenuManager gameMenuManager
    {
        get { return manager.manager; }
    }

    GuildMembersList guildMembersList
    {
        get { return manager.guildsMenu.guildMembers; }
    }

    /// <summary>
    /// Tracks which log is on screen. RefreshChatText compares its argument against this flag to
    /// choose between redrawing and showing a new-messages badge, and ClickSend uses it to pick the
    /// channel.
    /// </summary>
    bool isInGuildChat;
    
    /// <summary>
    /// Captures the layout baselines first, so that later coroutines restore the right values. It
    /// then registers this panel on the player data and sets presence to Away in invisible mode,
    /// otherwise Connected. Global chat opens by default. A banned player gets the input disabled
    /// and the ban notice placed inside the input field itself.
    /// </summary>
    public void SetupMenu(GuildMenuManager mgr)
    {
        manager = mgr;
        chatOrigPaddingTop = chatTransform.offsetMax.y;
        chatOrigPos = chatTransform.transform.position;
        
        playerData.guildChatMenu = this;
        playerData.chatGlobalManager.SetOnlineStatus(GameStaticData.chatInvisibleModeOn ? ChatPlayerStatus.Away : ChatPlayerStatus.Connected);
        newMessagesGuild.SetActive(false);

        practiceMatches = new List<ChatMessageData>();
        translatedMessages = new List<TranslatedMessage>();

        SetupGlobalChat();

        if (playerData.isBannedFromChat())
        {
            setActiveChat(false);
            inputText.text = LocalizationManager.GetTranslation("MainMenu/Guild/ChatBanned");
        }

        tapTranslateText.SetActive(!playerData.tipsData.translateTapFlag);
    }

    /// <summary>
    /// Falls back to the global tab when guild chat is showing but the player no longer belongs to
    /// a guild, for example after leaving.
    /// </summary>
    public void SetGlobalChatIfIsInGuild()
    {
        if (!playerData.isInGuild && isInGuildChat)
        {
            SetupGlobalChat();
        }
    }

    public void ClickGlobal()
    {
        SetupGlobalChat();
    }

    public void ClickGuild()
    {
        SetupGuildChat();
    }

    /// <summary>
    /// Marks the guild tab pressed, clears its badge and redraws from the clan log. At end of frame
    /// it re-registers every practice offer stored on the player data and resets the chat position.
    /// The guild button is hidden if the player is not in a guild.
    /// </summary>
    public void SetupGuildChat()
    {
        buttonGlobal.pressedState = false;
        buttonGuild.inactiveState = false;
        buttonGuild.pressedState = true;
        buttonGuild.gameObject.SetActive(playerData.isInGuild);

        newMessagesGuild.SetActive(false);

        isInGuildChat = true;
        
        RefreshChatText(true);

        StartCoroutine(SetInvites());
        StartCoroutine(SetChatOriginPosition());
    }

    /// <summary>
    /// Waits one frame before registering. SetInvitationEvent skips offers already in
    /// practiceMatches, so repeated tab switches do not duplicate member states.
    /// </summary>
    IEnumerator SetInvites()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < playerData.practiceMatchesList.Count; i++)
        {
            SetInvitationEvent(playerData.practiceMatchesList[i]);
        }
    }

    /// <summary>
    /// Waits until end of frame so TextMeshPro has laid out the new text and textInfo.lineCount is
    /// current. The top offset grows by 16 per line plus 140; for example, 10 lines with an
    /// original offset of 0 give 16*10+140 = 300.
    /// </summary>
    IEnumerator SetChatTransform()
    {
        yield return new WaitForEndOfFrame();
        chatTransform.offsetMax = new Vector2(chatTransform.offsetMax.x, chatOrigPaddingTop + (logText.textInfo.lineCount * 16) + 140);
    }

    /// <summary>
    /// Restores the world position captured in SetupMenu after the frame's layout pass.
    /// </summary>
    IEnumerator SetChatOriginPosition()
    {
        yield return new WaitForEndOfFrame();
        chatTransform.transform.position = chatOrigPos;
    }

    /// <summary>
    /// Mirror of SetupGuildChat for the global log. It does not re-register practice invitations.
    /// </summary>
    public void SetupGlobalChat()
    {
        buttonGlobal.pressedState = true;
        buttonGuild.pressedState = false;
        buttonGuild.gameObject.SetActive(playerData.isInGuild);
        
        newMessagesGlobal.SetActive(false);

        isInGuildChat = false;
        
        RefreshChatText(false);
        
        StartCoroutine(SetChatOriginPosition());
    }

    public void OnCloseMenu()
    {
        CancelPracticeMatch();
    }

    /// <summary>
    /// Acts only while the manager is waiting for a practice match. It broadcasts DeletePractice
    /// with the player's own id on the guild channel, so that each receiver's ProcessChatEvent
    /// drops the offer, and then cancels the matchmaking search.
    /// </summary>
    void CancelPracticeMatch()
    {
        if (manager.isWaitingPractice)
        {
            var leaveChatEvent = playerData.chatGlobalManager.CreateChatEventWithTarget(ChatMessageType.DeletePractice, playerData.playFabId, playerData.playerName, string.Empty);
            playerData.chatGlobalManager.SendChatEvent(leaveChatEvent, playerData.playerGuildId);
            gameMenuManager.CancelSearch();
        }
    }

    /// <summary>
    /// Local cleanup of the player's own offer: it drops the first matching entry here and on the
    /// player data. No chat event is sent.
    /// </summary>
    public void RemovePlayerPracticeOffer()
    {
        for (int i = 0; i < practiceMatches.Count; i++)
        {
            if (practiceMatches[i].playerId == playerData.playFabId)
            {
                practiceMatches.RemoveAt(i);
                break;
            }
        }
        playerData.RemovePracticeMatch(playerData.playFabId);
    }

    public void ReceiveMessage(ChatMessageData chatEvent, bool logFromGuildChat, bool reproduceSound = true)
    {
        ProcessChatEvent(chatEvent, logFromGuildChat, reproduceSound);
    }
    
    /// <summary>
    /// Every event first marks its sender online and then redraws, or lights a badge if the other
    /// tab is showing. The type-specific handling runs after that, so a KickPlayer event redraws
    /// once and then switches to global chat.
    /// </summary>
    void ProcessChatEvent(ChatMessageData chatEvent, bool logFromGuildChat, bool reproduceSound)
    {
        UpdateStatusFromChatSender(chatEvent);
        RefreshChatText(logFromGuildChat, reproduceSound);
        
        switch (chatEvent.type)
        {
            case (ChatMessageType.Join):
            case (ChatMessageType.Leave):
            case (ChatMessageType.AskLeadership):
            case (ChatMessageType.Promoted):
            case (ChatMessageType.Demoted):
            case ChatMessageType.Rally:
                gameMenuManager.RefreshUserData();
                break;
            // Removes the first offer from the sender and clears that member's practice state. If
            // the sender is the local player, the practice button is enabled again. If no offer
            // matches, nothing changes.
            case (ChatMessageType.DeletePractice):
                for (int i = 0; i < practiceMatches.Count; i++)
                {
                    if (practiceMatches[i].playerId == chatEvent.playerId)
                    {
                        practiceMatches.RemoveAt(i);
                        manager.guildsMenu.RemovePlayerPracticeState(chatEvent.playerId);
                        if (chatEvent.playerId == manager.playerData.playFabId)
                        {
                            manager.guildsMenu.ActivatePracticeButton();
                        }
                        break;
                    }
                }
                break;
            case (ChatMessageType.Practice):
                SetInvitationEvent(chatEvent);
                break;
            // Every client returns to global chat and rebuilds the guild menu. Only the kicked
            // player, the target, sees the kicked message.
            case (ChatMessageType.KickPlayer):
                SetupGlobalChat();
                manager.guildsMenu.SetupMenu(manager);
                gameMenuManager.RefreshUserData();
                if (chatEvent.targetPlayerId == playerData.playFabId)
                {
                    gameMenuManager.DisplayMessage(LocalizationManager.GetTranslation("MainMenu/Guild/KickedPlayer"), null);
                }
                break;
        }
    }
    
    public void RefreshCurrentChatText()
    {
        RefreshChatText(isInGuildChat);
    }

    /// <summary>
    /// When the log and the visible tab differ, nothing is redrawn. Instead, the badge of the
    /// hidden tab is shown (newMessagesGlobal while viewing guild chat, and the reverse). Otherwise
    /// only the newest maxItemsToShowInChat entries are drawn: with 120 entries and a limit of 50,
    /// start is 70 and entries 70 to 119 are written. A shorter log starts at 0.
    /// </summary>
    public void RefreshChatText(bool logFromGuildChat, bool reproduceSound = false)
    {
        if (reproduceSound) gameMenuManager.PlaySound(MenuSounds.GuildChatOther);
        if ((logFromGuildChat && !isInGuildChat) || (!logFromGuildChat && isInGuildChat))
        {
            CustomDebug.LogWarning("Can't refresh because wrong submenu selected");
            newMessagesGlobal.SetActive(isInGuildChat);
            newMessagesGuild.SetActive(!isInGuildChat);
            return;
        }
        
        List<ChatMessageData> chatLog = logFromGuildChat ? playerData.logStringClan : playerData.logStringGlobal;

        string toWrite = string.Empty;
        int start = chatLog.Count >= GameStaticData.maxItemsToShowInChat ? chatLog.Count - GameStaticData.maxItemsToShowInChat : 0;
        for (int i = start; i < chatLog.Count; i++)
        {
            // Announcement entries render the current guild announcement, not text stored in the
            // entry, so every such entry shows the same latest text without a time suffix.
            if (chatLog[i].type == ChatMessageType.Announcement)
            {
                toWrite = toWrite + EscapeRichText(guildGroupData.clanData.announcement) + "\n";
            }
            else
            {
                // DecodeChatMessage returns an empty string for blocked senders and unknown types,
                // so those entries vanish from the log.
                toWrite += DecodeChatMessage(chatLog[i]);
            }
        }
        logText.text = toWrite;
        StartCoroutine(SetChatTransform());
    }

    /// <summary>
    /// Builds one line: color prefix, localized template filled with escaped names, then the age
    /// derived from server time minus the event timestamp. Message entries instead get a green name
    /// link followed by the text inside a message link, in white or in light blue when a cached
    /// translation replaces it.
    /// </summary>
    string DecodeChatMessage(ChatMessageData chatEvent)
    {
        string timePassed = SupportMethods.DecodeTimePassed(playerData.currentServerTime - chatEvent.timestamp);
        switch (chatEvent.type)
        {
            case (ChatMessageType.Message):
                if (CheckBlockedList(chatEvent.playerId)) return string.Empty;
                string finalMessage = chatEvent.GetChatText();
                string textColor = GameStaticData.chatColorWhite;

                var translatedMessage = FindMessageInTranslatedMessages(chatEvent);
                if (translatedMessage != null)
                {
                    finalMessage = translatedMessage.translatedMessage;
                    textColor = GameStaticData.chatColorLightBlue;
                }

                return NameLinkText(chatEvent) + textColor + MessageLinkText(chatEvent, EscapeRichText(finalMessage)) + TimePassedText(timePassed);

            case (ChatMessageType.Join):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerJoined"), EscapeRichText(chatEvent.playerName)) + TimePassedText(timePassed);

            case (ChatMessageType.Leave):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerLeave"), EscapeRichText(chatEvent.playerName)) + TimePassedText(timePassed);

            case (ChatMessageType.InvitePlayer):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerInvited"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName)) + TimePassedText(timePassed);

            case (ChatMessageType.Promoted):
                // The event's data is appended to the key to choose the rank name; for example,
                // data "2" looks up "MainMenu/Guild/Position2".
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerPromoted"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName), LocalizationManager.GetTranslation("MainMenu/Guild/Position" + chatEvent.data)) + TimePassedText(timePassed);

            case (ChatMessageType.Demoted):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerDemoted"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName), LocalizationManager.GetTranslation("MainMenu/Guild/Position" + chatEvent.data)) + TimePassedText(timePassed);

            case (ChatMessageType.KickPlayer):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerKicked"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName)) + TimePassedText(timePassed);

            case (ChatMessageType.AskLeadership):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PlayerLeadership"), EscapeRichText(chatEvent.playerName)) + TimePassedText(timePassed);

            case (ChatMessageType.PracticeMatchStarted):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PracticeMatchStarted"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName)) + TimePassedText(timePassed);

            case (ChatMessageType.PracticeMatchEnd):
                return GameStaticData.chatColorLightOrange + string.Format(LocalizationManager.GetTranslation("MainMenu/Guild/PracticeMatchEnd"), EscapeRichText(chatEvent.playerName), EscapeRichText(chatEvent.targetPlayerName)) + TimePassedText(timePassed);

            default:
                Debug.LogWarning("Can´t decode chat event");
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns the cached translation when one exists, otherwise the original chat text.
    /// </summary>
    string CheckTranslations(ChatMessageData chatEvent)
    {
        var tMessage = FindMessageInTranslatedMessages(chatEvent);
        if (tMessage != null)
            return tMessage.translatedMessage;

        return chatEvent.GetChatText();
    }

    /// <summary>
    /// Link ids are positional and separated by ';'. For player "abc" at timestamp 1700, this
    /// produces "&lt;link=1;abc;1700&gt;text&lt;/link&gt;".
    /// </summary>
    string MessageLinkText(ChatMessageData chatEvent, string chatMessage)
    {
        return "<link=" + (int)ClickChatOrigin.Message + ";" + chatEvent.playerId + ";" + chatEvent.timestamp + ">" + chatMessage + "</link>";
    }

    string NameLinkText(ChatMessageData chatEvent)
    {
        return GameStaticData.chatColorGreen + "<link=" + (int)ClickChatOrigin.Player + ";" + chatEvent.playerId + ";" + chatEvent.timestamp + ">" + EscapeRichText(chatEvent.playerName) + ":</link> ";
    }

    string EscapeRichText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return text.Replace("<", "<\u200B");
    }

    /// <summary>
    /// The closing size and italic tags pair with whatever GameStaticData.chatDateSize opens. Each
    /// entry ends with a newline, which is what SetChatTransform counts as lines.
    /// </summary>
    string TimePassedText(string timePassed)
    {
        return GameStaticData.chatDateSize + " (" + timePassed + ")" + "</size></i>\n";
    }

    bool CheckBlockedList(string playerId)
    {
        return playerData.blockedPlayers.Contains(playerId);
    }

    /// <summary>
    /// Finds the link under the touch using the main camera; -1 means no link was hit. The id is
    /// split back into origin, playerId and timestamp. Any origin other than Player is handled as a
    /// message tap.
    /// </summary>
    void OnTouchDown(Vector2 originalTouchPosition)
    {
        int linkTouched = TMPro.TMP_TextUtilities.FindIntersectingLink(logText, originalTouchPosition, gameMenuManager.mainCamera);
        if(linkTouched == -1) 
        {
            return;
        }

        TMP_LinkInfo linkInfo = logText.textInfo.linkInfo[linkTouched];
        var refIdParts = linkInfo.GetLinkID().Split(';');
        ClickChatOrigin origin = (ClickChatOrigin)int.Parse(refIdParts[0]);
        string playerId = refIdParts[1];
        long timestamp = long.Parse(refIdParts[2]);

        switch (origin)
        {
            case ClickChatOrigin.Player:
                ProcessClickInChatPlayer(playerId, timestamp, originalTouchPosition);
                break;
            case ClickChatOrigin.Message:
            default:
                ProcessClickInChatMessage(playerId, timestamp);    
                break;
        }
        
    }

    /// <summary>
    /// Tapping your own name does nothing. The popup is instantiated once, parented to this panel
    /// and reused afterwards. It opens at the touch's world height, and raycasts on the guild menu
    /// stay blocked behind the shade until CloseChatReportPopup runs.
    /// </summary>
    void ProcessClickInChatPlayer(string playerId, long timestamp, Vector3 touchPosition)
    {
        if (playerId == playerData.playFabId) {
            CustomDebug.LogWarning("Ignore clicking on own name");
            return;
        }

        ChatMessageData guildEvent = FindMessageFromKey(playerId, timestamp);            
        if (guildEvent == null) {
            return;
        }

        if (blockPopup == null) {
            blockPopup = Instantiate(blockPopupPrefab.Load() as BlockPopup);
            blockPopup.transform.parent = gameObject.transform;            
        }

        blockPopup.startPosVector = gameMenuManager.mainCamera.ScreenToWorldPoint(touchPosition);
        blockPopup.openPos = new Vector3(blockPopup.openPos.x, blockPopup.startPosVector.y, blockPopup.openPos.z);
        manager.BlockRaycasts(false);
        gameMenuManager.shade.SwitchShade(true);

        blockPopup.Setup(guildEvent, gameMenuManager, CloseChatReportPopup);
        StartCoroutine(blockPopup.OpenPopup(0.2f, false));
    }

    /// <summary>
    /// Passed to the popup as its close callback. The redraw makes messages from a newly blocked
    /// player disappear through CheckBlockedList, and the shade and raycasts are then restored.
    /// </summary>
    public void CloseChatReportPopup()
    {
        RefreshChatText(isInGuildChat);
        gameMenuManager.shade.SwitchShade(false);
        manager.BlockRaycasts(true);
    }

    /// <summary>
    /// Requests a translation only for a resolvable, not yet translated, non-empty message. The
    /// source language is detected automatically and the target is the current localization
    /// language.
    /// </summary>
    void ProcessClickInChatMessage(string playerId, long timestamp)
    {
        var message = FindMessageFromKey(playerId, timestamp);
        if (message == null)
            return;

        if (FindMessageInTranslatedMessages(message) != null)
            return;

        var textOrigin = message.GetChatText();
        if (string.IsNullOrEmpty(textOrigin))
            return;

        GoogleTranslation.Translate(textOrigin, "auto", LocalizationManager.CurrentLanguageCode, (string result, string error) =>
        {
            // The callback can arrive after this component is destroyed. Unity's overloaded
            // equality makes a destroyed object compare equal to null, so the callback exits
            // before touching any fields.
            if (this == null) {
                return;
            }

            if (string.IsNullOrEmpty(result))
            {
                CustomDebug.LogWarning("Google translate failed");
                CustomDebug.LogWarning(error);
                return;
            }
            // A response whose body contains an HTML error page title counts as a failure and is
            // not cached as a translation.
            if (result.Contains("<title>Error</title>"))
            {
                CustomDebug.LogWarning("Google translate failed");
                return;
            }
            ProcessTranslation(message, result);
        });
    }

    /// <summary>
    /// Caches the translation, redraws so it appears in light blue, and counts the tap on the
    /// player's tips data. The tap hint hides once translateTapFlag becomes set.
    /// </summary>
    void ProcessTranslation(ChatMessageData message, string translatedText)
    {
        TranslatedMessage tMessage = new TranslatedMessage(message, translatedText);
        translatedMessages.Add(tMessage);
        RefreshChatText(isInGuildChat);
        playerData.AddTapTranslation();
        tapTranslateText.SetActive(!playerData.tipsData.translateTapFlag);
    }

    /// <summary>
    /// Searches the global log before the clan log, so the first match wins. On a miss it logs an
    /// error and returns null, and callers then stop.
    /// </summary>
    ChatMessageData FindMessageFromKey(string playerId, long timestamp)
    {
        var chatMessage = FindMessageFromKey(playerData.logStringGlobal, playerId, timestamp);
        if (chatMessage != null)
            return chatMessage;
        
        chatMessage = FindMessageFromKey(playerData.logStringClan, playerId, timestamp);
        if (chatMessage != null)
            return chatMessage;

        CustomDebug.LogError("Can't find chat message with playerId "+playerId+", "+timestamp);
        return null;
    }

    ChatMessageData FindMessageFromKey(List<ChatMessageData> array, string playerId, long timestamp)
    {
        if (array == null)
            return null;

        for (int i = 0; i < array.Count; i++)
        {
            if (array[i].playerId == playerId && array[i].timestamp == timestamp)
            {
                return array[i];
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same playerId and timestamp match as FindMessageFromKey, but without the null-list check.
    /// </summary>
    ChatMessageData FindMessageInMessagesArray (List<ChatMessageData> array, string playerId, long timestamp)
    {
        for (int i = 0; i < array.Count; i++)
        {
            if ((array[i].timestamp == timestamp && array[i].playerId == playerId))
            {
                return array[i];
            }        
        }   
        return null;
    }
    
    /// <summary>
    /// Linear search keyed on playerId and timestamp, the same pair that identifies a message in
    /// link ids.
    /// </summary>
    TranslatedMessage FindMessageInTranslatedMessages(ChatMessageData msg)
    {
        for (int i = 0; i < translatedMessages.Count; i++)
        {
            if (translatedMessages[i].playerId == msg.playerId && translatedMessages[i].timestamp == msg.timestamp)
            {
                return translatedMessages[i];
            }        
        }
        return null;
    }
    
    /// <summary>
    /// Any event carrying a sender id marks that member Connected in the members list. Events with
    /// no sender id are skipped.
    /// </summary>
    void UpdateStatusFromChatSender(ChatMessageData guildChatEvent)
    {
        Debug.Log("Update Status From Chat Sender " + guildChatEvent.playerId);
        if (string.IsNullOrEmpty(guildChatEvent.playerId)) {
            return;
        }

        guildMembersList.UpdateMemberStatus(guildChatEvent.playerId, ChatPlayerStatus.Connected);
    }
    
    /// <summary>
    /// Adds the offer and flags the member as offering practice only the first time that event is
    /// seen.
    /// </summary>
    void SetInvitationEvent(ChatMessageData inviteChatEvent)
    {
        if (!practiceMatches.Contains(inviteChatEvent))
        {
            practiceMatches.Add(inviteChatEvent);
            guildMembersList.SetMemberOfferingPractice(inviteChatEvent.playerId);
        }   
    }
    
    /// <summary>
    /// Does nothing for empty input or a banned player. Guild chat sends on the player's guild id,
    /// and global chat on the "Global" channel. The input is cleared after sending.
    /// </summary>
    public void ClickSend()
    {
        if (inputText.text == string.Empty || playerData.isBannedFromChat()) return;
        var chatEvent = playerData.chatGlobalManager.CreateChatEvent(ChatMessageType.Message, inputText.text);
        if (isInGuildChat)
        {
            playerData.chatGlobalManager.SendChatEvent(chatEvent, playerData.playerGuildId);
        } else
        {
            playerData.chatGlobalManager.SendChatEvent(chatEvent, "Global");
        }

        gameMenuManager.PlaySound(MenuSounds.GuildChatYou);
        inputText.text = string.Empty;
    }

    /// <summary>
    /// Toggles the input field component and the send button together.
    /// </summary>
    public void setActiveChat(bool v)
    {
        inputText.enabled = v;
        buttonSend.gameObject.SetActive(v);
    }

    /// <summary>
    /// Sends an empty Rally event on the guild channel. When received, ProcessChatEvent refreshes
    /// user data for it.
    /// </summary>
    public void SendRally()
    {
        var chatEvent = playerData.chatGlobalManager.CreateChatEvent(ChatMessageType.Rally, string.Empty);
        playerData.chatGlobalManager.SendChatEvent(chatEvent, playerData.playerGuildId);
    }
}

/// <summary>
/// Cache entry linking a translated text to its message through playerId and timestamp. The
/// constructor leaves dbKey unset.
/// </summary>
public class TranslatedMessage
{
    public string dbKey;
    public long timestamp;
    public string playerId;
    public string translatedMessage;

    public TranslatedMessage(ChatMessageData message, string translatedMessage)
    {
        playerId = message.playerId;
        timestamp = message.timestamp;
        this.translatedMessage = translatedMessage;
    }
}
