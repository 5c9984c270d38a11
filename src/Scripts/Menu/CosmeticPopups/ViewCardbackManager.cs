/*
 * Runs a carousel for choosing among the player's owned cardbacks, showing the selected one in a
 * main slot with up to two neighbours on each side. Setup builds a sorted list of owned cardbacks,
 * points itemListIndex at the equipped one and fills the slots. The next and previous clicks start
 * a coroutine that tweens the slots one position, then snaps them back and shifts the sprites by
 * one index, so the slot objects stay put while the list moves through them. animFlag blocks
 * further clicks until the tweens complete. After each step the newly centred cardback is applied
 * and the deck-link toggle is refreshed.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TMPro;
using I2.Loc;
using System;
using System.Collections.Generic;

public class ViewCardbackManager : MonoBehaviour
{

	public ProfilePopup manager;

	public SpriteRenderer characterMain;
	public SpriteRenderer characterLeft1;
	public SpriteRenderer characterLeft2;
	public SpriteRenderer characterRight1;
	public SpriteRenderer characterRight2;
	public SpriteRenderer characterLeft1Frame;
	public SpriteRenderer characterLeft2Frame;
	public SpriteRenderer characterRight1Frame;
	public SpriteRenderer characterRight2Frame;
	public TextMeshPro cosmeticNumberText;
	public Sprite dummyCharacter;

	public float fadeTime;

	public float timeToMoveOnce = 0.3f;
	public float timeToMoveTwice = 0.2f;

	public Vector3 mainCharStartPos;
	public Vector3 mainCharEndPos;
	public float mainCharStartScale;
	public float mainCharEndScale;

	public TextMeshPro counterText;
	public ToggleDisplay linkButton;

	/// <summary>
	/// Owned cardbacks sorted by cosmeticNumber; rebuilt on every Setup.
	/// </summary>
	private List<CosmeticItem> cardbackCollection;
	/// <summary>
	/// Index of the cardback in the main slot; the side slots show the entries one and two places
	/// before and after it.
	/// </summary>
	private int itemListIndex;
	/// <summary>
	/// True from the start of a rotation until FinishedAnim runs on the last tween's completion;
	/// the click handlers return early while it is set, and the rotation coroutines poll it.
	/// </summary>
	private bool animFlag;
	private float originXdescription;
	private Tweener descriptionTween;

    /// <summary>
    /// Both properties reach through the popup's manager on every access, so they read the current
    /// player data each time.
    /// </summary>
    private CosmeticsData cosmeticsData { get { return manager.manager.playerData.cosmeticsData; } }
    private CardDeck currentDeck { get { return manager.manager.playerData.currentPlayerDeck; } }


	public void Setup(){
		Debug.Log("Opening choose hero window");
        cardbackCollection = getCardbacks();

        // Selects the entry whose uniqueId matches the equipped cardback; with duplicates the last
        // match wins, and with no match itemListIndex keeps whatever value it already had (0 on
        // first use).
        for (int i = 0; i < cardbackCollection.Count; i ++)
        {
            if (cosmeticsData.currentCardback == cardbackCollection[i].uniqueId)
            {
                itemListIndex = i;
            }

        }
			
		UpdateImages();


        UpdateLinkButton();
    }

    /// <summary>
    /// Filters ownedCosmetics down to cardbacks and sorts them ascending by cosmeticNumber, so the
    /// carousel order follows the displayed numbers; List.Sort is not stable, so items sharing a
    /// number may come out in either order.
    /// </summary>
    private List<CosmeticItem> getCardbacks()
    {
        List<CosmeticItem> cardbackCollection = new List<CosmeticItem>();
        for (int i = 0; i < manager.manager.playerData.ownedCosmetics.Count; i ++)
        {
            if (manager.manager.playerData.ownedCosmetics[i].type == CosmeticType.cardback)
            {
                cardbackCollection.Add(manager.manager.playerData.ownedCosmetics[i]);
            }
        }
        cardbackCollection.Sort((CosmeticItem x, CosmeticItem y) =>
        {
            return x.cosmeticNumber.CompareTo(y.cosmeticNumber);
        });
        return cardbackCollection;
    }


    private void UpdateImages(){
        
        // Guarded so the main slot is left unchanged when the index is past the end of the list.
        if (cardbackCollection != null && cardbackCollection.Count > itemListIndex) {
            characterMain.sprite = cardbackCollection [itemListIndex].cosmeticSprite;
            cosmeticNumberText.text = cardbackCollection[itemListIndex].cosmeticNumber.ToString();
        } 


        // Each side slot takes the neighbouring entry when it exists and dummyCharacter otherwise;
        // its frame is shown only when the slot ends up with a non-null sprite, so an unassigned
        // dummyCharacter hides the frames at the ends of the list.
        characterLeft1.sprite = Left1Available () ? cardbackCollection [itemListIndex - 1].cosmeticSprite : dummyCharacter; 
        characterLeft1Frame.gameObject.SetActive (characterLeft1.sprite != null);
        characterLeft2.sprite = Left2Available () ? cardbackCollection [itemListIndex - 2].cosmeticSprite : dummyCharacter;
        characterLeft2Frame.gameObject.SetActive (characterLeft2.sprite != null);
        characterRight1.sprite = Right1Available () ? cardbackCollection [itemListIndex + 1].cosmeticSprite : dummyCharacter;
        characterRight1Frame.gameObject.SetActive (characterRight1.sprite != null);
        characterRight2.sprite = Right2Available () ? cardbackCollection [itemListIndex + 2].cosmeticSprite : dummyCharacter;
        characterRight2Frame.gameObject.SetActive (characterRight2.sprite != null);

        // The counter is one-based: index 2 in a list of 5 shows the translated label followed by
        // 3/5.
        counterText.text = LocalizationManager.GetTermTranslation("MainMenu/Profile/ChooseCardback") + " " + (itemListIndex + 1).ToString() + "/" + cardbackCollection.Count.ToString();
    }

	/// <summary>
	/// Confirming only closes the profile popup, because the cardback is already applied each time
	/// the carousel moves.
	/// </summary>
	public void ClickChosenCardback(){
		if (animFlag) {
			return;
		}

		manager.manager.PlaySound(MenuSounds.holoButton);
		manager.ClickCloseProfilePopup();
	}

	public void ClickNextCardback(){
		if (animFlag) {
			return;
		}
		// A right neighbour must exist here, because the rotation coroutine increments the index
		// without checking.
		if (! Right1Available()) {
			return;
		}
		StartCoroutine(RotateForward(timeToMoveOnce));
	}

	public void ClickPreviousCardback(){
		if (animFlag) {
			return;
		}
		if (! Left1Available()) {
			return;
		}
		StartCoroutine (RotateBack (timeToMoveOnce));
	}

    /// <summary>
    /// The toggle is on when the equipped cardback is the one stored on the current deck.
    /// </summary>
    private void UpdateLinkButton()
    {
        linkButton.gameObject.SetActive(true);
        UpdateToggleButton(linkButton, cosmeticsData.currentCardback == currentDeck.cardbackId);
    }

    private void UpdateToggleButton(ToggleDisplay button, bool toggleOn)
    {
        string displayText = toggleOn ? "MainMenu/Profile/YES" : "MainMenu/Profile/NO";
        Sprite displaySprite = toggleOn ? manager.manager.menuSprites.onSprite : manager.manager.menuSprites.offSprite;
        button.Setup(toggleOn, displayText, displaySprite);
    }

    public void OnLinkClick()
    {
        // toggled holds the state before this click: a linked deck is unlinked by clearing its
        // cardbackId, otherwise the equipped cardback is linked to it.
        if (linkButton.toggled) //going off
        {
            currentDeck.cardbackId = string.Empty;
        }
        else
        {
            currentDeck.cardbackId = cosmeticsData.currentCardback;
        }

        UpdateLinkButton();
        // The deck is marked unsynced before the upload, and no completion callback is passed.
        currentDeck.syncedToServer = false;
        manager.manager.playerData.UploadUnsyncedDeck(currentDeck, null);
    }

    /// <summary>
    /// These four checks bound the neighbour indices; with 5 cardbacks and itemListIndex 2 all four
    /// are true, while at index 3 Right2Available fails because 3 &lt; 5 - 2 is false.
    /// </summary>
    private bool Left1Available () { 
		return itemListIndex > 0; 
	}
	
	private bool Left2Available () { 
		return itemListIndex > 1; 
	}
	
	private bool Right1Available(){
		return itemListIndex < cardbackCollection.Count - 1;
	}
	
	private bool Right2Available(){ 
		return itemListIndex < cardbackCollection.Count - 2;
	}

	/// <summary>
	/// Advances one entry: the main slot glides into the left1 slot, right1 moves into the main
	/// position at main scale, and right2 fades from zero alpha to 0.1 while moving into right1;
	/// left2 is not tweened. Slot positions and scales are captured first so that everything can be
	/// snapped back once the tweens end.
	/// </summary>
	private IEnumerator RotateForward(float timeToMove){
        linkButton.gameObject.SetActive(false);

        Vector3 left1originalPos = characterLeft1.transform.position;
		Vector3 left2originalPos = characterLeft2.transform.position;
		Vector3 right1originalPos = characterRight1.transform.position;
		Vector3 right2originalPos = characterRight2.transform.position;
		Vector3 left1originalScale = characterLeft1.transform.localScale;
		Vector3 left2originalScale = characterLeft2.transform.localScale;
		Vector3 right1originalScale = characterRight1.transform.localScale;
		Vector3 right2originalScale = characterRight2.transform.localScale;

		SupportMethods.SetSpriteAlpha(characterRight2, 0);
		SupportMethods.SetSpriteAlpha(characterRight2Frame, 0);

		// Set before the tweens start so that clicks arriving during the animation are ignored;
		// only the right2 scale tween carries the completion callback that clears it.
		animFlag = true;
		characterRight2.DOFade(0.1f, timeToMove);
		characterRight2Frame.DOFade(0.1f, timeToMove);
		characterMain.transform.DOMove(left1originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft1.transform.DOMove(left2originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterRight1.transform.DOMove(mainCharEndPos, timeToMove).SetEase(Ease.InOutCubic);
		characterRight2.transform.DOMove(right1originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterMain.transform.DOScale(left1originalScale, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft1.transform.DOScale(left2originalScale, timeToMove).SetEase(Ease.InOutCubic);
		characterRight1.transform.DOScale(Vector3.one * mainCharEndScale, timeToMove).SetEase(Ease.InOutCubic);
		characterRight2.transform.DOScale(right1originalScale, timeToMove).SetEase(Ease.InOutCubic).OnComplete(FinishedAnim);

		// Polls every 0.1 seconds, so the sprite swap can come up to about that long after the
		// tweens finish.
		while (animFlag) {
			yield return new WaitForSeconds (0.1f);
		}

		// UpdateImages shifts the sprites by one, and snapping every slot back afterwards makes
		// the moved images appear to stay where the tween left them, leaving the slots ready for
		// the next step.
		itemListIndex += 1;
		UpdateImages ();
		characterMain.transform.position = mainCharEndPos;
		characterMain.transform.localScale = Vector3.one * mainCharEndScale;
		characterLeft1.transform.position = left1originalPos;
		characterLeft1.transform.localScale = left1originalScale;
		characterLeft2.transform.position = left2originalPos;
		characterLeft2.transform.localScale = left2originalScale;
		characterRight1.transform.position = right1originalPos;
		characterRight1.transform.localScale = right1originalScale;
		characterRight2.transform.position = right2originalPos;
		characterRight2.transform.localScale = right2originalScale;


		// Applies the newly centred cardback; the link button hidden at the start of the rotation
		// is shown again only through this call.
		SetCardback (itemListIndex);
	}

	/// <summary>
	/// Mirror of RotateForward: main goes to right1, left1 to the main position at main scale,
	/// left2 fades in and moves to left1, and right1 moves to right2; right2 is not tweened, and
	/// the right1 scale tween carries the completion callback.
	/// </summary>
	private IEnumerator RotateBack(float timeToMove){
        linkButton.gameObject.SetActive(false);

        Vector3 left1originalPos = characterLeft1.transform.position;
		Vector3 left2originalPos  = characterLeft2.transform.position;
		Vector3 right1originalPos = characterRight1.transform.position;
		Vector3 right2originalPos = characterRight2.transform.position;
		Vector3 left1originalScale = characterLeft1.transform.localScale;
		Vector3 left2originalScale = characterLeft2.transform.localScale;
		Vector3 right1originalScale = characterRight1.transform.localScale;
		Vector3 right2originalScale = characterRight2.transform.localScale;

		SupportMethods.SetSpriteAlpha(characterLeft2, 0);
		SupportMethods.SetSpriteAlpha(characterLeft2Frame, 0);

		animFlag = true;
		characterLeft2.DOFade(0.1f, timeToMove);
		characterLeft2Frame.DOFade(0.1f, timeToMove);
		characterMain.transform.DOMove(right1originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft1.transform.DOMove(mainCharEndPos, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft2.transform.DOMove(left1originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterRight1.transform.DOMove(right2originalPos, timeToMove).SetEase(Ease.InOutCubic);
		characterMain.transform.DOScale(right1originalScale, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft1.transform.DOScale(Vector3.one * mainCharEndScale, timeToMove).SetEase(Ease.InOutCubic);
		characterLeft2.transform.DOScale(left1originalScale, timeToMove).SetEase(Ease.InOutCubic);
		characterRight1.transform.DOScale(right2originalScale, timeToMove).SetEase(Ease.InOutCubic).OnComplete(FinishedAnim);
		
		while (animFlag) {
			yield return new WaitForSeconds (0.1f);
		}

		itemListIndex -= 1;
		UpdateImages ();
		characterMain.transform.position = mainCharEndPos;
		characterMain.transform.localScale = Vector3.one * mainCharEndScale;
		characterLeft1.transform.position = left1originalPos;
		characterLeft1.transform.localScale = left1originalScale;
		characterLeft2.transform.position = left2originalPos;
		characterLeft2.transform.localScale = left2originalScale;
		characterRight1.transform.position = right1originalPos;
		characterRight1.transform.localScale = right1originalScale;
		characterRight2.transform.position = right2originalPos;
		characterRight2.transform.localScale = right2originalScale;

		SetCardback (itemListIndex);
	}

	/// <summary>
	/// Acts only when the index is in range and the cardback differs from the equipped one: it
	/// tells the popup first, then records the id in cosmeticsData and refreshes the link toggle,
	/// which also reactivates the link button.
	/// </summary>
	private void SetCardback(int index){
		if (cardbackCollection != null && cardbackCollection.Count > index) {
			if (cosmeticsData.currentCardback != cardbackCollection[index].uniqueId)
			{
				manager.setNewCardback (cardbackCollection [index].uniqueId);
                cosmeticsData.currentCardback = cardbackCollection[index].uniqueId;
                UpdateLinkButton();
            }
		}
	}

	/// <summary>
	/// Completion callback of the last tween in each rotation; clearing the flag releases the
	/// waiting coroutine.
	/// </summary>
	private void FinishedAnim(){
		animFlag = false;
	}
}
