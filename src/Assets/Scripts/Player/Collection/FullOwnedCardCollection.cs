/*
 * Keeps a player's owned cards as two OwnedCard lists, one for heroes and one for other cards,
 * each entry pairing a card asset with a copy count. Entries are matched by reference to the
 * RawCardScript, or by uniqueId in one removal overload. Removing only lowers counts and never
 * deletes entries, so an entry can sit at zero copies. The hero list starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Description: This is the full local collection owned by a player

public class FullOwnedCardCollection
{
    public List<OwnedCard> ownedHeroes;
    public List<OwnedCard> ownedCards;

    public FullOwnedCardCollection(List<OwnedCard> cards)
    {
        ownedHeroes = new List<OwnedCard>();
        ownedCards = cards;
    }

    public void AddCard(RawCardScript card, bool newCard = false, bool notOwned = false)
    {
        if (card == null)
        {
            CustomDebug.LogError("Trying to add null card");
            return;
        }

        // The card's type decides the list, so a hero passed here lands in ownedHeroes.
        List<OwnedCard> collection = card.cardType == CardTypeOptions.Hero ? ownedHeroes : ownedCards;
        OwnedCard cardToAddTo = collection.Where(x => x.cardScript == card).FirstOrDefault();

        if (cardToAddTo != null)
        {
            // An entry at zero copies, for example one created with notOwned, counts as newly
            // gained. With newCard set, both the entry and the shared card asset are flagged new
            // before the count goes from 0 to 1.
            if (cardToAddTo.numberOfCopies == 0)
            {
                if (newCard)
                {
                    cardToAddTo.isNewCard = true;
                    card.isNew = true;
                }
            }
            cardToAddTo.numberOfCopies++;
        }
        else
        {
            // With notOwned set, the card is listed at 0 copies without being owned.
            if (notOwned)
            {
                collection.Add(new OwnedCard(card, 0, newCard));
            }
            else
            {
                collection.Add(new OwnedCard(card, 1, newCard));
            }
        }
    }

    /// <summary>
    /// Searches only non-hero cards, by uniqueId. The removal is all or nothing: with 3 copies,
    /// removing 2 leaves 1, while removing 4 changes nothing and is only logged.
    /// </summary>
    public void RemoveCard(string cardId, int numCards)
    {
        OwnedCard cardToRemove = ownedCards.Where(x => x.cardScript.uniqueId == cardId).FirstOrDefault();
        CustomDebug.Log("Removing card " + cardId + ", numCopies " + cardToRemove?.numberOfCopies);

        if (cardToRemove != null && cardToRemove.numberOfCopies >= numCards)
        {
            cardToRemove.numberOfCopies -= numCards;
        }
        else
        {
            CustomDebug.Log("Can't find card in collection to remove: " + cardId);
        }
    }

    /// <summary>
    /// Takes one copy off a non-hero card. An entry that is missing or already at zero is left
    /// alone.
    /// </summary>
    public void RemoveCard(RawCardScript card)
    {
        OwnedCard cardToRemove = ownedCards.Where(x => x.cardScript == card).FirstOrDefault();
        CustomDebug.Log("Removing card " + card.cardName + ", numCopies " + cardToRemove?.numberOfCopies);

        if (cardToRemove != null && cardToRemove.numberOfCopies > 0)
        {
            cardToRemove.numberOfCopies--;
        }
        else
        {
            CustomDebug.Log("Can't find card in collection to remove: " + card.cardName);
        }
    }

    /// <summary>
    /// Checks regular cards before heroes and returns 0 if neither list has the card.
    /// </summary>
    public int GetOwnedCopies(RawCardScript card)
    {
        OwnedCard ownedCard = ownedCards.Where(x => x.cardScript == card).FirstOrDefault();
        if (ownedCard == null)
            ownedCard = ownedHeroes.Where(x => x.cardScript == card).FirstOrDefault();

        if (ownedCard != null)
        {
            return ownedCard.numberOfCopies;
        }
        else
        {
            return 0;
        }
    }

    public int GetHeroOwnedCopies(RawCardScript card)
    {
        OwnedCard ownedCard = ownedHeroes.Where(x => x.cardScript == card).FirstOrDefault();
        if (ownedCard != null)
        {
            return ownedCard.numberOfCopies;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Totals copies, including duplicates, over regular cards only.
    /// </summary>
    public int GetCardsOwnedCount()
    {
        int count = 0;
        for (int i = 0; i < ownedCards.Count; i++)
        {
            count += ownedCards[i].numberOfCopies;
        }
        return count;
    }

    /// <summary>
    /// Unlike AddCard, this never marks the hero as new.
    /// </summary>
    public void AddHero(RawCardScript card)
    {
        if (card == null)
        {
            CustomDebug.LogError("Trying to add null card");
            return;
        }

        OwnedCard cardToAddTo = ownedHeroes.Where(x => x.cardScript == card).FirstOrDefault();

        if (cardToAddTo != null)
        {
            cardToAddTo.numberOfCopies++;
        }
        else
        {
            ownedHeroes.Add(new OwnedCard(card, 1, false));
        }
    }
}
