/*
 * Enlarged view of one card or cosmetic, for the collection view and the shop. The card UI, the
 * cosmetic UI and the trait-definitions panel are each instantiated on first access and parented
 * to this object; the panel is at half scale and offset to the right. Display happens in two
 * steps. A Prepare method sets the texts and sorting and hides the description before the move-in
 * animation, then a Finish method shows the description and, for cards, the traits panel. The shop
 * variants also fill the owned count and the price box from GameStaticData limits and prices and
 * the player's gems.
 */
using I2.Loc;
using UnityEngine;

using TMPro;

public class DisplayCard : MonoBehaviour
{
    /// <summary>
    /// Only its playerData is read here, for prefabs and the gem count.
    /// </summary>
    public BaseMenu manager;
    public GameObject traitsDefinitionPrefab;
    public TextMeshPro ownedText;
    public TextMeshPro priceInfoText;

    public GameObject priceButtonsBox;
    public ClickButtonNavigationSwitchable buyButton;

    private BasicCardUI _cardUI;
    public BasicCardUI cardUi
    {
        get
        {
            // Created on first access; later reads return the same instance.
            if (_cardUI == null)
            {
                _cardUI = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
                _cardUI.transform.SetParent(transform);
                _cardUI.transform.localScale = Vector3.one;
                _cardUI.transform.localPosition = Vector3.zero;
                _cardUI.HideDescription();
                _cardUI.SetLayer(20);
            }
            return _cardUI;
        }
    }

    private BasicCosmeticUI _cosmeticUI;
    public BasicCosmeticUI cosmeticUi
    {
        get
        {
            if (_cosmeticUI == null)
            {
                _cosmeticUI = Instantiate(manager.playerData.cosmeticUiPrefab.Load() as BasicCosmeticUI);
                _cosmeticUI.transform.SetParent(transform);
                _cosmeticUI.transform.localScale = Vector3.one;
                _cosmeticUI.transform.localPosition = Vector3.zero;
                _cosmeticUI.SetLayer(20);
            }
            return _cosmeticUI;
        }
    }


    private TraitDefinitionDisplay _cardToDisplayAbilities;
    private TraitDefinitionDisplay cardToDisplayAbilities
    {
        get
        {
            if (_cardToDisplayAbilities == null)
            {
                GameObject cardToDisplayAbilitiesObject = Instantiate(traitsDefinitionPrefab);
                _cardToDisplayAbilities = cardToDisplayAbilitiesObject.GetComponent<TraitDefinitionDisplay>();
                _cardToDisplayAbilities.transform.SetParent(transform);
                _cardToDisplayAbilities.transform.localScale = 0.5f * Vector3.one;
                _cardToDisplayAbilities.transform.localPosition = new Vector2(3.7f, 0f);
            }
            return _cardToDisplayAbilities;
        }
    }

    public void PrepareDisplay(int ownedCopies)
    {
        cardUi.HideDescription();
        ownedText.text = LocalizationManager.GetTranslation("MenuDeck/HUD/OwnedLabel") + " " + ownedCopies;
        // The owned label is filled in now but stays hidden until FinishDisplaying.
        ownedText.gameObject.SetActive(false);
        cardToDisplayAbilities.gameObject.SetActive(false);
        cardUi.SetSortingLayer("GameFX");
    }

    public void PrepareDisplayEvents()
    {
        cardUi.HideDescription();
        cardToDisplayAbilities.gameObject.SetActive(false);
        cardToDisplayAbilities.SetSortingLayer("Blocking");
        cardUi.SetSortingLayer("Blocking");
        cardUi.SetLayer(GameStaticData.SettingsLayer);
        cardUi.SetSortingOrder(100);
    }

    /// <summary>
    /// leftMove skips the traits panel and is passed on to ShowDescription.
    /// </summary>
    public void FinishDisplaying(bool leftMove = false)
    {
        if (ownedText != null)
        {
            ownedText.gameObject.SetActive(true);
        }

        if (!leftMove)
        {
            cardToDisplayAbilities.gameObject.SetActive(true);
            cardToDisplayAbilities.DisplayRawCardAbilities(cardUi.rawCardData, cardUi.descText.transform.position, 0.3f);
        }

        cardUi.ShowDescription(leftMove);
    }

    public void DisableBuyButton()
    {
        // Marks the first ClickButtonNavigationSwitchable found under the price box as inactive.
        priceButtonsBox.GetComponentInChildren<ClickButtonNavigationSwitchable>().inactiveState = true;
    }

    public void PrepareDisplayInShop(int ownedCopies, bool hideDesc = true)
    {
        if (hideDesc)
        {
            cardUi.HideDescription();
        }
        // Reads _cardUI directly, so the card UI must already exist. With hideDesc true, the
        // cardUi access above creates it; with false, an earlier access must have created it.
        int maxCopies = GameStaticData.GetMaxCopiesObtainableItem(_cardUI.rawCardData);
        SetOwnedCopies(ownedCopies, maxCopies);
        SetPriceBox(ownedCopies, maxCopies, GameStaticData.cardBuyValue[_cardUI.cardRarity], manager.playerData.playerGems);
        cardUi.SetSortingLayer("GameFX");
        cardUi.SetDescSortingLayer("Hand");
    }

    public void PrepareDisplayInShopCosmetic(bool owned, string type, bool hideDesc = true)
    {
        if (hideDesc)
        {
            cosmeticUi.HideDescription();
        }

        // A cosmetic counts as one copy with a cap of 1, so an owned cosmetic shows the max-items
        // message. Its price uses the same rarity table as cards, and _cosmeticUI must already
        // exist, just as _cardUI must for cards.
        int ownedCopies = owned ? 1 : 0;
        ownedText.gameObject.SetActive(false);
        SetPriceBox(ownedCopies, 1, GameStaticData.cardBuyValue[_cosmeticUI.cardRarity], manager.playerData.playerGems, type);
        cosmeticUi.SetSortingLayer("GameFX");
        cosmeticUi.SetDescSortingLayer("Hand");
    }

    private void SetOwnedCopies(int ownedCopies, int maxCopies)
    {
        // Counts above the cap show as the cap; for example, 5 owned with a max of 3 shows 3, and
        // 0 owned hides the label.
        int realOwnedCopies = Mathf.Min(ownedCopies, maxCopies);
        ownedText.text = LocalizationManager.GetTranslation("MenuDeck/HUD/OwnedLabel") + " " + realOwnedCopies;
        ownedText.gameObject.SetActive(realOwnedCopies > 0);
    }

    private void SetPriceBox(int ownedCopies, int maxCopies, int warpPrice, int warpAvailable, string cosmeticType = "")
    {
        if (priceButtonsBox == null)
        {
            return;
        }
        priceButtonsBox.SetActive(true);
        // Message priority is max copies first, then too few gems, then the cosmetic description,
        // else no message. Example: 2 owned, max 2, price 100 and 50 gems shows the max-items
        // text, not the insufficient one.
        bool lackOfWarp = warpPrice > warpAvailable;
        bool reachedMaxCopies = ownedCopies >= maxCopies;
        if (reachedMaxCopies)
        {
            priceInfoText.text = LocalizationManager.GetTranslation("MenuShop/HUD/MaxItems");
            priceInfoText.gameObject.SetActive(true);
        }
        else if (lackOfWarp)
        {
            priceInfoText.text = LocalizationManager.GetTranslation("MenuShop/HUD/InsuffientWarp");
            priceInfoText.gameObject.SetActive(true);
        }
        else if (!string.IsNullOrEmpty(cosmeticType))
        {
            priceInfoText.text = LocalizationManager.GetTranslation("MainMenu/Cosmetics/Description-" + cosmeticType);
            priceInfoText.gameObject.SetActive(true);
        }
        else
        {
            priceInfoText.gameObject.SetActive(false);
        }

        // Unity's object truth test skips a missing or destroyed button. The button is inactive at
        // the cap or when gems are short, and the price text uses a TextMeshPro sprite tag for the
        // gem icon.
        if (buyButton)
        {
            buyButton.buttonText.text = "  " + warpPrice + " <sprite name=Gems>";
            buyButton.inactiveState = reachedMaxCopies || lackOfWarp;
        }
    }

    public void FinishDisplayingInShop()
    {
        cardUi.ShowDescription(true);
    }

    public void FinishDisplayingCosmeticInShop()
    {
        cosmeticUi.ShowDescription(true);
    }
}
