/*
 * Drives a small card description panel. Setup fills its texts from a card definition, ShowUpAnim
 * fades its active sprites and texts in from transparent, StopAnim kills those fades, and
 * SetSortingOrder layers the panel above a given base order. ShowUpAnim keeps its tweens in a
 * shared list so that StopAnim can cancel them.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MiniDescriptionUI : MonoBehaviour
{
    public TextMeshPro miniRaceText;
    public TextMeshPro miniDescText;
    public TextMeshPro miniHealthText;
    public TextMeshPro miniAttackText;
    public SpriteRenderer bg;
    public SpriteRenderer raceBg;
    public SpriteRenderer healthBg;
    public SpriteRenderer attackBg;
    /// <summary>
    /// Holds the tweens started by ShowUpAnim so StopAnim can kill them. Repeated ShowUpAnim calls
    /// without StopAnim keep adding to this list.
    /// </summary>
    List<Tweener> minidescriptionMove = new List<Tweener>();


    public void Setup(RawCardScript rawCardData)
    {
        bool isUnit = SupportMethods.IsUnitType(rawCardData.cardType);
        // Health and attack are hidden for non-unit cards, though their text is still filled in.
        miniHealthText.gameObject.SetActive(isUnit);
        miniAttackText.gameObject.SetActive(isUnit);
        miniHealthText.text = rawCardData.maxHealth.ToString();
        miniAttackText.text = rawCardData.attack.ToString();
        miniRaceText.text = GameStaticData.CardRaceToString(rawCardData);
        miniDescText.text = rawCardData.GetLocalizedCombinedCardDesc();
    }

    public void ShowUpAnim()
    {
        float timespan = 0.2f;
        // GetComponentsInChildren without includeInactive skips inactive objects, so hidden health
        // and attack texts are not faded.
        SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        if (spriteRenderers != null)
        {
            foreach (var sprite in spriteRenderers)
            {
                // Alpha is forced to 0 first, so each fade always runs from invisible to opaque
                // over timespan seconds.
                SupportMethods.SetSpriteAlpha(sprite, 0);
                minidescriptionMove.Add(sprite.DOFade(1, timespan).SetEase(Ease.InCirc));
            }
        }

        TextMeshPro[] textMeshes = gameObject.GetComponentsInChildren<TextMeshPro>();
        if (textMeshes != null)
        {
            foreach (var text in textMeshes)
            {
                SupportMethods.SetTextAlpha(text, 0);
                minidescriptionMove.Add(text.DOFade(1, timespan).SetEase(Ease.InCirc));
            }
        }
    }

    public void StopAnim()
    {
        if (minidescriptionMove != null)
        {
            for (int i = 0; i < minidescriptionMove.Count; i++)
            {
                minidescriptionMove[i].Kill();
            }
            // A fresh list drops the killed tweens.
            minidescriptionMove = new List<Tweener>();
        }
    }

    public void SetSortingOrder(int sortOrder)
    {
        // The panel sits 20 above the base. With sortOrder 5, bg gets 25, the three badge
        // backgrounds get 26 and all texts get 28, keeping text above its backgrounds.
        sortOrder = sortOrder + 20;

        bg.sortingOrder = sortOrder;
        raceBg.sortingOrder = sortOrder + 1;
        healthBg.sortingOrder = sortOrder + 1;
        attackBg.sortingOrder = sortOrder + 1;

        int textOrder = sortOrder + 3;
        SupportMethods.SetTextSortingOrder(textOrder, ref miniRaceText);
        SupportMethods.SetTextSortingOrder(textOrder, ref miniDescText);
        SupportMethods.SetTextSortingOrder(textOrder, ref miniHealthText);
        SupportMethods.SetTextSortingOrder(textOrder, ref miniAttackText);
    }
}
