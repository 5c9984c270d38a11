/*
 * Keeps one mana filter selected across a row of toggle buttons plus an all button. It forwards
 * each choice to the card list holder's FilterByMana and marks the selected button by giving its
 * sprite zero alpha. Init must run first to store the holder and reset to the all state.
 */
using UnityEngine;

public class ManaPicker : MonoBehaviour {
    private CardListHolderBase manager;

    public ClickButtonSwitchableInt manaPickerAll;
    public ClickButtonSwitchableInt[] manaPickerItems;

    /// <summary>
    /// Item button i stands for mana index i + 1; ALL_MANA_INDEX means no filter.
    /// </summary>
    private int currentManaFilter = ALL_MANA_INDEX;
    public const int ALL_MANA_INDEX = -1;
    
    public void Init(CardListHolderBase mgr) {
        manager = mgr;
        currentManaFilter = ALL_MANA_INDEX;
        manaPickerAll.switchedState = true;
        manaPickerAll.GetComponent<SpriteRenderer>().color = new Color(255,255,255,0);
        for (int i = 0; i < manaPickerItems.Length; i++) {
            manaPickerItems[i].switchedState = false;
            manaPickerItems[i].GetComponent<SpriteRenderer>().color = new Color(255,255,255,255);
        }
    }

    public void ClickedManaItem(int manaIndex) {
        // Clicking the active filter again clears it: with filter 3, clicking 3 resets to all,
        // while clicking 2 switches the filter to 2 and marks item 1.
        if (manaIndex == currentManaFilter || manaIndex == ALL_MANA_INDEX) {
            currentManaFilter = ALL_MANA_INDEX;
        } else {
            currentManaFilter = manaIndex;
        }
        manager.FilterByMana(currentManaFilter);
        for (int i = 0; i < manaPickerItems.Length; i++) {
            manaPickerItems[i].switchedState = (currentManaFilter == (i + 1));
            if (manaPickerItems[i].switchedState == true) {
                manaPickerItems[i].GetComponent<SpriteRenderer>().color = new Color(255,255,255,0);
            } else {
                manaPickerItems[i].GetComponent<SpriteRenderer>().color = new Color(255,255,255,255);
            }
        }
        manaPickerAll.switchedState = currentManaFilter == ALL_MANA_INDEX;
        if (currentManaFilter == ALL_MANA_INDEX) {
            manaPickerAll.GetComponent<SpriteRenderer>().color = new Color(255,255,255,0);
        } else {
            manaPickerAll.GetComponent<SpriteRenderer>().color = new Color(255,255,255,255);
        }
    }
}
