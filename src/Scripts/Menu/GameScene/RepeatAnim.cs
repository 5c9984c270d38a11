/*
 * Replays the attached particle system at randomized intervals for as long as the object lives, by
 * having PlayAnim reschedule itself with Invoke.
 */
using UnityEngine;

public class RepeatAnim : MonoBehaviour
{
    [SerializeField]
    private float repeatInterval;
    [SerializeField]
    private float repeatIntervalVariability;

    private ParticleSystem particles;

    private void Start()
    {
        particles = gameObject.GetComponent<ParticleSystem>();
        if (particles != null)
        {
            PlayAnim();
        }
    }

    private void PlayAnim()
    {
        if (this == null || gameObject == null)
        {
            return;
        }

        if (particles == null)
        {
            return;
        }

        if (repeatInterval <= 0)
        {
            return;
        }

        particles.Play();

        // The delay is drawn around repeatInterval and floored at zero; an interval of 2 with
        // variability 0.5 gives a delay between 1.5 and 2.5 seconds.
        float currentIntervalMin = Mathf.Max(0, repeatInterval - repeatIntervalVariability);
        float nextIterval = Random.Range(currentIntervalMin, repeatInterval + repeatIntervalVariability);

        Invoke("PlayAnim", nextIterval);
    }
}
