/*
 * Shows the entry cost of a timed event and pays it in tickets, at either single or tenfold entry.
 * The two toggle clicks set isMultiplied and redraw the price and button. ClickEnter locks the
 * button and asks the player data to pay, with a success callback that refreshes the event screen.
 * Without an event, SetNoEvent disables entry and shows a message.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class EnterEventUI : MonoBehaviour 
{
	public TextMeshPro enterText;
	public ClickButtonNavigationSwitchable enterButton;
	public GameObject multipliedEntryText;
	public GameObject notMultipliedEntryText;
	public TextMeshPro multiplierDescText;

	private EventsMenuManager manager;
	private TimedEventMainData eventData;
	private bool isMultiplied;
	private int enterPrice;

	public void Setup(EventsMenuManager manager, TimedEventMainData eventData)
	{
		this.manager = manager;
		this.eventData = eventData;
		SetMultiplicator();
		ShowEntryPrice();
	}

	/// <summary>
	/// With no event data the base cost is taken as 1. The multiplied price is ten times the base,
	/// so a cost of 3 becomes 30.
	/// </summary>
	private void ShowEntryPrice()
	{
		int enter = (eventData != null) ? eventData.CostInGems : 1;
		int enterPrice = isMultiplied ? enter * 10 : enter;
		
		SetEntryButton(enterPrice, isMultiplied);
	}

	private void SetMultiplicator()
	{
		multipliedEntryText.gameObject.SetActive(isMultiplied);
		notMultipliedEntryText.gameObject.SetActive(!isMultiplied);
		// Setup calls ShowEntryPrice right after this method, and SetEntryButton's cost text
		// replaces the text written here.
		enterPrice = isMultiplied ? eventData.CostInGems * 10 : eventData.CostInGems;
		enterText.text = LocalizationManager.GetTranslation("MainMenu/Events/Enter") + " " + enterPrice + " <sprite name=Ticket>";
		enterButton.inactiveState = enterPrice > manager.playerData.playerTickets;
		
		multiplierDescText.gameObject.SetActive(isMultiplied); 
	}

	private void SetEntryButton(int enterPrice, bool multiplied)
	{
		enterText.text = LocalizationManager.GetTranslation("MainMenu/Events/EntryCost").Replace("{[COST]}", enterPrice.ToString());
		// The button goes inactive when the price exceeds the player's tickets, for example 30
		// against 25.
		enterButton.inactiveState = enterPrice > manager.playerData.playerTickets;
		
		multipliedEntryText.gameObject.SetActive(multiplied);
		notMultipliedEntryText.gameObject.SetActive(!multiplied); 
		
		multiplierDescText.gameObject.SetActive(multiplied);
	}

	// Click to pay the event entry
	public void ClickEnter()
	{
		// The button locks before the request, so another tap cannot start a second payment while
		// it is pending.
		enterButton.inactiveState = true;
		PayEventEntrance();
	}

	public void ClickOpenMult()
	{
		isMultiplied = true;		
		ShowEntryPrice();
	}

	public void ClickCloseMult()
	{
		isMultiplied = false;		
		ShowEntryPrice();
	}

	private void PayEventEntrance()
	{
		// Sends the entry count, 10 or 1, rather than a price. A failed payment reloads the game
		// through the manager's ReloadGame callback.
		int count = isMultiplied ? 10 : 1;
		manager.blockingOverlay.StartSpinning(true, true ,true);
		
		manager.playerData.PayEventEntrance(count, SuccessfullyPaidEventEntrance, manager.manager.ReloadGame);
	}
	private void SuccessfullyPaidEventEntrance()
	{
		manager.manager.blockingOverlay.StopSpinning();
		manager.manager.SetGemsAndMoney();
		manager.manager.PlaySound(MenuSounds.PayEventEntrance);
		manager.RefreshEventDisplay();
	}

	public void SetNoEvent()
	{
		DisableEnterButton();
		// The multiplier description's Localize component is reused to show the no-event message.
		Localize loc = multiplierDescText.GetComponent<Localize>();
		if(loc != null)
		{
			loc.SetTerm("MainMenu/Events/NoEvent");
			loc.gameObject.SetActive(true);
		}
	}

	private void DisableEnterButton()
	{
		enterButton.inactiveState = true;
		multipliedEntryText.gameObject.SetActive(false);
		notMultipliedEntryText.gameObject.SetActive(false);
	}
}
