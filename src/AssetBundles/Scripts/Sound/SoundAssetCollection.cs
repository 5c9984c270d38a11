/*
 * Gathers sound entries into one ScriptableObject asset, so each clip and its volume are set in
 * the editor in one place. Every field is a serializable SoundAsset, so the inspector shows its
 * clip and volume inline. The Header attributes only split the list into labelled groups and have
 * no effect at runtime. A field whose clip is left empty still reports a duration of zero through
 * GetDuration.
 */
using UnityEngine;


/// <summary>
/// Fields are serialized by name, so renaming one drops the clip and volume already assigned to it
/// in existing assets unless FormerlySerializedAs keeps the old name.
/// </summary>
public class SoundAssetCollection : ScriptableObject
{
    /// <summary>
    /// A Header labels the fields below it up to the next Header, so moving a field between groups
    /// keeps its assigned value.
    /// </summary>
    [Header("Intro")]
    public SoundAsset gameIntro;

    /// <summary>
    /// The small, medium and large impact variants are separate entries, so each can carry its own
    /// clip and volume.
    /// </summary>
    [Header("Battle - gameplay")]
    public SoundAsset bossEventMusic;
    public SoundAsset drawCardFromDeck;
    public SoundAsset fatigue;
    public SoundAsset impactFromAttackSmall;
    public SoundAsset impactFromAttackMedium;
    public SoundAsset impactFromAttackLarge;
    public SoundAsset metalDoorsFall;
    public SoundAsset metalDoorsRise;
    public SoundAsset minionHeal;
    public SoundAsset minionInitiatingAttack;
    public SoundAsset minionDying;
    public SoundAsset minionStompGround;
    public SoundAsset minionStompGroundHuge;
    public SoundAsset warlordDying;
    public SoundAsset moveCardIntoBattle;
    public SoundAsset playMinionFromHand;
    public SoundAsset playSpellFromHand;
    public SoundAsset sneakAttack;
    public SoundAsset selectCardInHand;
    public SoundAsset unitDamage;
    public SoundAsset unitDamageHuge;
    public SoundAsset unitDamageCombat;
    public SoundAsset unitDamageHugeCombat;

    /// <summary>
    /// Sounds for battle screen controls such as the end turn button and the timer.
    /// </summary>
    [Header("Battle - HUD")]
    public SoundAsset abilityBoxClick;
    public SoundAsset abilityBoxEnter;
    public SoundAsset abilityBoxExit;
    public SoundAsset battleDefeat;
    public SoundAsset battleVictory;
    public SoundAsset chatShow;
    public SoundAsset clickEmptyGround;
    public SoundAsset endTurnButton;
    public SoundAsset endTurnButtonInactive;
    public SoundAsset foundOpponent;
    public SoundAsset searchOpponent;
    public SoundAsset searchOpponentEnd;
    public SoundAsset timerCountdown;
    public SoundAsset timerExpired;
    public SoundAsset startTurn;

    /// <summary>
    /// These follow startTurn with no new Header, so the inspector still lists them under Battle -
    /// HUD.
    /// </summary>
    public SoundAsset mulligan;
    public SoundAsset preBattleTipOpen;
    public SoundAsset preBattleTipClose;
    public SoundAsset radioMessage;

    /// <summary>
    /// Each ability activation has its own entry, so each one's clip and volume can be set apart.
    /// </summary>
    [Header("Battle - spells")]
    public SoundAsset syphon;
    public SoundAsset backlash;
    public SoundAsset defaultActiveAbility;
    public SoundAsset stun;
    public SoundAsset jam;
    public SoundAsset enchantBuff;
    public SoundAsset enchantDebuff;
    public SoundAsset fireball;
    public SoundAsset fast;
    public SoundAsset stealthBreak;
    public SoundAsset activateGrowth;
    public SoundAsset activateShield;
    public SoundAsset activateBloodThirst;
    public SoundAsset activateCleave;
    public SoundAsset activateDropPod;
    public SoundAsset activateDropPodOpen;
    public SoundAsset activateDropPodDestroy;
    public SoundAsset activateCantAttack;
    public SoundAsset activateFrontLine;
    public SoundAsset activateCorrupt;
    public SoundAsset activateMark;
    public SoundAsset activateMarkTransform;
    public SoundAsset activatePerfection;
    public SoundAsset activateRage;
    public SoundAsset activateUnstoppable;
    public SoundAsset activateFlying;
    public SoundAsset activateBattleHonour;
    public SoundAsset activateBerzerk;
    public SoundAsset activateUnstunnable;
    public SoundAsset activateSurvivor;
    public SoundAsset activateFlank;
    public SoundAsset activateRelentless;
    public SoundAsset activateSacrifice;
    public SoundAsset activateSentenced;
    public SoundAsset activateStealth;
    public SoundAsset disappearUnit;
    public SoundAsset activateLoadAbility;

    /// <summary>
    /// Sounds shared by several scenes rather than tied to one menu or to battle.
    /// </summary>
    [Header("Cross scene")]
    public SoundAsset exitMenuScene;
    public SoundAsset normalButton; //button of action
    public SoundAsset normalButtonYellow;  //button of action
    public SoundAsset normalButtonGreen; //button of action
    public SoundAsset toogle; 
    public SoundAsset xButton; //button to close/cancel menu
    public SoundAsset popupPrize; 
    public SoundAsset popupNormal;
    public SoundAsset popupSubtle;
    public SoundAsset selectItem;
    public SoundAsset cancelButton;


    /// <summary>
    /// Only one tip sound is held here, under its own group.
    /// </summary>
    [Header("Tips")]
    public SoundAsset tutorialTip;


    /// <summary>
    /// The reveal sounds are split per rarity so that each rarity can be tuned on its own.
    /// </summary>
    [Header("Main Menu")]
    public SoundAsset infoButton;
    public SoundAsset holoButton; //button to switch between holo material on/off
    public SoundAsset eventPayEntrance;
    public SoundAsset eventRevealCommon;
    public SoundAsset eventRevealRare;
    public SoundAsset eventRevealEpic;
    public SoundAsset eventRevealLegendary;
    public SoundAsset changeCosmetic;
    public SoundAsset battleStart;
    public SoundAsset menuChange1;
    public SoundAsset menuChange2;


    /// <summary>
    /// Posting sounds differ between the local player and others, and a separate entry covers a
    /// post that cannot be made.
    /// </summary>
    [Header("Guilds Menu")]
    public SoundAsset guildPostYou;
    public SoundAsset guildPostOther;
    public SoundAsset guildJoin;
    public SoundAsset guildKick;
    public SoundAsset guildCantPost;

    /// <summary>
    /// The purchase entries cover a start, a success and a cancellation, alongside the per-rarity
    /// card reveals.
    /// </summary>
    [Header("Shop Menu")]
    public SoundAsset cardRevealCommon;
    public SoundAsset cardRevealRare;
    public SoundAsset cardRevealEpic;
    public SoundAsset cardRevealLegend;
    public SoundAsset purchaseCancelled;
    public SoundAsset purchaseStart;
    public SoundAsset purchaseSuccessful;


}
