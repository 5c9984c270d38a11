/*
 * Returns guild badge and region sprites, wrapping the index with modulo.
 */
using UnityEngine;

public class GuildSprites : ScriptableObject
{
    public Sprite[] badges;
    public Sprite[] regions;

    public Sprite GetGuildBadge(int badgeNumber)
    {
        return badges[badgeNumber % badges.Length];
    }

    public Sprite GetGuildRegion(int regionNumber)
    {
        // Negative region numbers fall back to the first region.
        if (regionNumber < 0) return regions[0];
        return regions[regionNumber % regions.Length];
    }
}
