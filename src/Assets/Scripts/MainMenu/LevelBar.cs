using UnityEngine;
using DG.Tweening;

public class LevelBar : MonoBehaviour {

    public SpriteRenderer barSprite;
    //...be careful with scale, since its scaled down first, then the upgrade bars that just get move around inherit that scale.
    public SpriteRenderer barUp1;
    public SpriteRenderer barUp2;
    //max distance in x axis that is the bar can move
    public float maxLength;

    //the position should start where the previous bar left off
    public float maxXOffset;

    public void SetBarPercentage(float newValue)
    {
        CustomDebug.Log("Adjusting bar size to newValue = "+newValue+", bar size "+GetScaledBarSize(newValue));
        transform.localScale = new Vector2(GetScaledBarSize(newValue), transform.localScale.y);
    }

    public float GetScaledBarSize(float normalizedValue)
    {
        float finalValue = 0;
        if (normalizedValue > 1)
        {
            finalValue = maxLength;
        }

        if (normalizedValue > 0 && normalizedValue <= 1)
        {
            finalValue = maxLength * normalizedValue;
        }

        return finalValue;
    }
    public void HideBarUps()
    {
        barUp1.gameObject.SetActive(false);
        barUp2.gameObject.SetActive(false);
    }

    //this should get the PREVIOUS end percentage if its the second up that is animating
    public void AnimBarUp(float startPercentage, float endPercentage, float timeToScale, bool secondBar = false)
    {

        CustomDebug.Log("AnimBarUp startPercentage = " + startPercentage + ", endPercentage " + endPercentage + ", timeToScale " + timeToScale + " secondBar " + secondBar);

        SpriteRenderer barUp = secondBar ? barUp2 : barUp1;

        float xOffset = startPercentage*maxXOffset;
        float xPos = barSprite.transform.localPosition.x + xOffset;
        float sizeReached = GetScaledBarSize((endPercentage - startPercentage));

        CustomDebug.Log("xOffset = " + xOffset + ", xPos " + xPos + ", maxXOffset " + maxXOffset + ", sizeReached " + sizeReached + ", barSprite.x " + barSprite.transform.localPosition.x);

        barUp.transform.localPosition = new Vector2(xPos, barSprite.transform.localPosition.y);

        barUp.transform.localScale = new Vector2(0, barUp.transform.localScale.y);
        barUp.gameObject.SetActive(true);


        barUp.transform.DOScaleX(sizeReached, timeToScale).SetEase(Ease.OutCubic);
    }
}
