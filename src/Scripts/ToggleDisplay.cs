/*
 * Shows a toggle's state by sliding its localized label sideways by a fixed offset, setting the
 * label's text term and swapping the sprite.
 */
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using TMPro;

public class ToggleDisplay : MonoBehaviour {

    public Localize toggleText;
    public float xOffset;
    public SpriteRenderer toggleSprite;
    public bool toggled;

    public void Setup(bool toggled, string textTerm, Sprite sprite)
    {
        this.toggled = toggled;
        // A toggled control puts the label at -xOffset and an untoggled one at +xOffset, so with
        // xOffset 0.5 the label sits at x -0.5 when on.
        float offsetCoord = toggled ? -xOffset : xOffset;

        toggleText.transform.localPosition = new Vector2(offsetCoord, toggleText.transform.localPosition.y);
        toggleText.SetTerm(textTerm);
        toggleSprite.sprite = sprite;
    }
}
