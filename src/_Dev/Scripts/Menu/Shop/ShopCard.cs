using UnityEngine;

/// <summary>
/// Displayer for shop cards, contains references to be able to handle both Cosmetics and Raw Cards
/// </summary>
public class ShopCard : MonoBehaviour
{
    public SpriteRenderer priceBG;
    public TMPro.TextMeshPro priceText;
    public GameObject specialOfferObj;
    AudioClip chatSound;
    public BasicCardUI cardUI { get; set; }
    public BasicCosmeticUI cosmeticUI {get; set;}
    public ShopmenuManager manager { get; set; }

    /// <summary>
    /// Returns the stored RawCardData, considering that the card could be cosmetic instead of hero card.
    /// </summary>
    public RawCardScript rawCardData
    {
        get { return this.cardUI != null ? this.cardUI.rawCardData : null; }
    }

    /// <summary>
    /// Returns the stored CosmeticData, considering that the card could be hero card instead of a cosmetic
    /// </summary>
    public CosmeticItem itemData {
        get { return this.cosmeticUI != null ? this.cosmeticUI.itemData: null;}
    }

    public string cardName {
            get {
                if(cosmeticUI) {
                    return cosmeticUI.itemData.name;
                } else {
                    return cardUI.cardName;
                }
            }
    }

    public int rarity {
        get {
            if(rawCardData != null) {
                return rawCardData.cardRarity;
            }
            else if(itemData != null) {
                return itemData.cardRarity;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// Sets the card UI with the raw card data of the card, it also enables/disables the special offer object
    /// </summary>
    public void SetRawCardData(RawCardScript card, CardSprites cardSprites, bool albumcard = false)
    {
        this.cardUI.SetRawCardData(card, cardSprites, albumcard);
        this.specialOfferObj.SetActive(card.cardType == CardTypeOptions.Hero && card.cardRarity == 4);
    }

    /// <summary>
    /// Sets the card UI with the cosmetic data of the card
    /// </summary>
    public void SetCosmeticData(CosmeticItem item, CardSprites cardSprites)
    {
        this.cosmeticUI.SetRawCardData(item, cardSprites);
        SetSoundChat(item);
        specialOfferObj.SetActive(false);
    }

    void SetSoundChat(CosmeticItem originalItem) {
        chatSound = null;
        if(originalItem.type == CosmeticType.warlordChat) {
            RawCardScript warlordRawData = manager.playerData.fullHeroCollection.Find(x => x.uniqueId == originalItem.associatedWarlord);
            SoundAsset chatSoundAsset = warlordRawData.GetChatSound(originalItem.associatedWarlordChatNumber);
            if(chatSoundAsset != null && chatSoundAsset.clip != null) {
                chatSound = chatSoundAsset.clip;
            }
        }
    }

    /// <summary>
    /// Updates the colors of the priceBG in the card, to show the color by rarity
    /// </summary>
    public void SetupCard(CardSprites cardSprites)
    {
        if(cardUI) {
            cardUI.descText.gameObject.SetActive(false);
            priceText.text = GameStaticData.cardBuyValue[this.cardUI.cardRarity].ToString();
            priceBG.color = cardUI.cardRarity == 1 ? Color.white : cardSprites.GetRarityColor(this.cardUI.cardRarity);
        }
        else if (cosmeticUI){
            priceText.text = GameStaticData.cardBuyValue[this.cosmeticUI.cardRarity].ToString();
            priceBG.color = cosmeticUI.cardRarity == 1 ? Color.white : cardSprites.GetRarityColor(this.cosmeticUI.cardRarity);
        }
    }


    /// <summary>
    /// Necessary for the input manager
    /// </summary>
    private void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if(cardUI) {
            if(this.cardUI.rawCardData == null) return;
            this.manager.BigDisplayCard(this);
            if (this.cardUI.cardLight != null)
                this.cardUI.cardLight.gameObject.SetActive(false);
        }
        else if(cosmeticUI) {
            if(this.cosmeticUI.itemData == null) return;

            if(chatSound != null && GameStaticData.soundFxOn) {
                manager.manager.buttonAudioSource.PlayOneShot(chatSound);
            }
            
            this.manager.BigDisplayCard(this);
            if (this.cosmeticUI.cardLight != null)
                this.cosmeticUI.cardLight.gameObject.SetActive(false);
        }
    }

    void OnTouchExit(Vector2 originalTouchPosition)
    {
        if(cardUI) {
            if (this.cardUI.cardLight != null)
                this.cardUI.cardLight.gameObject.SetActive(false);
        }
        else if(cosmeticUI) {
            if (this.cosmeticUI.cardLight != null)
                this.cosmeticUI.cardLight.gameObject.SetActive(false);
        }
    }
}
