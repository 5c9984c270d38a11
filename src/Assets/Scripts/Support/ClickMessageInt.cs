/*
 * Fires message with an integer param at the target as soon as a touch lands, then plays the click
 * sound.
 */
using UnityEngine;

public class ClickMessageInt : MonoBehaviour
{
    public GameObject target;
    public int param = 0;
    public string message = "OnClick";

    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        // Logs every touch with its message and param.
        Debug.Log("I'm clicked!: " + message + ", param: " + param);
        if (target)
            target.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);

        // A missing source or sound skips playback silently.
        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }
}
