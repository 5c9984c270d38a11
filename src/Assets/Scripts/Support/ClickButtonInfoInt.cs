/*
 * Same press-and-release pattern as ClickButtonInfo2, but each message carries the integer param
 * so that one target can tell several buttons apart. Touch down goes through ActivateButton and
 * also plays the sound. Touch up and exit share ReleaseButton.
 */
using UnityEngine;

public class ClickButtonInfoInt : MonoBehaviour
{
    public GameObject target;
    /// <summary>
    /// Passed unchanged with both messages; for example, param 2 calls the target's handler with 2.
    /// </summary>
    public int param;
    public GameObject pressedSpriteLight;
    public string clickedMessage = "OnClick";
    public string releasedMessage = "OnRelease";
    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;
    void Start()
    {
        if (pressedSpriteLight != null)
            pressedSpriteLight.SetActive(false);
    }

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        CustomDebug.Log("OnTouchDown, target " + target + " param " + param);
        ActivateButton();

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }

    public void OnTouchUp(Vector2 originalTouchPosition)
    {
        ReleaseButton();
    }

    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        ReleaseButton();
    }

    void ActivateButton()
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(true);
        }
        if (target)
            target.SendMessage(clickedMessage, param, SendMessageOptions.DontRequireReceiver);
    }

    void ReleaseButton()
    {
        if (pressedSpriteLight != null)
            pressedSpriteLight.SetActive(false);
        // Release sends the same param, so the target can match each release to its press.
        if (target)
            target.SendMessage(releasedMessage, param, SendMessageOptions.DontRequireReceiver);
    }
}
