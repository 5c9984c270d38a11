/*
 * Shows a search box with rotating, typewritten tips while a battle search is running. Setup
 * reshuffles the localized tips, plays a two-stage open animation and then starts the typewriter
 * coroutine. ClickNextLore swaps to the next tip and restarts the coroutine, and StopAnim halts
 * both the coroutine and the tween. The coroutine is always started and stopped by its name
 * string, which is what lets StopCoroutine find it.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SearchBox : MonoBehaviour
{
    public GameObject loreBox;
    public GameObject loreIcon;
    public GameObject nextLoreObject;
    public TextMeshPro loreText;
    public float searchBoxStartX;
    public float searchBoxEndX;


    private Tweener searchBoxAnim;
    private int visibleCount;
    /// <summary>
    /// Persists across Setup calls, so after a reshuffle the tips continue from the next index
    /// rather than from the start.
    /// </summary>
    private int loreTextIndex;
    private List<string> shuffledLoreTexts;

    private BattleMenuManager manager;

    public void Setup(BattleMenuManager manager)
    {
        this.manager = manager;
        PopulateShuffledLore();

        if (searchBoxAnim != null)
        {
            searchBoxAnim.Kill(false);
        }

        loreText.gameObject.SetActive(false);
        loreIcon.gameObject.SetActive(false);
        nextLoreObject.SetActive(false);

        loreText.text = GetNewLoreText();
        // The box opens from a flat sliver, with z set to 0 by the Vector2 conversion: height
        // grows to 1 over 0.2 seconds, then width grows from 0.1 to 1 over 0.1 seconds, and only
        // then are the text, icon and next button shown.
        loreBox.transform.localScale = new Vector2(0.1f, 0);
        searchBoxAnim = loreBox.transform.DOScaleY(1f, 0.2f).SetEase(Ease.OutQuint).OnComplete(() =>
        {
            searchBoxAnim = loreBox.transform.DOScaleX(1f, 0.1f).SetEase(Ease.OutQuint).OnComplete(() =>
            {
                loreText.gameObject.SetActive(true);
                loreIcon.gameObject.SetActive(true);
                nextLoreObject.SetActive(true);
                StartCoroutine("AnimateText");
            });
        });
    }

    public void StopAnim()
    {
        StopCoroutine("AnimateText");
        if (searchBoxAnim != null)
        {
            searchBoxAnim.Kill(false);
        }
    }

    private void PopulateShuffledLore()
    {
        List<string> temp = LocalizationManager.GetTermsList("PrebattleTips");
        shuffledLoreTexts = SupportMethods.RandomizeList(temp);
    }

    public void ClickNextLore()
    {
        StopCoroutine("AnimateText");
        loreText.text = GetNewLoreText();
        StartCoroutine("AnimateText");
    }

    /// <summary>
    /// Player has clicked the cancel Search button.
    /// </summary>
    public void ClickCancelSearch()
    {
        manager.ClickCancelSearch();
    }

    /// <summary>
    /// Gradually increments the number of visible characters in a TextMeshPro text object.
    /// This will cause characters to appear a few at a time, simulating a typewriting effect.
    /// </summary>
    private IEnumerator AnimateText()
    {
        visibleCount = 0;

        loreText.maxVisibleCharacters = visibleCount;

        yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);

        // The character count is read after the first wait, and the loop can overshoot it; 20
        // characters reveal as 6, 12, 18 and then 24.
        int totalVisibleChars = loreText.textInfo.characterCount;

        // Increment through the full text, printing six characters at a time
        while (visibleCount < totalVisibleChars)
        {
            visibleCount += 6;
            loreText.maxVisibleCharacters = visibleCount;
            yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);
        }

        visibleCount = 0;
    }

    private string GetNewLoreText()
    {
        if (shuffledLoreTexts == null || shuffledLoreTexts.Count == 0)
        {
            return string.Empty;
        }

        // The index is advanced before use and wraps to 0; with 3 tips and a starting index of 0
        // the order is 1, 2, 0, 1.
        loreTextIndex++;
        if (loreTextIndex < 0 || loreTextIndex >= shuffledLoreTexts.Count)
        {
            loreTextIndex = 0;
        }

        return LocalizationManager.GetTranslation(shuffledLoreTexts[loreTextIndex]);
    }
}
