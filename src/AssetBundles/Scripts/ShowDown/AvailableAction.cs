/*
 * Holds one candidate move: its type, its acting card, an optional target and a mana cost.
 * actionScore starts at 0 and is left for callers to set.
 */
using UnityEngine;

public class AvailableAction
{

    public PlayerActions actionType;
    public CardScript actingCard;
    public CardScript targetCard;
    public float actionScore;
    public int manaCost;

    public AvailableAction(PlayerActions actionType, CardScript actingCard, CardScript targetCard, int manaCost = 0)
    {
        this.actionType = actionType;
        this.actingCard = actingCard;
        this.targetCard = targetCard;
        this.manaCost = manaCost;
        this.actionScore = 0;
    }



}
