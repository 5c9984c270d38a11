/*
 * Lets the user report or block one player. Setup stores the target and the manager and clears a
 * one-click guard. Each action calls playerData with a success callback that shows a localized
 * message, and the popup closes once that message is dismissed.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class ReportPlayerPopup : PopupMenu
{
    private GameMenuManager manager;
    private string playerId;
    private string playerName;

    /// <summary>
    /// Set by the first report or block click and cleared only by Setup, so later clicks are
    /// ignored until the popup is set up again.
    /// </summary>
    private bool buttonClicked;

    public void Setup(string playerName, string playerId, GameMenuManager manager)
    {
        this.manager = manager;
        this.playerId = playerId;
        this.playerName = playerName;
        buttonClicked = false;
    }
    public void OnReportClick()
    {
        if (buttonClicked)
            return;
        buttonClicked = true;
        manager.playerData.OnReportPlayer(playerId,
            () =>
            {
                manager.DisplayMessage(LocalizationManager.GetTranslation("MainMenu/Chat/Reported"), () =>
                {
                    OnClickClose();
                });
            }
            ,
            null
        );
    }

    public void OnBlockClick()
    {
        if (buttonClicked)
            return;
        buttonClicked = true;
        manager.playerData.OnBlockPlayer(playerId,
            () =>
            {
                // The translated text holds a {[0]} placeholder, which is replaced with the
                // blocked player's name.
                manager.DisplayMessage(LocalizationManager.GetTranslation("MainMenu/Chat/Blocked").Replace("{[0]}",playerName), () =>
                    {
                        manager.playerData.gameAnalytics.SendBlockUser(playerId);
                        OnClickClose();
                    });
            }
            ,
            null
        );
    }

    public void OnClickClose()
    {
        StartCoroutine(ClosePopup(0.2f));
    }
}
