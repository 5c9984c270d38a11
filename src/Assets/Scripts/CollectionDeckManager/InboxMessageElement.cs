/*
 * Shows one inbox message row: an icon chosen by the message's origin, the local creation time,
 * and a localized title. Unread messages get a green icon. Clicking the row turns the icon white
 * and asks the owning popup to open the message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InboxMessageElement : MonoBehaviour
{
    public MessagesPopup manager;
    [SerializeField] TextMeshProUGUI dateText;
    [SerializeField] TextMeshProUGUI messageText;
    [SerializeField] Image messageIcon;
    public Sprite[] iconSprites;

    InboxMessageData messageData;

    public void Initialize(InboxMessageData messageData, MessagesPopup mgr)
    {
        this.messageData = messageData;
        this.manager = mgr;

        // Sets icon
        messageIcon.sprite = iconSprites[(int)messageData.origin];

        // Sets text
        string dateStr = messageData.GetCreatedTimeLocal().ToString("yyyy-MM-dd HH:mm");
        dateText.text = dateStr;
        messageText.text = manager.GetInboxLocalizedTitle(messageData);

        // Sets message status
        messageIcon.color = messageData.alreadyRead ? Color.white : Color.green;
        // Messages created before the player's last read time show as read even if their own flag
        // says otherwise.
        if(messageData.createdDate < manager.manager.playerData.lastMessageReadTime)
        {
            messageIcon.color = Color.white;
        }

    }

    public void OnClick()
    {
        messageIcon.color = Color.white;
        manager.OpenMessage(messageData);
    }
}
