/*
 * Switches one sprite renderer between an on sprite and an off sprite.
 */
using UnityEngine;

public class ButtonSpritePicker : MonoBehaviour
{

    /// <summary>
    /// Must be assigned, because SetSpriteOn writes to it without a null check.
    /// </summary>
    public SpriteRenderer spriteRenderer;
    public Sprite spriteOn;
    public Sprite spriteOff;

    //call this when card is enabled/disabled
    public void SetSpriteOn(bool chooseOn)
    {
        if (chooseOn)
            spriteRenderer.sprite = spriteOn;
        else
            spriteRenderer.sprite = spriteOff;
    }



}
