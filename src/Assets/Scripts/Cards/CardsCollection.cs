/*
 * Stores a list of card assets and, whenever the asset is enabled, rebuilds a lookup from uniqueId
 * to card that GetCard reads. The army query, copy count and index search scan the list directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CardsCollection : ScriptableObject
{
    public List<RawCardScript> cardLibrary;
    /// <summary>
    /// Only OnEnable fills this, so GetCard cannot find cards added to cardLibrary until the asset
    /// is enabled again.
    /// </summary>
    Dictionary<string, RawCardScript> uniqueCards = new Dictionary<string, RawCardScript>();

    void OnEnable()
    {
        // Checks for duplicates and sets up a dictionary on rawCardData for quick access later
        if(cardLibrary != null && uniqueCards != null)
        {
            uniqueCards.Clear();
            // Null entries are skipped, and when ids repeat the first entry in the list wins.
            for (int i = 0; i < cardLibrary.Count; i++)
            {
                if (cardLibrary[i] != null && !uniqueCards.ContainsKey(cardLibrary[i].uniqueId))
                {
                    uniqueCards.Add(cardLibrary[i].uniqueId, cardLibrary[i]);
                }
            }
        }
    }

    public List<RawCardScript> GetCardsInArmy(CardArmy army){
        return 
		(
			from card in cardLibrary 
			where card != null && card.cardArmy == army 
			orderby card.manaCost, card.cardName 
			select card
		).ToList();
    }

	public int CountCopiesOfCard(RawCardScript card) {
		// count copies of this card
		return (from x in cardLibrary where x == card select card).Count();
	}

	public int GetIndexOf(RawCardScript card){
		for (int i = 0; i < cardLibrary.Count; i++) {
			if (cardLibrary[i] == card) {
				return i;
			}
		}
		// This is reached when no entry matches, and it gives the same result as a match in the
		// first slot.
		return 0;
	}

    public RawCardScript GetCard(string id)
    {
        if (uniqueCards.ContainsKey(id))
        {
            return uniqueCards[id];
        }

        return null;
    }
}
