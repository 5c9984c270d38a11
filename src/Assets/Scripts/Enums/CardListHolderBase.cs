/*
 * Callback contract a card list owner implements to handle item clicks, drags, card display and
 * mana filtering.
 */
using UnityEngine;

public interface CardListHolderBase {
    void ClickedListItem(Vector3 touchPosition);
    bool DraggingListItem(CardListItemScript item, Vector3 touchPosition);
    void DisplayCard(RawCardScript card, bool displayY, float yPos);
    void FilterByMana(int currentManaFilter);
}
