/*
 * Runs the inbox popup: on open it clears the unread notification, sorts the player's inbox
 * messages newest first and creates one list element per message. Opening a message swaps the list
 * for a detail view whose title and body are picked for the current UI language, falling back to
 * English. From the detail view the player can run a machine translation of the shown text, and
 * tapping a link in a news message opens its URL. currentMessageData and the translating flag are
 * the state shared between these steps.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessagesPopup : PopupMenu
{
    [SerializeField] private InboxMessageElement messageElementPrefab = null;
    [SerializeField] private RectTransform messagesContainer = null;
    [SerializeField] private RectTransform scrollableArea = null;
    [SerializeField] private RectTransform bigMessageContainer = null;
    [SerializeField] private TextMeshProUGUI bigMessageTitle = null;
    [SerializeField] private TextMeshProUGUI bigMessageDate = null;
    [SerializeField] private TextMeshProUGUI bigMessageText = null;
    
    public GameMenuManager manager;
    public TextMeshPro firstMessage;

    /// <summary>
    /// Set by OpenMessage and read by LinkProcess, so a link tap is only meaningful after a message
    /// has been opened.
    /// </summary>
    private InboxMessageData currentMessageData;

    /// <summary>
    /// Blocks a second TranslateMessage while a request is still pending.
    /// </summary>
    private bool translating;

    /// <summary>
    /// The notification count is zeroed and the read time refreshed as soon as the popup opens,
    /// before any message is shown; the firstMessage placeholder stays visible only when the inbox
    /// is null or empty.
    /// </summary>
    public void Setup(GameMenuManager mgr)
    {
        this.manager = mgr;
        this.manager.buttonsManager.ShowMessagesNotification(0);
        this.firstMessage.gameObject.SetActive(true);
        this.manager.playerData.RefreshLastMessagesReadTime(()=> { CustomDebug.Log("LastMessagesReadTime refreshed"); },null);

        if (manager.playerData.inboxMessages != null && manager.playerData.inboxMessages.Count > 0)
        {
            firstMessage.gameObject.SetActive(false);
            OrderCurrentMessages();
            FillInMessagesContainer();
        }

        translating = false;
    }

    /// <summary>
    /// The read flag is set only in memory on the message object; the list swaps out for the detail
    /// view until ClickCloseBigMessage swaps back.
    /// </summary>
    public void OpenMessage(InboxMessageData messageData)
    {
        currentMessageData = messageData;
        
        scrollableArea.gameObject.SetActive(false);
        bigMessageContainer.gameObject.SetActive(true);
        bigMessageDate.text = messageData.GetCreatedTimeLocal().ToString("yyyy-MM-dd HH:mm");
        bigMessageTitle.text = GetInboxLocalizedTitle(messageData);
        bigMessageText.text = GetInboxLocalizedMessage(messageData);

        messageData.alreadyRead = true;
    }
    
    public void ClickCloseBigMessage()
    {
        scrollableArea.gameObject.SetActive(true);
        bigMessageContainer.gameObject.SetActive(false);
    }


    private void FillInMessagesContainer()
    {
        if (manager.playerData.inboxMessages == null || manager.playerData.inboxMessages.Count == 0)
        {
            return;
        }

        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop.
        for (int i = 0; i < messagesContainer.childCount; i++)
        {
            Destroy(messagesContainer.GetChild(i).gameObject);
        }

        int index = 0;
        foreach (InboxMessageData entry in manager.playerData.inboxMessages)
        {
            CreateEntry(entry, messagesContainer, index);
            index += 1;
        }
    }
    
    private void CreateEntry(InboxMessageData entry, Transform container, int index)
    {
        InboxMessageElement messageElement = null;

        messageElement = Instantiate(messageElementPrefab);
        messageElement.gameObject.SetActive(true);
        messageElement.transform.SetParent(container, false);
        messageElement.transform.localScale = Vector3.one;
        messageElement.transform.SetSiblingIndex(index);
        messageElement.Initialize(entry, this);
    }
    
    private void OrderCurrentMessages()
    {
        manager.playerData.inboxMessages.Sort(SortByCreatedDate);
    }
    
    /// <summary>
    /// Compares b to a so the list sorts descending: createdDate 200 comes before 100, newest
    /// first.
    /// </summary>
    private int SortByCreatedDate(InboxMessageData a, InboxMessageData b)
    {
        return b.createdDate.CompareTo(a.createdDate);
    }

    /// <summary>
    /// True only when the player's level reaches neededLevel and the server time is still before
    /// expireDate; the creation time is not checked here.
    /// </summary>
    private bool CheckAddMessage(InboxMessageData inboxMessageData)
    {
        if (manager.playerData.currentLevel >= inboxMessageData.neededLevel &&
            manager.playerData.currentServerTime < inboxMessageData.expireDate)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Maps each supported language code to its text, using English wherever a translation is null
    /// or empty.
    /// </summary>
    public string GetInboxLocalizedMessage(InboxMessageData messageData)
    {
        Dictionary<string, string> dictionaryMessages = new Dictionary<string, string>();
        dictionaryMessages.Add("en", messageData.messageEN);

        if (String.IsNullOrEmpty(messageData.messageES))
        {
            dictionaryMessages.Add("es", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("es", messageData.messageES);
        }

        if (String.IsNullOrEmpty(messageData.messageFR))
        {
            dictionaryMessages.Add("fr", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("fr", messageData.messageFR);
        }

        if (String.IsNullOrEmpty(messageData.messageDE))
        {
            dictionaryMessages.Add("de", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("de", messageData.messageDE);
        }

        if (String.IsNullOrEmpty(messageData.messagePT))
        {
            dictionaryMessages.Add("pt-br", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("pt-br", messageData.messagePT);
        }

        if (String.IsNullOrEmpty(messageData.messageRU))
        {
            dictionaryMessages.Add("ru", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("ru", messageData.messageRU);
        }

        if (String.IsNullOrEmpty(messageData.messageIT))
        {
            dictionaryMessages.Add("it", messageData.messageEN);
        }
        else
        {
            dictionaryMessages.Add("it", messageData.messageIT);
        }

        // The current language code is lowercased before lookup: "PT-BR" finds "pt-br" and returns
        // messagePT, or messageEN if that is empty; a code with no key, such as "ja", falls to
        // English.
        if (dictionaryMessages.ContainsKey((LocalizationManager.CurrentLanguageCode.ToLower())) == true)
        {
            return dictionaryMessages[LocalizationManager.CurrentLanguageCode.ToLower()];
        }
        
        return dictionaryMessages["en"];
    }

    /// <summary>
    /// Same scheme as GetInboxLocalizedMessage, applied to the title fields.
    /// </summary>
    public string GetInboxLocalizedTitle(InboxMessageData messageData)
    {
        Dictionary<string, string> dictionaryMessages = new Dictionary<string, string>();
        
        dictionaryMessages.Add("en", messageData.titleEN);
        if (String.IsNullOrEmpty(messageData.titleES))
        {
            dictionaryMessages.Add("es", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("es", messageData.titleES);
        }
        
        if (String.IsNullOrEmpty(messageData.titleFR))
        {
            dictionaryMessages.Add("fr", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("fr", messageData.titleFR);
        }
        
        if (String.IsNullOrEmpty(messageData.titleDE))
        {
            dictionaryMessages.Add("de", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("de", messageData.titleDE);
        }
        
        if (String.IsNullOrEmpty(messageData.titlePT))
        {
            dictionaryMessages.Add("pt-br", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("pt-br", messageData.titlePT);
        }

        if (String.IsNullOrEmpty(messageData.titleRU))
        {
            dictionaryMessages.Add("ru", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("ru", messageData.titleRU);
        }

        if (String.IsNullOrEmpty(messageData.titleIT))
        {
            dictionaryMessages.Add("it", messageData.titleEN);
        }
        else
        {
            dictionaryMessages.Add("it", messageData.titleIT);
        }

        if (dictionaryMessages.ContainsKey((LocalizationManager.CurrentLanguageCode.ToLower())) == true)
        {
            return dictionaryMessages[LocalizationManager.CurrentLanguageCode.ToLower()];
        }

        return dictionaryMessages["en"];
    }

    public void ClickClosePopup()
    {
        manager.CloseMessagesPopup(false);
    }

    public void TranslateMessage()
    {
        if (translating == true)
        {
            return;
        }

        translating = true;
        TranlateField(bigMessageText);
        TranlateField(bigMessageTitle);
    }

    /// <summary>
    /// Only news messages handle links: the touch position is tested against the body text through
    /// the main camera, and the link's ID string is opened as a URL.
    /// </summary>
    public void LinkProcess()
    {
        if (currentMessageData.origin == InboxMessageOrigin.News)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(bigMessageText, TouchInputManager.touchPosition,
                manager.mainCamera);
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = bigMessageText.textInfo.linkInfo[linkIndex];
                string linkName = linkInfo.GetLinkID();
                Application.OpenURL(linkName);
            }
        }
    }

    /// <summary>
    /// Translates a field without its link markup: everything from the first "&lt;link" to the end
    /// is cut off and appended unchanged to the translated result.
    /// </summary>
    private void TranlateField(TextMeshProUGUI textField)
    {
        string field = textField.text;
        int linkIndex = field.IndexOf("<link");
        string linkInfo = String.Empty;

        if (linkIndex >= 0)
        {
            // Example: "Visit <link=x>here</link> now" cuts "<link=x>here</link> now", so " now"
            // after the link is not translated either.
            linkInfo = field.Substring(linkIndex, field.Length - linkIndex);
            field = field.Replace(linkInfo, String.Empty);
        }

        GoogleTranslation.Translate(field, "auto", LocalizationManager.CurrentLanguageCode,
            (result, error) =>
            {
                // The callback may arrive after the popup is destroyed; Unity's overloaded null
                // check stops it touching the destroyed object.
                if (this == null)
                {
                    return;
                }

                if (String.IsNullOrEmpty(result))
                {
                    CustomDebug.LogWarning("Google translate failed");
                    CustomDebug.LogWarning(error);
                }
                else if (result.Contains("<title>Error</title>"))
                {
                    CustomDebug.LogWarning("Google translate failed");
                }
                else
                {
                    textField.text = result + linkInfo;
                }

                // Cleared on every callback, success or failure, and each of the two fields clears
                // it when its own reply arrives.
                translating = false;
            });
    }
}
