/*
 * Runs one crate slot in the battle menu. SetupCrate sets the crate sprite, the star icons and the
 * text terms, then SetCrateToOpen either dims the crate or lights it and adds an opening
 * animation. After SetupCrateTimer, Update counts down to refTime against the player's server time
 * each frame and shows the time left. When that time runs out, TimerFinished marks the crate as
 * ready. ClickCrate calls the collect callback only while the crate is ready.
 */
using System;
using UnityEngine;

public class BattleMenuCrate : MonoBehaviour
{
    public I2.Loc.Localize mainTextLoc;
    public I2.Loc.Localize subTextLoc;

    public TMPro.TextMeshPro subText;
    public SpriteRenderer crateSprite;
    public SpriteRenderer[] starSprites;
    public GameObject crateLight;
    public SpriteRenderer crateBg;

    protected BattleMenuManager manager;
    protected bool timerActive;
    /// <summary>
    /// Server time in milliseconds at which the countdown ends; Update subtracts currentServerTime
    /// from it.
    /// </summary>
    protected long refTime;
    protected Action collectCallback;
    protected bool readyToOpen;
    protected string subTextTermWhenComplete;
    protected string subTextParamWhenComplete;
    protected string subTextParamWhenCompleteStringToChange;

    protected GameObject openCrateAnim;

    public virtual void SetupCrate(BattleMenuManager manager, CratePrizeSprite sprite, bool readyToOpen, Action collectCallback, string mainTextTerm, string subTextTermWhenComplete, string param = "", string paramString = "")
    {
        this.manager = manager;
        this.collectCallback = collectCallback;

        subText.gameObject.SetActive(false);

        mainTextLoc.SetTerm(mainTextTerm);
        this.subTextTermWhenComplete = subTextTermWhenComplete;
        subTextParamWhenComplete = param;
        subTextParamWhenCompleteStringToChange = paramString;

        // The enum value is cast to an int and used as the index into the menu's crate sprites.
        crateSprite.sprite = manager.manager.menuSprites.GetCrateSprite((int)sprite);

        int starCount = GameStaticData.GetStarCount(sprite);

        for (int i = 0; i < starSprites.Length; i++)
        {
            // Only the first starCount stars stay visible; with starCount 2 and three sprites, the
            // third is hidden.
            starSprites[i].gameObject.SetActive(i < starCount);
        }

        SetCrateToOpen(readyToOpen);
    }

    public virtual void SetupCrateTimer(long refTime)
    {
        this.refTime = refTime;
        timerActive = true;
        subText.gameObject.SetActive(true);
    }

    private System.TimeSpan timeLeft;

    public void ClickCrate()
    {
        if (readyToOpen)
        {
            // Clearing the flag first means repeat clicks do nothing until the crate is set ready
            // again.
            readyToOpen = false;

            collectCallback();
        }
    }

    protected virtual void TimerFinished()
    {
        SetCrateToOpen(true);
    }

    protected void SetCrateToOpen(bool readyToOpen)
    {
        this.readyToOpen = readyToOpen;

        // Full opacity when the crate can be opened; otherwise the crate, stars and background
        // fade to a quarter.
        float newValue = readyToOpen ? 1.0f : 0.25f;
        SupportMethods.SetSpriteAlpha(crateSprite, newValue);
        for (int i = 0; i < starSprites.Length; i++)
        {
            SupportMethods.SetSpriteAlpha(starSprites[i], newValue);
        }
        SupportMethods.SetSpriteAlpha(crateBg, newValue);
        crateLight.SetActive(readyToOpen);
        subText.gameObject.SetActive(readyToOpen);

        // The Localize component is turned back on here because Update turns it off to write the
        // countdown text directly.
        if (subTextLoc != null)
        {
            subTextLoc.enabled = true;
            subTextLoc.SetTerm(subTextTermWhenComplete);
        }
        else
        {
            subText.text = I2.Loc.LocalizationManager.GetTermTranslation(subTextTermWhenComplete);
        }

        // Puts the parameter into the text, replacing the given token or, if no token was given,
        // the {[LVL]} placeholder.
        if (!string.IsNullOrEmpty(subTextParamWhenComplete))
        {
            if (!string.IsNullOrEmpty(subTextParamWhenCompleteStringToChange))
            {
                subText.text = subText.text.Replace(subTextParamWhenCompleteStringToChange, subTextParamWhenComplete);
            }
            else
            {
                subText.text = subText.text.Replace("{[LVL]}", subTextParamWhenComplete);
            }
        }

        if (readyToOpen)
        {
            // Creates the animation only if none exists, so calling this again while ready adds no
            // second copy.
            if (openCrateAnim == null)
            {
                openCrateAnim = Instantiate(manager.openCrateAnimPrefab);
                openCrateAnim.transform.SetParent(transform);

                openCrateAnim.transform.localPosition = Vector2.zero;

                openCrateAnim.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
            }
        }
        else
        {
            if (openCrateAnim != null)
            {
                Destroy(openCrateAnim);
            }
        }
    }



    private string GetTimeString(System.TimeSpan ts)
    {
        // Shows 4 min 7 s as "4m 7s", and 90 minutes as "1h 30m", which leaves out the seconds.
        if (ts.Hours == 0)
        {
            return string.Format("{0:0}m {1:0}s", ts.Minutes, ts.Seconds);
        }
        else
        {
            return string.Format("{0:0}h {1:0}m", ts.Hours, ts.Minutes);
        }
    }

    private void Update()
    {
        // Stops once the crate is ready, so TimerFinished runs only once per countdown.
        if (timerActive && !readyToOpen)
        {
            timeLeft = System.TimeSpan.FromMilliseconds(refTime - manager.playerData.currentServerTime);

            if (timeLeft.TotalMilliseconds < 0)
            {
                Debug.LogWarning("Finished waiting for crate " + mainTextLoc.Term);

                TimerFinished();
            }
            else
            {
                if (subTextLoc != null)
                {
                    // Turned off so the Localize component does not overwrite the countdown text.
                    subTextLoc.enabled = false;
                }
                subText.text = GetTimeString(timeLeft);
            }
        }
    }
}
