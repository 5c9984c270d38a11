/*
 * Passes shake requests to a shared CameraShake and does nothing until one is assigned.
 */
using UnityEngine;
 
public static class CameraEffect
{
    public static CameraShake CameraFX;
 
    public static void Shake (ShakeOptions power)
    {
        if (CameraFX != null)
        {
            CameraFX.DoCameraShake(power);
        }
    }
}
