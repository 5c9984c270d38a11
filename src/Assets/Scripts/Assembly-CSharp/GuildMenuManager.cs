/*
 * Top-level guild menu: SetupMenu sets the title and passes itself to the chat and guild submenus.
 * BlockRaycasts switches input on every listed canvas group, and ClickCancelSearch clears the
 * player's own practice state before cancelling their practice match.
 */
using UnityEngine;

public class GuildMenuManager : BaseMenu
{
    public GuildChatSubMenu guildChat;
    public GuildSubMenu guildsMenu;
    
    public CanvasGroup[] canvases;
    public Shade shade;
    public bool isWaitingPractice;
    public override void SetupMenu()
    {
        Debug.Log("SetupMenu: guild");
        menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Guild");
        guildChat.SetupMenu(this);
        guildsMenu.SetupMenu(this);
    }

    public void BlockRaycasts(bool hasToBlock)
    {
        for (var i = 0; i < canvases.Length; i++)
        {
            canvases[i].blocksRaycasts = hasToBlock;
        }
    }

    public void CloseMenu()
    {
        Debug.Log("Cancelling practice matches and setting away status");
        guildChat.OnCloseMenu();
    }

    public bool IsSearchingBattle()
    {
        // Returns the isWaitingPractice flag, which nothing in this class sets.
        return this.isWaitingPractice;
    }

    public void ClickCancelSearch()
    {
        this.guildsMenu.guildMembers.RemovePlayerPracticeState(this.playerData.playFabId);
        this.guildsMenu.CancelOwnPracticeMatch();
    }
}
