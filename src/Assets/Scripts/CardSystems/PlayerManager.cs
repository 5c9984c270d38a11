/*
 * Keeps one side's hero card and mana: totalMana counts slots, unusedMana counts mana still
 * available, and each change is redrawn through ManaManager.ShowMana. On the owner's turn start,
 * mana is refilled, one filled slot is added and unit maintenance is paid. Slots added with
 * untilEndOfTurn are counted and taken back in OnTurnEnd for the same side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerManager : MonoBehaviour {

    public BattleManager manager;
    public bool isPlayer;

    public CardScript heroCard;
    public ManaManager manaManager;

    public TextMeshPro nameInBattle;
    public TextMeshPro namePreBattle;

    private int totalMana;
    private int unusedMana;

    private int untilEndOfTurnMana;

    /// <summary>
    /// The hero's y position is shifted by a factor from the screen aspect and device, and its
    /// scale follows the side's unit size ratio.
    /// </summary>
    public void SetupFullHero(CardScript card) {
        heroCard = card;

        float posScaleFactor = GameStaticData.aspectAdjustNorm * manager.DeviceVariables().unitYOffsetAdjFactor;
        Vector2 cardInPlayPos = card.isPlayer ? manager.globalVars.playerHeroPos : manager.globalVars.enemyHeroPos;
        
        heroCard.SetAsHero(new Vector2(cardInPlayPos.x, cardInPlayPos.y + posScaleFactor), Vector3.one * manager.globalVars.heroInPlayScale * manager.GetUnitSizeRatio(card.isPlayer));
        heroCard.transform.parent = transform;
    }

    public void SetName(string playerName) {
        nameInBattle.text = playerName;
    }

    public void ActivateHero(bool isPlayerTurn) {
        heroCard.ActivateMinion(isPlayerTurn);
    }

    public void ResetMana(int initialMana) {
        totalMana = initialMana;
        unusedMana = initialMana;
        manaManager.ShowMana(totalMana, unusedMana);
    }

    /// <summary>
    /// A slot is added only below maxMana, and the temporary counter grows only when one was, so
    /// OnTurnEnd never takes back more than was given. Filled mana can still rise at the cap: total
    /// 10 at max with 7 unused gives 8 unused.
    /// </summary>
    public void AddNewMana (bool filledMana, bool untilEndOfTurn = false) {
        if (totalMana < manager.scenarioVariables.maxMana) {
            totalMana++;
            if (untilEndOfTurn) {
                untilEndOfTurnMana++;
            }
        }

        if (filledMana && unusedMana < totalMana) {
            unusedMana++;
        }
        
        manaManager.ShowMana(totalMana, unusedMana);
    }

    public int GetUnusedMana () {
        return unusedMana;
    }

    public int GetTotalMana () {
        return totalMana;
    }

    /// <summary>
    /// Asking for more than is available drains mana to zero and returns false: 2 unused, 3 asked
    /// gives 0 and false.
    /// </summary>
    public bool UseMana(int manaUsed) {
        if (manaUsed > unusedMana) {
            unusedMana = 0;
            manaManager.ShowMana(totalMana, unusedMana);
            return false;
        } else {
            unusedMana -= manaUsed;
            manaManager.ShowMana(totalMana, unusedMana);
            return true;
        }

    }

    /// <summary>
    /// Order matters: refill first, then add a filled slot, then pay maintenance from the full
    /// pool; maintenance above the pool leaves zero.
    /// </summary>
    public void TurnStart (bool thisPlayer) {
        manaManager.ShowLight(thisPlayer);
        if (thisPlayer) {
            RefillMana();
            AddNewMana(true);
            UseMana(GetCurrentMaintenance());
        }
    }

    /// <summary>
    /// Sums currentMaintenance over the units BattleManager lists for this side.
    /// </summary>
    private int GetCurrentMaintenance () {
        List<CardScript> currentUnitsInPlay = manager.GetUnitsInPlayList(true, true, isPlayer, !isPlayer);

        int currentMaintenance = 0;
        for (int i = 0; i < currentUnitsInPlay.Count; i++) {
            currentMaintenance += currentUnitsInPlay[i].currentMaintenance;
        }

        return currentMaintenance;
    }

    public void RefillMana() {
        unusedMana = totalMana;
        manaManager.ShowMana(totalMana, unusedMana);
    }

    public void RefillOneMana () {
        CustomDebug.Log("RefillOneMana from unusedMana = " + unusedMana + "out of totalMana = " + totalMana);
        if(unusedMana == totalMana) {
            return;
        }

        unusedMana++;
        manaManager.ShowMana(totalMana, unusedMana);
    }

    /// <summary>
    /// Removes one slot if any remain and clamps unused mana so it never exceeds the slots left.
    /// </summary>
    public void DestroyManaSlot () {
        CustomDebug.Log("DestroyManaSlot, with maxMana = " + totalMana + " and unused mana = " + unusedMana);
        if (totalMana > 0) {
            totalMana--;
            if (unusedMana > totalMana) {
                unusedMana = totalMana;
            }
            manaManager.ShowMana(totalMana, unusedMana);
            CustomDebug.Log("After destroying mana slot, maxMana = " + totalMana + " and unused mana = " + unusedMana);
        }
        
    }

    /// <summary>
    /// Runs only for the side whose turn ends. Temporary slots are taken back without going below
    /// zero, unused mana is clamped, and the counter resets for the next turn.
    /// </summary>
    public void OnTurnEnd(bool playerTurn) {
        if (isPlayer != playerTurn) {
            return;
        }

        for (int i = 0; i < untilEndOfTurnMana; i++) {
            if (totalMana > 0) {
                totalMana--;
            }
        }

        if (unusedMana > totalMana) {
            unusedMana = totalMana;
        }

        untilEndOfTurnMana = 0;
        manaManager.ShowMana(totalMana, unusedMana);
    }
}
