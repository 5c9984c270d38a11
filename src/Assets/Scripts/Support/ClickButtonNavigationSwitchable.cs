using UnityEngine;

using DG.Tweening;
using TMPro;

public class ClickButtonNavigationSwitchable : ClickButtonNavigation
{
    public SpriteRenderer inactiveSprite;
    private bool _inactiveState = false;        // Private use _, but wrap in propoerty below
    public bool inactiveState
    {                                 // Property to set other things when toggling state
        get { return _inactiveState; }     // standard getter/setter
        set
        {
            _inactiveState = value;         // standard getter/setter
            inactiveSprite.gameObject.SetActive(_inactiveState);
            pressedState = _inactiveState;
            buttonSprite.SetSpriteAlpha(_inactiveState ? 0 : 1);        // When the overlay is active, Hide underlying icon
        }
    }

    //Sets Images and Text alpha
    public override void SetElementAlpha(float targetAlpha, float fadeTime)
    {
        if (inactiveSprite != null)
            inactiveSprite.DOFade(targetAlpha, fadeTime);
        SetBaseElementsAlpha(targetAlpha, fadeTime);
    }

    public void SetButtonColor(Color newColor)
    {
        if (buttonSprite != null)
            buttonSprite.color = newColor;
        if (pressedSprite != null)
            pressedSprite.color = newColor;
    }
}
