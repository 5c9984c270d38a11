/*
 * On touch-down, sends the configured message with its float parameter to the target object, then
 * plays the configured button sound when both sound and audio source exist.
 */
using UnityEngine;

public class ClickMessageFloat : MonoBehaviour
{
    public GameObject target;
    public float param = 0;
    public string message = "OnClick";

    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        CustomDebug.Log("I'm clicked!: " + message + ", param: " + param);
        // With no target the send is skipped but the sound still plays; a target with no matching
        // method is silently ignored.
        if (target)
            target.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }
}
