/*
 * A ScriptableObject asset that holds the game's audio clips as plain fields, grouped by the
 * screen that uses them. It has no logic of its own, so code that plays a sound reads the field it
 * needs from a shared instance of this asset. An unassigned field stays null, and whatever plays
 * it must cope with that.
 */
using UnityEngine;


public class SoundCollection : ScriptableObject
{
    /// <summary>
    /// Header only adds a label above the fields that follow it in the Unity Inspector. It changes
    /// nothing at runtime.
    /// </summary>
    [Header("Intro")]
    public AudioClip gameIntro;


    [Header("Battle")]
    public AudioClip tutorialTip;
    public AudioClip searchOpponent;
    public AudioClip foundOpponent;
    public AudioClip metalDoorsOpen;
    public AudioClip drawCardFromDeck;
    public AudioClip selectCardInHand;
    public AudioClip moveCardIntoBattle;
    public AudioClip playSpellFromHand;
    public AudioClip playMinionFromHand;
    public AudioClip minionInitiatingAttack;
    public AudioClip impactFromAttackSmall;
    public AudioClip impactFromAttackMedium;
    public AudioClip impactFromAttackLarge;
    public AudioClip minionDying;
    public AudioClip minionHeal;
    public AudioClip minionUsingAbility;
    public AudioClip magicAttack;
    public AudioClip minionEnchanted;
    public AudioClip endTurnButton;
    public AudioClip endTurnButtonInactive;
    public AudioClip timerCountdown;
    public AudioClip timerExpired;
    public AudioClip clickEmptyGround;
    public AudioClip yourTurnSign;
    public AudioClip chatMessage;
    public AudioClip levelUp;
    public AudioClip battleVictory;
    public AudioClip battleDefeat;
    public AudioClip fatigue;


    /// <summary>
    /// The three button clips differ by the kind of button: normal, small or info.
    /// </summary>
    [Header("Main Menu")]
    public AudioClip normalButton; //button of action
    public AudioClip smallButton; //button of action
    public AudioClip infoButton; //button of action
    public AudioClip exitMenuScene;

    public AudioClip gnomeTip;
    public AudioClip popupPrize;
    public AudioClip popupNonPrize;
    public AudioClip startMine;
    public AudioClip collectMine;
    public AudioClip increasingGems;
    public AudioClip payEventEntrance;
    public AudioClip startNewEvent;
    public AudioClip eventStageWon;
    public AudioClip eventStageLost;
    public AudioClip revealEventPrize;
    public AudioClip eventFailed;
    public AudioClip selectItem;
    /// <summary>
    /// Unlike the one-shot effects around it, this clip backs a campaign menu screen.
    /// </summary>
    public AudioClip campaignMenuBg;


    /// <summary>
    /// Clips for selling cards one at a time or in bulk, and for buying them.
    /// </summary>
    [Header("Cards Menu")]
    public AudioClip sellCard;
    public AudioClip buyCard;
    public AudioClip sellBulkCards;


    /// <summary>
    /// The three purchase clips cover the start, success and cancel steps of one purchase.
    /// </summary>
    [Header("Shop Menu")]
    public AudioClip purchaseStart;
    public AudioClip purchaseSuccessful;
    public AudioClip purchaseCancelled;
    public AudioClip selectBoosterPack;
    public AudioClip openBoosterPack;
    public AudioClip revealCardFromPack;
    public AudioClip recallCardsFromPack;
    public AudioClip selectShopCounter;
    public AudioClip selectBox;
}
