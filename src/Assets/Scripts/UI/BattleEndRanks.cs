/*
 * Runs the sliding door that covers the battle-end screen and reveals the result. SetupDoor runs
 * first: it sets the report/single layout flag from the match type, picks victory, defeat or draw
 * art, and parks the background closed or open. SetupMatchResult then stores the result, which the
 * animation callbacks read later. It fills either two player panels or a single hero icon. DoAnim
 * tweens the background between the origin and openPos, and its completion callback destroys the
 * door, counts up the rank, fades in the end object, or shows the tap-to-continue prompt.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;
using System;

public class BattleDoor : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so the inspector cannot change it. The full value times the door slide and
    /// the two-panel rank count; the single-layout rank count uses half of it.
    /// </summary>
    [System.NonSerialized] public float animDuration = 0.9f;

    /// <summary>
    /// World position of the background when open; the closed position is the world origin.
    /// </summary>
    [SerializeField] private Vector3 openPos;
    [SerializeField] private SpriteRenderer bg;
    [SerializeField] private Localize mainText;
    [SerializeField] private Localize mainTextStart;

    [SerializeField] BattleEndPlayerData player1Data;
    [SerializeField] BattleEndPlayerData player2Data;

    [SerializeField] private TextMeshPro subtitleText;
    [SerializeField] private TextMeshPro locationText;
    [SerializeField] private TextMeshPro timeText;
    [SerializeField] private TextMeshPro tapToContinueText;
    [SerializeField] private TMPro.TextMeshPro rankStart;
    [SerializeField] private TMPro.TextMeshPro subRankStart;
    [SerializeField] private TextMeshPro coinsText;

    [SerializeField] private SpriteRenderer icon;
    [SerializeField] private SpriteRenderer iconFirst;
    [SerializeField] private SpriteRenderer heroIcon;
    [SerializeField] private GameObject startIcon;
    [SerializeField] private GameObject endObject;
    [SerializeField] private GameObject endObjectFirst;

    [SerializeField] private Sprite victoryIcon;
    [SerializeField] private Sprite defeatIcon;
    [SerializeField] private Sprite victoryIconOld;
    [SerializeField] private Sprite defeatIconOld;

    [SerializeField] private ParticleSystem sparksDown;
    [SerializeField] private ParticleSystem sparksUp;

    private MatchResultData matchResultData;
    /// <summary>
    /// Set in SetupDoor and read by every later step to choose the two-player report layout over
    /// the single hero layout.
    /// </summary>
    private bool showingBattleReport = false;

    public void SetupDoor(bool startClosed, BattleWinner battleWinner, MatchType matchType)
    {
        CustomDebug.Log("Setup door " + matchType + ", winner " + battleWinner + ", start closed " + startClosed);
        showingBattleReport = IsRankedOrPracticeGame(matchType);

        // In report layouts or after a draw the start icon shows and the first end object is
        // hidden. The end object stays hidden until EndObjectFadeIn.
        startIcon.SetActive(battleWinner == BattleWinner.Draw || showingBattleReport);
        endObject.SetActive(false);
        endObjectFirst.SetActive(battleWinner != BattleWinner.Draw && !showingBattleReport);
        switch (battleWinner)
        {
            case BattleWinner.Player:
                icon.sprite = victoryIcon;
                iconFirst.sprite = victoryIconOld;
                mainText.SetTerm("Battle/BattleEnd/Victory");
                mainTextStart.SetTerm("Battle/BattleEnd/Victory");
                break;
            case BattleWinner.Enemy:
                icon.sprite = defeatIcon;
                iconFirst.sprite = defeatIconOld;
                mainText.SetTerm("Battle/BattleEnd/Defeat");
                mainTextStart.SetTerm("Battle/BattleEnd/Defeat");
                break;
            // A draw reuses the defeat sprites and differs only in its text term.
            case BattleWinner.Draw:
                icon.sprite = defeatIcon;
                iconFirst.sprite = defeatIconOld;
                mainText.SetTerm("Battle/BattleEnd/Draw");
                mainTextStart.SetTerm("Battle/BattleEnd/Draw");
                break;
        }

        // Closed means at the origin, covering the screen; otherwise it starts already open.
        bg.transform.position = startClosed ? Vector3.zero : openPos;
        bg.gameObject.SetActive(true);
        tapToContinueText.gameObject.SetActive(false);
        subRankStart.gameObject.SetActive(false);
        rankStart.gameObject.SetActive(false);
    }

    bool IsRankedOrPracticeGame(MatchType matchType)
    {
        // Match types that get the two-player report layout; every other type gets the single hero
        // layout.
        return matchType == MatchType.Ranked || matchType == MatchType.RankedBot || matchType == MatchType.PracticeOffline || matchType == MatchType.Practice || matchType == MatchType.ClosedDeck || matchType == MatchType.ClosedDeckBot || matchType == MatchType.Duel || matchType == MatchType.Unranked || matchType == MatchType.UnrankedBot;
    }

    public void SetupMatchResult(MatchResultData matchResultData, PlayerDataManager playerData, bool showFromStart)
    {
        // Without a result nothing is stored, and DoAnim then cannot choose the fade-in callback.
        if (matchResultData == null) return;
        CustomDebug.Log("Setup match result. currency " + matchResultData.grantedCurrency);
        this.matchResultData = matchResultData;
        SetGameDataExceptRank();

        if (showingBattleReport)
        {
            subtitleText.text = matchResultData.playerResultData.heroUsed.GetLocalizedCardName() + " vs " + matchResultData.enemyResultData.heroUsed.GetLocalizedCardName();
            if(matchResultData.matchType == MatchType.ClosedDeck || matchResultData.matchType == MatchType.ClosedDeckBot)
            {
                // For closed-deck matches the location comes from the active event's id. Without
                // an active event the location text is left unchanged.
                if (playerData.activeEventData != null)
                {
                    locationText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/Location") + ": " + LocalizationManager.GetTranslation("Event_Description/Event/" + playerData.activeEventData.UniqueId);
                }
            }
            else
            {
                // Other report matches build the location key from the played league tier, e.g.
                // location 3 reads "MainMenu/Leagues/Tier3".
                locationText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/Location") + ": " + LocalizationManager.GetTranslation("MainMenu/Leagues/Tier" + matchResultData.playedLocation);
            }
            timeText.text = LocalizationManager.GetTranslation("Battle/BattleEnd/Time") + ": " + ConvertElapsedTime(matchResultData.battleElapsedTime);

            // When showing from the start, final ranks and deltas appear at once, without the
            // count animation. This happens only for match types that change ELO.
            if (showFromStart && BattleManager.IsGameAlteringELO(matchResultData.matchType))
            {
                SetRankValuePlayer1(matchResultData.playerResultData.endRank);
                SetRankValuePlayer2(matchResultData.enemyResultData.endRank);
                SetupSubRank(true, matchResultData.playerResultData.startRank, matchResultData.playerResultData.endRank);
                SetupSubRank(false, matchResultData.enemyResultData.startRank, matchResultData.enemyResultData.endRank);
            }

            Debug.Log("SetupMatchResult ranked");
        }
    }

    string ConvertElapsedTime(long battleElapsedTime)
    {
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(battleElapsedTime);
        // Only the minutes and seconds components are used. For example, 125000 ms gives "2' 5''",
        // and 3700000 ms (1 h 1 min 40 s) gives "1' 40''".
        return timeSpan.Minutes + "' " + timeSpan.Seconds + "''";
    }

    void SetGameDataExceptRank()
    {
        if (showingBattleReport)
        {
            CustomDebug.Log("Set match result. Coins " + matchResultData.grantedCurrency);
            player1Data.Setup(true, matchResultData);
            player2Data.Setup(false, matchResultData);
            // The gold line is hidden when no currency, or a negative amount, is granted; the text
            // is still written.
            bool grantingGold = matchResultData.grantedCurrency > 0;
            if (coinsText != null)
            {
                coinsText.text = " <sprite name=Gold>" + matchResultData.grantedCurrency;
                coinsText.gameObject.SetActive(grantingGold);
            }
        }
        else
        {
            // The single layout shows only the own hero's card sprite.
            heroIcon.sprite = matchResultData.playerResultData.heroUsed.cardSprite;
        }
    }

    public void DoAnim(bool openingAnim, bool destroyOnFinish = true, bool showRankAnim = false)
    {
        // The default is to destroy the door when the tween ends. When the door is kept, a rank
        // animation takes priority, then the fade-in for a report with a stored result, and
        // otherwise the plain finish.
        TweenCallback action = DestroyAction;
        if (!destroyOnFinish)
        {
            if (showRankAnim)
            {
                action = ShowRank;
            }
            else if (matchResultData != null && showingBattleReport)
            {
                action = EndObjectFadeIn;
            }
            else
            {
                action = NoAction;
            }
        }
        ShowAnims(openingAnim);

        if (openingAnim)
        {
            // Opening eases in toward openPos; closing moves linearly back to the origin.
            bg.transform.DOMove(openPos, animDuration).SetEase(Ease.InCirc).OnComplete(action);
        }
        else
        {
            bg.transform.DOMove(Vector3.zero, animDuration).SetEase(Ease.Linear).OnComplete(action);
        }
    }

    void DestroyAction()
    {
        Destroy(gameObject);
    }

    void NoAction()
    {
        StopAnims();
        // The tap-to-continue prompt appears only in the Battle scene.
        if (GameMenuManager.currentScene == CurrentScene.Battle && tapToContinueText != null)
        {
            tapToContinueText.gameObject.SetActive(true);
        }
    }

    void ShowRank()
    {
        StopAnims();
        if (showingBattleReport)
        {
            // Deltas are shown before the count starts, so the change is visible while the numbers
            // roll.
            SetupSubRank(true, matchResultData.playerResultData.startRank, matchResultData.playerResultData.endRank);
            SetupSubRank(false, matchResultData.enemyResultData.startRank, matchResultData.enemyResultData.endRank);
            EndObjectFadeIn();
            // Each counter tweens a float from start to end rank over animDuration and rounds it
            // in SetRank. Each tween calls NoAction when done, so NoAction runs once per tween.
            DOTween.To(SetRankValuePlayer1, matchResultData.playerResultData.startRank, matchResultData.playerResultData.endRank, animDuration).OnComplete(NoAction);
            DOTween.To(SetRankValuePlayer2, matchResultData.enemyResultData.startRank, matchResultData.enemyResultData.endRank, animDuration).OnComplete(NoAction);
        }
        else
        {
            subRankStart.gameObject.SetActive(true);
            SpecificPlayerResult playerData = matchResultData.playerResultData;
            // Same delta format as the player panel; e.g. 1500 to 1480 reads "(-20)".
            if (playerData.endRank != playerData.startRank)
            {
                subRankStart.text = playerData.endRank >= playerData.startRank ? "(+" : "(";
                subRankStart.text += (playerData.endRank - playerData.startRank) + ")";
            }
            else
            {
                // With no change, the single layout shows the can't-lose-rating text instead of a
                // delta.
                subRankStart.text = LocalizationManager.GetTranslation("Battle/BattleEnd/CantLoseRating");
            }
            // The single rank counts over half the door duration.
            DOTween.To(SetRankValue, matchResultData.playerResultData.startRank, matchResultData.playerResultData.endRank, animDuration / 2f).OnComplete(NoAction);
        }
    }

    void EndObjectFadeIn()
    {
        endObject.SetActive(true);
        startIcon.SetActive(false);
        // The end object fades in over half a second with no delay.
        AnimItem a = new AnimItem();
        a.animTime = 0.5f;
        a.animType = MenuAnimType.fadeIn;
        a.delay = 0;
        a.item = endObject;
        FadeInItem(a);
    }

    void FadeInItem(AnimItem animItem)
    {
        SpriteRenderer[] srs = animItem.item.GetComponentsInChildren<SpriteRenderer>();
        if (srs != null && srs.Length > 0)
        {
            foreach (SpriteRenderer sr in srs)
            {
                // Sprites fade back to their own prior alpha, so partly transparent sprites keep
                // their look; text always fades to fully opaque.
                float tempA = sr.color.a;
                sr.SetSpriteAlpha(0);
                sr.DOFade(tempA, animItem.animTime).SetEase(Ease.InCirc).SetDelay(animItem.delay);
            }
        }
        TextMeshPro[] tmps = animItem.item.GetComponentsInChildren<TextMeshPro>();
        if (tmps != null && tmps.Length > 0)
        {
            foreach (TextMeshPro textMesh in tmps)
            {
                textMesh.SetTextAlpha(0);
                textMesh.DOFade(1, animItem.animTime).SetEase(Ease.InCirc).SetDelay(animItem.delay);
            }
        }
    }

    /// <summary>
    /// Routes to the own or enemy panel; that panel reads the rank change from the stored result.
    /// </summary>
    void SetupSubRank(bool isOwnPlayer, int startRank, int endRank)
    {
        if (isOwnPlayer)
        {
            player1Data.SetupSubRank(isOwnPlayer, startRank, endRank, matchResultData);
        }
        else
        {
            player2Data.SetupSubRank(isOwnPlayer, startRank, endRank, matchResultData);
        }
    }

    void SetRankValuePlayer1(float newValue)
    {
        player1Data.SetRank(newValue);
    }

    void SetRankValuePlayer2(float newValue)
    {
        player2Data.SetRank(newValue);
    }

    void SetRankValue(float newValue)
    {
        rankStart.gameObject.SetActive(true);
        // Shown on first update, so the single-layout rank is hidden until its counter starts.
        rankStart.text = Mathf.RoundToInt(newValue).ToString();
    }

    void ShowAnims(bool openingAnim)
    {
        // Particles are skipped entirely when disabled globally; StopAnims null-checks since the
        // systems may be absent.
        if (GameStaticData.disableParticles) return;
        if (openingAnim)
        {
            sparksUp.Play();
        }
        else
        {
            sparksDown.Play();
        }
    }

    void StopAnims()
    {
        if (sparksDown != null) sparksDown.Stop();
        if (sparksUp != null) sparksUp.Stop();
    }
}
