/*
 * Shows a timed chat bubble with text and a card sprite, and reveals the text one character at a
 * time. ShowChat restarts the typewriter and schedules FinishChat, which hides the box after the
 * given duration. Both coroutines are started by name so that StopCoroutine by name can cancel
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class ChatBox : MonoBehaviour {
    public TextMeshPro chatText;
    public SpriteRenderer cardSprite;

    private int visibleCount;

    public IEnumerator ShowChat (string text, Sprite cardImage, float duration) {
        StopCoroutine("FinishChat");

        gameObject.SetActive(true);
        chatText.text = text;
        cardSprite.sprite = cardImage;
        // A visibleCount above zero means an earlier typewriter run is still going, so it is
        // stopped and there is a short pause before the restart.
        if (visibleCount > 0) {
            StopCoroutine("AnimateText");
            yield return new WaitForSeconds(0.1f);
        }

        StartCoroutine("AnimateText");

        StartCoroutine("FinishChat", duration);
    }

    private IEnumerator FinishChat (float duration) {
        yield return new WaitForSeconds(duration);
        gameObject.SetActive(false);
    }

    private IEnumerator AnimateText () {
        visibleCount = 0;
        chatText.maxVisibleCharacters = visibleCount;
        yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);
        var totalVisibleChars = chatText.textInfo.characterCount;
        while (visibleCount<totalVisibleChars) {
            visibleCount ++;
            chatText.maxVisibleCharacters = visibleCount;
            yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);
        }
        // Reset to zero at the end so the next ShowChat does not treat this finished run as still
        // running.
        visibleCount = 0;
    }
}
