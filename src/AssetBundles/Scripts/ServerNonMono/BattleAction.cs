using System;
using System.Collections.Generic;
using UnityEngine;

public struct BattleAction
{
    public BattleActionType actionType;
    public bool isPlayer;
    public CardScript actingCard;
    public CardScript targetCard;
    public List<CardScript> multiTargetCard;
    public Vector2 startPosition;
    public Vector2 targetPosition;
    public bool fromEnemyHand;
    public int actionValue;
    public float actionFloatValue;
    public DamageInfo damageInfo;
    public HealInfo healInfo;
    public CardEffect cardEffect;
    public ManaBuff manaBuff;
    public HandEffect handEffect;
    

    public RawCardScript newCardData;
    public bool waitForAnim;
    public AnimInfo animInfo;
    public Transform startParent;
    public Transform endParent;
    public Transform rotateTowards;

    //Only used for BattleActionType.DisplayCardInCemetery
    public bool displayInCemeteryFlag;
    public PlayerAction playerAction;
    //Used for in hand effect when effect is optional
    public bool checkIfCasterStillInPlay;
    //this shouldn't be the same as actingCard. This is necessary to check who played the card when doing actions that are taken from the hand.
    public CardScript casterCard;
    public RawCardScript casterCardRaw;
    public AbilityTrigger trigger;
    public bool skipSound;
    public bool keepEffects; //when receiving a unit that was killed, keep its temporary effects
    public UnitDeathType deathType; //tell client if killed by player card play

    //used for display ability
    public bool blockPlayerActions;

    public BattleAction(BattleActionType actionType, bool checkIfCasterInPlay, CardScript casterCard, bool blockPlayerActions = false)
        :this()
    {
        this.actionType = actionType;
        this.checkIfCasterStillInPlay = checkIfCasterInPlay;
        this.casterCard = casterCard;
        this.casterCardRaw = casterCard != null ? casterCard.rawCardData : null;
        this.blockPlayerActions = blockPlayerActions;
    }
    
}

[System.Serializable]
public class PlayerAction
{
    public int typ;
    public int act;
    public int tget;
    public bool tgtd;
    public int pos;
    public int num;

    public PlayerAction()
    {
    }
    public PlayerAction(int actionType, int actingCardID, int targetCardID, bool targeted, int cardPlayedPos, int actionCounter, int priority = 0)
    {
        this.typ = actionType;
        this.act = actingCardID;
        this.tget = targetCardID;
        this.tgtd = targeted;
        this.pos = cardPlayedPos;
        this.num = actionCounter;
    }
}
