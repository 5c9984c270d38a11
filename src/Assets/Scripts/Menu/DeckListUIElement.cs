/*
 * Runs one row of a deck list that shows a card's name, mana cost and copy count, and opens the
 * card large while the row is held. The pointer handlers record when a press starts and clear it
 * on release or exit. Each frame, Update turns a press held over 0.3 s into a call to the
 * DeckListPopup's OpenCard, and calls ClickCloseBigDisplay once the hold ends. Rows scrolled
 * outside the Y thresholds ignore pointer input.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;


// To be able to have pressed animation and display card big when the button is held down
public class DeckListUIElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	[SerializeField]
	private TextMeshProUGUI cardNameText;
	[SerializeField]
	private TextMeshProUGUI manaCostText;
	[SerializeField]
	private TextMeshProUGUI multipleCopiesText;
	[SerializeField]
	private Image bg;
	public Sprite[] itemBGs;

	private RawCardScript	cardScript;
	private bool			clickedFlag;
	private float			clickedTime;
	private bool			displayingCardFlag;
	public float			yMinThreshold;
	public float			yMaxThreshold;
	private bool			itemColliding = true;
	private DeckListPopup	manager;

	/// <summary>
	/// The orange flag picks background 0 or 2, so itemBGs needs at least three sprites. A hero row
	/// then overrides it with sprite 1 and hides the mana cost.
	/// </summary>
	public void Initialize(RawCardScript cs, DeckListPopup mgr, string name, int mana, int copies, bool isHero, bool isOrange)
	{
		cardNameText.text = name;
		manaCostText.text = mana.ToString();
		multipleCopiesText.text = "x" + copies;
		multipleCopiesText.gameObject.SetActive(copies > 1);
	    cardScript = cs;
	    bg.sprite = itemBGs[isOrange ? 2:0];
		manaCostText.gameObject.SetActive(true);
	    if(isHero)
	    {
		    bg.sprite = itemBGs[1];
		    manaCostText.gameObject.SetActive(false);
	    }
	    manager = mgr;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if(!itemColliding) return;
	    clickedFlag=true;
		clickedTime = Time.time;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if(!itemColliding) return;
		// A release that ends a drag is ignored, so the press stays set until pointer exit or the
		// touch-pressed check clears it.
		if(eventData.dragging) return;
	    clickedFlag=false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(!itemColliding) return;
		clickedFlag = false;
	}

	void Update()
	{
		// Example: a press at 10.0 s opens the card on the first frame after 10.3 s. While the
		// hold lasts, OpenCard is called every frame.
		if(clickedFlag && (Time.time - clickedTime > 0.3f))
		{
			displayingCardFlag=true;
			manager.OpenCard(cardScript);
		}

		// He has lifted his finger / Let hover
		// Or has stopped holding 
		if(displayingCardFlag && (!TouchInputManager.touchPressed | !clickedFlag))
		{
			clickedFlag=false;
			displayingCardFlag=false;
			manager.ClickCloseBigDisplay();
		}

		// Disable not visible items
		if(itemColliding)
		{
			// Example with thresholds -3 and 3: y = 3.5 turns input off. It only comes back when y
			// is strictly between the thresholds, so y = 3 keeps it off.
			if(transform.position.y < yMinThreshold | transform.position.y > yMaxThreshold)
			{
				itemColliding = false;
			}
		}
		if(!itemColliding)
		{
			if(transform.position.y > yMinThreshold)
			{
				if(transform.position.y < yMaxThreshold)
				{
					itemColliding = true;
				}
			}
		}

	}
}
