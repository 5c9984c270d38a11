/*
 * Shows a crate's prize sprite with a star row matching the prize, and switches the light and the
 * crate on or off by status.
 */
using UnityEngine;

public class CrateUI : MonoBehaviour
{
    public enum CrateStatus
    {
        normal,
        faded,
        highlighted
    }
    public SpriteRenderer crate;
    public SpriteRenderer light;
    public SpriteRenderer[] stars;

    public void Setup(MenuSprites menuSprites, CratePrizeSprite prizeSprite)
    {
        // The prize enum's numeric value is used as the crate sprite index.
        crate.sprite = menuSprites.GetCrateSprite((int)prizeSprite);
        int count = GameStaticData.GetStarCount(prizeSprite);
        for (int i = 0; i < stars.Length; i++)
        {
            // Shows the first count stars; a count of zero or less hides all of them.
            stars[i].gameObject.SetActive(i < count);
        }
    }

    public void SetLight(CrateStatus status)
    {
        light.gameObject.SetActive(status == CrateStatus.highlighted);
        // Faded hides the crate entirely rather than dimming it.
        crate.gameObject.SetActive(status != CrateStatus.faded);
    }
}
