using System.Collections.Generic;
using TMPro;
using UnityEngine;

// A warlord's ability or skill in the balance-changes popup, with the level that unlocks it and a mark on each change.
public class RebalancedSkillSlot : PowerToDisplay
{
    public TextMeshPro unlockLevelText;
    // One mark per BalanceChangeType value, in the enum's order.
    public GameObject[] changeMarks;

    public void SetupUnlockLevel(int level)
    {
        unlockLevelText.text = level.ToString();
    }

    public void DisplayChanges(List<BalanceChangeType> changes)
    {
        for (int i = 0; i < changeMarks.Length; i++)
        {
            changeMarks[i].SetActive(changes.Contains((BalanceChangeType)i));
        }
    }
}
