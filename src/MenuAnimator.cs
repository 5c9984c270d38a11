/*
 * Plays the entrance animations for a menu. LoadMenu is a coroutine that starts every configured
 * tween at once, each with its own delay, and then waits until the last of them should have
 * finished. Callers can yield on it so they continue only after the whole entrance has played.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuAnimator : MonoBehaviour
{
    [SerializeField]
    private List<AnimItem> loadAnims;

    public MenuAnimator()
    {
    }

    /// <summary>
    /// Sprites fade from zero back to their own starting alpha, which keeps any partial
    /// transparency. Text always fades up to full opacity.
    /// </summary>
    private void FadeInItem(AnimItem animItem)
    {
        SpriteRenderer[] spriteRendererArray = animItem.item.GetComponentsInChildren<SpriteRenderer>();
        if (spriteRendererArray != null)
        {
            for (int i = 0; i < spriteRendererArray.Length; i++)
            {
                SpriteRenderer spriteRenderer = spriteRendererArray[i];
                float startAlpha = spriteRenderer.color.a;
                SupportMethods.SetSpriteAlpha(spriteRenderer, 0f);
                spriteRenderer.DOFade(startAlpha, animItem.animTime).SetEase(Ease.InCirc).SetDelay(animItem.delay);
            }
        }
        TextMeshPro[] textMeshProArray = animItem.item.GetComponentsInChildren<TextMeshPro>();
        if (textMeshProArray != null)
        {
            for (int j = 0; j < textMeshProArray.Length; j++)
            {
                TextMeshPro textMeshPro = textMeshProArray[j];
                SupportMethods.SetTextAlpha(textMeshPro, 0f);
                textMeshPro.DOFade(1f, animItem.animTime).SetEase(Ease.InCirc).SetDelay(animItem.delay);
            }
        }
    }

    public IEnumerator LoadMenu()
    {
        if (this.loadAnims == null)
        {
            yield break;
        }
        float waitTime = 0f;
        for (int i = 0; i < this.loadAnims.Count; i++)
        {
            // Entries of type none or with no item are skipped and do not count toward the wait.
            if (this.loadAnims[i].animType != MenuAnimType.none && this.loadAnims[i].item != null)
            {
                switch (this.loadAnims[i].animType)
                {
                    case MenuAnimType.fadeIn:
                    {
                        this.FadeInItem(this.loadAnims[i]);
                        break;
                    }
                    case MenuAnimType.moveUp:
                    {
                        // This case scales the item up from zero to full size.
                        this.loadAnims[i].item.transform.localScale = new Vector3(0f, 0f, 0f);
                        this.loadAnims[i].item.transform.DOScale(1f, this.loadAnims[i].animTime).SetDelay(this.loadAnims[i].delay);
                        break;
                    }
                }
                // The wait is the latest end time. For example, delay 0.2 with time 0.5 ends at
                // 0.7, and delay 0 with time 1 ends at 1.0, so the coroutine waits 1.0 seconds.
                float animEnd = this.loadAnims[i].delay + this.loadAnims[i].animTime;
                if (animEnd > waitTime)
                {
                    waitTime = animEnd;
                }
            }
        }
        yield return new WaitForSeconds(waitTime);
    }
}
