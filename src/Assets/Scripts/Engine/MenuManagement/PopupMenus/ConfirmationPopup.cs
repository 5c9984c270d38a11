/*
 * Scales a popup up from a start position and lets a coroutine caller wait until a close call
 * arrives, then scales it down and hides it. OpenPopup polls waitingConfirmation every 0.1
 * seconds; ClosePopup or ClosePopupInt clears it, and the latter stores a value the caller reads
 * afterwards through GetButtonValue.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class ConfirmationPopup : MonoBehaviour
{
    public Transform startPos;
    Vector3 openScale = Vector3.one;
    Vector3 closedScale = Vector3.one * 0.1f;

    bool waitingConfirmation;
    float timeToClose;
    int buttonValue;

    Tweener scaleAnim;
    bool animFlag;
    bool lastOrderOpen;

    public IEnumerator OpenPopup(float timeToOpen)
    {
        gameObject.SetActive(true);
        lastOrderOpen = true;

        // Killing a running tween stops an earlier close animation from fighting this scale-up.
        if (scaleAnim != null)
            scaleAnim.Kill();

        CustomDebug.Log("Opening confirmation popup");

        transform.localScale = closedScale;
        transform.position = startPos.position;
        scaleAnim = transform.DOScale(openScale, timeToOpen).SetEase(Ease.OutCubic).OnComplete(()=> { FinishedAnim(); });
        waitingConfirmation = true;
        // Closing reuses the opening duration.
        timeToClose = timeToOpen;

        animFlag = true;

        while (waitingConfirmation)
            yield return new WaitForSeconds(0.1f);

        CustomDebug.Log("Finished confirmation popup");
    }

    public void ClosePopup()
    {
        // Close requests are ignored while the opening tween is still running.
        if (scaleAnim != null && animFlag)
            return;

        lastOrderOpen = false;

        scaleAnim = transform.DOScale(closedScale, timeToClose).SetEase(Ease.OutCubic).OnComplete(()=> { FinishCloseAnim(); });
        waitingConfirmation = false;
    }

    public void ClosePopupInt(int buttonValue)
    {
        if (scaleAnim != null && animFlag)
            return;

        lastOrderOpen = false;

        this.buttonValue = buttonValue;
        scaleAnim = transform.DOScale(closedScale, timeToClose).SetEase(Ease.OutCubic).OnComplete(() => { FinishCloseAnim(); });
        waitingConfirmation = false;
    }

    public int GetButtonValue()
    {
        return buttonValue;
    }

    void FinishCloseAnim()
    {
        animFlag = false;
        // A reopen issued during the close tween sets lastOrderOpen again, so the popup stays
        // visible.
        if (!lastOrderOpen)
            gameObject.SetActive(false);
    }

    void FinishedAnim()
    {
        animFlag = false;
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

}
