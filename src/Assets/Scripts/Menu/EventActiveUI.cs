/*
 * Switches the active-event panel by event state: the entry panel before entering, a warlord or
 * deck picker during selection, hero and play panels while playing, and the hero panel alone when
 * finished. The two picker popups are created on first use, kept under this object and reused.
 * Their choices go back through SelectWarlord or SelectDeck, which close the popup, run a spinner
 * while the choice is saved, and refresh the event display when the save completes.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using System;

public class EventActiveUI : MonoBehaviour 
{
	public EventHeroUI eventHeroUI;
	public EnterEventUI enterEventUI;
	public PlayEventUI playEventUI; // Operations while playing
	[DelayedAssetType(typeof(SelectEventWarlord))]
	public DelayedAsset selectWarlordPopupPrefab;
	[DelayedAssetType(typeof(SelectEventDeck))]
	public DelayedAsset selectDeckPopupPrefab;

	public EventsMenuManager manager;
	private PlayerTimedEventData playerEventData;
	private SelectEventWarlord selectWarlordPopup;
	private SelectEventDeck selectDeckPopup;

	public void Setup(TimedEventMainData eventData, PlayerTimedEventData playerEventData, EventsMenuManager.ActiveEventState state)
	{
		this.playerEventData = playerEventData;
		// All three panels are hidden first, so a state that matches no branch leaves the panel
		// empty.
		eventHeroUI.gameObject.SetActive(false);
		enterEventUI.gameObject.SetActive(false);
		playEventUI.gameObject.SetActive(false);

		if(state == EventsMenuManager.ActiveEventState.NotEntered)
		{
			enterEventUI.gameObject.SetActive(true);
			enterEventUI.Setup(manager, eventData);
		}
		else if(state == EventsMenuManager.ActiveEventState.SelectWarlord)
		{
			DisplayChooseWarlord(eventData);
		}
		else if(state == EventsMenuManager.ActiveEventState.SelectDeck)
		{
			// In the deck-selection state the hero panel stays visible behind the deck picker.
			eventHeroUI.gameObject.SetActive(true);
			eventHeroUI.Setup(manager, eventData, playerEventData);
			DisplayChooseDeck(eventData);
		} else if(state == EventsMenuManager.ActiveEventState.Playing)
		{
			eventHeroUI.gameObject.SetActive(true);
			playEventUI.gameObject.SetActive(true);
			eventHeroUI.Setup(manager, eventData, playerEventData);
			playEventUI.Setup(manager, eventData, playerEventData);
		}
		else if(state == EventsMenuManager.ActiveEventState.Finished)
		{
			eventHeroUI.gameObject.SetActive(true);
			eventHeroUI.Setup(manager, eventData, playerEventData);
		}
	}

	private void DisplayChooseWarlord(TimedEventMainData eventData)
	{
		enterEventUI.gameObject.SetActive(false);
		// The popup is created only once, parented here at the local origin, and given the hero
		// panel as its start point and the manager's shade.
		if(selectWarlordPopup == null)
		{
			selectWarlordPopup = Instantiate(selectWarlordPopupPrefab.Load() as SelectEventWarlord);
			selectWarlordPopup.transform.parent = this.gameObject.transform;
			selectWarlordPopup.transform.localPosition = Vector3.zero;
			selectWarlordPopup.startPos = eventHeroUI.transform;
			selectWarlordPopup.shade = manager.shade;
		}

		// The open coroutine is started before Setup fills the popup, and the first step of the
		// coroutine runs at once.
		StartCoroutine(manager.OpenPopup(selectWarlordPopup));
		selectWarlordPopup.Setup(this, eventData, playerEventData);
	}

	public void SelectWarlord(RawCardScript heroSelected)
	{
		StartCoroutine(manager.ClosePopup(selectWarlordPopup));
		manager.blockingOverlay.StartSpinning(true, true ,true);
		int position = 0;
		// Index 2 or higher sends position 1. Indices 0 and 1, or an id not in the list (-1), send
		// position 0.
		if(playerEventData.SelectableHeroes.IndexOf(heroSelected.uniqueId) > 1)
			position = 1;
		// The spinner stops and the display refreshes only inside the completion callback.
		manager.playerData.SelectEventWarlord(heroSelected.uniqueId, position, ()=>{
			manager.blockingOverlay.StopSpinning();
			manager.RefreshEventDisplay();
		});
	}

	public void DisplayChooseDeck(TimedEventMainData eventData)
	{
		enterEventUI.gameObject.SetActive(false);
		if(selectDeckPopup == null)
		{
			selectDeckPopup = Instantiate(selectDeckPopupPrefab.Load() as SelectEventDeck);
			selectDeckPopup.transform.parent = this.gameObject.transform;
			selectDeckPopup.transform.localPosition = Vector3.zero;
			selectDeckPopup.startPos = eventHeroUI.transform;
			selectDeckPopup.shade = manager.shade;
		}
		
		StartCoroutine(manager.OpenPopup(selectDeckPopup));
		selectDeckPopup.Setup(this, eventData, playerEventData);
	}

	public void SelectDeck(string deckSelected)
	{
		StartCoroutine(manager.ClosePopup(selectDeckPopup));
		manager.blockingOverlay.StartSpinning(true, true ,true);
		// Handles the deck choice the same way as the warlord choice: the spinner runs until the
		// save callback refreshes the display.
		manager.playerData.SelectEventDeck(deckSelected, ()=>{
			manager.blockingOverlay.StopSpinning();
			manager.RefreshEventDisplay();
		});
	}
}
