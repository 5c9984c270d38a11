/*
 * OwnedCardData is a serializable value record of a card id, a copy count and a new flag.
 * OwnedCard ties a RawCardScript to a copy count.
 */
using System;
using UnityEngine;

[System.Serializable]
internal struct OwnedCardData
{
    public string cardID;
    public int numberOfCopies;
    public bool isNewCard;

    public OwnedCardData(string cardID, int numberOfCopies, bool isNewCard)
    {
        this.cardID = cardID;
        this.numberOfCopies = numberOfCopies;
        this.isNewCard = isNewCard;
    }
}

// Description: Represents a card owned on an account

public class OwnedCard
{
    public RawCardScript cardScript;
    public int numberOfCopies;
    public bool isNewCard;

    /// <summary>
    /// A card is marked new only when exactly one copy is owned and newCard is true. In that case
    /// isNew is also set on the passed RawCardScript itself.
    /// </summary>
    public OwnedCard(RawCardScript cardScript, int numberOfCopies = 0, bool newCard = false)
    {
        this.cardScript = cardScript;
        this.numberOfCopies = numberOfCopies;

        if (this.numberOfCopies == 1 && newCard)
        {
            isNewCard = true;
            this.cardScript.isNew = true;
        }
    }
}
