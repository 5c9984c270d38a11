/*
 * Switchable button whose release sends message with messageParam to the target, while
 * switchedState shows or hides a switched object. The switched and pressed objects must both be
 * assigned, because none of their uses is null-checked.
 */
using UnityEngine;

public class ClickButtonSwitchableInt : MonoBehaviour
{
    public GameObject target;
    public int messageParam;
    public GameObject switchedSprite;
    public GameObject pressedSpriteLight;
    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    private bool _switchedState = false;        // Private use _, but wrap in propoerty below
    public bool switchedState
    {                                 // Property to set other things when toggling state
        get { return _switchedState; }     // standard getter/setter
        set
        {
            _switchedState = value;         // standard getter/setter
            // The setter updates the object's visibility immediately.
            switchedSprite.SetActive(_switchedState);
        }
    }

    public string message = "OnClick";

    void Start()
    {
        pressedSpriteLight.SetActive(false);
        // Start applies the stored state, which is false by default, so the object starts hidden.
        switchedSprite.SetActive(_switchedState);        
    }

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
        pressedSpriteLight.SetActive(true);

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }

    public void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        // The lit overlay marks a press that began on this button. After an exit it is off, so the
        // release is dropped.
        if (!pressedSpriteLight.activeSelf)//Just ignore input if no "pressed"
            return;

        CustomDebug.Log("I'm clicked!: " + message);
        pressedSpriteLight.SetActive(false);
        // For example, messageParam 3 calls the target's handler with 3.
        if (target)
            target.SendMessage(message, messageParam, SendMessageOptions.DontRequireReceiver);
    }
    //Hopefully handle releasing button "after the fact". !!
    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        pressedSpriteLight.SetActive(false);
    }
}
