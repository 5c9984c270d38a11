/*
 * Keeps the tab's item list in step with the current special offer. Deck items the player already
 * owns are removed, other offer items are added if they are absent, and the base setup reruns only
 * when the list changed; otherwise the buttons are just refreshed. After a rebuild with three or
 * fewer buttons, they are laid out centered in one row.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop tab specific for the special offer, it will read the items from it's own definition
/// </summary>
public class NewBundleShopTab : ShopTab
{
    public I2.Loc.Localize titleText;
    public override void Initialize(int tabIndex)
    {
        CustomDebug.Log($"Initialize closed deal tab {tabIndex}. Created? {created}");
        SpecialOffer specialOffer = manager.playerData.shopDatabase.currentSpecialOffer;
        // The list is kept across calls so that each call can compare the offer against what is
        // already shown.
        if(itemCollection == null) {
            itemCollection = new List<ItemData>();
        }
        bool changedCollections = false;
        for(int i=0; i<specialOffer.items.Count; i++) {
            //Check for decks owned
            if ((specialOffer.items[i].itemData.itemCategory == ShopItemCategory.DeckIAP) && manager.playerData.purchasedDecks.Contains(specialOffer.items[i].itemData.deckItem.uniqueId))
            {
                // Remove from list if present and mark as a change 
                if (itemCollection.Contains(specialOffer.items[i].itemData))
                {
                    itemCollection.Remove(specialOffer.items[i].itemData);
                    changedCollections = true;
                }
            }
            else
            {
                // Deck is not owned, just update as needed
                if (itemCollection.Contains(specialOffer.items[i].itemData))
                {
                    continue;
                }
                itemCollection.Add(specialOffer.items[i].itemData);
                changedCollections = true;
            }
        }

        if (!changedCollections)
        {
            CustomDebug.Log("No items changed");
            RefreshButtons();
            return;
        }

        base.Initialize(tabIndex);

        // The buttons are centered at x = (i - (n-1)/2) * separation. For three buttons at 3.5
        // this gives -3.5, 0 and 3.5; two at 4.8 give -2.4 and 2.4; one sits at 0. The info text
        // is repositioned afterwards because its placement depends on the button's scale and
        // position.
        if(itemsShop.Count <= 3) {
            float separation = itemsShop.Count == 3 ? 3.5f : 4.8f;
            for(int i=0; i<itemsShop.Count; ++i) {
                float xValue = (-(itemsShop.Count-1)/2f + i) * separation;
                itemsShop[i].gameObject.transform.transform.localScale = Vector3.one;
                itemsShop[i].gameObject.transform.transform.localPosition = new Vector3(xValue, 0, 0);
                itemsShop[i].SetInfoTextSizeAndPosition();
            }
        }
    }
}
