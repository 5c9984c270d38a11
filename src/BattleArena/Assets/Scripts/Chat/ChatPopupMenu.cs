/*
 * Popup of chat buttons for the player's hero. Each button is labelled with the hero's localized
 * message, and buttons that aren't available are disabled. Each ClickChat handler calls
 * ClickSettings, then sends a fixed ChatMessage to BattleManager.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class ChatPopupMenu : PopupMenu {
    public BattleManager manager;
    public ClickButtonNavigationSwitchable[] chatButtons;

    public void SetupChatOptions (MatchData matchData) {
        var warlord = matchData.playerRawBattleData.deckWarlord;

        for (var i = 0; i < chatButtons.Length; i++) {
            var shouldBeActive = true;
            // Button i shows ChatMessage value i+3, so the first button shows value 3.
            var index = i+3;
            // Values from 6 upward need an owned cosmetic tied to this hero and this message, or a
            // closed-deck match type. They stay disabled when the hero has no text for them. For
            // example, button 3 maps to value 6 and goes through this check.
            if (index >= 6) {
                shouldBeActive = manager.playerData.ownedCosmetics.Find(x => x.associatedWarlord == warlord.uniqueId && x.associatedWarlordChatNumber == (ChatMessage)index) != null
                    || matchData.matchType == MatchType.ClosedDeck || matchData.matchType == MatchType.ClosedDeckBot;
                if (string.IsNullOrEmpty(warlord.GetLocalizedChatMsg((ChatMessage)index))) {
                    shouldBeActive = false;
                }
            }
            chatButtons[i].buttonText.text = warlord.GetLocalizedChatMsg((ChatMessage)index);
            chatButtons[i].inactiveState = !shouldBeActive;
        }
    }

    /// <summary>
    /// Relabels the buttons for another hero with the same i+3 mapping. The buttons' active state
    /// is left unchanged.
    /// </summary>
    public void SetPrimarchNewChats (RawCardScript selectedwarlord) {
        var hardCodedChatMsgFight = selectedwarlord;

        for (var i = 0; i < chatButtons.Length; i++)
        {

            int index = i + 3;

            chatButtons[i].buttonText.text = hardCodedChatMsgFight.GetLocalizedChatMsg((ChatMessage)index);
        }
    }

    public void ClickChat1 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.Greet,true,false);
    }

    public void ClickChat2 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.Threat, true, false);
    }

    public void ClickChat3 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.WellPlayed, true, false);
    }

    public void ClickChat4 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.Common,true,false);
    }

    public void ClickChat5 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.Rare, true, false);
    }

    public void ClickChat6 () {
        manager.ClickSettings();
        manager.DisplayChatMessage(ChatMessage.Epic, true, false);
    }
}
