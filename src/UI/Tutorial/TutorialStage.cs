/*
 * A stage asset holding only data. It has the ids and bg, the two decks and starting troops, and
 * the scripted turns. It also has the actions for before the mulligan, victory, defeat and
 * resignation, the UI and result flags, and an enchantment card for each side's turn end.
 */
using System.Collections.Generic;
using UnityEngine;

// A tutorial or campaign stage: the decks, the starting board and the scripted turns.
public class TutorialStage : ScriptableObject
{
    public string uniqueIdCampaign;
    public string bg;
    public bool playerStarts;
    public PrebuiltDeck playerDeck;
    public PrebuiltDeck aiDeck;
    /// <summary>
    /// Card data as RawCardScript assets, not cards in play.
    /// </summary>
    public List<RawCardScript> playerStartingTroops;
    public List<RawCardScript> enemyStartingTroops;

    [Header("Scripted actions")]
    public List<TurnScriptedData> turnScriptedData;
    public TurnScriptedData preMulliganScriptedActions;
    public TurnScriptedData onVictoryScriptedActions;
    public TurnScriptedData onDefeatScriptedActions;
    public ScriptedAction actionOnPlayerResign;

    [Header("Options")]
    public bool hideChat;
    public bool hideCardsLeftInDeck;
    public bool hideCemetery;
    public bool hideLargeCardDisplay;
    public bool playerAlwaysWins;
    public bool preventPlayerResign;
    public bool skipNormalBattleEndOnVictory;
    public bool skipNormalBattleEndOnDefeat;
    public RawCardScript playerTurnEndEnchantment;
    public RawCardScript enemyTurnEndEnchantment;
}
