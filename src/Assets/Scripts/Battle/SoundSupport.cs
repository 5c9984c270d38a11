/*
 * Translates a BattleSounds value into the matching SoundAsset field of a SoundAssetCollection
 * through one static lookup that keeps no state. The caller supplies both the collection and the
 * sound. The method checks the collection first, then a switch returns exactly one field for each
 * listed value. A null collection yields null silently, while a value with no case logs an error
 * and also yields null, so callers must handle null either way.
 */
using UnityEngine;

public class SoundSupport
{
    /// <summary>
    /// Returns the SoundAsset for the given battle sound from the collection, or null if not found.
    /// </summary>
    public static SoundAsset GetBattleSoundAsset(SoundAssetCollection soundCollection, BattleSounds battleSound)
    {
        // Check if collection is null first
        if (soundCollection == null)
        {
            // Returning here without logging stops the switch from dereferencing a null
            // collection; every case below reads a field of soundCollection, so this check has to
            // stay ahead of the switch.
            return null;
        }

        // Each case returns at once, so nothing falls through. The returned field is not checked,
        // so a null field passes straight to the caller.
        switch (battleSound)
        {
            // Battle Sounds
            case BattleSounds.SearchOpponent:
                return soundCollection.searchOpponent;

            case BattleSounds.SearchOpponentEnd:
                return soundCollection.searchOpponentEnd;

            case BattleSounds.FoundOpponent:
                return soundCollection.foundOpponent;

            case BattleSounds.MetalDoorsFall:
                return soundCollection.metalDoorsFall;

            case BattleSounds.MetalDoorsRise:
                return soundCollection.metalDoorsRise;

            case BattleSounds.DrawCard:
                // Several enum names differ from the field they read, as here where DrawCard reads
                // drawCardFromDeck; renaming a field means editing the case that reads it, not the
                // enum.
                return soundCollection.drawCardFromDeck;

            case BattleSounds.SelectCard:
                return soundCollection.selectCardInHand;

            case BattleSounds.PlaySpell:
                return soundCollection.playSpellFromHand;

            case BattleSounds.PlayMinionFromHand:
                return soundCollection.playMinionFromHand;

            case BattleSounds.MinionInitiatingAttack:
                return soundCollection.minionInitiatingAttack;

            case BattleSounds.MinionImpactFromAttackSmall:
                // The three impact sizes map one-to-one onto separate fields, so the caller picks
                // the clip by choosing Small, Medium or Large; this method does no size selection
                // of its own.
                return soundCollection.impactFromAttackSmall;

            case BattleSounds.MinionImpactFromAttackMedium:
                return soundCollection.impactFromAttackMedium;

            case BattleSounds.MinionImpactFromAttackLarge:
                return soundCollection.impactFromAttackLarge;

            case BattleSounds.MinionDying:
                return soundCollection.minionDying;

            case BattleSounds.MinionHealing:
                return soundCollection.minionHeal;

            case BattleSounds.MinionStompGround:
                return soundCollection.minionStompGround;

            case BattleSounds.MinionStompGroundHuge:
                return soundCollection.minionStompGroundHuge;

            case BattleSounds.ActiveAbility:
                // ActiveAbility gets the single defaultActiveAbility field; no per-ability variant
                // is looked up here.
                return soundCollection.defaultActiveAbility;

            case BattleSounds.WarlordDying:
                return soundCollection.warlordDying;

            case BattleSounds.UnitEnchantment:
                return soundCollection.enchantBuff;

            case BattleSounds.EndTurnButton:
                return soundCollection.endTurnButton;

            case BattleSounds.EndTurnFailed:
                // EndTurnFailed reads endTurnButtonInactive, so the failed end-turn sound is
                // configured under the inactive-button field of the collection.
                return soundCollection.endTurnButtonInactive;

            case BattleSounds.TimerCountdown:
                return soundCollection.timerCountdown;

            case BattleSounds.TimeFinished:
                // TimeFinished reads timerExpired, a separate field from the timerCountdown clip
                // returned for TimerCountdown.
                return soundCollection.timerExpired;

            case BattleSounds.ClickEmptyGround:
                return soundCollection.clickEmptyGround;

            case BattleSounds.StartTurn:
                return soundCollection.startTurn;

            case BattleSounds.ChatShow:
                return soundCollection.chatShow;

            case BattleSounds.EndBattleVictory:
                return soundCollection.battleVictory;

            case BattleSounds.EndBattleDefeat:
                return soundCollection.battleDefeat;

            case BattleSounds.MoveCardIntoBattle:
                return soundCollection.moveCardIntoBattle;

            // Misc Sounds
            case BattleSounds.SneakAttack:
                return soundCollection.sneakAttack;

            case BattleSounds.Stun:
                return soundCollection.stun;

            case BattleSounds.Jam:
                return soundCollection.jam;

            case BattleSounds.UnitDamage:
                    // The four damage sounds are separate fields: plain and huge, each with a
                    // combat counterpart, so UnitDamageHugeCombat reads unitDamageHugeCombat
                    // rather than unitDamageHuge.
                    return soundCollection.unitDamage;

            case BattleSounds.UnitDamageHuge:
                return soundCollection.unitDamageHuge;

            case BattleSounds.UnitDamageCombat:
                return soundCollection.unitDamageCombat;
            
            case BattleSounds.UnitDamageHugeCombat:
                return soundCollection.unitDamageHugeCombat;

            case BattleSounds.AbilityBoxClick:
                return soundCollection.abilityBoxClick;

            case BattleSounds.AbilityBoxEnter:
                return soundCollection.abilityBoxEnter;

            case BattleSounds.AbilityBoxExit:
                return soundCollection.abilityBoxExit;

            case BattleSounds.ActivateSyphon:
                // ActivateSyphon, ActivateBacklash and ActivateFast read fields named without the
                // activate prefix, unlike most of the cases that follow.
                return soundCollection.syphon;

            case BattleSounds.ActivateBacklash:
                return soundCollection.backlash;

            case BattleSounds.ActivateFast:
                return soundCollection.fast;

            case BattleSounds.ActivateStealth:
                return soundCollection.activateStealth;

            case BattleSounds.BreakStealth:
                return soundCollection.stealthBreak;

            case BattleSounds.ActivateGrowth:
                return soundCollection.activateGrowth;

            case BattleSounds.ActivateShield:
                return soundCollection.activateShield;

            case BattleSounds.ActivateBloodThirst:
                return soundCollection.activateBloodThirst;

            case BattleSounds.ActivateDropPod:
                return soundCollection.activateDropPod;

            case BattleSounds.ActivateDropPodOpen:
                return soundCollection.activateDropPodOpen;

            case BattleSounds.ActivateDropPodDestroy:
                return soundCollection.activateDropPodDestroy;

            case BattleSounds.ActivateCantAttack:
                return soundCollection.activateCantAttack;

            case BattleSounds.ActivateFrontLine:
                return soundCollection.activateFrontLine;

            case BattleSounds.ActivatePoison:
                // ActivatePoison reads activateCorrupt, so the poison sound is stored under the
                // corrupt field.
                return soundCollection.activateCorrupt;

            case BattleSounds.ActivateMark:
                return soundCollection.activateMark;

            case BattleSounds.ActivateMarkTransform:
                return soundCollection.activateMarkTransform;

            case BattleSounds.ActivatePerfection:
                return soundCollection.activatePerfection;

            case BattleSounds.ActivateRage:
                return soundCollection.activateRage;

            case BattleSounds.ActivateUnstoppable:
                return soundCollection.activateUnstoppable;

            case BattleSounds.ActivateFlying:
                return soundCollection.activateFlying;

            case BattleSounds.ActivateBattleHonour:
                return soundCollection.activateBattleHonour;

            case BattleSounds.ActivateBerzerk:
                return soundCollection.activateBerzerk;

            case BattleSounds.ActivateUnstunnable:
                return soundCollection.activateUnstunnable;

            case BattleSounds.ActivateCleave:
                return soundCollection.activateCleave;

            case BattleSounds.Mulligan:
                // Mulligan, DisappearUnit and RadioMessage sit among the ability activations but
                // read their own plainly named fields.
                return soundCollection.mulligan;

            case BattleSounds.DisappearUnit:
                return soundCollection.disappearUnit;

            case BattleSounds.RadioMessage:
                return soundCollection.radioMessage;

            case BattleSounds.ActivateSurvivor:
                return soundCollection.activateSurvivor;

            case BattleSounds.ActivateFlank:
                return soundCollection.activateFlank;

            case BattleSounds.ActivateRelentless:
                return soundCollection.activateRelentless;

            case BattleSounds.ActivateSacrifice:
                return soundCollection.activateSacrifice;

            case BattleSounds.ActivateSentenced:
                return soundCollection.activateSentenced;

            case BattleSounds.ActivateLoadAbility:
                return soundCollection.activateLoadAbility;

            default:
                // Reached by any BattleSounds value with no case above, such as a member added to
                // the enum without a matching case here or an integer cast to BattleSounds; it
                // logs to the Unity console and carries on rather than throwing.
                Debug.LogError("battleSound not found " + battleSound);
                // Returning null gives the same result as the null-collection path, so the caller
                // cannot tell the two apart except by the logged error.
                return null;
        }
    }
}
