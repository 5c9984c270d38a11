/*
 * Shows the sender of one chat message and offers to block them, report them or add them as a
 * friend. Setup must run first, because it stores the message, the manager and the close callback
 * that every click handler reads. Block and report go through the player data. Once that finishes,
 * a localized confirmation is shown, and after it is dismissed an analytics event is sent and the
 * popup closes. Closing runs the caller's callback before the close coroutine starts.
 */
using UnityEngine;
using TMPro;

public class BlockPopup : PopupMenu
{
	public TextMeshPro nameText;
    public ClickButtonNavigationSwitchable addFriendButton;

    //private options
    private System.Action actionOnClose;
	private GameMenuManager manager;
	private ChatMessageData message;
    /// <summary>
    /// Guards block and report so that only the first of the two clicks runs per Setup. Neither
    /// handler clears it.
    /// </summary>
    private bool buttonClicked = false;

    public void Setup(ChatMessageData message, GameMenuManager manager, System.Action callbackOnClose)
	{
		this.manager = manager;
		this.message = message;
		nameText.text = message.playerName;
        this.actionOnClose = callbackOnClose;

        // Reset here so a reused popup accepts a new block or report click.
        buttonClicked = false;

        // The add friend button is shown inactive when the sender's id is already in the player's
        // friend list.
        addFriendButton.inactiveState = manager.playerData.friendsData.friendList.Find(x => x.id == message.playerId) != null;
    }

	public void OnBlockClick()
	{
        if (buttonClicked) return;

        buttonClicked = true;
		manager.playerData.OnBlockPlayer(message.playerId, () =>
		{
			// The "{[0]}" placeholder in the translated text is replaced with the sender's name.
			manager.DisplayMessage(I2.Loc.LocalizationManager.GetTranslation("MainMenu/Chat/Blocked").Replace("{[0]}", message.playerName), () =>
			{
                // Analytics and closing wait until the confirmation message's callback fires.
                manager.playerData.gameAnalytics.SendBlockUser(message.playerId);
                OnClickClose();
			});
		});
	}

	public void OnReportClick()
	{
        if (buttonClicked) return;

        buttonClicked = true;
        manager.playerData.OnReportPlayer(message.playerId, () =>
        {
            manager.DisplayMessage(I2.Loc.LocalizationManager.GetTranslation("MainMenu/Chat/Reported"), () =>
            {
                manager.playerData.gameAnalytics.SendReportMessage(message.playerId, message.GetChatText());
                OnClickClose();
            });
        });
	}

    public void OnAddFriendClick()
    {
        addFriendButton.inactiveState = true;
        manager.playerData.AddFriendToList(message.playerName, message.playerId);
        OnClickClose();
    }

    public void OnClickClose()
    {
        if (actionOnClose != null) actionOnClose.Invoke();
        StartCoroutine(ClosePopup(0.2f));
    }

}
