/*
 * Shows one counter object for each victory toward a quest crate, and marks the crate ready to
 * open once the victories reach the number of counters.
 */
using UnityEngine;

public class BattleMenuCrateQuest : BattleMenuCrate
{
    public GameObject countersGroup;
    public GameObject[] counters;

    public bool SetupQuestCounters(int victories)
    {
        // For example, with 3 counters, 3 or more victories hide the group and return true.
        if (victories >= counters.Length)
        {
            countersGroup.SetActive(false);

            SetCrateToOpen(true);

            return true;
        }
        else
        {
            countersGroup.SetActive(true);

            for (int i = 0; i < counters.Length; i++)
            {
                counters[i].SetActive(i < victories);
            }

            return false;
        }
    }

    public void HideCounters()
    {
        countersGroup.SetActive(false);
    }

    protected override void TimerFinished()
    {
        manager.UpdateQuestCrate();
    }
}
