/*
 * Adds a looping fade on a flash overlay to the click button. FlashButton starts the fade and
 * StopFlashButton stops it. Killing the tween also resets the pressed overlay's alpha.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

public class ClickButtonFlashing:ClickButton
{
    public float flashPeriod = 0;
    public SpriteRenderer flashLight;
    Tween flashAnim;

    /// <summary>
    /// The flash overlay stays hidden until FlashButton is called.
    /// </summary>
    void Awake()
    {
        flashLight.gameObject.SetActive(false);
    }

    public void FlashButton() {
        CustomDebug.Log("Trying to start flashing button");
        // Any running flash is killed first so that repeated calls do not stack tweens.
        flashAnim.Kill();
        flashLight.SetSpriteAlpha(0);
            CustomDebug.Log("Alpha before starting anim " + flashLight.color.a);
            flashLight.gameObject.SetActive(true);
            // A loop count of -1 repeats forever. Yoyo fades from 0 to 1 and back, and each leg
            // takes flashPeriod seconds.
            flashAnim = flashLight.DOFade(1, flashPeriod).SetLoops(-1,LoopType.Yoyo).OnKill(ResetFlashAlpha) ;
    }

    void ResetFlashAlpha()
    {
        //reset alpha of the pressed sprite after killing tween
        SpriteRenderer pressedSpriteSR = pressedSpriteLight.gameObject.GetComponent<SpriteRenderer>();
        pressedSpriteSR.SetSpriteAlpha(1);
    }

    public void StopFlashButton() {
        flashAnim.Kill();
        flashLight.gameObject.SetActive(false);
    }


}
