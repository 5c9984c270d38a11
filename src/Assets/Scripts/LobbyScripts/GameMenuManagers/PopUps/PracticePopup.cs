/*
 * Drives the practice popup: choosing a bot difficulty and starting a bot match, or challenging
 * another player by display name. A challenge moves duelState through user lookup, online check
 * and sending an invitation over private chat, each asynchronous step continuing in a callback or
 * falling back to CancelDueling. An incoming challenge arrives through Setup and can be accepted
 * or declined. CancelDueling reads duelState to choose an error message or to withdraw the
 * invitation before the popup closes.
 */
using System;
using PlayFab;
using TMPro;
using UnityEngine;

public class PracticePopup : PopupMenu
{
    public ButtonSounds buttonSound;
    public ClickButtonSwitchableInt[] practiceButtons;
    public ClickButtonNavigationSwitchable playBotPracticeButton;
    public ClickButtonNavigationSwitchable playDuelPracticeButton;
    public TMP_InputField inputFieldUserName;
    public TextMeshPro usernameText;
    public TextMeshPro usernameDuelingText;
    
    public GameObject practiceObj;
    public GameObject waitingObj;
    public GameObject acceptObj;

    private GameMenuManager manager;

    private string currentOpponentPlayfabId;
    /// <summary>
    /// Tracks how far a challenge has got; CancelDueling and ClickClosePopup both branch on it, and
    /// its default is NotDueling.
    /// </summary>
    private PracticeState duelState;
    /// <summary>
    /// -1 means no difficulty chosen; while negative the bot play button stays inactive.
    /// </summary>
    private int currentDifficulty = -1;
    
    /// <summary>
    /// Without a pending duel the practice panel is shown; with one, only the accept panel is
    /// shown, preset to ReceivingDuel with the challenger's id. Difficulty 0 is preselected either
    /// way.
    /// </summary>
    public void Setup(GameMenuManager manager, PracticeMatchPending currentDuel = null)
    {
        this.manager = manager;
        
        RefreshPracticeButtons();
        practiceObj.SetActive(currentDuel == null);
        waitingObj.SetActive(false);
        ClickSelectPracticeBot(0);

        if (currentDuel != null)
        {
            duelState = PracticeState.ReceivingDuel;
            currentOpponentPlayfabId = currentDuel.playerId;
            acceptObj.SetActive(true);
            
            // The "{[0]}" placeholder in the term becomes the name plus rating, e.g. "Ann (1200)
            // ".
            usernameDuelingText.text = I2.Loc.LocalizationManager.GetTermTranslation(
                    "MainMenu/General/DuelingYou").Replace("{[0]}", currentDuel.playerName + " (" +
                                                                    currentDuel.elo + ") ");
        }
    }


    public void ClickSelectPracticeBot(int difficulty)
    {
        currentDifficulty = difficulty;
        
        RefreshPracticeButtons();
    }

    /// <summary>
    /// The duel button is inactive for an empty name or the player's own name; the difficulty
    /// buttons light up only at the index equal to currentDifficulty.
    /// </summary>
    public void RefreshPracticeButtons()
    {
        playDuelPracticeButton.inactiveState = String.IsNullOrEmpty(inputFieldUserName.text) ||
                                               inputFieldUserName.text.Equals(manager.playerData.playerName);
        playBotPracticeButton.inactiveState = currentDifficulty < 0;

        for (int i = 0; i < practiceButtons.Length; i++)
        {
            practiceButtons[i].switchedState = currentDifficulty == i;
        }
    }
    
    /// <summary>
    /// Both play buttons are disabled right after starting so a second tap can't start another
    /// match.
    /// </summary>
    public void ClickPlayPractice()
    {
        manager.StartPracticeBotMatch(currentDifficulty);

        playDuelPracticeButton.inactiveState = true;
        playBotPracticeButton.inactiveState = true;
    }
    
    /// <summary>
    /// When CheckAssetsDownloadOnDemand returns true nothing else runs and the duel is not started.
    /// </summary>
    public void ClickDuelPractice()
    {
        if (manager.CheckAssetsDownloadOnDemand())
        {
            return;
        }

        usernameText.text = inputFieldUserName.text;

        playDuelPracticeButton.inactiveState = true;
        playBotPracticeButton.inactiveState = true;

        practiceObj.SetActive(false);
        waitingObj.SetActive(true);

        duelState = PracticeState.CheckingUser;
        manager.ChallengeMatchStart(PlayModes.Duel);

        // Only on Success does the flow continue to the online check; any other error code ends in
        // CancelDueling with the CheckingUser message.
        manager.playerData.OnCheckDisplayNameInvite(inputFieldUserName.text,
            (PlayFabErrorCode result, string playfabId) =>
            {
                if (result == PlayFabErrorCode.Success)
                {
                    currentOpponentPlayfabId = playfabId;
                    CheckIfPlayerOnline();
                }
                else
                {
                    CancelDueling();
                }
            });
    }
    
    /// <summary>
    /// Removes the pending entry and sends the acceptance before starting the match, then disables
    /// every button under the accept panel against repeat taps.
    /// </summary>
    public void ClickAcceptPractice()
    {
        manager.playerData.chatGlobalManager.RemovePracticeMatchPending(currentOpponentPlayfabId);
        manager.playerData.chatGlobalManager.SendPrivateMessage(currentOpponentPlayfabId,
            new PrivateMessageData(PrivateMessages.AcceptPractice));
        
        manager.CancelSearch();
        manager.AcceptPracticeChallenge(currentOpponentPlayfabId, PlayModes.Duel);

        var buttons = acceptObj.GetComponentsInChildren<ClickButtonNavigationSwitchable>();
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].inactiveState = true;
        }
    }
    
    /// <summary>
    /// The state is set before the request so that an offline result cancels with the not-online
    /// message.
    /// </summary>
    private void CheckIfPlayerOnline()
    {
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
    
    private void SendPracticeInvitation()
    {
        duelState = PracticeState.SendingDuel;
        manager.playerData.chatGlobalManager.SendPrivateMessage(currentOpponentPlayfabId,
            new PrivateMessageData(PrivateMessages.Practice, 
                manager.playerData.currentEloRating, manager.playerData.playerName));
    }
    
    private void CancelPracticeInvitation()
    {
        manager.playerData.chatGlobalManager.SendPrivateMessage(currentOpponentPlayfabId,
            new PrivateMessageData(PrivateMessages.RemovePractice));
    }

    /// <summary>
    /// With no challenge under way the popup just closes; otherwise the challenge is cancelled
    /// first and its error is suppressed.
    /// </summary>
    public void ClickClosePopup()
    {
        CustomDebug.Log("ClickClosePopup. state " + duelState);
        
        if (duelState == PracticeState.NotDueling)
        {
            manager.ClosePracticePopup(String.Empty);
        }
        else
        {
            CancelDueling(true);
        }
    }
    
    /// <summary>
    /// Also called from async callbacks after the popup may be destroyed; Unity's overloaded null
    /// check makes those calls return early.
    /// </summary>
    public void CancelDueling(bool fromClick = false)
    {
        if (this == null)
        {
            return;
        }

        string error = String.Empty;
        
        // Lookup and online states only choose an error term; sending or receiving states withdraw
        // the invitation and clear the pending entry and its notification.
        switch (duelState)
        {
            case PracticeState.CheckingUser:
                error = "CustomErrors/PracticeUserNotFound";
                break;
            case PracticeState.CheckingOnline:
                error = "CustomErrors/PracticeUserNotOnline";
                break;
            case PracticeState.SendingDuel:
            case PracticeState.ReceivingDuel:
                CancelPracticeInvitation();
                manager.playerData.chatGlobalManager.RemovePracticeMatchPending(currentOpponentPlayfabId);
                manager.RefreshPracticeMatchNotification();
                break;
        }

        // A player-initiated cancel shows no error, even though the invitation is still withdrawn.
        if (fromClick)
        {
            error = String.Empty;
        }
        
        manager.CancelSearch();
        manager.ClosePracticePopup(error);
    }

    /// <summary>
    /// Closes only when the id matches the opponent of the current challenge; other ids are
    /// ignored.
    /// </summary>
    public void CheckIfNeedsToClose(string playfabId)
    {
        if (playfabId == currentOpponentPlayfabId)
        {
            manager.ClosePracticePopup(String.Empty);
        }
    }

    enum PracticeState
    {
        NotDueling,
        CheckingUser,
        CheckingOnline,
        SendingDuel,
        ReceivingDuel
    }
}
