/*
 * Drives the end-of-event reward panel, which switches between exclusive states: ticket refund,
 * run prize, guild prize, loading, and no prize with an OK button. Each Display method toggles the
 * shared text, ticket sprite and button objects. Both prize states go through UpdateEventPrizes,
 * which shows one crate button for the whole prize list, using the crate sprite of the first entry
 * and the summed quantity. The button's message is set to the name of the matching click handler.
 * A per-type flag lets each claim go through once per setup, passing the stored crate sprite index
 * back to the manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using I2.Loc;
using TMPro;

public class EventRewardsUI : MonoBehaviour
{
    /// <summary>
    /// Selects which claim path and flag the crate button is wired to.
    /// </summary>
    private enum PrizeType
    {
        RunPrize,
        GuildPrize
    }

    public ClickButtonNavigationSwitchableInt currentCratePrize;
    public CrateUI currentCratePrizeUI;
    public TextMeshPro totalVictoriesText;
    public TextMeshPro loadingText;
    public GameObject okButton;
    public SpriteRenderer ticketsSprite;
    public Sprite[] ticketSprites;

    public EventsMenuManager manager;

    /// <summary>
    /// Crate sprite index from the most recent setup, handed back to the manager when a prize is
    /// claimed.
    /// </summary>
    private int currentCrateSprite;

    /// <summary>
    /// Set when the button is wired for that prize type and cleared after the claim, so repeated
    /// clicks do nothing until the next setup.
    /// </summary>
    private bool arenaPrizeSetted;
    private bool guildPrizeSetted;

    public void DisplayCollectTickets(PlayerTimedEventData playerEventData)
    {
        totalVictoriesText.gameObject.SetActive(true);
        loadingText.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        ticketsSprite.gameObject.SetActive(true);
        // An AmountPaid of exactly 1 picks the first sprite and any other value picks the second,
        // so ticketSprites needs at least two entries.
        ticketsSprite.sprite = playerEventData.AmountPaid == 1 ? ticketSprites[0] : ticketSprites[1];

        currentCratePrize.gameObject.SetActive(false);
        totalVictoriesText.text = LocalizationManager.GetTranslation("MainMenu/Events/TicketsRefund");
    }

    public void DisplayCollectPrize(TimedEventMainData eventData, PlayerTimedEventData playerEventData)
    {
        totalVictoriesText.gameObject.SetActive(true);
        loadingText.gameObject.SetActive(false);
        ticketsSprite.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);

        // For example, a CurrentStage of 7 shows "7 " followed by the translated word and "!".
        totalVictoriesText.text = playerEventData.CurrentStage.ToString() + " " + LocalizationManager.GetTranslation("MainMenu/Events/Victories") + "!";

        UpdateEventPrizes(eventData, playerEventData.PrizeArray, PrizeType.RunPrize);
    }

    /// <summary>
    /// Unlike the run prize, the victories text stays hidden here.
    /// </summary>
    public void DisplayCollectGuildPrize(TimedEventMainData eventData, List<WinPrize> cratePrizes)
    {
        totalVictoriesText.gameObject.SetActive(false);
        loadingText.gameObject.SetActive(false);
        ticketsSprite.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);

        UpdateEventPrizes(eventData, cratePrizes, PrizeType.GuildPrize);
    }

    public void DisplayPrizeLoading()
    {
        totalVictoriesText.gameObject.SetActive(false);
        loadingText.gameObject.SetActive(true);
        currentCratePrize.gameObject.SetActive(false);
        ticketsSprite.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);

        loadingText.text = LocalizationManager.GetTranslation("MainMenu/General/Loading");
    }

    public void DisplayEventEndNoPrize()
    {
        totalVictoriesText.gameObject.SetActive(false);
        loadingText.gameObject.SetActive(false);
        currentCratePrize.gameObject.SetActive(false);
        ticketsSprite.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
    }

    private void UpdateEventPrizes(TimedEventMainData eventData, List<WinPrize> cratePrizes, PrizeType type)
    {
        // The first entry is only read when the list is non-empty. An empty list hides the button
        // and leaves both flags as they were.
        if (cratePrizes.Count > 0)
        {
            SetupCratePrizeButton(cratePrizes, manager.GetCrateSprite(eventData, cratePrizes[0].CrateId), type);
        }

        currentCratePrize.gameObject.SetActive(cratePrizes.Count > 0);
    }

    private void SetupCratePrizeButton(List<WinPrize> winPrizes, int crateSprite, PrizeType type)
    {
        currentCrateSprite = crateSprite;
        // The int index is cast to the CratePrizeSprite enum for the crate visual.
        currentCratePrizeUI.Setup(manager.manager.menuSprites, (CratePrizeSprite)crateSprite);

        // The two flags are set independently, but the button holds only one message, so the most
        // recent setup decides which handler a click reaches.
        switch (type)
        {
            case PrizeType.GuildPrize:
                currentCratePrize.message = "OnClickRewardGuild";
                guildPrizeSetted = true;
                break;
            default:
                currentCratePrize.message = "OnClickReward";
                arenaPrizeSetted = true;
                break;
        }

        // The quantities of all entries are summed, so quantities 2 and 1 show "x3"; a total of 1
        // or less shows no label.
        int count = 0;
        for (int i = 0; i < winPrizes.Count; i++)
        {
            count += winPrizes[i].PrizeQty;
        }

        currentCratePrize.buttonText.text = count > 1 ? "x" + count.ToString() : string.Empty;

        currentCratePrize.gameObject.SetActive(true);
        GameStaticData.SetSortingLayerRecursively(currentCratePrizeUI.gameObject, "Elements");
    }

    /// <summary>
    /// The button is hidden before claiming, and the flag is cleared, so a second click cannot
    /// claim the same prize again.
    /// </summary>
    public void OnClickReward(int param) {
        if (!arenaPrizeSetted)
            return;

        currentCratePrize.gameObject.SetActive(false);

        manager.ClaimReward(currentCrateSprite);
        arenaPrizeSetted = false;
    }

    public void OnClickRewardGuild(int param)
    {
        if (!guildPrizeSetted)
            return;

        currentCratePrize.gameObject.SetActive(false);

        manager.ClaimRewardGuild(currentCrateSprite);
        guildPrizeSetted = false;
    }

    /// <summary>
    /// The ticket sprite is hidden before the manager processes the refund.
    /// </summary>
    public void OnClickGetTickets()
    {
        ticketsSprite.gameObject.SetActive(false);

        manager.ClaimRefundTickets();
    }

    public void ClickOk()
    {
        okButton.gameObject.SetActive(false);
        manager.ResetEventData();
    }
}
