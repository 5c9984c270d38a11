/*
 * A serializable player deck: a hero, an army taken from that hero, and a list of card references.
 * Constructors build it from a name and hero, a prebuilt deck, stored custom-deck data or another
 * deck. Edit methods enforce the deck rules from `GameStaticData`: the 30-card size, copy limits
 * by rarity, and the rule that cards must be neutral or match the hero's army. Equality compares
 * only `deckId`. Every constructor except the one for stored data creates a new GUID, so a copy is
 * a distinct deck.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using System;

/// <summary>
/// Contains a list of cards that constitute a player's deck
/// </summary>
[Serializable]
public class CardDeck
{
    /// <summary>
    /// Name of the deck
    /// </summary>
    public string deckName;

    /// <summary>
    /// Automatically generated ID for the deck
    /// </summary>
    public string deckId;
    /// <summary>
    /// The Minion which will summon at the beginning of the game
    /// </summary>
    public RawCardScript deckHero;
    /// <summary>
    /// Army of the deck
    /// </summary>
    public CardArmy deckArmy;

    /// <summary>
    /// Card list of the deck
    /// Runtime is 30 in size but upon saving can be smaller (Max 45) and empty entries (Null) if deckbuilder was closed with missing cards
    /// </summary>
    public List<RawCardScript> cardLibrary;

    public string prebuiltDeckId = string.Empty;

    public bool syncedToServer;

    public string badgeId = string.Empty;
    public string cardbackId = string.Empty;
    public string warcryId = string.Empty;
    public DateTime lastEditTime = new DateTime();

    /// <summary>
    /// `pDeckHero` must not be null, because its army is read here.
    /// </summary>
    public CardDeck(string pDeckName, RawCardScript pDeckHero, List<RawCardScript> pCardLibrary)
    {
        deckName = pDeckName;
        deckHero = pDeckHero;
        cardLibrary = pCardLibrary;
        deckId = System.Guid.NewGuid().ToString();
        deckArmy = deckHero.cardArmy;
    }

    public CardDeck(PrebuiltDeck prebuiltDeck, List<RawCardScript> fullCollection)
    {
        deckId = System.Guid.NewGuid().ToString();
        deckName = LocalizationManager.GetTranslation("MenuDeck/DeckName/" + prebuiltDeck.deckId);
        deckHero = prebuiltDeck.deckHero;
        deckArmy = prebuiltDeck.deckHero.cardArmy;
        cardLibrary = new List<RawCardScript>();
        cardLibrary.AddRange(prebuiltDeck.GetCardLibrary(fullCollection));
        prebuiltDeckId = prebuiltDeck.deckId;
    }

    public CardDeck(PrebuiltDeck prebuiltDeck, int pDeckIndexForHero, List<RawCardScript> fullCollection)
    {
        deckId = System.Guid.NewGuid().ToString();
        deckName = prebuiltDeck.deckName;
        deckHero = prebuiltDeck.deckHero;
        deckArmy = prebuiltDeck.deckHero.cardArmy;
        cardLibrary = new List<RawCardScript>();
        cardLibrary.AddRange(prebuiltDeck.GetCardLibrary(fullCollection));
        lastEditTime = DateTime.Now;
        prebuiltDeckId = prebuiltDeck.deckId;
    }

    /// <summary>
    /// Keeps the stored `uniqueId` so the deck still matches the one it was saved from. A null hero
    /// gives the Neutral army. Card ids not found in `fullCardCollection` are logged and skipped,
    /// so the library can end up shorter than the stored list.
    /// </summary>
    public CardDeck(CustomDeckData deckInfo, RawCardScript hero, List<RawCardScript> fullCardCollection, int deckSize)
    {
        deckId = deckInfo.uniqueId;
        deckName = deckInfo.deckName;
        lastEditTime = deckInfo.lastEditTime;
        deckHero = hero;
        deckArmy = deckHero != null ? deckHero.cardArmy : CardArmy.Neutral;
        badgeId = deckInfo.badgeID;
        cardbackId = deckInfo.cardbackID;
        warcryId = deckInfo.warcryID;
        cardLibrary = new List<RawCardScript>();
        for (int i = 0; i < deckInfo.cardID.Length; i++)
        {
            if (deckInfo.cardID[i] == null)
            {
                CustomDebug.Log("In deck " + deckName + ", we are missing item in position " + i);
            }

            bool exists = fullCardCollection.Any(chosenCard => chosenCard.uniqueId == deckInfo.cardID[i]);
            if (!exists)
            {
                CustomDebug.LogError("Can't find card in fullCollection with id " + deckInfo.cardID[i]);
                continue;
            }

            RawCardScript card = fullCardCollection.Where(chosenCard => chosenCard.uniqueId == deckInfo.cardID[i]).FirstOrDefault();
            cardLibrary.Add(card);
        }
    }

    /// <summary>
    /// The library is copied into a new list, so edits to one deck's list do not change the other;
    /// the card objects themselves are shared.
    /// </summary>
    public CardDeck(string pDeckName, CardDeck deckToCopy)
    {
        deckId = System.Guid.NewGuid().ToString();
        deckName = pDeckName;
        deckHero = deckToCopy.deckHero;
        deckArmy = deckToCopy.deckHero != null ? deckToCopy.deckHero.cardArmy : CardArmy.Neutral;
        badgeId = deckToCopy.badgeId;
        cardbackId = deckToCopy.cardbackId;
        warcryId = deckToCopy.warcryId;
        cardLibrary = new List<RawCardScript>();
        for (int i = 0; i < deckToCopy.cardLibrary.Count; i++)
        {
            cardLibrary.Add(deckToCopy.cardLibrary[i]);
        }
    }

    /// <summary>
    /// A hero clears `deckHero`. Any other card removes only its first matching entry from the
    /// library.
    /// </summary>
    public void RemoveCard(RawCardScript card)
    {
        if (card.cardType == CardTypeOptions.Hero)
        {
            deckHero = null;
        }
        else
        {
            cardLibrary.Remove(card);
        }
    }

    /// <summary>
    /// Returns false if card hasnt been added
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool AddCard(RawCardScript card)
    {
        if (EmptySlotsCount() <= 0)
        {
            return false;
        }

        // With rarity 4 the limit is 1, so a second copy of such a card is refused here.
        if (CardCopiesInDeck(card) >= GameStaticData.GetMaxCopiesInDeck(card.cardRarity))
        {
            CustomDebug.Log("Deck already has 2 copies of that card");
            return false;
        }

        if (deckHero == null)
        {
            CustomDebug.LogError("Missing deck warlord data");
            return false;
        }

        if (!GameStaticData.IsNeutralArmy(card.cardArmy) && deckHero.cardArmy != card.cardArmy)
        {
            CustomDebug.Log("Cant add a card from other army");
            return false;
        }

        cardLibrary.Add(card);
        return true;
    }

    public bool AddHero(RawCardScript card)
    {
        deckHero = card;
        return true;
    }

    /// <summary>
    /// Matches by reference. The deck hero counts as exactly 1 copy of itself.
    /// </summary>
    public int CardCopiesInDeck(RawCardScript card)
    {
        int numCopies = 0;
        for (int i = 0; i < cardLibrary.Count; i++)
        {
            if (cardLibrary[i] == card)
            {
                numCopies++;
            }
        }

        if (card.cardType == CardTypeOptions.Hero && deckHero == card)
        {
            numCopies = 1; ;
        }

        return numCopies;
    }

    public int CardCount()
    {
        return cardLibrary.Count;
    }

    /// <summary>
    /// Can go negative when the library holds more than `deckSize` entries; for example, 32 cards
    /// gives -2. `AddCard` treats any value of 0 or below as full.
    /// </summary>
    public int EmptySlotsCount()
    {
        return cardLibrary != null ? (GameStaticData.deckSize - cardLibrary.Count) : GameStaticData.deckSize;
    }

    public void RemoveNoValidArmyCards()
    {
        if (deckHero == null || cardLibrary == null)
        {
            CustomDebug.LogError("Can't check invalid army cards. Missing warlord or library");
            return;
        }
        // Iterates backwards so that `RemoveAt` does not shift entries that have not been checked
        // yet.
        for (int i = cardLibrary.Count - 1; i >= 0; i--)
        {
            if (!GameStaticData.IsNeutralArmy(cardLibrary[i].cardArmy) && cardLibrary[i].cardArmy != deckHero.cardArmy)
            {
                CustomDebug.LogWarning("Found invalid card in deck " + cardLibrary[i].cardName);
                cardLibrary.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Two nulls compare equal, and one null against a deck compares unequal. Otherwise decks are
    /// equal when their `deckId` matches, regardless of their content.
    /// </summary>
    public static bool operator ==(CardDeck obj1, CardDeck obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return true;
        }
        if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
        {
            return false;
        }
        return obj1.deckId == obj2.deckId;
    }
    public static bool operator !=(CardDeck obj1, CardDeck obj2)
    {
        return !(obj1 == obj2);
    }
    public override bool Equals(object obj)
    {
        CardDeck other = obj as CardDeck;
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        return deckId == other.deckId;
    }
}
