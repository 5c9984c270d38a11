/*
 * Hold-to-show button: the target object is visible only while the button is held. It hides again
 * on touch up or when the touch leaves. Touch down also lights the pressed overlay and plays the
 * click sound.
 */
using UnityEngine;

public class ClickButtonInfo : MonoBehaviour
{
    public GameObject target;
    public GameObject pressedSpriteLight;

    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    void Start()
    {
        if (pressedSpriteLight != null)
            pressedSpriteLight.SetActive(false);
        // The target starts hidden, so it appears only during a press.
        if (target != null)
            target.SetActive(false);

    }

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(true);
        }
        if (target != null)
            target.SetActive(true);

        // The sound plays on touch down rather than on release.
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
        if(target != null)
            target.SetActive(false);
    }

    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(false);
        }
        if (target != null)
            target.SetActive(false);
    }
}
