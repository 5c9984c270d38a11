using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using DG.Tweening;
using System.Linq;
using System;

public partial class BattleManager : MonoBehaviour {
    /// <summary>
    /// Runs the ability only if the clicked card is non-null and passes both the general target
    /// rules and the tutorial rule. Otherwise it shows the invalid-target tip and tears targeting
    /// down: the ability is cancelled, then the highlights and shade are removed. The false
    /// argument clears highlights in the non-attack style.
    /// </summary>
    private void FinishedChoosingAbilityTargetByClick(CardScript targetCard) {
        if (targetCard != null && IsValidActiveAbilityTarget(cardSelected, targetCard) && IsValidActiveAbilityTargetTutorial(cardSelected, targetCard)) {
            ExecuteActiveAbility(cardSelected, targetCard);
        }
        else {
            ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/InvalidTarget"));
            CancelAbilityTargeting();
            StopShowingPotentialTargets(false);
        }
    }
    /// <summary>
    /// Clearing waitingToResolveActiveAbilityFlag matters because DisplayActiveAbility refuses
    /// every new selection while it is set.
    /// </summary>
    private void CancelAbilityTargeting() {
        waitingToResolveActiveAbilityFlag = false;
        cardSelected.CancelActiveAbility();
        activeSkillDesc.FinishActing();
    }
    /// <summary>
    /// Outside a tutorial match, or on the enemy's turn, any non-null target passes. Only a
    /// tutorial player turn that forbids this acting/target pair is rejected.
    /// </summary>
    private bool IsValidActiveAbilityTargetTutorial(CardScript actingCard, CardScript targetCard) {
        return targetCard != null && !(IsTutorialMatch() && IsPlayerTurn() && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.playActiveAbility, actingCard, targetCard));
    }
    /// <summary>
    /// The clock is unpaused while the player chooses and paused again once the choice ends. The
    /// prompt text sits 1.5 world units above the acting card's image. The loop exits only when
    /// some other code moves UIstate away from choosingUnitTarget.
    /// </summary>
    IEnumerator ChooseUnitTarget(CardScript actingCard) {
        clockManager.UnpauseForAnim();
        UIstate = UIstateOptions.choosingUnitTarget;
        targetingText.text = actingCard.rawCardData.GetLocalizedTargetted();
        targetingText.transform.position = new Vector2(actingCard.cardImage.transform.position.x, actingCard.cardImage.transform.position.y + 1.5f);
        targetingText.gameObject.SetActive(true);
        ShowPotentialTargets(actingCard, TargetingReason.CardFromHand);
        targetedUnitTarget = actingCard;
        while (UIstate == UIstateOptions.choosingUnitTarget) {
            yield return minDelay;
        }
        // Unity's overloaded equality reports a destroyed MonoBehaviour as null. This stops the
        // coroutine from touching fields of an object destroyed during the wait.
        if (this == null) {
            yield break;
        }
        targetingText.gameObject.SetActive(false);
        clockManager.PauseForAnim();
    }
    /// <summary>
    /// Scans every card in play and highlights those valid for the given reason. The attack case
    /// passes false as the second highlight flag, and StopShowingPotentialTargets mirrors this with
    /// !isAttack. The shade is switched on once, after the whole scan.
    /// </summary>
    void ShowPotentialTargets(CardScript actingCard, TargetingReason targetingReason) {
        List<CardScript> listOfAllCards = GetAllCardsInPlay(false);
        for (int i = 0; i < listOfAllCards.Count; i++) {
            switch (targetingReason) {
                case TargetingReason.Attack:
                    // showTips is false so that scanning every card shows no attack-blocked tips.
                    if (IsValidAttackTarget(actingCard, listOfAllCards[i], false)) {
                        listOfAllCards[i].ShowAsPotentialTarget(true, false);
                    }
                    break;
                case TargetingReason.CardFromHand:
                    // Spells are highlighted only when they are targeted and pass the full spell
                    // rules (turn, stealth, covert and the card's own rule).
                    if (SupportMethods.IsSpellType(actingCard.cardType) && actingCard.targeted && IsValidSpellTarget(actingCard, listOfAllCards[i])) {
                        listOfAllCards[i].ShowAsPotentialTarget(true, true);
                    }
                    // Non-spell cards, such as targeted units, use only the card data's own target
                    // rule, with no stealth or turn checks here.
                    if (!SupportMethods.IsSpellType(actingCard.cardType) && actingCard.rawCardData.IsValidTarget(actingCard, listOfAllCards[i])) {
                        listOfAllCards[i].ShowAsPotentialTarget(true, true);
                    }
                    break;
                case TargetingReason.ActiveAbility:
                    if (IsValidActiveAbilityTarget(actingCard, listOfAllCards[i])) {
                        listOfAllCards[i].ShowAsPotentialTarget(true, true);
                    }
                    break;
            }
        }
        inGameShade.SwitchShade(true, true);
    }
    void StopShowingPotentialTargets(bool isAttack) {
        // The second flag must match the one used when highlighting, so attack highlights are
        // cleared with false and all others with true.
        List<CardScript> listOfAllCards = GetAllCardsInPlay(false); // Also stop showing potential targets on hero
        for (int i = 0; i < listOfAllCards.Count; i++) {
            listOfAllCards[i].ShowAsPotentialTarget(false, !isAttack);
        }
        inGameShade.SwitchShade(false, true);
    }
    /// <summary>
    /// Starts the tracking line from the selected card and switches the UI into ability targeting.
    /// Highlights are shown only when the selected card belongs to the player.
    /// </summary>
    public void StartTargetedActiveAbility() {
        StartTrackingFrom(cardSelected.cardImage.transform.position);
        UIstate = UIstateOptions.targetedActiveAbility;
        if (cardSelected.isPlayer) {
            ShowPotentialTargets(cardSelected, TargetingReason.ActiveAbility);
        }
    }
    /// <summary>
    /// DOTween moves redCross to endPos over targettingAnimTime. Its OnComplete callback clears
    /// enemyTargettingFlag, which is what lets the polling loop end and hide the cross and line.
    /// </summary>
    IEnumerator EnemyTargettingAnim(Vector2 startPos, Vector2 endPos) {
        StartTrackingFrom(startPos);
        enemyTargettingFlag = true;
        redCross.transform.DOMove(endPos, globalVars.targettingAnimTime).OnComplete(FinishEnemyTargettingAnim);
        while (enemyTargettingFlag) {
            yield return minDelay;
        }
        if (this == null) {
            yield break;
        }
        StopTracking();
    }
    void FinishEnemyTargettingAnim() {
        enemyTargettingFlag = false;
    }
    void StopTracking() {
        redCross.SetActive(false);
        redLine.SetActive(false);
    }
    /// <summary>
    /// Yields until all four queues are empty and no action is mid-resolution. Both conditions are
    /// needed, because an action can be resolving after it has left its queue.
    /// </summary>
    public IEnumerator WaitForEmptyActionQueue() {
        while (ActionsLeftInQueue() > 0 || resolvingActionFlag) {
            yield return minDelay;
        }
    }
    /// <summary>
    /// Counts only the instant, interrupt and delayed-instant queues and leaves actionQueue out,
    /// unlike ActionsLeftInQueue below.
    /// </summary>
    int AutoActionsLeftInQueue() {
        return instantQueue.Count + interruptQueue.Count + delayedInstantQueue.Count;
    }
    int ActionsLeftInQueue() {
        return actionQueue.Count + instantQueue.Count + interruptQueue.Count + delayedInstantQueue.Count;
    }
    /// <summary>
    /// Uses the hero of whichever side's turn it is. If that hero has no targeted spell prefab,
    /// nothing is spawned and targetedSpellAnim is left unchanged. The spawned instance is stored
    /// so StopTargetedSpellAnim can destroy it.
    /// </summary>
    public void StartTargetedSpellAnim() {
        RawCardScript cardData = IsPlayerTurn() ? playerManager.heroCard.rawCardData : enemyManager.heroCard.rawCardData;
        if (cardData.targetedSpellAnim != null) {
            targetedSpellAnim = Instantiate(cardData.targetedSpellAnim, GetHeroPos(IsPlayerTurn()), Quaternion.Euler(Vector3.zero));
        }
    }
    public void StopTargetedSpellAnim() {
        Destroy(targetedSpellAnim);
    }
    public bool IsPlayerTurn() {
        return playerTurnFlag;
    }
    public UIstateOptions GetUIState() {
        return UIstate;
    }
    /// <summary>
    /// Returns false for inactive, waitForOpponent and postBattle. The two mulligan states return
    /// includeMulligan. Every other state, e.g. normalBattle or choosingUnitTarget, counts as
    /// battle.
    /// </summary>
    public bool IsDuringBattle(bool includeMulligan = false) {
        switch (UIstate) {
            case UIstateOptions.inactive:
                return false;
            case UIstateOptions.mulligan:
            case UIstateOptions.mulliganFinished:
                return includeMulligan;
            case UIstateOptions.waitForOpponent:
                return false;
            case UIstateOptions.postBattle:
                return false;
            default:
                return true;
        }
    }
    public bool IsDuringMulligan() {
        switch (UIstate) {
            case UIstateOptions.mulligan:
            case UIstateOptions.mulliganFinished:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// The parameter shadows the cardSelected field, so this.cardSelected below is the previously
    /// selected card until the field is reassigned. The guards run in order: outside battle, an
    /// ability still resolving, and a tutorial panel that is still waiting on the earlier card's
    /// ability. Each of these ignores the new selection.
    /// </summary>
    public void DisplayActiveAbility(CardScript cardSelected) {
        if (!IsDuringBattle(false)) {
            return;
        }
        if (waitingToResolveActiveAbilityFlag) {
            CustomDebug.Log("Can't DisplayActiveAbility because waitingToResolveActiveAbilityFlag");
            return;
        }
        TurnScriptedData curTurnData = GetCurrentTurnScriptedData();
        if (IsPlayerTurn() && IsScriptedStageAvailable() && activeSkillDesc.beingDisplayedFlag && cardSelected != null &&
            aiScriptedmanager.CheckIfWaitingToUseAbility(this, curTurnData, this.cardSelected)) {
            CustomDebug.LogWarning("Avoid DisplayActiveAbility for new card because we are waiting for active ability of different unit in tutorial");
            return;
        }
        
        // The selection is stored before the null and no-ability check. Tapping empty space
        // therefore clears cardSelected and hides the panel.
        this.cardSelected = cardSelected;
        if (cardSelected == null || !cardSelected.hasActiveAbility) {
            activeSkillDesc.gameObject.SetActive(false);
            return;
        }
        cardSelected.DisplayingActiveAbility();
        activeSkillDesc.SetupActiveSkill(cardSelected);
        activeSkillDesc.gameObject.SetActive(true);
        activeSkillDesc.FadeIn();
        // If the tutorial script was waiting for a tap on this card, its pointer stops and the
        // scripted turn continues.
        if (IsPlayerTurn() && IsScriptedStageAvailable() && aiScriptedmanager.CheckIfWaitingToClickCard(this, curTurnData, cardSelected)) {
            CustomDebug.LogWarning("Tapped card that tutorial was waiting for");
            tutorialPointer.StopAnim();
            ContinuePlayerScriptedTurn();
        }
    }
    /// <summary>
    /// Scans actionQueue, instantQueue, interruptQueue and delayedInstantQueue in that order. The
    /// first action that blocks player actions, or any transformUnit, makes it return true, with a
    /// wait tip shown only on the player's turn when showTips is set. Empty queues, or queues
    /// holding only non-blocking actions, return false.
    /// </summary>
    public bool WaitingForBlockingAction(bool showTips) {
        for (int i = 0; i < actionQueue.Count; i++) {
            if (actionQueue[i].actionType != BattleActionType.transformUnit &&  // transformUnit has to happen even during a queue to avoid the previous one being hidden
                !actionQueue[i].blockPlayerActions) {
                continue;
            }
            if (IsPlayerTurn() && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PleaseWait"));
            }
            return true;
        }
        for (int i = 0; i < instantQueue.Count; i++) {
            if (instantQueue[i].actionType != BattleActionType.transformUnit &&  // transformUnit has to happen even during a queue to avoid the previous one being hidden
                !instantQueue[i].blockPlayerActions) {
                continue;
            }
            if (IsPlayerTurn() && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PleaseWait"));
            }
            return true;
        }
        for (int i = 0; i < interruptQueue.Count; i++) {
            if (interruptQueue[i].actionType != BattleActionType.transformUnit &&  // transformUnit has to happen even during a queue to avoid the previous one being hidden
                !interruptQueue[i].blockPlayerActions) {
                continue;
            }
            if (IsPlayerTurn() && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PleaseWait"));
            }
            return true;
        }
        for (int i = 0; i < delayedInstantQueue.Count; i++) {
            if (delayedInstantQueue[i].actionType != BattleActionType.transformUnit &&  // transformUnit has to happen even during a queue to avoid the previous one being hidden
                !delayedInstantQueue[i].blockPlayerActions) {
                continue;
            }
            if (IsPlayerTurn() && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PleaseWait"));
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The checks run in a fixed order, and the first failure decides which tip the player sees:
    /// busy queue, tutorial, turn permission, mana, board room, spell target. Example: a cost-4
    /// card with 3 unused mana fails at the mana check with NotEnoughMana, even if the board is
    /// also full.
    /// </summary>
    public bool CanPlayCard(CardScript card, bool showTips = false, bool initiateAction = false, bool actionAlreadyStarted = false) {
        if (initiateAction && actionQueue.Count > 0) { // Not using WaitingForBlockingAction because it doesn't block graves
            if (card.isPlayer && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/PleaseWait"));
            }
            return false;
        }
        if (IsTutorialMatch() && card.isPlayer && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.playCardFromHand, card, null)) {
            return false;
        }
        // The enemy side of the turn check applies only when initiateAction is set. Either side
        // may still act during turn-end resolution if the action had already started.
        if ((card.isPlayer && !allowPlayerActionsFlag && !(actionAlreadyStarted && resolvingTurnEndFlag)) |
            (initiateAction && !card.isPlayer && !allowEnemyActionsFlag && !(actionAlreadyStarted && resolvingTurnEndFlag))) {
            if (card.isPlayer && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/NotYourTurn"));
            }
            return false;
        }
        PlayerManager playerManager = card.isPlayer ? this.playerManager : enemyManager;
        MinionManager minionManager = card.isPlayer ? playerMinionManager : enemyMinionManager;
        // The cost is compared with the owner's unused mana; equal values pass.
        if (card.currentCost > playerManager.GetUnusedMana()) {
            if (card.isPlayer && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/NotEnoughMana"));
            }
            return false;
        }
        // Units need one free board slot on their owner's side; spells skip this check.
        if (SupportMethods.IsUnitType(card.cardType) && !minionManager.IsAvailableSlot(1)) {
            if (card.isPlayer && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/NotEnoughRoom"));
            }
            return false;
        }
        if (SupportMethods.IsSpellType(card.cardType) && card.targeted && !IsThereValidSpellTarget(card)) {
            if (card.isPlayer && showTips) {
                ShowTip(LocalizationManager.GetTranslation("Battle/Tips/NoTargetAvailable"));
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// Deducts the owner's mana with no affordability check here; CanPlayCard is where the cost is
    /// compared with unused mana.
    /// </summary>
    public void PayCardCost(CardScript card) {
        PlayerManager playerManager = card.isPlayer ? this.playerManager : enemyManager;
        playerManager.UseMana(card.currentCost);
    }
    /// <summary>
    /// Uses currentAbilityCost. CanUseActiveAbility and ReadyToUseActiveAbility are where that cost
    /// is compared with unused mana.
    /// </summary>
    public void PayActiveAbilityCost(CardScript card) {
        PlayerManager playerManager = card.isPlayer ? this.playerManager : enemyManager;
        playerManager.UseMana(card.currentAbilityCost);
    }
    /// <summary>
    /// Stretches the line sprite between the two points. It places the sprite at their midpoint,
    /// scales its height to the distance times 1.6 and rotates it to face along the segment.
    /// Example: start (0,0), end (0,2) gives xDif 0 and yDif -2, so distance is 2, scale (1.6,
    /// 3.2), position (0,1) and angle -atan2(0,-2) in degrees = -180.
    /// </summary>
    void ShowRedLine(Vector2 startPos, Vector2 endPos, GameObject line) {
        line.SetActive(true);
        float xDif = startPos.x - endPos.x;
        float yDif = startPos.y - endPos.y;
        float distance = Mathf.Sqrt(Mathf.Pow(xDif, 2) + Mathf.Pow(yDif, 2));
        line.transform.localScale = new Vector2(1.6f, distance * 1.6f); // Star sprite is small we need to increase its size.
        line.transform.position = new Vector2(endPos.x + xDif / 2, endPos.y + yDif / 2);
        line.transform.rotation = Quaternion.Euler(0, 0, (-Mathf.Atan2(xDif, yDif) * 180 / Mathf.PI)); // Math to get angle correct
    }
    public PlayerHand GetPlayerHand(bool playerY) {
        return playerY ? playerHand : enemyHand;
    }
    public MinionManager GetMinionManager(bool playerY) {
        return playerY ? playerMinionManager : enemyMinionManager;
    }
    public PlayerManager GetPlayerManager(bool playerY) {
        return playerY ? playerManager : enemyManager;
    }
    public Camera GetMainCamera() {
        return mainCamera;
    }
    /// <summary>
    /// Only Android and iOS count as mobile; DeviceVariables uses this to choose mobile or desktop
    /// layout values.
    /// </summary>
    public bool IsMobilePlatform() {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Player units are always at full scale; enemy units use the global ratio.
    /// </summary>
    public float GetUnitSizeRatio(bool isPlayer) {
        if (isPlayer) {
            return 1;
        }
        else {
            return globalVars.enemyUnitsScaleRatio;
        }
    }
    /// <summary>
    /// Checks run cheapest first and the first failure returns. Only the frontline, GiantKiller,
    /// tainted, flank and coward rules show tips. Stunned attackers are rejected last and silently.
    /// </summary>
    public bool IsValidAttackTarget(CardScript attacker, CardScript target, bool showTips) {
        if (target == null) {
            return false;
        }
        if (IsTutorialMatch() && IsPlayerTurn() && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.attack, attacker, target)) {
            return false;
        }
        // Only the side whose turn it is may attack, and never its own cards.
        if (attacker.isPlayer != playerTurnFlag) {
            return false;
        }
        if (target.isPlayer == attacker.isPlayer) {
            return false;
        }
        if (!target.IsInPlay()) { // This means card is not playing it's animation to be destroyed. But it still counts as destroyed for other rules.
            return false;
        }
        if (!attacker.IsInPlay()) {
            return false;
        }
        if (target.stealth) {
            return false;
        }
        MinionManager targetMinionManager = target.isPlayer ? playerMinionManager : enemyMinionManager; // Yes, this is the defender minion manager
        // Because | binds tighter than &&, this reads: target not frontline AND (defender has a
        // frontline unit OR defender's hero is frontline). Example: attacking a back-row unit
        // while the enemy holds a frontline unit is blocked unless the attacker is unstoppable or
        // flying.
        if (!attacker.currentUnstoppable && !attacker.currentFlying &&
            (!target.IsFrontLine() && targetMinionManager.IsThereFrontLine() | GetHero(target.isPlayer).IsFrontLine() )) { // Covers void, hero, wallTraps with taunt.
            if (showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/AttackBlock"));
            }
            return false;
        }
        // A GiantKiller may hit only frontline units or the hero.
        if (attacker.currentGiantKiller && !target.IsFrontLine() && target.cardType != CardTypeOptions.Hero) {
            CustomDebug.LogWarning("Can't attack because it's not valid target for GiantKiller");
            if (showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/AttackGiantKiller"));
            }
            return false;
        }
        if (attacker.cardType == CardTypeOptions.Hero && target.currentTainted) {
            if (showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/CantAttackTainted"));
            }
            return false;
        }
        // Units with flank sickness may attack units but not the hero.
        if (attacker.summonSickness == SummonSickness.flankSickness && target.cardType == CardTypeOptions.Hero) {
            if (showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/CantAttackFlank"));
            }
            return false;
        }
        if (attacker.currentCoward && target.cardType == CardTypeOptions.Hero) {
            if (showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/CantAttackCoward"));
            }
            return false;
        }
        if (attacker.stunned) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Stealth and covert protect only against the opposing side's spells, so a player may still
    /// target their own stealthed unit. The card data's own rule is checked last.
    /// </summary>
    public bool IsValidSpellTarget(CardScript spell, CardScript target) {
        if (target == null) {
            return false;
        }
        if (!target.IsInPlay()) {
            return false;
        }
        if (IsTutorialMatch() && IsPlayerTurn() && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.playCardFromHand, spell, target)) {
            return false;
        }
        if (spell.isPlayer != playerTurnFlag) {
            return false;
        }
        if (!spell.targeted) {
            return false;
        }
        if (spell.isPlayer != target.isPlayer && target.stealth) {
            return false;
        }
        if (spell.isPlayer != target.isPlayer && target.currentCovert) {
            return false;
        }
        if (!spell.rawCardData.IsValidTarget(spell, target)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Follows the same rule order as spells, with the card data's active-ability rule as the final
    /// filter.
    /// </summary>
    public bool IsValidActiveAbilityTarget(CardScript actingCard, CardScript target) {
        if (target == null) {
            return false;
        }
        if (!target.IsInPlay()) {
            return false;
        }
        if (IsTutorialMatch() && IsPlayerTurn() && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.playActiveAbility, actingCard, target)) {
            return false;
        }
        if (actingCard.isPlayer != playerTurnFlag) {
            return false;
        }
        if (actingCard.isPlayer != target.isPlayer && target.stealth) {
            return false;
        }
        if (actingCard.isPlayer != target.isPlayer && target.currentCovert) {
            return false;
        }
        if (!actingCard.rawCardData.IsValidActiveAbilityTarget(actingCard, target)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Delegates the search to the card data's list; a null or empty list means no target.
    /// </summary>
    public bool IsThereValidUnitTarget(CardScript targetedUnitBeingPlayed) {
        List<CardScript> validTargets = targetedUnitBeingPlayed.rawCardData.GetValidTargets(this, targetedUnitBeingPlayed);
        if (validTargets != null && validTargets.Count > 0) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns on the first valid target, so the cost is at most one full scan of the cards in
    /// play, heroes included.
    /// </summary>
    public bool IsThereValidSpellTarget(CardScript targetedSpellCard) {
        List<CardScript> listOfAllCards = GetAllCardsInPlay(false); // Can be played on hero
        for (int i = 0; i < listOfAllCards.Count; i++) {
            if (IsValidSpellTarget(targetedSpellCard, listOfAllCards[i])) {
                return true;
            }
        }
        return false;
    }
    public bool IsThereValidAbilityTarget(CardScript actingCard) {
        List<CardScript> listOfAllCards = GetAllCardsInPlay(false); // Can be played on hero
        for (int i = 0; i < listOfAllCards.Count; i++) {
            if (IsValidActiveAbilityTarget(actingCard, listOfAllCards[i])) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Guards come first: outside battle (unless the mulligan exception applies), tutorial display
    /// permission, and the first three turns of a tutorial match. A request that already matches
    /// the current visibility for the same card is a no-op.
    /// </summary>
    public void DisplayCard(CardScript card, bool displayY, bool mulliganException = false) {
        if (!IsDuringBattle(false) && !mulliganException) {
            return;
        }
        if (!CanDisplayLargeCardInTutorial()) {
            return;
        }
        if (IsTutorialMatch() && turnCounter <= 3) {
            return;
        }
        if (displayY == cardToDisplay.gameObject.activeSelf && cardToDisplay.IsCardDisplayed(card)) {
            return;
        }
        if (displayY) {
            DisplayCardDescription(card);
        }
        else {
            StopDisplayCardDescription();
        }
        TurnScriptedData curTurnData = GetCurrentTurnScriptedData();
        // In the tutorial, showing the awaited card only stops the pointer. Hiding it again is
        // what continues the scripted turn.
        if (IsPlayerTurn() && IsScriptedStageAvailable() && aiScriptedmanager.CheckIfWaitingToClickCard(this, curTurnData, card)) {
            if (displayY){
                CustomDebug.LogWarning("Clicked card that tutorial was waiting for");
                tutorialPointer.StopAnim();
            }
            else {
                CustomDebug.LogWarning("Stopped clicking card that tutorial was waiting for");
                ContinuePlayerScriptedTurn();
            }
        }
    }
    /// <summary>
    /// The display position depends on the device's minimum X, its offset and the owning side. The
    /// description callback shows the card's effects. Traits are placed from the display card's
    /// transform position once positioning has run.
    /// </summary>
    void DisplayCardDescription(CardScript card) {
        cardToDisplay.gameObject.SetActive(true);
        cardToDisplay.cardUI.SetRawCardData(card.rawCardData, cardSprites, false, false);
        cardToDisplay.cardDisplayed = card;
        Vector2 displayPos = cardToDisplay.PositionDisplayCard(DeviceVariables().displayCardMinX, DeviceVariables().displayCardXOffset, card.isPlayer);
		cardToDisplay.SetPositionAndJam(card, displayPos, cardToDisplay.RightHandDisplay(DeviceVariables().displayCardMinX));
        cardToDisplay.cardUI.ShowDescription(cardToDisplay.RightHandDisplay(DeviceVariables().displayCardMinX), false, () => cardToDisplay.DisplayCardEffects(card));
        DisplayCardTraits(card, cardToDisplay.transform.position);
    }
    void StopDisplayCardDescription() {
        cardToDisplay.gameObject.SetActive(false);
        cardToDisplayAbilities.gameObject.SetActive(false);
    }
    /// <summary>
    /// The traits panel goes left of the display when the display lies left of a non-hero card, and
    /// right otherwise. Example with offset 2: display left of a unit gives -2, and the same x
    /// gives +1. A player hero gets 1 and an enemy hero gets about 1.67.
    /// </summary>
    public void DisplayCardTraits(CardScript card, Vector2 displayedCardPos) {
        float xAdj = (displayedCardPos.x < card.transform.position.x && card.cardType != CardTypeOptions.Hero) ? -DeviceVariables().displayAbilitiesXOffset : DeviceVariables().displayAbilitiesXOffset;
        if (displayedCardPos.x == card.transform.position.x) {
            xAdj /= 2; // So that when the card is under the finger still and it shows the card on the right, it doesn't cross over the edge of the screen.
        }
        if (card.cardType == CardTypeOptions.Hero) {
            // Heroes are excluded from the left-side case above, so their offset is positive
            // before being reduced here.
            xAdj = card.isPlayer ? xAdj / 2 : xAdj / 1.2f;
        }
        cardToDisplayAbilities.transform.position = new Vector2(displayedCardPos.x + xAdj, displayedCardPos.y + DeviceVariables().displayAbilitiesYOffset);
        cardToDisplayAbilities.gameObject.SetActive(true);
        cardToDisplayAbilities.DisplayCardAbilities(card, displayedCardPos);
    }
    void OnApplicationFocus(bool focusStatus) {
        if (this == null) { // Required after unity 5.6 according to Google
            return;
        }
        // Each time the app regains focus, the system navigation UI is hidden again.
        if (focusStatus) {
            DisableSystemUI.DisableNavUI();
        }
    }
    CardScript GetTargetInPos(Vector2 mousePos) {
        // Fills the shared targetOnTouchUp buffer, so hits beyond its length are dropped. Only the
        // first hit is inspected.
        int targetsFound = Physics2D.OverlapPointNonAlloc(mousePos, targetOnTouchUp);
        if (targetsFound > 0) {
            ActiveSkillDisplay possibleDisplay = targetOnTouchUp[0].gameObject.GetComponent<ActiveSkillDisplay>();
            if (possibleDisplay != null) {
                // Tapping the active skill panel counts as tapping the selected card. During
                // ability targeting it returns null instead, so the panel never acts as a target.
                return (UIstate != UIstateOptions.targetedActiveAbility && UIstate != UIstateOptions.choosingAbilityTarget) ? cardSelected : null;
            }
            else {
                // May return null when the first collider has no CardScript.
                return targetOnTouchUp[0].gameObject.GetComponent<CardScript>();
            }
        }
        return null;
    }
    bool IsButtonInPos(Vector2 mousePos) {
        int targetsFound = Physics2D.OverlapPointNonAlloc(mousePos, targetOnTouchUp);
        // Unlike GetTargetInPos, this checks every hit found, not just the first.
        for (int i = 0; i < targetsFound; i++) {
            ClickButtonNavigation buttonCSS = targetOnTouchUp[i].gameObject.GetComponent<ClickButtonNavigation>();
            if (buttonCSS != null) {
                return true;
            }
        }
        return false;
    }
    public bool CanDisplayHandCard(CardScript card) {
        // Inspecting requires the inHand state, while moving requires inHandShowing. Both need the
        // hand idle and normalBattle UI.
        return card.isPlayer && card.cardState == CardStateOptions.inHand && !playerHand.IsDoingAnim() && UIstate == UIstateOptions.normalBattle;
    }
    public void DisplayCardInHand(CardScript card) {
        SetCardTracked(card);
        if (IsPlayerTurn() && IsScriptedStageAvailable() && aiScriptedmanager.CheckIfWaitingToClickCard(this, GetCurrentTurnScriptedData(), card)) {
            CustomDebug.LogWarning("Clicked card that tutorial was waiting for");
            tutorialPointer.StopAnim();
            ContinuePlayerScriptedTurn();
        }
        // The seen notice is sent only while Photon is still connected, so a dropped connection
        // before the match exits sends nothing.
        if (IsNetworkedGame() && PhotonNetwork.connected) { // Check if the connection broke, but match didn't exit yet.
            commsManager.SendCardSeen(cardTracked.uniqueInGameID);
        }
    }
    public bool CanMoveHandCard(CardScript card) {
        return card.isPlayer && card.cardState == CardStateOptions.inHandShowing && !playerHand.IsDoingAnim() && UIstate == UIstateOptions.normalBattle;
    }
    public void StartMovingCardInHand(CardScript card, Vector2 clickPos) {
        SetCardTracked(card);
        // The start position is kept so later movement can be measured from where the drag began.
        pointerCursorStart = clickPos;
        UIstate = UIstateOptions.movingHandCard;
    }
    public void ShowDeckSize(bool isPlayerY) {
        if (!duringBattleFlag) {
            return;
        }
        // Shows the remaining shuffled-deck count for one side only. StopShowingDeckSize hides
        // both sides whichever one was shown.
        DeckManager deckManager = isPlayerY ? playerDeck : enemyDeck;
        List<CardScript> shuffledDeck = isPlayerY ? playerShuffledDeck : enemyShuffledDeck;
        deckManager.DisplayDeckSize(true, shuffledDeck.Count);
        GetPlayerHand(isPlayerY).ShowHandSize(true);
        showingDeckSize = true;
    }
    public void StopShowingDeckSize() {
        playerDeck.DisplayDeckSize(false, 0);
        enemyDeck.DisplayDeckSize(false, 0);
        GetPlayerHand(true).ShowHandSize(false);
        GetPlayerHand(false).ShowHandSize(false);
        showingDeckSize = false;
    }
    public bool CanShowCemetery() {
        return duringBattleFlag && CanDisplayCemeteryInTutorial();
    }
    public void AddToCemetery(CardScript card) {
        cemeteryManager.AddCardToCemetery(card);
    }
    /// <summary>
    /// allowAutoActions bypasses only the turn permission flags; the tutorial, attack, state and UI
    /// checks still apply. The tutorial check passes a null target, so it asks whether attacking at
    /// all is allowed.
    /// </summary>
    public bool CanAttackCard(CardScript card, bool allowAutoActions = false) {
        if (IsTutorialMatch() && card.isPlayer && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.attack, card, null)) {
            return false;
        }
        if (!allowAutoActions) {
            if ((card.isPlayer && !allowPlayerActionsFlag) | (!card.isPlayer && !allowEnemyActionsFlag)) {
                return false;
            }
        }
        if (!card.mightAct) {
            return false;
        }
        // Units with zero or negative attack can never attack.
        if (card.currentAttack <= 0) {
            return false;
        }
        if (card.currentCantAttack) {
            return false;
        }
        // Both inPlay and inPlayAttacking count as able to attack.
        if (card.cardState != CardStateOptions.inPlay && card.cardState != CardStateOptions.inPlayAttacking) {
            return false;
        }
        if (card.isPlayer && UIstate != UIstateOptions.normalBattle) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Used before an ability is started: it needs canAct, the plain inPlay state and enough mana,
    /// and the tutorial check comes last.
    /// </summary>
    public bool CanUseActiveAbility(CardScript parentCard, bool isPlayerAsking, bool showTips) {
        if (parentCard.isPlayer != isPlayerAsking) {
            return false;
        }
        if ((isPlayerAsking && !allowPlayerActionsFlag) | (!isPlayerAsking && !allowEnemyActionsFlag)) {
            CustomDebug.Log("Player actions no longer allowed");
            return false;
        }
        if (!parentCard.canAct) {
            if (isPlayerAsking && showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/UnitNotReady"));
            }
            return false;
        }
        if (parentCard.cardState != CardStateOptions.inPlay) {
            CustomDebug.Log("cardState != CardStateOptions.inPlay for " + parentCard.cardName);
            return false;
        }
        PlayerManager playerManager = parentCard.isPlayer ? this.playerManager : enemyManager;
        if (parentCard.currentAbilityCost > playerManager.GetUnusedMana()) {
            if (isPlayerAsking && showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/NotEnoughMana"));
            }
            return false;
        }
        if (parentCard.isPlayer && UIstate != UIstateOptions.normalBattle) {
            CustomDebug.Log("UIstate = " + UIstate);
            return false;
        }
        if (IsTutorialMatch() && parentCard.isPlayer && !CheckIfPlayerActionPermittedInTutorial(BattleActionType.playActiveAbility, parentCard, null)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Used once the card is already in inPlayAttacking, so canAct and the tutorial permission are
    /// not checked again. Owner, action permission, mana and UI state are still checked.
    /// </summary>
    public bool ReadyToUseActiveAbility(CardScript parentCard, bool isPlayerAsking, bool showTips) {
        if (parentCard.isPlayer != isPlayerAsking) {
            CustomDebug.Log("Card doesn't belong to player");
            return false;
        }
        if ((isPlayerAsking && !allowPlayerActionsFlag) | (!isPlayerAsking && !allowEnemyActionsFlag)) {
            CustomDebug.Log("Player actions no longer allowed");
            return false;
        }
        if (parentCard.cardState != CardStateOptions.inPlayAttacking) {
            CustomDebug.Log("cardState != CardStateOptions.inPlayAttacking");
            return false;
        }
        PlayerManager playerManager = parentCard.isPlayer ? this.playerManager : enemyManager;
        if (parentCard.currentAbilityCost > playerManager.GetUnusedMana()) {
            CustomDebug.Log("There isn't enough mana");
            if (isPlayerAsking && showTips) {
                ShowTip(LocalizationManager.GetTermTranslation("Battle/Tips/NotEnoughMana"));
            }
            return false;
        }
        if (parentCard.isPlayer && UIstate != UIstateOptions.normalBattle) {
            CustomDebug.Log("UIstate = " + UIstate);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Projects attack after the buff. Example: attack 1 with a buff of -1 gives 0, so the card
    /// might no longer attack.
    /// </summary>
    public bool MightAttackBuffedCard(CardScript card, CardEffect buffEffect) {
        if (!card.mightAct) {
            return false;
        }
        if (card.currentAttack + buffEffect.attackChange <= 0) {
            return false;
        }
        if (card.cardState != CardStateOptions.inPlay) {
            return false;
        }
        return true;
    }
    public Vector2 GetMousePos() {
        Vector2 mousePos = TouchInputManager.touchPosition;
        // A touch outside the screen bounds returns Vector2.zero instead of a converted point.
        if (mousePos.x < 0 || mousePos.x >= Screen.width || mousePos.y < 0 || mousePos.y >= Screen.height) {
            return Vector2.zero;
        }
        Vector3 touchPos = mainCamera.ScreenToWorldPoint(mousePos);
        return new Vector2(touchPos.x, touchPos.y);
    }
    Vector2 MobileAdjPos(Vector2 pos) {
        // Shifts the point up by the device's targetYOffset.
        return new Vector2(pos.x, pos.y + DeviceVariables().targetYOffset);
    }
    public VarsDevice DeviceVariables() {
        return IsMobilePlatform() ? mobileVariables : desktopVariables;
    }
    /// <summary>
    /// Counts this turn's registered actions. A cancelled action decrements the counter, so it
    /// reflects only actions that went ahead.
    /// </summary>
    void RegisterPlayerAction(BattleAction battleAction) {
        thisTurnActionCounter++;
    }
    void RegisterPlayerActionCancelled(BattleAction battleAction) {
        thisTurnActionCounter--;
    }
    /// <summary>
    /// Plays at most one sound per call. The head entry is removed even when muted or when its clip
    /// is null, so a bad entry cannot stall the queue.
    /// </summary>
    void PlayNextSoundInQueue() {
        if (soundsToPlay != null && soundsToPlay.Count >= 1) {
            if (GameStaticData.soundFxOn && soundsToPlay[0] != null && soundsToPlay[0].clip != null) {
                audioSource.PlayOneShot(soundsToPlay[0].clip, soundsToPlay[0].volume);
            }
            soundsToPlay.RemoveAt(0);
        }
    }
}
