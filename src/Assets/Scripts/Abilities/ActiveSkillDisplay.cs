/*
 * Shows a card's active ability in a panel that slides and fades in and out during battle.
 * InitialSetup records the resting on-screen position and parks the panel to the side.
 * SetupActiveSkill fills the name, cost and description from the card, and FadeIn and FadeOut move
 * the panel between the two positions. Touch handlers drive the ability through the BattleManager:
 * dragging a player card's targeted ability starts targeting, and a button-style release asks the
 * manager to use it. InitialSetup must run before FadeIn or FadeOut, because both positions come
 * from startPos.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ActiveSkillDisplay : MonoBehaviour
{
    public BattleManager manager;

    public SpriteRenderer cardFrame, bgLight, actingLight, pressingLight;
    public TextMeshPro nameText, costText, descText;
    public SpriteRenderer manaIcon;

    public float fadeTime;
    public float xOffsetOffScreen;

    Tweener cardFrameTween;
    Tweener bgLightTween;
    Tweener nameTextTween;
    Tweener costTextTween;
    Tweener descTextTween;
    Tweener manaIconTween;
    Tweener moveTween;
    Tweener actingLightTweener;

    /// <summary>
    /// Resting on-screen position, captured once in InitialSetup; the off-screen position differs
    /// from it only on x, by xOffsetOffScreen.
    /// </summary>
    Vector3 startPos;
    Vector2 lastClickPos;

    CardScript parentCard { get; set; }
    public bool waitingToResolve { get; set; }
    public bool beingDisplayedFlag { get; private set; }

    public void InitialSetup()
    {
        // Read before the panel is moved, or the off-screen position would become the resting one.
        startPos = transform.position;
        transform.position = GetOffScreenPos();

        HideActingLight();
        pressingLight.gameObject.SetActive(false);
    }

    public void SetupActiveSkill(CardScript parentCard)
    {
        this.parentCard = parentCard;

        costText.text = parentCard.currentAbilityCost.ToString();

        // A null or empty localized ability name falls back to the card's own localized name.
        var localizedAbilityName = parentCard.rawCardData.GetLocalizedAbilityName();
        if (string.IsNullOrEmpty(localizedAbilityName))
            nameText.text = parentCard.rawCardData.GetLocalizedCardName();
        else
            nameText.text = localizedAbilityName;
        descText.text = parentCard.GetCurrentLocalizedAbilityDescription();

        //Colors
        bgLight.gameObject.SetActive(manager.CanUseActiveAbility(parentCard, true, false));
        // Clears any acting highlight left over from the card shown before.
        HideActingLight();
    }

    public void FadeIn()
    {
        beingDisplayedFlag = true;

        // Killing the running move stops an unfinished FadeOut from pulling the panel back
        // off-screen while it enters.
        if (moveTween != null)
            moveTween.Kill();

        // Each entrance starts transparent and off-screen, then slides to startPos and fades to
        // full alpha over fadeTime.
        SetAlpha(0);
        transform.position = GetOffScreenPos();

        moveTween = transform.DOMove(startPos, fadeTime).SetEase(Ease.OutCubic);
        FadePower(1, fadeTime);

        manager.PlaySound(BattleSounds.AbilityBoxEnter);
    }

    public Vector3 GetOpenPos()
    {
        return startPos;
    }

    Vector3 GetOffScreenPos()
    {
        return new Vector3(startPos.x + xOffsetOffScreen, startPos.y, startPos.z);
    }

    public void FadeOut()
    {
        //For events with instant fadeins/outs (effect already removed)
        if (!beingDisplayedFlag)
            return;

        // Cleared before the tweens start, so the touch handlers ignore the panel while it leaves.
        beingDisplayedFlag = false;

        if (moveTween != null)
            moveTween.Kill();

        moveTween = transform.DOMove(GetOffScreenPos(), fadeTime).SetEase(Ease.OutCubic);
        // Content fades in half the slide time, so it is gone before the panel stops; with
        // fadeTime 0.4 the fade takes 0.2.
        FadePower(0, fadeTime / 2);
        if (pressingLight != null)
            if (pressingLight.gameObject.activeSelf)
                pressingLight.gameObject.SetActive(false);

        manager.PlaySound(BattleSounds.AbilityBoxExit);
    }

    public void FinishActing()
    {
        // Only fades the acting light; it stays active until the next HideActingLight sets its
        // alpha to zero.
        if (actingLight != null)
            actingLightTweener = actingLight.DOFade(0, .3f).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// The fadeTime parameter hides the field of the same name, which lets FadeOut pass half of it.
    /// Old tweens are killed first so two fades never fight over one alpha.
    /// </summary>
    public void FadePower(float targetAlpha, float fadeTime)
    {
        if (cardFrameTween != null)
            cardFrameTween.Kill();
        if (bgLightTween != null)
            bgLightTween.Kill();
        if (nameTextTween != null)
            nameTextTween.Kill();
        if (costTextTween != null)
            costTextTween.Kill();
        if (descTextTween != null)
            descTextTween.Kill();
        if (manaIconTween != null)
            manaIconTween.Kill();

        HideActingLight();

        cardFrameTween = cardFrame.DOFade(targetAlpha, fadeTime);
        manaIconTween = manaIcon.DOFade(targetAlpha, fadeTime);
        bgLightTween = bgLight.DOFade(targetAlpha, fadeTime);
        nameTextTween = nameText.DOFade(targetAlpha, fadeTime);
        costTextTween = costText.DOFade(targetAlpha, fadeTime);
        descTextTween = descText.DOFade(targetAlpha, fadeTime);
    }

    /// <summary>
    /// Instant version of FadePower; killing pending tweens stops them from overwriting the new
    /// alpha later.
    /// </summary>
    public void SetAlpha(float targetAlpha)
    {
        if (cardFrameTween != null)
            cardFrameTween.Kill();
        if (bgLightTween != null)
            bgLightTween.Kill();
        if (nameTextTween != null)
            nameTextTween.Kill();
        if (costTextTween != null)
            costTextTween.Kill();
        if (descTextTween != null)
            descTextTween.Kill();
        if (manaIconTween != null)
            manaIconTween.Kill();

        HideActingLight();

        SupportMethods.SetSpriteAlpha(cardFrame, targetAlpha);
        SupportMethods.SetSpriteAlpha(manaIcon, targetAlpha);
        SupportMethods.SetSpriteAlpha(bgLight, targetAlpha);
        SupportMethods.SetTextAlpha(nameText, targetAlpha);
        SupportMethods.SetTextAlpha(descText, targetAlpha);
        SupportMethods.SetTextAlpha(costText, targetAlpha);
    }

    void OnTouchDown(Vector2 originalTouchPosition)
    {
        lastClickPos = manager.GetMousePos();

        //For events with instant fadeins/outs (effect already removed)
        if (!beingDisplayedFlag)
            return;

        //When the card is locked on the screen
        if (pressingLight != null)
            pressingLight.gameObject.SetActive(true);

        manager.PlaySound(BattleSounds.AbilityBoxClick);
    }

    void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (pressingLight != null)
            if (pressingLight.gameObject.activeSelf)
                pressingLight.gameObject.SetActive(false);
    }

    void OnTouchDrag(Vector2 originalTouchPosition)
    {
        //For events with instant fadeins/outs (effect already removed)
        if (!beingDisplayedFlag)
            return;

        // OnTouchDown turns the press light on and OnTouchExit turns it off, so targeting starts
        // only once a drag has left the panel. The other checks stop a restart while targeting is
        // already on, or when the manager says the ability can't be used.
        if (parentCard.isPlayer)
        {
            if (parentCard.IsActiveAbilityTargeted()
                && !pressingLight.gameObject.activeSelf
                && manager.GetUIState() != UIstateOptions.targetedActiveAbility
                && manager.CanUseActiveAbility(parentCard, true, true))
            {
                // The manager enters targeting mode before the card sets up its ability, and
                // waitingToResolve marks a targeted use still pending.
                manager.StartTargetedActiveAbility();
                parentCard.SetupActiveAbility();
                waitingToResolve = true;
                //Color changes
                ShowActingLight();
            }
        }
    }

    void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        //For events with instant fadeins/outs (effect already removed)
        if (!beingDisplayedFlag)
            return;

        if (pressingLight != null)
            if (pressingLight.gameObject.activeSelf)
                pressingLight.gameObject.SetActive(false);

        // The acting light shows only when the manager reports the ability was used; it restarts
        // from zero alpha and fades in over 0.4 seconds.
        if (manager.TryUsingActiveAbility())
        {
            HideActingLight();
            if (actingLight != null)
            {
                actingLight.gameObject.SetActive(true);
                actingLightTweener = actingLight.DOFade(1, .4f).SetEase(Ease.OutQuad);
            }
        }
    }

    public void ShowActingLight()
    {
        if (actingLight != null)
        {
            actingLight.gameObject.SetActive(true);
            actingLightTweener = actingLight.DOFade(1, .4f).SetEase(Ease.OutQuad);
        }
    }

    /// <summary>
    /// Kills the running fade before zeroing, or that fade would raise the alpha again.
    /// </summary>
    void HideActingLight()
    {
        if (actingLightTweener != null)
            actingLightTweener.Kill();

        if (actingLight != null)
            SupportMethods.SetSpriteAlpha(actingLight, 0);
    }

    /// <summary>
    /// Hides only the usable highlight; the next FadePower fades bgLight back to its target alpha.
    /// </summary>
    public void DisableUsableLight()
    {
        SupportMethods.SetSpriteAlpha(bgLight, 0);
    }
}
