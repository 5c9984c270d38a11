using System;
using UnityEngine;

[Serializable]
public class SoundAsset
{
    public AudioClip clip;
    public float volume = 1;

    public float GetDuration()
    {
        // An unassigned or destroyed clip gives a duration of 0.
        return clip != null ? clip.length : 0;
    }
}
