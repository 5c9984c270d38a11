using UnityEngine;
using DG.Tweening;
using System.Collections;

public class BlockingOverlay:MonoBehaviour
{
    public float spinDuration = 1f;
    int autoStopSeconds = 35;
    public bool dontDestroy = false;

    public static BlockingOverlay singletonOverlay;

    public GameObject spinningIcon;
    public GameObject blockingCollider;
    public GameObject shade;
    public bool isSpinning = false;
    Tween spinningTween = null;

    System.Action timeoutCallback;

	/// <summary>
	/// Register the singleton and disable spinning icon and shade
	/// </summary>
	void Awake()
    {
        // Only persistent overlays take part in the singleton. A second copy destroys itself and
        // returns before hiding anything.
        if (dontDestroy)
        {
            if (singletonOverlay != null)
            {
                if (singletonOverlay != this)
                {
                    DestroyImmediate(this.gameObject);
                    return;
                }
            }
            else
                singletonOverlay = this;
            
            DontDestroyOnLoad(this.gameObject);
            
        }
        if (spinningIcon != null)
            spinningIcon.SetActive(false);
        shade.SetActive(false);
    }

    /// <summary>
    /// Adjusting icon position and scale for correct aspect ratios.
    /// </summary>
    void Start()
    {
        // This is temporary solution for correcting icon position and scale in different aspect ratios
        if (spinningIcon != null)
        {
            // With aspectAdjustNorm at 1, the icon moves down 1.5 units and grows to 1.15 times
            // its scale; at 0 it is unchanged.
            float newY = spinningIcon.transform.position.y - 1.5f * GameStaticData.aspectAdjustNorm;
            spinningIcon.transform.position = new Vector2(spinningIcon.transform.position.x, newY);
            spinningIcon.transform.localScale = spinningIcon.transform.localScale * (1f + 0.15f * GameStaticData.aspectAdjustNorm);
        }
    }
    /// <summary>
    /// Start the icon rotating and turn on the collider. 
    /// Option to autostop the spinner if a set time has elapsed.
    /// </summary>
    /// <param name="autoStopTimer">If set to <c>true</c> auto stop timer for 35 seconds.</param>
    public void StartSpinning(bool blockScreen = true, bool showShade = true, bool autoStopTimer = true, System.Action onTimeout = null)
    {
        timeoutCallback = onTimeout;
        if (spinningIcon != null)
        {
            // Set orientation back to identity before starting rotation
            spinningIcon.transform.rotation = Quaternion.identity;
            spinningIcon.SetActive(true);
            // Each loop adds another -360 degrees around z, and -1 loops forever, so only DOKill
            // ends it.
            spinningTween = spinningIcon.transform.DORotate(new Vector3(0, 0, -360), spinDuration, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental);
        }
        blockingCollider.SetActive(blockScreen);
        shade.SetActive(showShade);
        isSpinning = true;
        if (autoStopTimer)
            StartCoroutine("AutoStopSpinner");
    }

	/// <summary>
	/// Stops the icon rotating and turns off the collider.
	/// </summary>
	public void StopSpinning()
    {
        if (spinningTween != null && spinningIcon != null)
        {
            // Passing false kills the tween without completing it, so the icon stops at its
            // current angle.
            spinningIcon.transform.DOKill(false);
            spinningIcon.SetActive(false);
        }
        if (blockingCollider != null)
            blockingCollider.SetActive(false);
        if (shade != null)
            shade.SetActive(false);
        isSpinning = false;

        // Unity reports a destroyed component as null, so the coroutine stop is skipped then.
        if (this != null)
            StopCoroutine("AutoStopSpinner");

    }

    /// <summary>
    /// Polls once a second. It exits early if the icon was hidden, which StopSpinning does.
    /// </summary>
    IEnumerator AutoStopSpinner()
    {
        for(int i = 0; i < autoStopSeconds; i++)
        {
            yield return new WaitForSeconds(1);
            if (spinningIcon != null && !spinningIcon.activeSelf)
                yield break;
        }
        CustomDebug.Log("AutoStopSpinner by timeout");

        if(timeoutCallback != null)
        {
            // Cleared before the call, so the callback runs once, and a new callback set from
            // inside it is not erased.
            var callback = timeoutCallback;
            timeoutCallback = null;
            callback();
        }
        
        StopSpinning();
    }

}
