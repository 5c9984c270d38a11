using System.Collections.Generic;
using UnityEngine;

// A card in the balance-changes popup, with a mark on each changed stat.
public class RebalancedCardDisplay : BasicCardUI
{
    // One mark per BalanceChangeType value, in the enum's order.
    public GameObject[] changeMarks;

    public void DisplayChanges(List<BalanceChangeType> changes)
    {
        for (int i = 0; i < changeMarks.Length; i++)
        {
            changeMarks[i].SetActive(changes.Contains((BalanceChangeType)i));
        }
    }
}
