/*
 * Resolves the deck's stored card ids into card definitions from a supplied collection and caches
 * them in a private field. The cache is reused only while it has one entry per id and no null
 * entries, so ids that match no card force a fresh lookup on every call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores a prebuilt deck ready for loading into the WarbandBuilder
/// </summary>
[CreateAssetMenu(fileName = "Prebuilt Deck", menuName = "Prebuilt Deck")]
public class PrebuiltDeck : ScriptableObject
{
    [Header("Setup Deck")]
    public string deckName;

    [UniqueIdentifier]
    public string deckId;

    [UniqueIdentifier]
    public string cardbackId;

    [UniqueIdentifier]
    public string badgeId;

    public SoundAsset specialBattleAudio;

    public RawCardScript deckHero;

    [Space(12)]
    public bool skipMulliganAndInitialDraw = false;

    [Header("Deck contents in id format")]
    public List<string> cardLibraryIds;

    private List<RawCardScript> localCardLibrary;

    /// <summary>
    /// Keeps the order of cardLibraryIds, and a duplicated id yields the same definition twice.
    /// List.Find returns null for an id with no match in fullCollection. Example: three ids with
    /// one unmatched give a three-entry list containing one null, which fails IsIncompleteLibrary
    /// on the next call and triggers a rebuild.
    /// </summary>
    public List<RawCardScript> GetCardLibrary(List<RawCardScript> fullCollection)
    {
        if (localCardLibrary != null && localCardLibrary.Count == cardLibraryIds.Count && !IsIncompleteLibrary())
        {
            return localCardLibrary;
        }
        localCardLibrary = new List<RawCardScript>();
        for (int i = 0; i < cardLibraryIds.Count; i++)
        {
            localCardLibrary.Add(fullCollection.Find(x => x.uniqueId == cardLibraryIds[i]));
        }
        return localCardLibrary;
    }

    /// <summary>
    /// Reads localCardLibrary without a null check; the null test before its only call runs first
    /// through short-circuit evaluation.
    /// </summary>
    private bool IsIncompleteLibrary()
    {
        for (int i = 0; i < localCardLibrary.Count; i++)
        {
            if (localCardLibrary[i] == null)
            {
                return true;
            }
        }
        return false;
    }
}
