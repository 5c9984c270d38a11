/*
 * Picks the chat text and sound a hero uses, based on the two heroes in the battle. For greetings
 * it looks for a custom intro that matches the opponent's uniqueId. If none matches, it falls back
 * to the hero's default line. Other messages come straight from the speaker's card data.
 * CustomIntroChatData holds, for each opponent, a sound key and who speaks first.
 */
using System;
using UnityEngine;

public static class ChatManager {

    public static string GetChatMessage (BattleManager manager, ChatMessage chatMsgIndex, bool isPlayer) {
        // Only Greet and MirrorMatch depend on the opponent. For example, Threat returns the
        // speaker's own line directly.
        if (chatMsgIndex != ChatMessage.Greet && chatMsgIndex != ChatMessage.MirrorMatch) {
            return manager.GetHero(isPlayer).rawCardData.GetLocalizedChatMsg(chatMsgIndex);
        }
        var playerWarlord = manager.GetHero(isPlayer).rawCardData;
        var enemyWarlord = manager.GetHero (!isPlayer).rawCardData;
        // When both heroes share the same card data object, the enemy side answers with the
        // MirrorMatch line instead of a greeting, and the player side still greets.
        if (playerWarlord == enemyWarlord && !isPlayer) {
            return playerWarlord.GetLocalizedChatMsg(ChatMessage.MirrorMatch);
        }
        var chatMessage = string.Empty;
        var customIntro = GetCustomIntro(playerWarlord, enemyWarlord);
        CustomDebug.Log("customIntro between "+playerWarlord.cardName+" and "+enemyWarlord.cardName+"? "+(customIntro != null));
        if (customIntro != null) {
            chatMessage = manager.GetHero(isPlayer).rawCardData.GetLocalizedCustomIntroChatMsg(chatMsgIndex,manager.GetHero (!isPlayer).rawCardData);
            CustomDebug.Log("customIntro between "+playerWarlord.cardName+" and "+enemyWarlord.cardName+": "+chatMessage);
        }
        // Falls back to the default message when no intro matches or the custom text comes back
        // empty.
        if (customIntro == null || string.IsNullOrEmpty(chatMessage)) {
            chatMessage = playerWarlord.GetLocalizedChatMsg(chatMsgIndex);
        }
        return chatMessage;
    }

    /// <summary>
    /// Returns the matched intro's talksFirst flag, or true when the player's hero has no intro for
    /// this opponent. playerGoesFirst is not read.
    /// </summary>
    public static bool IsPlayerFirstIntro (BattleManager manager,bool playerGoesFirst) {
        var customIntro = GetCustomIntro(manager.GetHero (true).rawCardData, manager.GetHero (false).rawCardData);
        if (customIntro != null) {
            return customIntro.talksFirst;
        }
        return true;
    }

    public static SoundAsset GetChatSoundAsset (BattleManager manager, ChatMessage chatMsgIndex,  bool isPlayer) {
        if (chatMsgIndex != ChatMessage.Greet) {
            return manager.GetHero(isPlayer).rawCardData.GetChatSound(chatMsgIndex);
        }
        var playerWarlord = manager.GetHero (isPlayer).rawCardData;
        var enemyWarlord = manager.GetHero (!isPlayer).rawCardData;
        // Unlike the text lookup, only Greet checks the opponent here, and a mirror match is
        // detected by uniqueId rather than by object.
        if (playerWarlord.uniqueId == enemyWarlord.uniqueId && !isPlayer) {
            return playerWarlord.GetChatSound(ChatMessage.MirrorMatch);
        }
        var customIntro = GetCustomIntro(playerWarlord, enemyWarlord);
        if (customIntro != null) {
            // The intro's customSound key is used whenever an intro matches, even if the text fell
            // back to the default line.
            return playerWarlord.GetSoundAsset(customIntro.customSound);
        }
        return manager.GetHero (isPlayer).rawCardData.GetChatSound(chatMsgIndex);
    }

    /// <summary>
    /// Searches the first hero's intro list in order for the first entry whose opponentWarlord
    /// equals the second hero's uniqueId. Returns null when the list is null or nothing matches.
    /// </summary>
    private static CustomIntroChatData GetCustomIntro (RawCardScript playerWarlord, RawCardScript enemyWarlord) {
        if (playerWarlord.customIntroChatData != null) {
            for (var i = 0; i < playerWarlord.customIntroChatData.Count; i++) {
                if (playerWarlord.customIntroChatData[i].opponentWarlord == enemyWarlord.uniqueId) {
                    return playerWarlord.customIntroChatData[i];
                }
            }
        }
        return null;
    }
}

[Serializable]
public class CustomIntroChatData {
    public string opponentWarlord;
    public string customSound;
    public bool talksFirst;
}
