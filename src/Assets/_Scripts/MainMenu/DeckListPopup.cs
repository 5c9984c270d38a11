/*
 * Shows a deck's card list, with repeated cards merged into one row that carries a count. Clicking
 * a row opens an enlarged view of that card. Setup records the manager and background choice and
 * rebuilds the rows. OpenCard and ClickCloseBigDisplay share the showingBigCard flag, so only one
 * enlarged card is open at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class DeckListPopup : MonoBehaviour
{
	[SerializeField]
	private DeckListUIElement deckElementPrefab;


	[SerializeField]
	private RectTransform deckContainer;

	public TextMeshPro decknameText;
	public SpriteRenderer deckBg;
	public Sprite orangeSpriteBg;
	public DisplayCard bigCardDisplay;
	public Vector2 bigDisplayCardPos;
	public float bigDisplayCardSize;
	public bool showingBigCard;
	private GameMenuManager manager;
	private bool orangeBg;

	public void Setup ( List<RawCardScript> entries , GameMenuManager mgr , string deckname , bool orangeBgs = false )
	{
		manager = mgr;
        orangeBg = orangeBgs;
		decknameText.text = deckname;
        if (orangeBg)
        {
            deckBg.sprite = orangeSpriteBg;
        }
		deckContainer.gameObject.SetActive (true);
		FillInDeckContainer (  entries , deckContainer);
	}

	private void FillInDeckContainer ( List<RawCardScript> entries , RectTransform container )
	{
		if ( entries == null )
			return;

		// Unity's Destroy is deferred to the end of the frame, so childCount does not change
		// during this loop and every old row is removed.
		for ( int i = 0 ; i < container.childCount ; i++ )
		{
			Destroy ( container.GetChild ( i ).gameObject );
		}
        int entryIndex = 0;
        List<int> cardInstances = new List<int>();
        List<RawCardScript> cardInstanceList = new List<RawCardScript>();
        // Counts duplicates while keeping the order of first appearance. For example, the entries
        // A, B, A become two rows: A with count 2, then B with count 1. cardInstances[i] holds the
        // count for cardInstanceList[i].
        foreach (RawCardScript card in entries)
        {
            if (cardInstanceList.Contains(card))
            {
                cardInstances[cardInstanceList.IndexOf(card)]++;
            }
            else
            {
                cardInstanceList.Add(card);
                cardInstances.Add(1);
            }
            
        }
        foreach (RawCardScript card in cardInstanceList)
        {
			CreateEntry ( card , container , cardInstances[entryIndex] , entryIndex);
			entryIndex++;
		}
	}

    private void CreateEntry(RawCardScript entry , Transform container, int count, int index = -1)
    {
        DeckListUIElement uiElem = null;

        uiElem = Instantiate(deckElementPrefab);
        uiElem.gameObject.SetActive(true);
        uiElem.transform.SetParent(container,false);
        uiElem.transform.localScale = new Vector3(0.23f, 0.23f, 0.23f);
        // The sibling index follows the order of first appearance. Initialize is told whether the
        // row is the first one (index 0).
        uiElem.transform.SetSiblingIndex(index);
        uiElem.Initialize(entry, this, entry.GetLocalizedCardName(), entry.manaCost, count, index==0, orangeBg);
	}

	public void OpenCard ( RawCardScript card )
	{
		// Ignores further clicks until ClickCloseBigDisplay clears the flag.
		if ( showingBigCard )
			return;
		showingBigCard = true;
		//display event
		StartCoroutine ( BigDisplayCardRoutine ( card ) );
	}

    IEnumerator BigDisplayCardRoutine(RawCardScript card)
    {
        CustomDebug.Log("starting coroutine to show bigDisplay for card " + card.cardName);
        float timeToMove = 0.2f;
        // Waits one frame before preparing the display.
        yield return 1;
        bigCardDisplay.manager = manager.GetBaseMenu();
        bigCardDisplay.transform.localScale = Vector3.one;
        bigCardDisplay.cardUi.SetRawCardData(card, manager.cardSprites);
        bigCardDisplay.PrepareDisplayEvents();
        bigCardDisplay.cardUi.HideDescription();
        bigCardDisplay.gameObject.SetActive(true);
        CustomDebug.Log("Finished preparing bigDisplayCard");
        bigCardDisplay.transform.DOMove(bigDisplayCardPos, timeToMove).SetEase(Ease.OutQuad); ;
        // The description appears only after the 0.2 s scale tween finishes.
        bigCardDisplay.transform.DOScale(Vector3.one * bigDisplayCardSize, timeToMove).SetEase(Ease.OutQuad).OnComplete(ShowDisplayCardDescription);        
        CustomDebug.Log("Finished moving bigDisplayCard into position");       
    }


    void ShowDisplayCardDescription ()
    {
        bigCardDisplay.FinishDisplaying(true);
    }


    public void ClickCloseBigDisplay()
    {
        bigCardDisplay.gameObject.SetActive(false);
        showingBigCard = false;
    }

    public void HideDeck (bool hide)
    {
        deckContainer.gameObject.SetActive(!hide);
    }
}
