/*
 * One friend row in the friends list. Initialize stores the owning popup and the friend, shows the
 * name and colours the status icon. The profile, challenge and delete clicks forward the stored
 * friend to the popup, so Initialize must run before any of them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendUIElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI userLabel;
    [SerializeField]
    private Image bg;
    [SerializeField]
    private Image statusImage;
    private Friend friend;
    private FriendsPopup manager;

    public void Initialize(FriendsPopup manager, Friend friend, ChatPlayerStatus status) 
    {
        this.manager = manager;

        userLabel.text = friend.name;
        this.friend = friend;

        UpdateStatusColor(status);
    }

    public void ClickProfile()
    {
        manager.ShowPlayerProfile(friend);
    }

    public void ClickChallenge() 
    {
        // Passes the friend's name and id separately rather than the Friend object.
        manager.StartChallengeWithUser(friend.name, friend.id);
    }

    public void ClickDelete()
    {
        manager.DeleteFriend(friend);
    }

    /// <summary>
    /// Public, so the status colour can be changed without reinitializing. Connected shows green
    /// and Away shows yellow; Disconnected and any other status show red.
    /// </summary>
    public void UpdateStatusColor(ChatPlayerStatus playerStatus)
    {
        switch (playerStatus)
        {
            case ChatPlayerStatus.Connected:
                statusImage.color = Color.green;
                break;
            case ChatPlayerStatus.Away:
                statusImage.color = Color.yellow;
                break;
            case ChatPlayerStatus.Disconnected:
            default:
                statusImage.color = Color.red;
                break;
        }
    }

}
