/*
 * Drives a friends popup: it lists the player's friends from playerData, adds a friend by display
 * name, opens a friend's profile, deletes friends and starts a practice duel. The duel runs as a
 * small state machine. StartChallengeWithUser resolves the opponent's PlayFab id, then
 * CheckIfPlayerOnline checks whether they are online, then SendPracticeInvitation sends a private
 * chat message. Each step records its stage in duelState. A failed lookup, an offline opponent or
 * a close click ends in CancelDueling, which picks its error term from that stage. Setup must run
 * first, because every other method reads manager.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UnityEngine.EventSystems;
using PlayFab;

public class FriendsPopup : PopupMenu
{
    /// <summary>
    /// Assigned only by Setup and null until then.
    /// </summary>
    private GameMenuManager manager;

    [SerializeField]
    private FriendUIElement friendElementPrefab;
    [SerializeField]
    private RectTransform friendsContainer;

    public TMP_InputField inputFieldUserName;

    public TextMeshPro usernameText;
    public GameObject mainObj;
    public GameObject waitingObj;
    public ClickButtonNavigationSwitchable addButton;
    public CanvasGroup canvas;
    /// <summary>
    /// Read by ClickClosePopup to choose between closing and cancelling, and by CancelDueling to
    /// choose the error term and whether the opponent must be told.
    /// </summary>
    private PracticeState duelState = PracticeState.NotDueling;
    /// <summary>
    /// Set before CheckIfPlayerOnline runs; the online check, the invitation and the removal
    /// message are all addressed to this id.
    /// </summary>
    private string currentOpponentPlayfabId;

    

    public void Setup(GameMenuManager manager) 
    {
        this.manager = manager;
        FillInFriendsContainer();
    }

    public void ClickAddFriend()
    {
        // The own-name test uses exact, case-sensitive Equals, so a differently cased own name
        // passes this check.
        if (inputFieldUserName.text.Equals(manager.playerData.playerName) || string.IsNullOrEmpty(inputFieldUserName.text))
        {
            CustomDebug.LogWarning("Ignore adding own player or empty as friend");
            return;
        }

        // A name already in the list is ignored silently, with no message; the match is exact.
        var friend = manager.playerData.friendsData.friendList.Find(x => x.name == inputFieldUserName.text);
        if (friend != null)
        {
            return;
        }

        // The button stays inactive until the lookup callback runs, and it is re-enabled whatever
        // the result.
        addButton.inactiveState = true;
        manager.playerData.OnCheckDisplayNameInvite(inputFieldUserName.text, (result, id) =>
        {
            addButton.inactiveState = false;
            // Error codes other than AccountNotFound and Success show nothing and add nothing.
            if (result == PlayFabErrorCode.AccountNotFound)
            {
                CustomDebug.LogWarning("User for add friend not found: " + inputFieldUserName.text);
                manager.DisplayMessage(I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Guild/InviteDescError1"), null);
            }
            else if (result == PlayFabErrorCode.Success)
            {
                manager.playerData.AddFriendToList(inputFieldUserName.text, id);
                FillInFriendsContainer();
            }
        });
    }

    #region DUEL
    public void ClickDuelPractice()
    {
        StartChallengeWithUser(inputFieldUserName.text);
    }

    private enum PracticeState
    {
        NotDueling,
        CheckingUser,
        CheckingOnline,
        SendingDuel,
        ReceivingDuel
    }

    public void StartChallengeWithUser(string userName, string playfabId = "")
    {
        // When this returns true, nothing else happens and duelState is left unchanged.
        if (manager.CheckAssetsDownloadOnDemand()) return;

        usernameText.text = userName;
        mainObj.SetActive(false);
        waitingObj.SetActive(true);
        duelState = PracticeState.CheckingUser;
        manager.ChallengeMatchStart(PlayModes.Duel);
        // An empty playfabId means the id must first be resolved from the display name.
        if (string.IsNullOrEmpty(playfabId))
        {
            manager.playerData.OnCheckDisplayNameInvite(userName, (result, resultPlayfabId) =>
            {
                if (result == PlayFabErrorCode.Success)
                {
                    currentOpponentPlayfabId = resultPlayfabId;
                    CheckIfPlayerOnline();
                }
                else
                {
                    // duelState is still CheckingUser here, so the popup closes with the
                    // user-not-found term.
                    CancelDueling();
                }
            }); 
        }
        else 
        {
            currentOpponentPlayfabId = playfabId;
            CheckIfPlayerOnline();
        }
    }

    private void CheckIfPlayerOnline()
    {
        // Set before the asynchronous check, so a negative result or a close click while waiting
        // yields the not-online term.
        duelState = PracticeState.CheckingOnline;
        manager.playerData.chatGlobalManager.CheckUserOnline(currentOpponentPlayfabId, (isOnline) =>
        {
            if (isOnline)
            {
                SendPracticeInvitation();
            }
            else
            {
                CancelDueling();
            }
        });
    }

    public void ClickClosePopup()
    {
        CustomDebug.Log("ClickClosePopup. state " + duelState);
        if (duelState == PracticeState.NotDueling)
        {
            manager.CloseFriendsPopup();
        }
        else
        {
            // A duel is in progress; passing true cancels it without showing an error term.
            CancelDueling(true);
        }
    }

    public void CancelDueling(bool fromClick = false)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a late
        // callback after the popup is gone stops here.
        if (this == null) return;
        var errorMessage = string.Empty;
        // NotDueling leaves errorMessage empty. The sending and receiving stages also tell the
        // opponent to drop the invitation.
        switch (duelState)
        {
            case PracticeState.CheckingUser:
                errorMessage = "CustomErrors/PracticeUserNotFound";
                break;
            case PracticeState.CheckingOnline:
                errorMessage = "CustomErrors/PracticeUserNotOnline";
                break;
            case PracticeState.SendingDuel:
            case PracticeState.ReceivingDuel:
                CancelPracticeInvitation();
                manager.RefreshPracticeMatchNotification();
                break;
        }

        if (fromClick)
        {
            errorMessage = string.Empty;
        }

        // Each path, clicked or failed, cancels the search and closes the popup.
        manager.CancelSearch();
        manager.CloseFriendsPopup(errorMessage);
    }

    private void CancelPracticeInvitation()
    {
        manager.playerData.chatGlobalManager.SendPrivateMessage(currentOpponentPlayfabId, new PrivateMessageData(PrivateMessages.RemovePractice));
    }

    private void SendPracticeInvitation()
    {
        duelState = PracticeState.SendingDuel;
        // The invitation carries the sender's current Elo rating and player name.
        manager.playerData.chatGlobalManager.SendPrivateMessage(currentOpponentPlayfabId, new PrivateMessageData(PrivateMessages.Practice, manager.playerData.currentEloRating, manager.playerData.playerName));
    }
    #endregion

    #region FriendsList
    public void FillInFriendsContainer() 
    {
        ClearList();

        var index = 0;
        var playerFriendList = manager.playerData.friendsData.friendList;
        // Sorts the shared list in playerData in place: first by name, then with friends who have
        // a Connected status moved ahead.
        playerFriendList.Sort(SortByName);
        playerFriendList.Sort(SortByConnected);
        foreach (var friend in playerFriendList)
        {
            CreateEntry(friend, friendsContainer, index);
            index++;
        }
    }

    private int SortByName(Friend a, Friend b)
    {
        // Comparing b to a gives descending, case-insensitive order. For "anna" and "Bob",
        // "bob".CompareTo("anna") is positive, so Bob comes first.
        return b.name.ToLower().CompareTo(a.name.ToLower());
    }

    private int SortByConnected(Friend a, Friend b)
    {
        // Friends with no entry in friendStates sort after those with one. For example, a missing
        // and b present returns 1, placing a after b. Among friends with entries, only Connected
        // versus not Connected decides the order.
        if (!manager.playerData.chatGlobalManager.friendStates.ContainsKey(a.id))
        {
            return manager.playerData.chatGlobalManager.friendStates.ContainsKey(b.id) ? 1 : 0;
        }
        else if (!manager.playerData.chatGlobalManager.friendStates.ContainsKey(b.id))
        {
            return -1;
        }
        else
        {
            var firstStatus = manager.playerData.chatGlobalManager.friendStates[a.id];
            var secondStatus = manager.playerData.chatGlobalManager.friendStates[b.id];
            if (firstStatus == ChatPlayerStatus.Connected && secondStatus != ChatPlayerStatus.Connected)
            {
                return -1;
            }
            else if (firstStatus != ChatPlayerStatus.Connected && secondStatus == ChatPlayerStatus.Connected)
            {
                return 1;
            }
            else 
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Remove any existing children of the FriendList view
    /// </summary>
    private void ClearList()
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop. The old children are still present while the new entries are created.
        for (int i = 0; i < friendsContainer.childCount; i++)
        {
            Destroy(friendsContainer.GetChild(i).gameObject);
        }
    }

    private RectTransform CreateEntry(Friend entry, Transform container, int index = -1)
    {
        FriendUIElement listItem = null;
        listItem = Instantiate(friendElementPrefab);
        listItem.gameObject.SetActive(true);
        listItem.transform.SetParent(container, false);
        // Puts the new entry at its sorted position, ahead of the old children that are still
        // waiting to be destroyed.
        listItem.transform.SetSiblingIndex(index);

        // Friends with no known chat state are shown as Disconnected.
        var status = manager.playerData.chatGlobalManager.friendStates.ContainsKey(entry.id) ? manager.playerData.chatGlobalManager.friendStates[entry.id] : ChatPlayerStatus.Disconnected;
        listItem.Initialize(this, entry, status);
        return listItem.GetComponent<RectTransform>();
    }

    public void ShowPlayerProfile(Friend friend)
    {
        // The popup ignores input while the profile is open; the close callback restores it.
        canvas.blocksRaycasts = false;
        manager.ShowOtherPlayerProfile(friend.id, ProfileOpenOrigin.FriendList, () =>
        {
            canvas.blocksRaycasts = true;
        });
    }

    public void DeleteFriend(Friend friend)
    {
        canvas.blocksRaycasts = false;
        // The list is rebuilt only when the player confirms; cancelling just restores input.
        manager.DisplayConfirmationMessage(I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Friends/RemoveFriend"), (ok) =>
        {
            canvas.blocksRaycasts = true;
            if (ok)
            {
                manager.playerData.DeleteFriendFromList(friend);
                FillInFriendsContainer();
            }
        });
    }
    #endregion
}
