/*
 * Decides whether a card's board condition holds: it checks whose turn it is, then counts the
 * cards returned by AbilityLogic.GetTargets and compares that count with a reference value. Two
 * helpers read unused and total mana for either side.
 */
using System.Collections.Generic;

public class BoardAnalysis
{
    public static bool MeetsCriteria(
        BattleManager manager,
        BoardCriteria boardCriteria,
        CardScript thisCard,
        CardScript actingCard,
        CardScript targetCard
    )
    {

        // Self needs the turn to belong to thisCard's side, Enemy needs it to belong to the other
        // side, and any other value skips the turn check.
        if (boardCriteria.playerTurn == PlayersAffected.Self && manager.IsPlayerTurn() != thisCard.isPlayer) return false;
        if (boardCriteria.playerTurn == PlayersAffected.Enemy && manager.IsPlayerTurn() == thisCard.isPlayer) return false;

        // With targetsAffected set to none the count check is skipped, so only the turn check
        // decides.
        if (boardCriteria.countCriteria.targetsAffected != TargetsAffected.none)
        {
            List<CardScript> filteredCards = AbilityLogic.GetTargets(
                manager,
                boardCriteria.countCriteria,
                thisCard,
                actingCard,
                targetCard
            );

            int count = filteredCards.Count;

            if (boardCriteria.countOptions == CountOptions.EnemiesMinusAllies)
            {
                // Each card on thisCard's side subtracts one and each other card adds one, so 3
                // enemies and 1 ally give 2; the result can go negative.
                count = 0;
                for (var i = 0; i < filteredCards.Count; i += 1)
                {
                    if (filteredCards[i].isPlayer == thisCard.isPlayer) count += -1;
                    else count += 1;
                }
            }

            switch (boardCriteria.triggerIf)
            {
                // An unhandled comparison only logs an error, so the method still returns true.
                default:
                    CustomDebug.LogError("Undefined BoardAnalysis for StatFilterOptions " + boardCriteria.triggerIf + " for card " + thisCard.cardName);
                break;
                case StatFilterOptions.EqualTo: // Exactly X number of ally creatures on the board.
                    if (count != boardCriteria.referenceValue) return false;
                break;
                case StatFilterOptions.EqualOrHigher: // X or greater shrines matching the requirements
                    if (count < boardCriteria.referenceValue) return false;
                break;
                case StatFilterOptions.EqualOrLower: // Up to X cards on the board; mostly for Weak/Low Power cards or triggers like Flaigan
                    if (count > boardCriteria.referenceValue) return false;
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// The side flag picks the player's or the enemy's manager.
    /// </summary>
    public static int GetManaLeft (BattleManager manager, bool isPlayer)
    {
        if (isPlayer) return manager.playerManager.GetUnusedMana();
        else return manager.enemyManager.GetUnusedMana();
    }
    public static int GetTotalMana (BattleManager manager, bool isPlayer)
    {
        if (isPlayer) return manager.playerManager.GetTotalMana();
        else return manager.enemyManager.GetTotalMana();
    }
}
