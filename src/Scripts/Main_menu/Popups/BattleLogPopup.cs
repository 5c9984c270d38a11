/*
 * Fills a popup with one row for each battle log match in the manager's player data every time the
 * popup opens. It also plays a button sound and asks the manager to close it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleLogPopup : PopupMenu
{
    [SerializeField] BattleLogUIElement battlelogElementPrefab;
    [SerializeField] RectTransform battlelogContainer;

    public ButtonSounds buttonSound;

    GameMenuManager manager;

    /// <summary>
    /// Must run before the popup opens, because OnOpened reads player data through this manager.
    /// </summary>
    public void Setup(GameMenuManager manager)
    {
        this.manager = manager;
    }

    protected override void OnOpened()
    {
        FillInContainer(manager.playerData.battleLogData, battlelogContainer);

        base.OnOpened();
    }

    RectTransform CreateEntry(BattleLogMatch entry, Transform container, int index = -1)
    {
        BattleLogUIElement newPassReward = null;

        newPassReward = Instantiate(battlelogElementPrefab);
        newPassReward.gameObject.SetActive(true);
        newPassReward.transform.SetParent(container, false);
        newPassReward.transform.localScale = Vector3.one;
        // Places the row at the list position that the caller's counter passes in.
        newPassReward.transform.SetSiblingIndex(index);

        newPassReward.Initialize(manager, entry);

        return newPassReward.GetComponent<RectTransform>();
    }
    void FillInContainer(List<BattleLogMatch> entries, RectTransform container)
    {
        //clear existing container
        for (int i = 0; i < container.childCount; i++)
        {
            // Removes the rows from the previous opening so that entries are not listed twice.
            Destroy(container.GetChild(i).gameObject);
        }

        if (entries == null)
        {
            return;
        }

        int entryCounter = 0;
        foreach (BattleLogMatch entry in entries)
        {
            if (entry != null)
            {
                CreateEntry(entry, container, entryCounter);
            }
            // The counter goes up even for null entries, so later rows keep their positions in the
            // list.
            entryCounter++;
        }
    }

    public void PlayButtonSound()
    {
        SoundAsset sound = GameStaticData.GetStaticSound(buttonSound);

        // Plays nothing when there is no audio source or no sound set for this button.
        if (audioSource != null && sound != null)
        {
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    public void ClickCloseSettingsPopup()
    {
        manager.CloseBattleLogPopup(false);
    }
}
