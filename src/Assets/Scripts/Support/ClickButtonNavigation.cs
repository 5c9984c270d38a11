using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ClickButtonNavigation : MonoBehaviour
{
    public GameObject target;
    public SpriteRenderer buttonSprite;
    public SpriteRenderer pressedSprite;
    public SpriteRenderer pressedSpriteLight;
    public TextMeshPro buttonText;
    public SpriteRenderer[] extraImages;
    public TextMeshPro[] extraText;

    public ButtonSounds buttonSound;
    public ButtonSounds buttonSoundInactive;// Extra sound effect like a locked sound when active is set/true
    public AudioSource clickAudioSource;

    private bool _pressedState = false;         // Private use _, but wrap in propoerty below
    public bool pressedState {                                 // Property to set other things when toggling state
        get { return _pressedState; }     // standard getter/setter
        set {
            _pressedState = value;         // standard getter/setter
            if(pressedSprite != null)
                pressedSprite.gameObject.SetActive(_pressedState);
            }
    }

    public string message = "OnClick";

    public bool ignoreEventSystem = false; // Use to manually control buttons without overlap from event system

    void Awake()
    {
        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.gameObject.SetActive(false);
        }
        if (pressedSprite != null)
        {
            pressedSprite.gameObject.SetActive(pressedState);
        }
    }

    public virtual void OnTouchDown(Vector2 originalTouchPosition)
    {        
        if(!ignoreEventSystem && EventSystem.current.IsPointerOverGameObject())
            return;

        if (pressedState)
        {
            if (buttonSoundInactive != ButtonSounds.none) 
            {
                SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSoundInactive);
                if (clickAudioSource != null && clickFX != null)
                {
                    clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
                }
            }
            return; // If state has been flipped to active don't do "new requests" if buttons gets touched
        }

        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.gameObject.SetActive(true);
        }
        if (pressedSprite != null)
        {
            pressedSprite.gameObject.SetActive(true);
        }

        SoundAsset soundEffect = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && soundEffect != null)
        {
            clickAudioSource.PlayOneShot(soundEffect.clip, soundEffect.volume);
        }
    }

    public virtual void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if(!ignoreEventSystem)
            if(EventSystem.current.IsPointerOverGameObject())
                return;

        if (pressedState)
            return; // If state has been flipped to active don't do "new requests" if buttons gets touched

        if (pressedSpriteLight != null && !pressedSpriteLight.gameObject.activeSelf )//Just ignore input if no "pressed"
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
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
    }
    //Hopefully handle releasing button "after the fact". !!
    public void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (!ignoreEventSystem)
            if (EventSystem.current.IsPointerOverGameObject())
                return;

        if (pressedState)
            return; // If state has been flipped to active don't do "new requests" if buttons gets touched

        if (pressedSpriteLight != null)
        {
            pressedSpriteLight.gameObject.SetActive(false);
        }
        if (pressedSprite != null)
        {
            pressedSprite.gameObject.SetActive(false);            
        }
    }
    // Sets Images and Text alpha
    public virtual void SetElementAlpha(float targetAlpha, float fadeTime)
    {
        SetBaseElementsAlpha(targetAlpha, fadeTime);
    }

    protected void SetBaseElementsAlpha(float targetAlpha, float fadeTime) { 
        if (buttonSprite != null)
            buttonSprite.DOFade(targetAlpha, fadeTime);
        if (pressedSprite != null)
            pressedSprite.DOFade(targetAlpha, fadeTime);
        if (pressedSpriteLight != null)
            pressedSpriteLight.DOFade(targetAlpha, fadeTime);

        // Text
        if (buttonText != null)
            buttonText.DOFade(targetAlpha, fadeTime);

        // Extra images
        foreach (SpriteRenderer extraImage in extraImages)
        {
            extraImage.DOFade(targetAlpha, fadeTime);
        }


        foreach (TextMeshPro text in extraText)
        {
            text.DOFade(targetAlpha, fadeTime);
        }
    }
}
