/*
 * One row of the event deck list, showing a card's name, mana cost and copy count. It tracks
 * presses the same way as a hold-to-preview row. A press held over 0.3 s sets a displaying flag,
 * and the flag clears once the touch lifts or the press ends. Rows outside the Y thresholds ignore
 * pointer input.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class EventDeckUIElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	[SerializeField]
	private TextMeshProUGUI cardNameText;
	[SerializeField]
	private TextMeshProUGUI manaCostText;
	[SerializeField]
	private TextMeshProUGUI multipleCopiesText;
	
	private bool			clickedFlag;
	private float			clickedTime;
	private bool			displayingCardFlag;
	public float			yMinThreshold;
	public float			yMaxThreshold;
	private bool			itemColliding = true;

	public void Initialize(RawCardScript cs, SelectEventDeck mgr, string name, int mana, int copies)
	{
		cardNameText.text = name;
		manaCostText.text = mana.ToString();
		multipleCopiesText.text = "x" + copies;
		// The copy count appears only for two or more copies, for example "x2".
		multipleCopiesText.gameObject.SetActive(copies > 1);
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
	    clickedFlag=false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(!itemColliding) return;
		clickedFlag = false;
	}

	void Update()
	{
		// A press that began at 5.0 s sets the displaying flag on the first frame after 5.3 s.
		if(clickedFlag && (Time.time - clickedTime > 0.3f))
		{
			displayingCardFlag=true;
		}

		// He has lifted his finger / Let hover
		// Or has stopped holding 
		if(displayingCardFlag && (!TouchInputManager.touchPressed | !clickedFlag))
		{
			clickedFlag=false;
			displayingCardFlag=false;
		}

		// Disable not visible items
		if(itemColliding)
		{
			// Input turns off when y leaves the threshold range and turns back on only when y lies
			// strictly inside it, so a y equal to a threshold keeps it off.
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
