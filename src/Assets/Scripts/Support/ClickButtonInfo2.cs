/*
 * Press-and-release button that sends clickedMessage to the target on touch down. It sends
 * releasedMessage on touch up or when the touch leaves, so the target can act for exactly as long
 * as the button is held. The click sound plays on touch down.
 */
using UnityEngine;

public class ClickButtonInfo2 : MonoBehaviour
{
    public GameObject target;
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
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(true);
        }
        // The target is told at once, before any release, so it can start its effect immediately.
        if (target)
            target.SendMessage(clickedMessage, SendMessageOptions.DontRequireReceiver);

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }

    public void OnTouchUp(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
            pressedSpriteLight.SetActive(false);
        if (target)
            target.SendMessage(releasedMessage, SendMessageOptions.DontRequireReceiver);
    }

    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(false);
        }
        // Leaving the button counts as a release. If both exit and touch up arrive, the target
        // receives releasedMessage twice.
        if (target)
            target.SendMessage(releasedMessage, SendMessageOptions.DontRequireReceiver);
    }
}
