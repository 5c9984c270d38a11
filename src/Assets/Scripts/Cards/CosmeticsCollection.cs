/*
 * Keeps a list of cosmetic items as a Unity asset and answers lookups over it. It can return one
 * item by its unique id, or a new list of every item of one type: badges, cardbacks, or
 * quote-typed items returned as warcries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CosmeticsCollection : ScriptableObject
{
	public List<CosmeticItem> cosmeticCollection;

    /// <summary>
    /// Scans the list from the start and returns the first item whose uniqueId equals id. If ids
    /// are duplicated, later items are never returned. If nothing matches, it returns null.
    /// </summary>
    public CosmeticItem getCosmetic(String id)
    {
        for(int i = 0; i< cosmeticCollection.Count; i++)
        {
            if (cosmeticCollection[i].uniqueId == id)
            {
                return cosmeticCollection[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Each call builds a fresh list that keeps collection order. An empty collection gives an
    /// empty list rather than null.
    /// </summary>
    public List<CosmeticItem> getBadges()
    {
        List<CosmeticItem> filteredCosmeticItems = new List<CosmeticItem>(); 

        for(int i = 0; i<cosmeticCollection.Count; i++)
        {
            if (cosmeticCollection[i].type == CosmeticType.badge)
            {
                filteredCosmeticItems.Add(cosmeticCollection[i]);
            }
        }

        return filteredCosmeticItems;
    }

    public List<CosmeticItem> getCardbacks()
    {
        List<CosmeticItem> filteredCosmeticItems = new List<CosmeticItem>(); 

        for(int i = 0; i<cosmeticCollection.Count; i++)
        {
            if (cosmeticCollection[i].type == CosmeticType.cardback)
            {
                filteredCosmeticItems.Add(cosmeticCollection[i]);
            }
        }

        return filteredCosmeticItems;
    }

    /// <summary>
    /// Filters on CosmeticType.quote; there is no warcry type.
    /// </summary>
    public List<CosmeticItem> getWarcries()
    {
        List<CosmeticItem> filteredCosmeticItems = new List<CosmeticItem>(); 

        for(int i = 0; i<cosmeticCollection.Count; i++)
        {
            if (cosmeticCollection[i].type == CosmeticType.quote)
            {
                filteredCosmeticItems.Add(cosmeticCollection[i]);
            }
        }

        return filteredCosmeticItems;
    }
}
