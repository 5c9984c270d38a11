/*
 * Shows one series of balance changes: the message, one slot per changed card, and a button
 * labelled OK on the last series or Next otherwise. Each change is drawn into the card slot or the
 * ability slot at its own index, by whether the card is a hero, a hero trait or another type, and
 * both slot rows are then centred on zero. OK or Cancel passes true or false to the callback
 * stored by ShowBalanceChanges, which must run first.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

public class BalanceChangesPopup : PopupMenu
{
    public TextMeshPro messageText;
    public ButtonSounds buttonSound;
    public RebalancedCardDisplay[] cardSlots;
    public RebalancedSkillSlot[] abilitySlots;

    public ClickButtonNavigationSwitchable button;

    /// <summary>
    /// Callback given to ShowBalanceChanges and called by the click handlers.
    /// </summary>
    private Action<bool> result = null;

    public void ShowBalanceChanges(BalanceNewsDataDisplay newsData, GameMenuManager manager, Action<bool> callback)
    {
        Debug.Log("ShowBalanceChanges, lastSeries = " + newsData.lastSeries);
        result = callback;
        if (messageText != null)
        {
            messageText.text = newsData.message;
            messageText.gameObject.SetActive(true);
        }
        // All slots are hidden first, so slots from a previous series do not stay visible.
        ClearSlots();

        if (newsData.balanceChangeSeries != null)
            DisplayChangeSeries(newsData.balanceChangeSeries, manager);

        if (newsData.lastSeries)
            button.buttonText.GetComponent<Localize>().SetTerm("MainMenu/General/OK");
        else
            button.buttonText.GetComponent<Localize>().SetTerm("MainMenu/General/Next");
    }

    void ClearSlots()
    {
        for (int i = 0; i < cardSlots.Length; i++)
            cardSlots[i].gameObject.SetActive(false);
        for (int i = 0; i < abilitySlots.Length; i++)
            abilitySlots[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// Change i uses slot i in one of the rows, and an empty card id leaves its slot hidden. Slots
    /// are spaced 4.7 (cards) or 5.8 (abilities) apart, and the first sits at
    /// -(spacing/2)*(changes-1); with 3 changes, the cards sit at -4.7, 0 and 4.7. Every slot is
    /// positioned, including hidden ones past the change count.
    /// </summary>
    void DisplayChangeSeries(BalanceChangeSeriesData changeSeries, GameMenuManager manager)
    {
        for (int i = 0; i < changeSeries.balanceChanges.Count; i++)
        {
            if (!string.IsNullOrEmpty(changeSeries.balanceChanges[i].ChangedCardId))
                DisplayChangeItem(changeSeries.balanceChanges[i], i, manager);
        }

        float x = 4.7f;
        float y = 0;
        float leftMost = -(x / 2) * (changeSeries.balanceChanges.Count - 1);
        for (int i = 0; i < cardSlots.Length; i++)
            cardSlots[i].transform.localPosition = new Vector2(leftMost + (i * x), y);

        x = 5.8f;
        leftMost = -(x / 2) * (changeSeries.balanceChanges.Count - 1);
        for (int i = 0; i < abilitySlots.Length; i++)
            abilitySlots[i].transform.localPosition = new Vector2(leftMost + (i * x), y);
    }

    void DisplayChangeItem(BalanceChangeItemData changedItem, int slotIndex, GameMenuManager manager)
    {
        // The card is matched by uniqueId in the full collection; a hero fills the ability slot
        // with its active ability, a hero trait fills it as a passive skill, and any other type
        // found fills the card slot.
        RawCardScript rawCard = manager.playerData.fullCardCollection.Find(x => x.uniqueId == changedItem.ChangedCardId);
        if (rawCard != null && rawCard.cardType != CardTypeOptions.Hero && rawCard.cardType != CardTypeOptions.HeroTrait)
        {
            cardSlots[slotIndex].SetRawCardData(rawCard, manager.cardSprites);
            cardSlots[slotIndex].DisplayChanges(changedItem.statsChanged);
            cardSlots[slotIndex].gameObject.SetActive(true);
        }
        else if (rawCard == null)
        {
            Debug.LogError("Can't DisplayChangeItem for ChangedCardId " + changedItem.ChangedCardId);
        }
        else if (rawCard.cardType == CardTypeOptions.Hero)
        {
            int abilityIndex = 0;
            if (changedItem.statsChanged.Contains(BalanceChangeType.activeAbility1))
                abilityIndex = 0;
            if (changedItem.statsChanged.Contains(BalanceChangeType.activeAbility2))
                abilityIndex = 1;
            if (changedItem.statsChanged.Contains(BalanceChangeType.activeAbility3))
                abilityIndex = 2;
            Debug.Log("Display active ability " + abilityIndex);

            abilitySlots[slotIndex].SetupActiveAbility(rawCard, null);
            abilitySlots[slotIndex].SetupUnlockLevel(rawCard.activeAbility.minHeroLevel);
            abilitySlots[slotIndex].DisplayChanges(changedItem.statsChanged);
            abilitySlots[slotIndex].gameObject.SetActive(true);
        }
        else
        {
            abilitySlots[slotIndex].SetupPassiveSkill(rawCard);
            abilitySlots[slotIndex].DisplayChanges(changedItem.statsChanged);
            abilitySlots[slotIndex].gameObject.SetActive(true);
        }
    }

    #region Clicks

    public void OnOkClick()
    {
        result(true);
    }

    public void OnCancelClick()
    {
        result(false);
    }

    #endregion

    #region Audio

    /// <summary>
    /// Plays the configured button sound through audioSource, which is not declared in this class;
    /// nothing plays if either one is missing.
    /// </summary>
    public void PlayButtonSound()
    {
        SoundAsset sound = GameStaticData.GetStaticSound(buttonSound);
        if (audioSource != null && sound != null)
            audioSource.PlayOneShot(sound.clip, sound.volume);
    }

    #endregion
}
