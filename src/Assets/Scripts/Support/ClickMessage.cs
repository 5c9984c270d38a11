/*
 * Fires message at the target the moment a touch lands, then plays the click sound. There is no
 * pressed state and no release handling.
 */
using UnityEngine;

public class ClickMessage : MonoBehaviour
{
    public GameObject target;
    public string message = "OnClick";

    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        CustomDebug.Log("I'm clicked!: " + message);
        // A target without a matching method is ignored rather than raising an error.
        if (target)
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);

        // A missing source or sound skips playback silently.
        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }
}
