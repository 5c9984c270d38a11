/*
 * Runs the turn clock for the player's turn in a battle. StartTimer records the start time and
 * slides the end-turn button into view. Update then moves through timed periods while it is the
 * player's turn. After the last period, the Countdown coroutine shows the final seconds and ends
 * the turn as a time-out. PauseClock and UnpauseClock push the deadlines back so that paused time
 * is not counted, while the animation pause only holds progress. StopClock stops any countdown and
 * slides the button back out by xOffset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class ClockManager : MonoBehaviour {
    public BattleManager manager;
    public SpriteRenderer clockButton;
    public GameObject clockPushed;
    public TextMeshPro clockText;
    public GameObject countdownAnimPrefab;

    /// <summary>
    /// The clock sits at startingX + xOffset while idle, and slides to startingX over moveTime when
    /// a turn starts.
    /// </summary>
    public float xOffset;
    public float moveTime;

    /// <summary>
    /// Zero means no pause is open, which lets UnpauseClock ignore an unpause that has no matching
    /// pause.
    /// </summary>
    private float pauseStartTime;
    /// <summary>
    /// Holds every finished pause since StartTimer, and is added into each deadline computed from
    /// startTime.
    /// </summary>
    private float pausedTime;
    private bool clockRunningFlag;
    private bool clockPausedFlag;
    private bool clockForAnimFlag;
    private float startTime;
    /// <summary>
    /// The Time.time at which Update advances to the next period; StartTimer leaves it untouched.
    /// </summary>
    private float nextStep;
    private PeriodCode currentPeriod;
    private enum PeriodCode {
        oClock, quarterPast, halfPast, quarterTo, inactive
    }
    private GameObject countdownAnim;

    private float startingX;

    private void Start () {
        startingX = transform.localPosition.x;
        clockText.text = LocalizationManager.GetTranslation("Battle/HUD/EndTurn").ToUpper();
        // The clock begins hidden, shifted by xOffset and shown as pushed, until StartTimer brings
        // it in.
        transform.localPosition = new Vector2(startingX + xOffset, transform.localPosition.y);
        clockPushed.SetActive(true);
    }

    public void StartTimer () {
        pausedTime = 0f;
        startTime = Time.time;
        clockRunningFlag = true;
        clockPausedFlag = false;
        currentPeriod = PeriodCode.oClock;
        SetStartUi();
    }

    public void EndTurnClick () {
        EndTurn(false);
    }

    public void EndTurn (bool timeOutFlag) {
        if (manager.EndTurnClick(timeOutFlag)) {
            EndTurnClickUi();
            StopCoroutine("Countdown");
        }
    }

    public void StopClock () {
        CustomDebug.Log("StopClock");
        clockRunningFlag = false;
        StopClockUi();
    }

    public void NoActionsLeft () {
        SetNoActionsUi();
    }

    public void PauseClock () {
        clockPausedFlag = true;
        pauseStartTime = Time.time;
        CustomDebug.Log("PauseClock at "+pauseStartTime+" with accumulated pausedTime "+pausedTime);
    }

    public void UnpauseClock () {
        clockPausedFlag = false;
        // A second PauseClock before unpausing overwrites pauseStartTime, so only the latest pause
        // is counted. Example: a pause from 100 to 104 with nextStep at 130 moves nextStep to 134
        // and adds 4 to pausedTime, which also delays later deadlines.
        if (pauseStartTime > 0f) {
            if (clockRunningFlag) {
                nextStep += Time.time - pauseStartTime;
            }
            pausedTime += Time.time - pauseStartTime;
            pauseStartTime = 0f;
        }
        CustomDebug.Log("UnpauseClock with accumulated pausedTime "+pausedTime);
    }

    /// <summary>
    /// This only blocks Update and the Countdown ticks, and nextStep is not shifted, so animation
    /// time still counts and an overdue step fires as soon as UnpauseForAnim runs.
    /// </summary>
    public void PauseForAnim () {
        clockForAnimFlag = true;
    }

    public void UnpauseForAnim () {
        clockForAnimFlag = false;
    }

    private void SetStartUi () {
        clockText.text = LocalizationManager.GetTranslation("Battle/HUD/EndTurn");
        transform.DOLocalMoveX(startingX, moveTime);
        clockPushed.SetActive(false);
    }

    private void SetNoActionsUi () {

    }

    private void EndTurnClickUi () {

    }


    private bool ClockRunning () {
        return clockRunningFlag && !clockPausedFlag && !clockForAnimFlag;
    }

    /// <summary>
    /// Countdown runs after clockRunningFlag has been cleared, so this check ignores that flag and
    /// honours only the two pause flags.
    /// </summary>
    private bool ClockRunningAnim () {
        return !clockPausedFlag && !clockForAnimFlag;
    }

    private void StopClockUi () {
        // Stopping by name matches because Countdown is always started with
        // StartCoroutine("Countdown").
        StopCoroutine("Countdown");
        if (countdownAnim != null) {
            Destroy(countdownAnim);
        }
        clockPushed.SetActive(true);
        transform.DOLocalMoveX(startingX + xOffset, moveTime);
    }

    /// <summary>
    /// Each number stays up for at least one second: two 0.5 s waits, each followed by polling
    /// every 0.1 s while paused. With clockCountdownSec at 3 it shows 3, 2, 1, then plays
    /// TimeFinished and calls EndTurn(true). A value of zero or less goes straight to the time-out.
    /// </summary>
    private IEnumerator Countdown () {
        var counter = manager.scenarioVariables.clockCountdownSec;
        while (counter > 0) {
            clockText.text = counter.ToString();
            manager.PlaySound(BattleSounds.TimerCountdown);
            CreateEndTurnAnim();
            yield return new WaitForSeconds(0.5f);
            while (!ClockRunningAnim()) {
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.5f);
            while (!ClockRunningAnim()) {
                yield return new WaitForSeconds(0.1f);
            }
            counter--;
        }
        manager.PlaySound(BattleSounds.TimeFinished);
        if (countdownAnim != null) {
            Destroy(countdownAnim);
        }
        EndTurn(true);
    }

    private void CreateEndTurnAnim () {
        // Keeps a single animation instance across ticks; it is destroyed when the countdown
        // finishes or the clock stops.
        if (countdownAnim == null && countdownAnimPrefab != null) {
            countdownAnim = Instantiate(countdownAnimPrefab);
            countdownAnim.transform.SetParent(transform);
            countdownAnim.transform.localPosition = Vector3.zero;
        }
    }

    private void NextClockStep () {
        // In campaign or tutorial matches the period never advances, so this clock never starts
        // the countdown.
        if (manager.matchType == MatchType.Campaign || manager.IsTutorialMatch()) {
            return;
        }
        switch (currentPeriod) {
            case PeriodCode.oClock:
                currentPeriod = PeriodCode.quarterPast;
                UpdateNextStepTime(currentPeriod);
                break;
            case PeriodCode.quarterPast:
                currentPeriod = PeriodCode.halfPast;
                UpdateNextStepTime(currentPeriod);
                break;
            case PeriodCode.halfPast:
                currentPeriod = PeriodCode.quarterTo;
                UpdateNextStepTime(currentPeriod);
                break;
            case PeriodCode.quarterTo:
                currentPeriod = PeriodCode.inactive;
                UpdateNextStepTime(currentPeriod);
                break;
            // Reached on the frame after quarterTo is entered, because the inactive case leaves
            // nextStep at a time that has already passed. Clearing the flag stops further steps
            // while Countdown takes over.
            case PeriodCode.inactive:
                clockRunningFlag = false;
                StartCoroutine("Countdown");
                break;
        }
    }

    /// <summary>
    /// Example: with startTime 100, pausedTime 0, clockTimeLimit 60, clockCountdownSec 10 and a
    /// period 2 percentage of 0.25, quarterPast gets 115 and quarterTo gets 150. The countdown then
    /// starts near 150 and the turn times out near 160.
    /// </summary>
    private void UpdateNextStepTime (PeriodCode period) {
        var timeLimit = manager.scenarioVariables.clockTimeLimit;
        switch (period) {
            case PeriodCode.oClock:
                nextStep = startTime + pausedTime + timeLimit*manager.scenarioVariables.clockPeriod1Percentage;
                break;
            case PeriodCode.quarterPast:
                nextStep = startTime + pausedTime + timeLimit*manager.scenarioVariables.clockPeriod2Percentage;
                break;
            case PeriodCode.halfPast:
                nextStep = startTime + pausedTime + timeLimit*manager.scenarioVariables.clockPeriod3Percentage;
                break;
            case PeriodCode.quarterTo:
                nextStep = startTime + pausedTime + timeLimit - manager.scenarioVariables.clockCountdownSec;
                break;
            case PeriodCode.inactive:
                break;
        }
    }

    private void Update () {
        if (ClockRunning() && manager.IsPlayerTurn() && Time.time > nextStep) {
            NextClockStep();
        }
    }
}
