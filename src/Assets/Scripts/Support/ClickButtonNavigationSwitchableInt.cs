using UnityEngine;

using DG.Tweening;
using TMPro;

public class ClickButtonNavigationSwitchableInt : ClickButtonNavigationSwitchable {
    public int messageParam;
    public ButtonSounds buttonSoundUp;

    public override void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if (inactiveState)
            return; // If state has been flipped to active don't do "new requests" if buttons gets touched

        if (pressedState)
            return; // If state has been flipped to active don't do "new requests" if buttons gets touched

        if (pressedSpriteLight != null && !pressedSpriteLight.gameObject.activeSelf)//Just ignore input if no "pressed"
            return;

        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.gameObject.SetActive(false);
        }
        if (pressedSprite != null)
        {
            pressedSprite.gameObject.SetActive(false);
        }
        if (target)
            target.SendMessage(message, messageParam, SendMessageOptions.DontRequireReceiver);

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSoundUp);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }

    }
}
