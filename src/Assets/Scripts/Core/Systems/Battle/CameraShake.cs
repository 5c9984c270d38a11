using UnityEngine;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Shakes every camera in mainCamera together and snaps them back afterwards.
/// </summary>
public class CameraShake : MonoBehaviour {
    public Camera[] mainCamera;
 
    public float baseShakeTime;
    public int vibrato = 10;
    //the percentage multiplier for the shakeSize on the X axis
    public float scaleFactorX = 1f;
    //the percentage multiplier for the shakeSize on the Y axis
    public float scaleFactorY = 0.5f;
    //the percentage multiplier for the shakeSize on the Z axis
    public float scaleFactorZ = 0.5f;
    public float randomness = 90;
 
    private Vector3 originalPos;
    /// <summary>
    /// Recorded once in Awake. Each shake ends by snapping the cameras back here, so any camera
    /// moves made later are undone.
    /// </summary>
    private Vector3[] originalPositions;
    private ScreenShakeInfo savedScreenShakeInfo;

    private void Awake()
    {
        originalPos = mainCamera[0].transform.position;
        originalPositions = new Vector3[mainCamera.Length];
        for (int i = 0; i < mainCamera.Length; i++) {
            originalPositions[i] = mainCamera[i].transform.position;
        }
    }
 
    private void Start()
    {
        CameraEffect.CameraFX = this;
    }
 
    public void DoCameraShake (ShakeOptions shakeOption)
    {
        DoTimedCameraShake(shakeOption, baseShakeTime);
    }
 
    /// <summary>
    /// The enum's integer value is used directly as the shake size.
    /// </summary>
    public void DoTimedCameraShake (ShakeOptions shakeOption, float shakeTime, bool decreasingShake = false)
    {
        //Convert enum
        DoTimedCameraShake((int)shakeOption, shakeTime, decreasingShake);
    }
    // Could be err with int being inconsistent with multiplier
    public void DoTimedCameraShake (int shakeSize, float shakeTime, bool decreasingShake = false)
    {
        // With the default factors, size 2 gives (2, 1, 1).
        Vector3 shakePower = new Vector3(shakeSize * scaleFactorX,  shakeSize * scaleFactorY, shakeSize * scaleFactorZ);
 
        for (int i=0; i < mainCamera.Length; i++) {
            // Only the last camera's tween calls FinishShake, so the reposition runs once per
            // shake.
            if (i == (mainCamera.Length - 1)) {
                mainCamera[i].transform.DOShakePosition(shakeTime, shakePower, vibrato, randomness, false, decreasingShake).OnComplete(FinishShake);
            }
            else {
                mainCamera[i].transform.DOShakePosition(shakeTime, shakePower, vibrato, randomness, false, decreasingShake);
            }
        }
    }
 
    private void FinishShake ()
    {
        StartCoroutine(Reposition());
    }
 
    private IEnumerator Reposition()
    {
        // In a coroutine so we reposition at the end of a frame (in case the calling of this function is by a delegate that hasn't yet had a chance to register)
        yield return new WaitForSeconds(0.1f);
        for (int i=0; i < mainCamera.Length; i++) {
            mainCamera[i].transform.position = originalPositions[i];
        }
    }
 
    public void DoScreenShake (ScreenShakeInfo shakeInfo)
    {
        // Started by name, so renaming ResolveScreenShake breaks this call without a compile
        // error.
        StartCoroutine("ResolveScreenShake", shakeInfo);
    }
 
    public void DoScreenShake(int shakeSize, float shakeTime)
    {
        ScreenShakeInfo shakeInfo = new ScreenShakeInfo();
        shakeInfo.shakeSize = shakeSize;
        shakeInfo.shakeTime = shakeTime;
        shakeInfo.shakeSize = shakeSize;
        DoScreenShake(shakeInfo);
    }
 
    private IEnumerator ResolveScreenShake (ScreenShakeInfo shakeInfo)
    {
        // A non-positive time skips the delay and all repetitions.
        if(shakeInfo.shakeTime <= 0)
        {
            yield break;
        }
        if (shakeInfo.shakeDelay > 0f)
        {
            yield return new WaitForSeconds(shakeInfo.shakeDelay);
        }
        // This check, when combined with canceling the invokes below, prevents a seemingly increasing
        // screenshake loop, that happens when a shake state ends without any action from the user
        if (this == null)
        {
            yield break;
        }
        // Cancels pending repeats, so a new shake replaces the old sequence.
        CancelInvoke("RepeatScreenShake");
 
        // Repeats read this field when they fire, so they use the most recent shake's settings.
        savedScreenShakeInfo = shakeInfo;
        DoTimedCameraShake(shakeInfo.shakeSize, shakeInfo.shakeTime, shakeInfo.fadeShake);
        
        // re-do the shake multiple times if needed
        if(shakeInfo.shakeRepetitons > 1)
        {
            // N repetitions schedule N-1 extra shakes at interval * i. For example, 3 repetitions
            // at 0.2s fire at 0.2s and 0.4s.
            for (int i = 1; i < shakeInfo.shakeRepetitons; i++)
            {
                Invoke("RepeatScreenShake", shakeInfo.shakeRepetitonInterval * i);
            }
        }
    }

    void RepeatScreenShake()
    {
        if (this != null && savedScreenShakeInfo != null)
        {
            DoTimedCameraShake(savedScreenShakeInfo.shakeSize, savedScreenShakeInfo.shakeTime, savedScreenShakeInfo.fadeShake);
        }
    }
 
    public void AttackShake (CardScript card)
    {
        LandInGroundShake(card);
    }
 
    public void LandInGroundShake (CardScript card)
    {
        ScreenShakeInfo shakeInfo = new ScreenShakeInfo();
        // Attack below MidPower gives size 1 for 0.3s, below HighPower size 2 for 0.3s, and
        // otherwise size 5 for 0.35s.
        if (card.currentAttack < (int) CharacterPower.MidPower)
        {
            shakeInfo.shakeSize = 1;
            shakeInfo.shakeTime = 0.3f;
        }
        else if (card.currentAttack < (int) CharacterPower.HighPower)
        {
            shakeInfo.shakeSize = 2;
            shakeInfo.shakeTime = 0.3f;
        }
        else
        {
            shakeInfo.shakeSize = 5;
            shakeInfo.shakeTime = 0.35f;
        }
        DoScreenShake(shakeInfo);
    }
}
