using DG.Tweening;
using TMPro;
using UnityEngine;

// A group of sprites and texts that fade in and out together.
public class FadeableElement : MonoBehaviour
{
    public void SetElementAlpha(float targetAlpha, float fadeTime)
    {
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.DOFade(targetAlpha, fadeTime);
        }
        foreach (TextMeshPro text in GetComponentsInChildren<TextMeshPro>())
        {
            text.DOFade(targetAlpha, fadeTime);
        }
    }
}
