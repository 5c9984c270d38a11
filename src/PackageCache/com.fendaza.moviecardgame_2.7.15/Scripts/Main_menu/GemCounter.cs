/*
 * Shows a gem total in a TextMeshPro label. It can set the number at once, or count from an old
 * value to a new one with a DOTween float tween whose rounded values are written back to the
 * label. It can also move its renderers onto a given layer.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class GemCounter : MonoBehaviour
{
    public TextMeshPro gemCounterText;
    public SpriteRenderer bg;
    public SpriteRenderer iconLight;
    public SpriteRenderer icon;

    public float timeToUpdateCounter;

    Tweener animHandler;

    public void UpdateGemCounter(int newValue)
    {
        gemCounterText.text = newValue.ToString();
    }

    public void UpdateGemCounter(int oldValue, int newValue)
    {
        // Stops any earlier count so that two tweens never write to the label at the same time.
        if(animHandler != null)
        {
            animHandler.Kill();
        }
        gemCounterText.text = oldValue.ToString();
        if (newValue != oldValue)
        {
            animHandler = DOTween.To(SetGemValue, oldValue, newValue, timeToUpdateCounter);
        }
    }

    private void SetGemValue(float newValue)
    {
        gemCounterText.text = Mathf.RoundToInt(newValue).ToString();
    }

    public void SetLayer(int layer)
    {
        gemCounterText.gameObject.layer = layer;
        bg.gameObject.layer = layer;
        icon.gameObject.layer = layer;
        if(iconLight != null)
        {
            iconLight.gameObject.layer = layer;
        }
    }
}
