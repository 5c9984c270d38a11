/*
 * Shows one cosmetic reward as a card. SetRawCardData stores the item, hides each optional
 * element, turns on only what the item's type needs, and fills localized type, name and
 * description text. Touches reach the caller through the callback passed to SetupCollider, which
 * also records the collider size that ColliderBigSize restores. A side description panel slides
 * out with a DOTween move that HideDescription can stop.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class BasicCosmeticUI : MonoBehaviour, ItemUiInterface 
{
	public SpriteRenderer badgeImage;
    public SpriteRenderer cardFrame;
    public SpriteRenderer cosmeticBg;
    public TextMeshPro warcryText;
    public GameObject warlordChatGroup;
    public TextMeshPro warlordChatText;
    public SpriteRenderer cardLight;
    public SpriteRenderer descriptionHolder;
    public TextMeshPro cosmeticTypeText;
    public TextMeshPro cosmeticNameText;
    public TextMeshPro descriptionText;
    public TextMeshPro changedAmountText;
    /// <summary>
    /// SetRawCardData sets this. cardRarity and cardType read through it, so that call must run
    /// first.
    /// </summary>
    public CosmeticItem itemData { get; private set; }
    public int cardRarity { get { return itemData.cardRarity; } }
    public CosmeticType cardType { get { return itemData.type; } }
    protected System.Action<GameObject> callback;
    /// <summary>
    /// The BoxCollider2D size captured in SetupCollider, so that ColliderBigSize(false) can undo
    /// the enlarged size.
    /// </summary>
    private Vector2 colliderSize;
    /// <summary>
    /// The running slide of the description panel, kept so that HideDescription can stop it.
    /// </summary>
    private Tweener descriptionMove;
    public virtual ObtainableItemType GetItemType() 
    {
		return ObtainableItemType.cosmetic;
	}
    public virtual void SetRawCardData(CosmeticItem item, CardSprites cardSprites)
    {
        itemData = item;
        // Hides anything left over from a previous item. The default background set next stays for
        // badge and quote items and is replaced for cardback and warlordChat.
        resetAll();
        cosmeticBg.sprite = cardSprites.cosmeticBg;
        switch (item.type)
        {
            case CosmeticType.badge:
                badgeImage.sprite = item.cosmeticSprite;
                badgeImage.gameObject.SetActive(true);
                break;
            case CosmeticType.cardback:
                cosmeticBg.sprite = item.cosmeticSprite;
                break;
            case CosmeticType.quote:
                warcryText.SetTerm("Chat_Messages/warcry-" + item.uniqueId);
                warcryText.gameObject.SetActive(true);
                break;
            case CosmeticType.warlordChat:
                // Looks up the hero by the item's associatedWarlord id and uses its card art as
                // the background. The chat term is built from that id and the chat number cast to
                // int.
                RawCardScript warlordCard = PlayerDataManager.singletonManager.fullHeroCollection.Find(
                    x => x.uniqueId == item.associatedWarlord);
                warlordChatText.SetTerm("Chat_Messages/" + item.associatedWarlord + "-Chat" + (int)item.associatedWarlordChatNumber);
                cosmeticBg.sprite = warlordCard.cardSprite;
                warlordChatGroup.SetActive(true);
                break;
        }
        cosmeticTypeText.text = I2.Loc.LocalizationManager.GetTranslation("MainMenu/Cosmetics/Name-" + item.type);
        cosmeticNameText.SetTerm("Cosmetic_Name/" + item.uniqueId);

        // If the cosmetic-specific translation is empty, only the generic type description is
        // shown. Otherwise the specific text comes first and the type text follows on a new line.
        if (string.IsNullOrEmpty(I2.Loc.LocalizationManager.GetTranslation("Cosmetic_Description/" + item.uniqueId))) 
        {
            //This one has no specific description
            descriptionText.text = I2.Loc.LocalizationManager.GetTranslation("MenuShop/ItemTypeDesc/" + item.type);
        }
        else
        {
            descriptionText.text = I2.Loc.LocalizationManager.GetTranslation("Cosmetic_Description/" + item.uniqueId) + "\n" +
                 I2.Loc.LocalizationManager.GetTranslation("MenuShop/ItemTypeDesc/" + item.type);
        }
        cardFrame.color = cardSprites.GetRarityColor(item.cardRarity); 
    }
    /// <summary>
    /// Replaces the combined text with only the cosmetic-specific part, dropping the type
    /// description that SetRawCardData appended.
    /// </summary>
    public void SetBaseDescriptionText() 
    {
        descriptionText.text = I2.Loc.LocalizationManager.GetTranslation("Cosmetic_Description/" + itemData.uniqueId);
    }
    public void SetLegionText()
    {
        cosmeticTypeText.text = I2.Loc.LocalizationManager.GetTranslation("MainMenu/Cosmetics/Name-legion");
    }
    private void resetAll()
    {
        badgeImage.gameObject.SetActive(false);
        warcryText.gameObject.SetActive(false);
        warlordChatGroup.SetActive(false);
        descriptionHolder.gameObject.SetActive(false);
        changedAmountText.gameObject.SetActive(false); 
    }

    public virtual void SetCardTransparency(float newAlpha)
    {
        SupportMethods.SetAllChildrenAlpha(this.gameObject, newAlpha);
    }

    public virtual void FadeCard(float newAlpha, float timeToFade)
    {
        SupportMethods.FadeAllChildren(this.gameObject, newAlpha, timeToFade);
    }

    public virtual void SetLayer(int layerNumber)
    {
        this.gameObject.layer = layerNumber;
        var children = this.gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            child.gameObject.layer = layerNumber;
        }
    }

    public void SetGemsChange(int coins, bool foldMessage)
    {
        changedAmountText.gameObject.SetActive(true);
        // The localized already-owned line is followed by +N and a TextMeshPro sprite tag. For
        // example, coins 50 gives a second line of +50 with the Gems icon.
        changedAmountText.text = I2.Loc.LocalizationManager.GetTranslation("MainMenu/General/AlreadyOwned") + "\n+" + coins.ToString() + " <sprite name=Gems>";
        if (foldMessage)
        {
            StartCoroutine(SetChangedAmountTextUp());
        }
    }


    /// <summary>
    /// Waits for the end of the frame, then moves the text to y -1.11 and keeps its x and z.
    /// resetAll only hides this text, so the moved position stays when the card is reused.
    /// </summary>
    System.Collections.IEnumerator SetChangedAmountTextUp()
    {
        yield return new WaitForEndOfFrame();
        changedAmountText.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(changedAmountText.gameObject.GetComponent<RectTransform>().localPosition.x, -1.11f, changedAmountText.gameObject.GetComponent<RectTransform>().localPosition.z);

    }


    /// <summary>
    /// Call this before ColliderBigSize. Until it runs, colliderSize holds a zero size, which
    /// ColliderBigSize(false) would apply.
    /// </summary>
    public void SetupCollider(System.Action<GameObject> callback)
	{
        base.gameObject.GetComponent<Collider2D>().enabled = true;
        this.callback = callback;
        colliderSize = this.gameObject.GetComponent<BoxCollider2D>().size;
    }

    public void DisableCollider()
	{
        base.gameObject.GetComponent<Collider2D>().enabled = false;
    }


    /// <summary>
    /// Does nothing until SetupCollider has supplied a callback, and then passes the card's own
    /// GameObject to it.
    /// </summary>
    void OnTouchUpAsButton(Vector2 originalTouchPosition)
	{
        if (callback != null) 
        {
            callback(gameObject);
        }		
	}

    public int GetRarity() 
    {
        return cardRarity;
    }

    public void ShowDescription(bool leftMove, bool skipDelay = false, System.Action done = null) 
    {
        descriptionHolder.gameObject.SetActive(true);
        // The panel starts again from the card's centre on each call. After a 0.2 s delay (none
        // with skipDelay) it eases over 0.2 s to x -2 or 2, and done runs only if the tween
        // completes.
        descriptionHolder.transform.localPosition = Vector2.zero;
        float moveValue = leftMove ? -2f : 2f;
        float delay = skipDelay ? 0 : 0.2f;
        descriptionMove = descriptionHolder.transform.DOLocalMoveX(moveValue, 0.2f).SetDelay(delay).SetEase(Ease.OutQuad).OnComplete(() => { if (done != null) done(); });
    }

    public void ShowDescriptionInmediate(bool leftMove) 
    {
        descriptionHolder.gameObject.SetActive(true);
        descriptionHolder.transform.localPosition = leftMove ? new Vector2(-2f, 0) : new Vector2(2f, 0);
    }

    public void HideDescription() 
    {
        descriptionHolder.gameObject.SetActive(false);
        if (descriptionMove != null)
        {
            // Kill does not complete the tween, so a done callback passed to ShowDescription is
            // not invoked when hiding interrupts the slide.
            descriptionMove.Kill();
        }
    }

	public void ColliderBigSize(bool value)
	{
        // True enlarges the touch area to 20 by 20, and false restores the size recorded by
        // SetupCollider.
        if (value)
            GetComponent<BoxCollider2D>().size = new Vector2(20, 20);
        else
            GetComponent<BoxCollider2D>().size = colliderSize;
    }

    public virtual void SetSortingLayer(string layerName) 
    {
        GameStaticData.SetSortingLayerRecursively(this.gameObject, layerName);
    }

    public virtual void SetDescSortingLayer(string layerName) 
    {
        GameStaticData.SetSortingLayerRecursively(descriptionHolder.gameObject, layerName);
    }
}
