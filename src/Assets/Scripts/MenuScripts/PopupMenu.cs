/*
 * Animates a popup panel in and out with DOTween. The open coroutines move it from a start point
 * to openPos, and the default variant also grows it from the tiny closedScale to openScale; the
 * close coroutines reverse that and then deactivate the object. Open and close share the moveAnim
 * and scaleAnim tweens, which each new call kills before starting its own. They also share
 * animFlag and lastOrderWasOpen, so a close that is interrupted by an open ends without hiding the
 * popup. An optional Shade fades with the popup, one-shot sounds are looked up through
 * GameStaticData, and subclasses hook in through OnOpened and OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using I2.Loc;

public class PopupMenu : MonoBehaviour
{
    public Transform startPos;
    public Shade shade;
    public Vector3 openScale = Vector3.one;
    public Vector3 openPos;
    /// <summary>
    /// Scale the popup starts from when opening and shrinks to when closing: 5% of full size on
    /// each axis.
    /// </summary>
    private Vector3 closedScale = Vector3.one * 0.05f;
    /// <summary>
    /// Local start and return position. Each open with startPos assigned overwrites it, and both
    /// close methods slide back to this same stored vector.
    /// </summary>
    public Vector3 startPosVector;
    public PopupSound popupSound = PopupSound.none;
    public PopupSound popupSoundClose = PopupSound.none;

    public AudioSource audioSource;
    public TextMeshPro[] textObjects;
    public TextMeshProUGUI[] textUguiObjects;

    /// <summary>
    /// Set true only by the close coroutines and cleared by FinishedAnim when the tween carrying
    /// the OnComplete callback ends; the open and close loops wait on it.
    /// </summary>
    private bool animFlag = false;
    /// <summary>
    /// Records whether the latest call was an open, so a close coroutine that is still waiting
    /// knows not to deactivate the popup if an open came in meanwhile.
    /// </summary>
    private bool lastOrderWasOpen = false;
    private bool _isOpen = false;
    private Tweener moveAnim;
    private Tweener scaleAnim;

    public bool isOpen
    {
        get
        {
            // Both conditions must hold, so a popup that is active but still animating open, or
            // already closing, reports false.
            return (gameObject.activeSelf && _isOpen);
        }
    }

    public void SetupPreOpenPopup()
    {
        if (transform != null)
        {
            transform.localScale = closedScale;
        }
    }

    public IEnumerator OpenPopup(float timeToOpen = 0.15f, bool specialPrizeSound = false)
    {
        this.gameObject.SetActive(true);
        lastOrderWasOpen = true;
        if (moveAnim != null)
        {
            // Kill does not run OnComplete by default, so a tween killed here never calls
            // FinishedAnim; the new scale tween below is what clears animFlag.
            moveAnim.Kill();
        }
        if (scaleAnim != null)
        {
            scaleAnim.Kill();
        }
        transform.localScale = closedScale;
        if (startPos != null)
        {
            startPosVector = startPos.position;
        }
        transform.localPosition = startPosVector;
        // The shade is switched off and then back on over timeToOpen, so it starts from the off
        // state even if it was already showing.
        if (shade != null)
        {
            shade.gameObject.SetActive(true);
            shade.SwitchShade(false);
            shade.SwitchShade(true, true, timeToOpen);
        }
        if (audioSource != null && timeToOpen > 0f)
        {
            // The sound waits one frame. With a timeToOpen of 0, or with no audioSource, no sound
            // plays at all.
            yield return null;
            // specialPrizeSound overrides the popupSound field with the prize sound.
            ButtonSounds popupSound = specialPrizeSound ? ButtonSounds.popupPrize : GetPopupSound();
            CustomDebug.Log("Playing popupSound, specialPrizeSound? " + specialPrizeSound);
            SoundAsset clip = GameStaticData.GetStaticSound(popupSound);
            if (clip != null)
            {
                audioSource.PlayOneShot(clip.clip, clip.volume);
            }
        }

        moveAnim = transform.DOLocalMove(openPos, timeToOpen).SetEase(Ease.OutQuint);
        // Both tweens last the same time, and only the scale tween carries FinishedAnim, so its
        // completion marks the end of the open.
        scaleAnim = transform.DOScale(openScale, timeToOpen).SetEase(Ease.OutQuint).OnComplete(FinishedAnim);
        // Only closes set animFlag, so this waits only when an earlier close was interrupted, and
        // then ends when this open's scale tween completes. Otherwise the loop is skipped and
        // _isOpen is set without waiting for the tweens.
        while (animFlag)
        {
            yield return new WaitForSeconds(0.1f);
        }
        _isOpen = true;

        if (textObjects != null)
        {
            // Each active text object is switched off and on again, which runs its enable logic
            // once more; inactive ones stay inactive.
            for (int i = 0; i < textObjects.Length; i++)
            {
                if (textObjects[i].gameObject.activeSelf)
                {
                    textObjects[i].gameObject.SetActive(false);
                    textObjects[i].gameObject.SetActive(true);
                }
            }
        }
        if (textUguiObjects != null)
        {
            for (int i = 0; i < textUguiObjects.Length; i++)
            {
                if (textUguiObjects[i].gameObject.activeSelf)
                {
                    textUguiObjects[i].gameObject.SetActive(false);
                    textUguiObjects[i].gameObject.SetActive(true);
                }
            }
        }
        // Subclass hook; it runs after the texts have been refreshed.
        OnOpened();
        yield break;
    }


    /// <summary>
    /// Slides the popup to openPos without touching its scale, so it opens at whatever scale it
    /// currently has. Only moveAnim is killed and replaced, and FinishedAnim is attached to the
    /// move tween instead.
    /// </summary>
    public IEnumerator OpenPopupHorizontal(float timeToOpen, bool specialPrizeSound = false)
    {
        this.gameObject.SetActive(true);
        lastOrderWasOpen = true;
        if (moveAnim != null)
        {
            moveAnim.Kill();
        }

        if (startPos != null)
        {
            startPosVector = startPos.position;
        }
        transform.localPosition = startPosVector;
        if (shade != null)
        {
            shade.gameObject.SetActive(true);
            shade.SwitchShade(false);
            shade.SwitchShade(true, true, timeToOpen);
        }
        if (audioSource != null && timeToOpen > 0f)
        {
            yield return null;
            ButtonSounds popupSound = specialPrizeSound ? ButtonSounds.popupPrize : GetPopupSound();
            CustomDebug.Log("Playing popupSound, specialPrizeSound? " + specialPrizeSound);
            SoundAsset clip = GameStaticData.GetStaticSound(popupSound);
            if (clip != null)
            {
                audioSource.PlayOneShot(clip.clip, clip.volume);
            }
        }

        moveAnim = transform.DOLocalMove(openPos, timeToOpen).SetEase(Ease.OutQuint).OnComplete(FinishedAnim);
        while (animFlag)
        {
            yield return new WaitForSeconds(0.1f);
        }
        _isOpen = true;

        if (textObjects != null)
        {
            for (int i = 0; i < textObjects.Length; i++)
            {
                if (textObjects[i].gameObject.activeSelf)
                {
                    textObjects[i].gameObject.SetActive(false);
                    textObjects[i].gameObject.SetActive(true);
                }
            }
        }
        if (textUguiObjects != null)
        {
            for (int i = 0; i < textUguiObjects.Length; i++)
            {
                if (textUguiObjects[i].gameObject.activeSelf)
                {
                    textUguiObjects[i].gameObject.SetActive(false);
                    textUguiObjects[i].gameObject.SetActive(true);
                }
            }
        }
        OnOpened();
        yield break;
    }

    /// <summary>
    /// Runs whenever the object is deactivated, including at the end of a close, and switches the
    /// shade off with the second flag false. An override replaces this unless it calls the base.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (shade != null)
        {
            shade.SwitchShade(false, false);
        }
    }

    /// <summary>
    /// Jumps straight to the open state: no tweens are killed or started, lastOrderWasOpen is left
    /// as is, no sound plays and OnOpened is not called. It sets the world position, not the local
    /// one.
    /// </summary>
    public void OpenPopupWithoutAnim()
    {
        this.gameObject.SetActive(true);
        _isOpen = true;
        transform.localScale = openScale;
        transform.position = openPos;
        if (shade != null)
        {
            shade.gameObject.SetActive(true);
            shade.SwitchShade(true);
        }
    }

    public IEnumerator ClosePopup(float timeToClose = 0.15f)
    {
        lastOrderWasOpen = false;
        // Cleared at once, so isOpen reports false for the whole closing animation.
        _isOpen = false;
        if (moveAnim != null)
        {
            moveAnim.Kill();
        }
        if (scaleAnim != null)
        {
            scaleAnim.Kill();
        }
        // Raised before the tweens start; FinishedAnim from the new scale tween lowers it.
        animFlag = true;
        if (shade != null)
        {
            shade.SwitchShade(false, true, timeToClose);
        }
        moveAnim = transform.DOLocalMove(startPosVector, timeToClose).SetEase(Ease.OutQuint);
        scaleAnim = transform.DOScale(closedScale, timeToClose).SetEase(Ease.OutQuint).OnComplete(FinishedAnim);
        // One frame passes before the close sound, which plays regardless of timeToClose.
        yield return null;
        if (audioSource != null)
        {
            ButtonSounds popupSoundClose = GetPopupSoundClose();
            SoundAsset clip = GameStaticData.GetStaticSound(popupSoundClose);
            if (clip != null)
            {
                audioSource.PlayOneShot(clip.clip, clip.volume);
            }
        }
        while (animFlag)
        {
            yield return null;
        }
        // Unity's overloaded null check is true once the component was destroyed while this
        // coroutine waited, so the object is not touched afterwards.
        if (this == null)
        {
            yield break;
        }
        // If an open arrived during the wait, it killed this close's tweens and set
        // lastOrderWasOpen, so the popup stays active. Otherwise the popup is hidden and its scale
        // reset to openScale, which OpenPopupHorizontal relies on because it keeps the current
        // scale.
        if (!lastOrderWasOpen)
        {
            this.gameObject.SetActive(false);
            transform.localScale = openScale;
        }
    }

    /// <summary>
    /// Horizontal counterpart of ClosePopup. It kills both tweens but only slides back to
    /// startPosVector, with FinishedAnim on the move tween, and leaves the scale alone until the
    /// final reset.
    /// </summary>
    public IEnumerator ClosePopupHorizontal(float timeToClose)
    {
        lastOrderWasOpen = false;
        _isOpen = false;
        if (moveAnim != null)
        {
            moveAnim.Kill();
        }
        if (scaleAnim != null)
        {
            scaleAnim.Kill();
        }
        animFlag = true;
        if (shade != null)
        {
            shade.SwitchShade(false, true, timeToClose);
        }
        moveAnim = transform.DOLocalMove(startPosVector, timeToClose).SetEase(Ease.OutQuint).OnComplete(FinishedAnim);
        if (audioSource != null)
        {
            yield return null;
            ButtonSounds popupSound = GetPopupSoundClose();
            SoundAsset clip = GameStaticData.GetStaticSound(popupSound);
            if (clip != null)
            {
                audioSource.PlayOneShot(clip.clip, clip.volume);
            }
        }

        while (animFlag)
        {
            yield return null;
        }

        if (!lastOrderWasOpen)
        {
            this.gameObject.SetActive(false);
            transform.localScale = openScale;
        }
    }

    /// <summary>
    /// Maps the opening PopupSound choice to a ButtonSounds entry; none, or any value without a
    /// case, gives ButtonSounds.none.
    /// </summary>
    ButtonSounds GetPopupSound()
    {
        switch (this.popupSound)
        {
            case PopupSound.normal:
            return ButtonSounds.popupNormal;
            case PopupSound.prize:
            return ButtonSounds.popupPrize;
            case PopupSound.subtle:
            return ButtonSounds.popupSubtle;

            default:
            return ButtonSounds.none;
        }
    }

    /// <summary>
    /// Same mapping, applied to the closing sound field.
    /// </summary>
    ButtonSounds GetPopupSoundClose()
    {
        switch (this.popupSoundClose)
        {
            case PopupSound.normal:
            return ButtonSounds.popupNormal;
            case PopupSound.prize:
            return ButtonSounds.popupPrize;
            case PopupSound.subtle:
            return ButtonSounds.popupSubtle;

            default:
            return ButtonSounds.none;
        }
    }

    /// <summary>
    /// OnComplete target for whichever tween each open or close call marks as its last.
    /// </summary>
    void FinishedAnim()
    {
        animFlag = false;
    }

    protected virtual void OnOpened()
    {
    }
}
