/*
 * A ScriptableObject that holds menu sprites, prefabs, colours and a sound. Its lookups turn an
 * integer tier into an array entry. Crate lookups map each colour's three CratePrizeSprite
 * variants to one fixed slot and wrap other tiers with modulo. World lookups cap tiers that are
 * too high.
 */
using UnityEngine;

public class MenuSprites : ScriptableObject
{
    public Sprite[] achievementsTier1;
    public Sprite[] achievementsTier2;
    public Sprite[] achievementsTier3;
    public Sprite[] worlds;
    public Sprite friendlyWorld;
    public GameObject[] worldAnimations;
    public GameObject worldAnimationFriendly;
    public Sprite[] crateSprites;
    public Sprite[] crateOpenSprites;
    public Sprite[] crateItemsCounterSprites;
    public Sprite expansionCrateSprite;
    public Sprite expansionOpenCrateSprite;
    public Sprite onSprite;
    public Sprite offSprite;
    public AudioClip mainMenuSoundFx;

    //button colors
    public Color realMoneyBuyColor;
    public Color warpBuyColor;


    /// <summary>
    /// The integer is cast to CratePrizeSprite. Blue variants map to slot 0, red to 1, gold to 2,
    /// grey to 4 and green to 5, so crateSprites needs at least six entries.
    /// </summary>
    public Sprite GetCrateSprite(int crateTier)
    {
        CratePrizeSprite spriteComparer = (CratePrizeSprite)crateTier;
        if (spriteComparer == CratePrizeSprite.CrateBlue1 ||
            spriteComparer == CratePrizeSprite.CrateBlue2 ||
            spriteComparer == CratePrizeSprite.CrateBlue3) return crateSprites[0];

        if (spriteComparer == CratePrizeSprite.CrateGold1 ||
            spriteComparer == CratePrizeSprite.CrateGold2 ||
            spriteComparer == CratePrizeSprite.CrateGold3) return crateSprites[2];

        if (spriteComparer == CratePrizeSprite.CrateGreen1 ||
            spriteComparer == CratePrizeSprite.CrateGreen2 ||
            spriteComparer == CratePrizeSprite.CrateGreen3) return crateSprites[5];

        if (spriteComparer == CratePrizeSprite.CrateGrey1 ||
            spriteComparer == CratePrizeSprite.CrateGrey2 ||
            spriteComparer == CratePrizeSprite.CrateGrey3) return crateSprites[4];

        if (spriteComparer == CratePrizeSprite.CrateRed1 ||
            spriteComparer == CratePrizeSprite.CrateRed2 ||
            spriteComparer == CratePrizeSprite.CrateRed3) return crateSprites[1];

        // Tiers that are not a named colour wrap around. For example, with six sprites, tier 8
        // gives 8 % 6 = 2.
        return crateSprites[crateTier % crateSprites.Length];
    }


    /// <summary>
    /// Uses the same colour-to-slot mapping as GetCrateSprite. crateOpenSprites must keep the same
    /// order as crateSprites so that a closed crate and its opened image match.
    /// </summary>
    public Sprite GetCrateOpenSprite(int crateTier)
    {
        CratePrizeSprite spriteComparer = (CratePrizeSprite)crateTier;
        if (spriteComparer == CratePrizeSprite.CrateBlue1 ||
            spriteComparer == CratePrizeSprite.CrateBlue2 ||
            spriteComparer == CratePrizeSprite.CrateBlue3) return crateOpenSprites[0];

        if (spriteComparer == CratePrizeSprite.CrateGold1 ||
            spriteComparer == CratePrizeSprite.CrateGold2 ||
            spriteComparer == CratePrizeSprite.CrateGold3) return crateOpenSprites[2];

        if (spriteComparer == CratePrizeSprite.CrateGreen1 ||
            spriteComparer == CratePrizeSprite.CrateGreen2 ||
            spriteComparer == CratePrizeSprite.CrateGreen3) return crateOpenSprites[5];

        if (spriteComparer == CratePrizeSprite.CrateGrey1 ||
            spriteComparer == CratePrizeSprite.CrateGrey2 ||
            spriteComparer == CratePrizeSprite.CrateGrey3) return crateOpenSprites[4];

        if (spriteComparer == CratePrizeSprite.CrateRed1 ||
            spriteComparer == CratePrizeSprite.CrateRed2 ||
            spriteComparer == CratePrizeSprite.CrateRed3) return crateOpenSprites[1];


        return crateOpenSprites[crateTier % crateOpenSprites.Length];
    }

    /// <summary>
    /// Plain modulo wrap. For example, with three sprites, tier 4 uses index 1.
    /// </summary>
    public Sprite GetCrateItemsCounterSprite(int crateTier)
    {
        return crateItemsCounterSprites[crateTier % crateItemsCounterSprites.Length];
    }

    public Sprite GetWorldSprite(int playerTier)
    {
        // A tier past the end is logged and shown as the last world.
        if (playerTier >= worlds.Length)
        {
            CustomDebug.LogError("Player tier bigger than worlds array");
            return worlds[worlds.Length - 1];
        }

        return worlds[playerTier];
    }

    public Sprite GetFriendlyWorldSprite()
    {
        return friendlyWorld;
    }
}
