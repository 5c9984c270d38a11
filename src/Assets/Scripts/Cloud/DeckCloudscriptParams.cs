/*
 * Plain data holders with public fields and constructors; the field names become the keys of the
 * object sent, so renaming one changes what the server receives.
 */
using System;
using System.Collections.Generic;

// Parameters of the CloudScript calls about decks, prizes and achievements (sent as the "param" of the call).

[Serializable]
public class GenericCloudscriptId<T>
{
    /// <summary>
    /// For calls that take only an id: with T as int, an id of 7 serializes as one key, id, holding
    /// 7.
    /// </summary>
    public T id;

    public GenericCloudscriptId(T id)
    {
        this.id = id;
    }
}

/// <summary>
/// No fields: the call receives an empty object as its parameter.
/// </summary>
[Serializable]
public class ClaimSeasonPrizeHandlerParams
{
}

[Serializable]
public class ClaimAchievementHandlerParams
{
    public string achievement;
    public int rank;

    public ClaimAchievementHandlerParams(string achievement, int rank)
    {
        this.achievement = achievement;
        this.rank = rank;
    }
}

[Serializable]
public class ValidatePlayerDeckHandlerParams
{
    public string playFabId;
    public string deck;

    public ValidatePlayerDeckHandlerParams(string playFabId, string deck)
    {
        this.playFabId = playFabId;
        this.deck = deck;
    }
}

[Serializable]
public class UploadDecksHandlerParams
{
    public string characterId;
    public string deck;
    public string deckId;

    public UploadDecksHandlerParams(string characterId, string deck, string deckId)
    {
        this.characterId = characterId;
        this.deck = deck;
        this.deckId = deckId;
    }
}

// A deck as the server keeps it in the player's "PlayerDecks" data (read back as OnlineDeckData).
[Serializable]
public class ServerDeck
{
    public string Id;
    public string Name;
    public string Hero;
    public string Badge;
    public string Cardback;
    public string Warcry;
    public Dictionary<string, int> Cards;
    public long LastEditTime;

    /// <summary>
    /// Keeps the caller's dictionary itself, not a copy, so changes the caller makes to it later
    /// show up in this deck.
    /// </summary>
    public ServerDeck(string id, string name, string hero, string badge, string cardback, string warcry, Dictionary<string, int> cards, long lastEditTime)
    {
        Id = id;
        Name = name;
        Hero = hero;
        Badge = badge;
        Cardback = cardback;
        Warcry = warcry;
        Cards = cards;
        LastEditTime = lastEditTime;
    }
}
