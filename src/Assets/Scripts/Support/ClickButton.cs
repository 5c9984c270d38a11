/*
 * Touch button that shows a pressed overlay while held. When the touch is released over the
 * button, it hides the overlay, sends message to the target and plays a click sound. If the touch
 * leaves the button, the overlay is only hidden.
 */
using UnityEngine;

public class ClickButton : MonoBehaviour
{
    public GameObject target;
    public string message = "OnClick";

    public GameObject pressedSpriteLight;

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
    }

    public void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
            pressedSpriteLight.SetActive(false);
        // Unity's bool check on the target also treats a destroyed object as absent.
        if (target)
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);

        // The sound plays only while the source is active and enabled. PlayOneShot lets quick
        // repeat clicks overlap instead of cutting each other off.
        if (clickAudioSource != null && clickAudioSource.isActiveAndEnabled)
        {
            SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
            if (clickFX != null)
            {
                clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume); ;
            }
        }
    }

    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.SetActive(false);
        }
    }

}
