/*
 * Shows an m:ss countdown on a TextMesh, timed by the system clock rather than Unity time and
 * scaled by a speed factor. Activate sets the duration and starts the timer, Stop freezes it, and
 * ChangeSpeed banks the scaled time elapsed so far and resumes at the new speed.
 */
using UnityEngine;
using TMPro;

public class Countdown : MonoBehaviour {

    TextMesh timerText;
    private float speedFactor = 1;
    private System.DateTime lastStop;
    private System.TimeSpan timeElapsedBeforeStop;
    private System.TimeSpan speedAdjustedTimeElapsed;
    bool running;
    private System.TimeSpan timeAvailable;

    private bool soundPlayedFlag;

    /// <summary>
    /// Update does nothing until this runs, since running starts false and timerText is fetched
    /// here.
    /// </summary>
    public void Activate(float speed, int secondsDuration) {
        timerText = gameObject.GetComponent<TextMesh>();
        this.timeAvailable = new System.TimeSpan(0, 0, secondsDuration);
        string timerString = string.Format("{0:0}:{1:00}", timeAvailable.Minutes, timeAvailable.Seconds);
        timerText.text = timerString;
        this.speedFactor = speed;
        lastStop = System.DateTime.Now;
        timeElapsedBeforeStop = System.TimeSpan.Zero;
        speedAdjustedTimeElapsed = System.TimeSpan.Zero;
        running = true;
        soundPlayedFlag = false;
    }

    /// <summary>
    /// Rebasing lastStop to now means time spent stopped is never counted. Example: at speed 2, 10
    /// real seconds since the last rebase count as 20 elapsed seconds, which become the new base.
    /// </summary>
    public void ChangeSpeed(float newSpeed) {
        timeElapsedBeforeStop = speedAdjustedTimeElapsed;
        lastStop = System.DateTime.Now;
        speedFactor = newSpeed;
        running = true;
    }

    public void Stop() {
        running = false;
    }

    /// <summary>
    /// Uses the value from the last Update, without the extra display second, and goes negative
    /// after expiry because nothing halts the timer at zero.
    /// </summary>
    public double GetSecondsLeft() {
        return (this.timeAvailable.Subtract(speedAdjustedTimeElapsed)).TotalSeconds;
    }

    void Update() {
        if (running) {
            System.TimeSpan timeSinceLastStop = System.DateTime.Now.Subtract(lastStop);
            speedAdjustedTimeElapsed = System.TimeSpan.FromTicks((long)(speedFactor * (double)timeSinceLastStop.Ticks)).Add(timeElapsedBeforeStop);

            // Ugly hack: Add(TimeSpan.FromSeconds(1)) to account for the 900+ms left displaying as 0
            System.TimeSpan timeLeft = this.timeAvailable.Subtract(speedAdjustedTimeElapsed).Add(System.TimeSpan.FromSeconds(1));
            string timerString = string.Format("{0:0}:{1:00}", timeLeft.Minutes, timeLeft.Seconds);
            timerText.text = timerString;

            // Plays once; because timeLeft includes the added second, this happens when about four
            // scaled seconds actually remain. It needs an AudioSource on the same object.
            if (!soundPlayedFlag && timeLeft.TotalSeconds < 5f) {
                GetComponent<AudioSource>().Play();
                soundPlayedFlag = true;
            }
        }
    }
}
