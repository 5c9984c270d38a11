/*
 * Click button with an optional switched overlay, whose visibility follows switchedState, and
 * optional dimming while pressed. Touch down lights the pressed overlay, dims to half alpha and
 * plays the sound. Release over the button restores full alpha and sends message; exit restores
 * without sending. SetElementAlpha tweens the three renderers together.
 */
using UnityEngine;
using DG.Tweening;

public class ClickButtonSwitchable : MonoBehaviour
{
    public GameObject target;
	public SpriteRenderer buttonSprite;
	public SpriteRenderer switchedSprite;
	public SpriteRenderer pressedSpriteLight;
    public bool fadeWhenPressed = false;
    public ButtonSounds buttonSound;
    public AudioSource clickAudioSource;

    /// <summary>
    /// Backing field; only the property setter also updates the overlay.
    /// </summary>
    private bool _switchedState = false;        // Private use _, but wrap in propoerty below
    public bool switchedState
    {                                 // Property to set other things when toggling state
        get { return _switchedState; }     // standard getter/setter
        set
        {
            _switchedState = value;         // standard getter/setter
            if (switchedSprite != null)
                switchedSprite.gameObject.SetActive(_switchedState);
        }
    }

    public string message = "OnClick";

	void Start()
	{
		if (pressedSpriteLight != null)
			pressedSpriteLight.gameObject.SetActive(false);
        // When fadeWhenPressed is on, the sprites begin at full alpha.
        UpdateFade(1f);
        // This applies the stored state, which defaults to false and so hides the overlay unless
        // the property was set earlier.
        if (switchedSprite != null)
            switchedSprite.gameObject.SetActive(_switchedState);

    }

    public void OnTouchDown(Vector2 originalTouchPosition)
    {
		if (pressedSpriteLight != null)
		{
			pressedSpriteLight.gameObject.SetActive(true);
		}
        // With fadeWhenPressed on, 0.5 halves the alpha of the button and switched sprites for the
        // duration of the hold.
        UpdateFade(0.5f);

        SoundAsset clickFX = GameStaticData.GetStaticSound(buttonSound);
        if (clickAudioSource != null && clickFX != null)
        {
            clickAudioSource.PlayOneShot(clickFX.clip, clickFX.volume);
        }
    }

    public void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        // A release with the overlay unlit means the press did not start here or was cancelled by
        // exit, so it is ignored. With no overlay assigned, every release counts.
        if (pressedSpriteLight != null && !pressedSpriteLight.gameObject.activeSelf)//Just ignore input if no "pressed"
            return;

        CustomDebug.Log("I'm clicked!: " + message);
        if (pressedSpriteLight != null)
			pressedSpriteLight.gameObject.SetActive(false);
        UpdateFade(1f);
        if (target)
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
	}
    //Hopefully handle releasing button "after the fact". !!
    public void OnTouchExit(Vector2 originalTouchPosition)
	{
		if (pressedSpriteLight != null)
		{
			pressedSpriteLight.gameObject.SetActive(false);
		}
        UpdateFade(1f);
    }
    private void UpdateFade(float newTarget)
    {
        // When this flag is off nothing changes. When it is on, buttonSprite must be assigned,
        // since it is not null-checked.
        if (fadeWhenPressed)
        {
            buttonSprite.SetSpriteAlpha(newTarget);
            if (switchedSprite != null)
                switchedSprite.SetSpriteAlpha(newTarget);
        }
    }
    
    /// <summary>
    /// Virtual, so a subclass can fade extra renderers and then call SetBaseElementsAlpha.
    /// </summary>
    public virtual void SetElementAlpha(float targetAlpha, float fadeTime)
    {
        SetBaseElementsAlpha(targetAlpha, fadeTime);
    }

    protected void SetBaseElementsAlpha(float targetAlpha, float fadeTime)
    {
        // DOFade tweens each renderer's alpha to targetAlpha over fadeTime seconds, and missing
        // renderers are skipped.
        if (buttonSprite != null)
            buttonSprite.DOFade(targetAlpha, fadeTime);
        if (switchedSprite != null)
            switchedSprite.DOFade(targetAlpha, fadeTime);
        if (pressedSpriteLight != null)
            pressedSpriteLight.DOFade(targetAlpha, fadeTime);

    }
}
