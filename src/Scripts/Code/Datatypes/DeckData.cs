/*
 * DeckAndWarlordData holds a deck in playable form: the warlord card, the card list, cosmetics,
 * and optional rating and clan fields. SerializedPlayerDeckData holds the same deck with cards
 * stored as uniqueId strings. Building from a JSON string or from serialized data resolves those
 * ids against the player's card collection in SetupSerializedData. A prebuilt deck goes through
 * CardDeck instead. SetPlayerData overwrites the name, rating, clan and cosmetics with live player
 * data, and GetSerializedData turns the deck back into JSON with JsonUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DeckAndWarlordData
{
    #region Cosmetics

    /// <summary>
    /// These default cosmetic ids stay in place unless a prebuilt deck, serialized data or
    /// SetPlayerData replaces them.
    /// </summary>
    public string badge = "c843681cb8f17524ba90df7b7530464f";
    public string cardback = "30a117230ce032c4bb6e911a1f501b14";
    public string warcry = "default";

    #endregion Cosmetics

    public string deckName;
    public RawCardScript deckWarlord;
    public List<RawCardScript> shuffledCardLibrary;

    #region Optional data

    public int eloRating;
    public string clanName = string.Empty;
    public int guildBadge;

    #endregion Optional data

    public DeckAndWarlordData(string deckDataBlob, PlayerDataManager playerData)
    {
        SerializedPlayerDeckData serializedData = JsonUtility.FromJson<SerializedPlayerDeckData>(deckDataBlob);

        SetupSerializedData(serializedData, playerData);
    }

    public DeckAndWarlordData(SerializedPlayerDeckData serializedData, PlayerDataManager playerData)
    {
        SetupSerializedData(serializedData, playerData);
    }

    /// <summary>
    /// Chains to the CardDeck constructor first, so the warlord and card list are set before the
    /// name and cosmetics; an empty or null id keeps the default.
    /// </summary>
    public DeckAndWarlordData(PrebuiltDeck prebuiltDeck, PlayerDataManager playerData) : this(new CardDeck(prebuiltDeck, playerData.fullCardCollection))
    {
        deckName = prebuiltDeck.deckHero.GetLocalizedCardName();

        if (!string.IsNullOrEmpty(prebuiltDeck.cardbackId))
        {
            cardback = prebuiltDeck.cardbackId;
        }

        if (!string.IsNullOrEmpty(prebuiltDeck.badgeId))
        {
            badge = prebuiltDeck.badgeId;
        }
    }

    /// <summary>
    /// The card list is the same list instance as deck.cardLibrary until ShuffleCardLibrary assigns
    /// a new value.
    /// </summary>
    public DeckAndWarlordData(CardDeck deck)
    {
        deckWarlord = deck.deckHero;
        shuffledCardLibrary = deck.cardLibrary;
        
    }

    /// <summary>
    /// Cosmetic and clan fields are copied as they come from the serialized data, replacing the
    /// field defaults.
    /// </summary>
    void SetupSerializedData(SerializedPlayerDeckData serializedData, PlayerDataManager playerData)
    {
        deckName = serializedData.deckName;
        deckWarlord = playerData.GetHeroCard(serializedData.deckWarlordId);
        shuffledCardLibrary = SupportMethods.GetCardListFromIds(serializedData.cardLibraryIds, playerData.fullCardCollection);

        eloRating = serializedData.eloRating;
        badge = serializedData.badge;
        cardback = serializedData.cardback;
        warcry = serializedData.warcry;
        clanName = serializedData.clanName;
        guildBadge = serializedData.guildBadge;
    }

    public void SetPlayerData(PlayerDataManager playerData)
    {
        // With no player data, the error is logged and every field keeps its current value.
        if (playerData == null)
        {
            CustomDebug.LogError("Can't set player data, as it is missing");
            return;
        }

        // The deck name is replaced by the player's name, so the name shown for this deck is the
        // player's.
        deckName = playerData.playerName;
        eloRating = playerData.currentEloRating;

        // Clan name and badge change only when the player is in a guild and its clan data is
        // present; otherwise the earlier values remain.
        if (playerData.isInGuild && playerData.guildGroupData != null && playerData.guildGroupData.clanData != null)
        {
            clanName = playerData.guildGroupData.clanData.name;
            guildBadge = playerData.guildGroupData.clanData.badgeId;

        }

        if (playerData.cosmeticsData != null)
        {
            cardback = playerData.cosmeticsData.currentCardback;
            badge = playerData.cosmeticsData.currentBadge;
            warcry = playerData.cosmeticsData.currentWarcry;
        }
    }

    public void SetWarlord(RawCardScript warlord)
    {
        deckWarlord = warlord;
    }

    public void ShuffleCardLibrary(MatchData matchData = null)
    {
        shuffledCardLibrary = SupportMethods.ShuffleRawCardList(shuffledCardLibrary, matchData);
    }

    public string GetSerializedData()
    {
        SerializedPlayerDeckData toSerialize = GetSerializedDeckData();

        return JsonUtility.ToJson(toSerialize);
    }

    public SerializedPlayerDeckData GetSerializedDeckData()
    {
        // Cards are stored by uniqueId in list order, so a shuffled order survives the round trip;
        // a null warlord or card list throws here.
        SerializedPlayerDeckData toSerialize = new SerializedPlayerDeckData
        {
            deckName = this.deckName,
            deckWarlordId = this.deckWarlord.uniqueId,
            cardLibraryIds = this.shuffledCardLibrary.Select(deckCard => deckCard.uniqueId).ToArray(),
            eloRating = this.eloRating,
            badge = this.badge,
            cardback = this.cardback,
            warcry = this.warcry,
            clanName = this.clanName,
            guildBadge = this.guildBadge
        };

        return toSerialize;
    }
}

/// <summary>
/// Uses public fields and [Serializable] so JsonUtility can write and read it.
/// </summary>
[Serializable]
public class SerializedPlayerDeckData
{
    public string deckName;
    public string deckWarlordId;
    public string[] cardLibraryIds;

    public int eloRating;
    public int guildBadge;
    public string badge;
    public string cardback;
    public string warcry;
    public string clanName;
}
