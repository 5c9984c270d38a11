/*
 * Plays music on one AudioSource and moves its volume with DOTween. Each of Play, Stop, FadeOut
 * and Fade first kills the running volume tween through StopFade, so only one fade drives the
 * volume at a time and an older tween cannot undo a later call.
 */
using DG.Tweening;
using UnityEngine;

// An audio source whose music fades in and out.
public class FadingAudioSource : MonoBehaviour
{
    public AudioSource audioSource;
    public float fadeDuration = 1f;
    private Tweener fadeTween;

    public AudioClip Clip
    {
        get { return audioSource.clip; }
        set { audioSource.clip = value; }
    }

    public void Play(float volume = 1f)
    {
        StopFade();
        audioSource.volume = volume;
        audioSource.Play();
    }

    public void Stop()
    {
        StopFade();
        audioSource.Stop();
    }

    public void FadeOut(float fadeTime)
    {
        StopFade();
        // A zero or negative time stops the source at once, with no tween.
        if (fadeTime <= 0f)
        {
            audioSource.Stop();
            return;
        }
        // The volume falls from its current value, so a fade-out begun midway through a fade-in
        // starts from where that one stopped; the source is stopped only once the volume reaches
        // 0.
        fadeTween = DOTween.To(SetVolume, audioSource.volume, 0f, fadeTime).OnComplete(audioSource.Stop);
    }

    // A new clip starts silent and rises to the volume; the clip already playing only moves to the volume.
    public void Fade(AudioClip clip, float volume, bool loop)
    {
        StopFade();
        if (audioSource.clip != clip || !audioSource.isPlaying)
        {
            audioSource.clip = clip;
            audioSource.volume = 0f;
            audioSource.Play();
        }
        // The length is always fadeDuration, not a parameter; a new clip at volume 0.8 goes from 0
        // to 0.8 over 1 s by default.
        fadeTween = DOTween.To(SetVolume, audioSource.volume, volume, fadeDuration);
    }

    private void SetVolume(float volume)
    {
        audioSource.volume = volume;
    }

    private void StopFade()
    {
        if (fadeTween != null)
        {
            fadeTween.Kill();
            fadeTween = null;
        }
    }
}
