/*
 * Shows a currency reward as a card, choosing the background from the currency type and amount and
 * filling the name, amount and optional description text. Touch, collider and description-panel
 * handling match the cosmetic card. SetGemsChange does nothing, GetRarity returns 0, and the
 * description panel opens only when Setup left text in it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class CurrencyUI : MonoBehaviour, ItemUiInterface
{
    public SpriteRenderer bg;
    public TextMeshPro nameText;
    public TextMeshPro amountText;
    public SpriteRenderer descriptionHolder;
    public TextMeshPro descriptionText;
    protected System.Action<GameObject> callback;
    private Vector2 colliderSize;
    private Tweener descriptionMove;

    public virtual ObtainableItemType GetItemType()
    {
        return ObtainableItemType.currency;
    }

    public virtual void Setup(CurrencyItem item, CardSprites cardSprites, bool showCurrencyDesc)
    {
        bg.sprite = cardSprites.GetCurrencyBg(item.currencyType, item.amount);
        nameText.text = item.GetLocalizedName();
        // Amounts of 2 or less show no number. For example, 2 gives an empty label while 3 shows
        // 3.
        amountText.text = item.amount > 2 ? item.amount.ToString() : string.Empty;
        // Leaving this text empty makes ShowDescription skip the panel later.
        descriptionText.text = showCurrencyDesc? I2.Loc.LocalizationManager.GetTranslation("MenuShop/ItemTypeDesc/" + item.currencyType) : string.Empty;
    }

    /// <summary>
    /// Only the background, name and amount change alpha; the description panel keeps its current
    /// alpha.
    /// </summary>
    public virtual void SetCardTransparency(float newAlpha)
    {
        SupportMethods.SetSpriteAlpha(bg, newAlpha);
        SupportMethods.SetTextAlpha(nameText, newAlpha);
        SupportMethods.SetTextAlpha(amountText, newAlpha);
    }

    public virtual void FadeCard(float newAlpha, float timeToFade)
    {
        bg.DOFade(newAlpha, timeToFade);
        nameText.DOFade(newAlpha, timeToFade);
        amountText.DOFade(newAlpha, timeToFade);
    }

    /// <summary>
    /// Sets the layer only on the root and these three objects.
    /// </summary>
    public virtual void SetLayer(int layerNumber)
    {
        this.gameObject.layer = layerNumber;
        bg.gameObject.layer = layerNumber;
        nameText.gameObject.layer = layerNumber;
        amountText.gameObject.layer = layerNumber;
    }

    /// <summary>
    /// Intentionally empty: currency cards show no already-owned amount.
    /// </summary>
    public void SetGemsChange(int coins, bool origPosition)
    {
    }

    public int GetRarity()
    {
        return 0;
    }

    public void SetupCollider(System.Action<GameObject> callback)
    {
        Collider2D collider = this.gameObject.GetComponent<Collider2D>();
        if(collider != null)
        {
            collider.enabled = true;
        }

        this.callback = callback;
        // This size is recorded for ColliderBigSize(false); calling that before this method would
        // apply a zero size.
        colliderSize = this.gameObject.GetComponent<BoxCollider2D>().size;
    }

    public virtual void SetSortingLayer(string layerName)
    {
        GameStaticData.SetSortingLayerRecursively(this.gameObject, layerName);
    }

    public void DisableCollider()
    {
        base.gameObject.GetComponent<Collider2D>().enabled = false;
    }

    void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if (callback != null)
        {
            callback(gameObject);
        }
    }

    public void ColliderBigSize(bool value)
    {
        if (value)
            GetComponent<BoxCollider2D>().size = new Vector2(20, 20);
        else
            GetComponent<BoxCollider2D>().size = colliderSize;
    }

    public void ShowDescription(bool leftMove, bool skipDelay = false, System.Action done = null)
    {
        // With no description text, the panel is hidden and done runs at once, so callers waiting
        // on done still continue.
        if (!string.IsNullOrEmpty(descriptionText.text))
        {
            descriptionHolder.gameObject.SetActive(true);
            descriptionHolder.transform.localPosition = Vector2.zero;
            float moveValue = leftMove ? -2f : 2f;
            float delay = skipDelay ? 0 : 0.2f;
            descriptionMove = descriptionHolder.transform.DOLocalMoveX(moveValue, 0.2f).SetDelay(delay).SetEase(Ease.OutQuad).OnComplete(() => { if (done != null) done(); });
        }
        else
        {
            descriptionHolder.gameObject.SetActive(false);
            if (done != null) done();
        }
    }
    public void HideDescription()
    {
        descriptionHolder.gameObject.SetActive(false);
        if (descriptionMove != null)
        {
            // Stops the slide without completing it, so the done callback of an interrupted
            // ShowDescription is not run.
            descriptionMove.Kill();
        }
    }
}
