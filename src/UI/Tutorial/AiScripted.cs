/*
 * Runs a scripted tutorial opponent by walking a per-turn list of ScriptedAction entries with one
 * index, actionCounter, that persists between calls. PlayScriptedTurn runs one non-player step per
 * call through ExecuteAction, which turns it into queued BattleActions, chat boxes, radio messages
 * or tips on the BattleManager. When the next step is a player step, it shows a pointer animation
 * and stops there until PlayerChoiceAction moves the index on. The Check methods let input code
 * test a click or ability use against the step being waited for. UpdateTurn restarts the index
 * when a higher turn number arrives, and the classes at the end hold tip, animation and shake
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AiScripted {
    /// <summary>
    /// Index of the next step in turnData.scriptedActions, shared by every method here.
    /// PlayNextScriptedAction advances it for AI steps and PlayerChoiceAction for player steps;
    /// UpdateTurn and ResetActionCounter set it back to 0.
    /// </summary>
    private int actionCounter;
    /// <summary>
    /// Highest turn number UpdateTurn has seen. Because it starts at 0, a first call with turn 0
    /// does not reset the index, but a call with turn 1 does.
    /// </summary>
    private int currentTurn = 0;

    public AiScripted() {
    }

    #region Play Turn
    /// <summary>
    /// Returns true only when a step was run and more remain, so the caller knows to call again. It
    /// returns false when the list is exhausted or a player step is blocking. turnData and its
    /// scriptedActions list must be non-null.
    /// </summary>
    public bool PlayScriptedTurn(BattleManager manager, TurnScriptedData turnData) {
        if (!HasPendingActions(turnData)) {
            return false;
        }

        return PlayNextScriptedAction(manager, turnData);
    }

    /// <summary>
    /// A player step is never executed here: the pointer animation is shown, the index stays put
    /// and false is returned, so later calls show the animation again until PlayerChoiceAction
    /// runs. With steps [AI chat, player attack, AI draw] and index 0, the first call runs the
    /// chat, sets the index to 1 and returns true; the second call only points at the attack.
    /// </summary>
    private bool PlayNextScriptedAction(BattleManager manager, TurnScriptedData turnData) {
        ScriptedAction currentAction = turnData.scriptedActions[actionCounter];
        if (currentAction.playerAction) {
            ShowPlayerActionAnim(manager, currentAction);
            return false;
        }

        // ExecuteAction reads scriptedActionData[0], so each AI step needs at least one data item.
        // The increment comes after execution so GetDelay(delayBefore: false) can look one step
        // back to the action just run.
        ExecuteAction(manager, currentAction);
        actionCounter++;

        return HasPendingActions(turnData);
    }

    private bool HasPendingActions(TurnScriptedData turnData) {
        return actionCounter < turnData.scriptedActions.Count;
    }

    #endregion

    #region action priority checks

    /// <summary>
    /// With delayBefore true this reads waitBefore of the step at the index. With false it reads
    /// waitAfter of the step before it, because the index has already passed the step just run.
    /// When the index is 0 and delayBefore is false, step 0's own waitAfter is used. Example: after
    /// running step 1 the index is 2, so a false call returns step 1's waitAfter.
    /// </summary>
    public float GetDelay(BattleManager manager, TurnScriptedData turnData, bool delayBefore = true) {
        int attemptCounter = actionCounter; // sometimes we need to check the current action's delay and sometimes the previous action's response. Use this to keep track of both cases
        if (!delayBefore && actionCounter > 0) {
            attemptCounter--; // the wait after action is the same as the wait before the next action
        }

        // The index test comes first so the short-circuit stops an out-of-range read; a missing
        // step, a null entry or an entry without data items all yield a delay of 0.
        if (attemptCounter >= turnData.scriptedActions.Count || turnData.scriptedActions[attemptCounter] == null || turnData.scriptedActions[attemptCounter].scriptedActionData.Count < 1) {
            return 0;
        }

        float delay = delayBefore ? turnData.scriptedActions[attemptCounter].waitBefore : turnData.scriptedActions[attemptCounter].waitAfter;
        // radio messages may show as chat boxes when the talking unit is the player warlord. In that case the wait after uses the tip duration instead
        if (!delayBefore && HasActionData(turnData.scriptedActions[attemptCounter]) && ShouldConvertRadioToChat(manager, turnData.scriptedActions[attemptCounter].scriptedActionData[0])) {
            // For a radio step spoken by the player's warlord, ExecuteAction shows a chat box
            // instead, so the wait after follows the tip duration set on that step.
            delay = turnData.scriptedActions[attemptCounter].smallTipParams.tipDuration;
        }

        return delay;
    }

    private bool HasActionData(ScriptedAction scriptedAction) {
        return scriptedAction.scriptedActionData != null && scriptedAction.scriptedActionData.Count > 0;
    }
        
    /// <summary>
    /// Matches by uniqueId of the acting unit against the player hero's raw card data. A null data
    /// item, any type other than RadioMessage, or a missing acting unit all give false.
    /// </summary>
    private bool ShouldConvertRadioToChat(BattleManager manager, ScriptedActionData scriptedActionData) {
        if (scriptedActionData == null) {
            return false;
        }

        if (scriptedActionData.actionType != ScriptedActionType.RadioMessage) {
            return false;
        }

        return scriptedActionData.actingUnit != null && scriptedActionData.actingUnit.uniqueId == manager.GetHero(true).rawCardData.uniqueId;
    }

    public int GetActionCounter() {
        return actionCounter;
    }

    /// <summary>
    /// Same test as HasPendingActions: true once the index reaches the step count, and at once for
    /// an empty list.
    /// </summary>
    public bool FinishedScriptedActionsInTurn(BattleManager manager, TurnScriptedData turnData) {
        return actionCounter >= turnData.scriptedActions.Count;
    }
    #endregion

    #region player action checks

    /// <summary>
    /// Apart from the two resets, this is the only way past a player step, since
    /// PlayNextScriptedAction leaves the index on such steps.
    /// </summary>
    public void PlayerChoiceAction() {
        actionCounter++;
    }

    /// <summary>
    /// True when the current step is a player step with any ClickCard or TapCard item whose acting
    /// card is the clicked card, or whose acting card cannot be resolved. A null resolution accepts
    /// any click. The index is not changed here.
    /// </summary>
    public bool CheckIfWaitingToClickCard(BattleManager manager, TurnScriptedData turnData, CardScript cardClicked) {
        if (turnData == null || turnData.scriptedActions == null) {
            return false;
        }

        if (actionCounter < turnData.scriptedActions.Count && turnData.scriptedActions[actionCounter].playerAction && turnData.scriptedActions[actionCounter].scriptedActionData != null) {
            for (int i = 0; i < turnData.scriptedActions[actionCounter].scriptedActionData.Count; i++) {
                ScriptedActionData actionType = turnData.scriptedActions[actionCounter].scriptedActionData[i];
                if (actionType.actionType == ScriptedActionType.ClickCard || actionType.actionType == ScriptedActionType.TapCard) {
                    //used it for both mobile & pc in the case of targeted minion ( e.g. telos - Sorceress), because the card click on PC is interpreted as a target and we cannot differentiate them
                    CardScript minionPlayed = GetActingCard(manager, turnData.scriptedActions[actionCounter].scriptedActionData[i], true);
                    // GetChosenCard falls back to the first card when no raw data matches. So null
                    // comes only from an empty card list or an unhandled unit type, and then any
                    // card is accepted.
                    if (minionPlayed == null || minionPlayed == cardClicked) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same pattern as CheckIfWaitingToClickCard, but only ActiveAbility items count. A match with
    /// the selected card, or an unresolvable acting card, means the ability use is the expected
    /// one.
    /// </summary>
    public bool CheckIfWaitingToUseAbility(BattleManager manager, TurnScriptedData turnData, CardScript cardSelected) {
        if (turnData == null || turnData.scriptedActions == null) {
            return false;
        }

        if (actionCounter < turnData.scriptedActions.Count && turnData.scriptedActions[actionCounter].playerAction && turnData.scriptedActions[actionCounter].scriptedActionData != null) {
            for (int i = 0; i < turnData.scriptedActions[actionCounter].scriptedActionData.Count; i++) {
                ScriptedActionData actionType = turnData.scriptedActions[actionCounter].scriptedActionData[i];
                if (actionType.actionType == ScriptedActionType.ActiveAbility) {
                    CardScript cardChosen = GetActingCard(manager, turnData.scriptedActions[actionCounter].scriptedActionData[i], true);
                    if (cardChosen == null || cardChosen == cardSelected) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True for a player step of any type, without checking which card or action the player picks.
    /// </summary>
    public bool CheckIfWaitingForPlayerAction(BattleManager manager, TurnScriptedData turnData) {
        if (turnData == null || turnData.scriptedActions == null) {
            return false;
        }

        return (actionCounter < turnData.scriptedActions.Count && turnData.scriptedActions[actionCounter].playerAction);
    }

    /// <summary>
    /// Only the first data item decides the animation. An acting card is required for every type
    /// except EndTurn, which points at the clock instead.
    /// </summary>
    private void ShowPlayerActionAnim(BattleManager manager, ScriptedAction playerAction) {
        if (playerAction == null || playerAction.scriptedActionData == null || playerAction.scriptedActionData.Count < 1) {
            CustomDebug.LogWarning("Trying to ShowPlayerActionAnim but scriptedActionData is missing");
            return;
        }

        CardScript actingCard = GetActingCard(manager, playerAction.scriptedActionData[0], true);
        if (actingCard == null && playerAction.scriptedActionData[0].actionType != ScriptedActionType.EndTurn) {
            CustomDebug.LogError("Missing acting card, can't show anim");
            return;
        }

        switch (playerAction.scriptedActionData[0].actionType) {
            case ScriptedActionType.Attack:
                // Attack drags from the attacker's damage icon to the target's. If no target
                // resolves, no pointer is shown.
                CardScript targetCard = GetActingCard(manager, playerAction.scriptedActionData[0], false);
                if (targetCard != null) {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndDrag, actingCard.damageIcon.transform, targetCard.damageIcon.transform.position, PointerRelativePos.right);
                }
                break;

            case ScriptedActionType.PlayCard:
                // Hand cards are highlighted first. With no target, the drag ends below the card,
                // at its own x and a fixed y of -1.
                manager.playerHand.LightPlayableHand();
                CardScript targetPlayCardCard = GetActingCard(manager, playerAction.scriptedActionData[0], false);
                if (targetPlayCardCard != null) {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndDrag, actingCard.damageIcon.transform, targetPlayCardCard.damageIcon.transform.position, PointerRelativePos.right);
                } else {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndDrag, actingCard.damageIcon.transform, new Vector2(actingCard.damageIcon.transform.position.x, -1f), PointerRelativePos.right);
                }
                break;

            case ScriptedActionType.ActiveAbility:
                CardScript targetActiveCard = GetActingCard(manager, playerAction.scriptedActionData[0], false);

                // The ability icon and animation are shown before pointing, and the pointer starts
                // at the skill description's name text. It drags to the target only when the
                // ability is targeted and a target resolved; otherwise it is a plain click.
                actingCard.ShowAbilityIcon();
                actingCard.ShowAbilityAnim();
                if (actingCard.IsActiveAbilityTargeted() && targetActiveCard != null) {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndDrag, manager.activeSkillDesc.nameText.transform, targetActiveCard.damageIcon.transform.position, PointerRelativePos.left);
                } else {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickInPosition, manager.activeSkillDesc.nameText.transform, Vector2.zero, PointerRelativePos.left);
                }
                break;

            case ScriptedActionType.ClickCard:
                if (playerAction.scriptedActionData[0].actingUnitType == ScriptedActionUnit.PlayerCardInHand) {
                    // ClickCard uses a click-and-hold pointer on the card's damage icon.
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndHold, actingCard.damageIcon.transform, Vector2.zero, PointerRelativePos.right);
                } else {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickAndHold, actingCard.damageIcon.transform, Vector2.zero, PointerRelativePos.right);
                }
                break;

            case ScriptedActionType.TapCard:
                // The warlord's ability is revealed for every TapCard step. Cards on the board
                // also get their ability icon shown before the click pointer starts.
                manager.playerManager.heroCard.ShowWarlordActiveAbilityForTutorial();
                if (playerAction.scriptedActionData[0].actingUnitType == ScriptedActionUnit.PlayerCardInHand) {
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickInPosition, actingCard.damageIcon.transform, Vector2.zero, PointerRelativePos.right);
                } else {
                    //summon playerMinionDamage icon
                    actingCard.ShowAbilityIcon();
                    manager.tutorialPointer.StartPointer(TutorialPointerActions.clickInPosition, actingCard.damageIcon.transform, Vector2.zero, PointerRelativePos.right);
                }
                break;

            case ScriptedActionType.EndTurn:
                // Marks the clock as having no actions left, then points at it so the player ends
                // the turn.
                manager.clockManager.NoActionsLeft();
                manager.tutorialPointer.StartPointer(TutorialPointerActions.clickInPosition, manager.clockManager.transform, Vector2.zero, PointerRelativePos.left);
                break;

            default:
                CustomDebug.LogWarning("Can't ShowPlayerActionAnim for action type " + playerAction.scriptedActionData[0].actionType);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Resets the index only when the turn number strictly rises. Repeated calls for the same turn
    /// keep progress, and lower numbers are ignored. With currentTurn 3, UpdateTurn(3) changes
    /// nothing; UpdateTurn(4) sets currentTurn to 4 and the index to 0.
    /// </summary>
    public void UpdateTurn(int turnCounter) {
        if (turnCounter > currentTurn) {
            currentTurn = turnCounter;
            actionCounter = 0;
        }
    }

    /// <summary>
    /// Replays the current turn's script from its first step and leaves currentTurn as it is, so a
    /// later UpdateTurn with the same number does not reset again.
    /// </summary>
    public void ResetActionCounter() {
        actionCounter = 0;
    }

    #region Execute
    /// <summary>
    /// Dispatches on the first data item only. thisAction is filled and queued only for PlayCard
    /// and ActiveAbility. After the switch the step's sound, if any, plays for every type,
    /// including types the switch ignores.
    /// </summary>
    public void ExecuteAction(BattleManager manager, ScriptedAction action) {
        BattleAction thisAction = new BattleAction();
        switch (action.scriptedActionData[0].actionType) {
            case ScriptedActionType.DrawCard:
                // Only the PlayerWarlord unit type draws for the player; any other acting type
                // draws for the AI. The draw uses instant priority.
                bool isPlayer = action.scriptedActionData[0].actingUnitType == ScriptedActionUnit.PlayerWarlord;
                manager.AddDrawCard(isPlayer, manager.globalVars.instantPriority);
                break;
            case ScriptedActionType.Attack:
                CardScript actingCard = GetActingCard(manager, action.scriptedActionData[0], true);
                // A target is looked up only when targetUnitType is ordered after None in the
                // enum; otherwise the attack is queued with a null target.
                CardScript targetCard = action.scriptedActionData[0].targetUnitType > ScriptedActionUnit.None ? GetActingCard(manager, action.scriptedActionData[0], false) : null;

                manager.AddAttackAction(actingCard, targetCard, manager.globalVars.playerActionPriority);
                break;

            case ScriptedActionType.PlayCard:
                thisAction.actionType = BattleActionType.playCardFromHand;
                thisAction.actingCard = GetActingCard(manager, action.scriptedActionData[0], true);
                if (action.scriptedActionData[0].targetUnitType > ScriptedActionUnit.None) {
                    thisAction.targetCard = GetActingCard(manager, action.scriptedActionData[0], false);
                }

                thisAction.displayInCemeteryFlag = true;
                // The card is flagged as played from the enemy hand with a zero target position.
                // For a minion, the slot is the enemy board slot closest to that zero point. The
                // acting card must resolve, since its cardType is read.
                thisAction.fromEnemyHand = true;
                thisAction.targetPosition = Vector2.zero;

                if (thisAction.actingCard.cardType == CardTypeOptions.Minion) {
                    thisAction.actionValue = manager.enemyMinionManager.GetClosestAvailableSlot(thisAction.targetPosition);
                }

                manager.AddAutoActionToQueue(thisAction, manager.globalVars.playerActionPriority);
                break;

            case ScriptedActionType.AiChat:
                // Chat lasts as long as the step's sound, or the default chat duration when there
                // is none.
                float aiChatDuration = action.sound != null ? action.sound.GetDuration() : manager.globalVars.chatBoxDefaultDuration;
                if (action.scriptedActionData[0].actingUnitType == ScriptedActionUnit.EnemyMinion) {
                    CardScript chattingCard = GetActingCard(manager, action.scriptedActionData[0], true);
                    manager.DisplayChatBox(action.GetLocalizedText(), chattingCard, aiChatDuration);
                } else {
                    string chatText = action.GetLocalizedText();
                    // An empty localized text falls back to the intro chat message instead of a
                    // chat box from the AI hero.
                    if (string.IsNullOrEmpty(chatText)) {
                        manager.DisplayChatMessage(ChatMessage.Intro);
                    } else {
                        manager.DisplayChatBox(chatText, manager.GetHero(false), aiChatDuration);
                    }
                }
                break;

            case ScriptedActionType.PlayerChat:
                // Same duration rule as AiChat. A player minion speaks from its own card; any
                // other unit type speaks from the player hero.
                float playerChatDuration = action.sound != null ? action.sound.GetDuration() : manager.globalVars.chatBoxDefaultDuration;
                if (action.scriptedActionData[0].actingUnitType == ScriptedActionUnit.PlayerMinion) {
                    CardScript chattingCard = GetActingCard(manager, action.scriptedActionData[0], true);
                    manager.DisplayChatBox(action.GetLocalizedText(), chattingCard, playerChatDuration);
                } else {
                    manager.DisplayChatBox(action.GetLocalizedText(), manager.GetHero(true), playerChatDuration);
                }
                break;

            case ScriptedActionType.ActiveAbility:
                thisAction.actionType = BattleActionType.playActiveAbility;
                thisAction.actingCard = GetActingCard(manager, action.scriptedActionData[0], true);
                // SetupActiveAbility runs on the card before queuing. The action is marked as not
                // the player's and shown in the cemetery.
                thisAction.actingCard.SetupActiveAbility();
                thisAction.isPlayer = false;
                thisAction.displayInCemeteryFlag = true;
                if (action.scriptedActionData[0].targetUnitType > ScriptedActionUnit.None) {
                    thisAction.targetCard = GetActingCard(manager, action.scriptedActionData[0], false);
                }
                manager.AddAutoActionToQueue(thisAction, manager.globalVars.playerActionPriority);
                break;

            case ScriptedActionType.RadioMessage:
                // Built before the branch but used only when the message stays a radio message.
                SmallTipData message = new SmallTipData(action.GetLocalizedText(), action.smallTipParams, Vector2.zero, action.GetTextReference());

                // Guards the reads below, so a step without data or without an acting unit still
                // shows a radio message, with no portrait.
                bool actingUnitIsNull = action.scriptedActionData == null || action.scriptedActionData.Count < 1 || action.scriptedActionData[0].actingUnit == null;
                // Compares raw card objects by reference. When the speaker is the player's
                // warlord, a chat box from the player hero is shown instead of the radio panel,
                // and no radio sound plays.
                if (!actingUnitIsNull && action.scriptedActionData[0].actingUnit == manager.GetHero(true).rawCardData) {
                    CustomDebug.Log("Talking unit is player warlord. Transforming radio message into chat");
                    float duration = action.sound != null ? action.sound.GetDuration() : manager.globalVars.chatBoxDefaultDuration;
                    manager.DisplayChatBox(action.GetLocalizedText(), manager.GetHero(true), duration);
                } else {
                    Sprite heroPortrait = actingUnitIsNull ? null : action.scriptedActionData[0].actingUnit.cardSprite;
                    manager.ShowRadioMessage(message, heroPortrait);
                    manager.PlaySound(BattleSounds.RadioMessage);
                }
                break;

            case ScriptedActionType.SmallTip:
                // The tip's position comes from its reference, its relation and the acting unit. A
                // data item must be present, since its acting unit is read.
                Vector2 pos = GetTipPosition(manager, action.smallTipParams.positionReference, action.smallTipParams.positionRelation, action.scriptedActionData[0].actingUnit);
                SmallTipData sTMessage = new SmallTipData(action.GetLocalizedText(), action.smallTipParams, pos, action.GetTextReference());

                manager.ShowTutorialTip(sTMessage, false);
                break;

            case ScriptedActionType.ShowManaAura:
                CardScript actingCardMana = GetActingCard(manager, action.scriptedActionData[0], true);
                actingCardMana.ShowManaCostAura();
                break;

            case ScriptedActionType.ResolveCard:
                if (action.scriptedActionData[0].actingUnit != null) {
                    // Triggers the raw card's enchantment with the AI hero passed in. Nothing
                    // happens when no acting unit is set.
                    action.scriptedActionData[0].actingUnit.TriggerEnchantment(manager, manager.GetHero(false), null);
                }
                break;

            default:
                break;
        }

        if (action.sound != null) {
            manager.PlaySoundAsset(action.sound);
        }
    }

    #endregion

    #region Find Cards
    /// <summary>
    /// The acting flag picks the acting or the target side. Warlords map straight to the heroes,
    /// and minions are matched in the board lists by raw card data. Both hand types always search
    /// with actingUnit, whichever side is asked for. An unhandled type logs a warning and returns
    /// null.
    /// </summary>
    private CardScript GetActingCard(BattleManager manager, ScriptedActionData actionData, bool acting) {
        ScriptedActionUnit chosenUnitType = acting ? actionData.actingUnitType : actionData.targetUnitType;
        switch (chosenUnitType) {
            case ScriptedActionUnit.AiWarlord:
                return manager.GetHero(false);

            case ScriptedActionUnit.PlayerWarlord:
                return manager.GetHero(true);

            case ScriptedActionUnit.EnemyMinion:
                return GetChosenCard(manager.GetEnemyMinionsInPlay(), acting ? actionData.actingUnit : actionData.targetUnit);

            case ScriptedActionUnit.PlayerMinion:
                return GetChosenCard(manager.GetPlayerMinionsInPlay(), acting ? actionData.actingUnit : actionData.targetUnit);

            case ScriptedActionUnit.PlayerCardInHand:
                return GetChosenCard(manager.GetCardsInHandList(true, true, true, true, false), actionData.actingUnit);

            case ScriptedActionUnit.EnemyCardInHand:
                return GetChosenCard(manager.GetCardsInHandList(true, true, true, false, true), actionData.actingUnit);

            default:
                CustomDebug.LogWarning("Can't GetActingCard for actionData.actingUnitType " + actionData.actingUnitType);
                break;
        }
        return null;
    }
    #endregion

    #region Get Tip Position
    /// <summary>
    /// Works in two passes: a base point from the reference, then a horizontal shift of offset
    /// units. Example: the player warlord at (0, -3) with LeftOf gives (-4, -3). Mana and end-turn
    /// points are fixed world coordinates. A null manager returns the centre with no shift, and a
    /// minion that cannot be found leaves the base at the centre.
    /// </summary>
    private Vector2 GetTipPosition(BattleManager manager, PositionReference positionReference, PositionRelation positionRelation, RawCardScript referenceUnit) {
        float offset = 4f;
        Vector2 position = Vector2.zero;//center
        if (manager == null) {
            return position;
        }

        switch (positionReference) {
            case PositionReference.EnemyWarlord:
                position = manager.GetHeroPos(false);
                break;

            case PositionReference.PlayerWarlord:
                position = manager.GetHeroPos(true);
                break;

            case PositionReference.EnemyMinion:
                CardScript targetEnemyCard = GetChosenCard(manager.GetEnemyMinionsInPlay(), referenceUnit);
                if (targetEnemyCard != null) {
                    position = targetEnemyCard.cardImage.transform.position;
                }
                break;

            case PositionReference.PlayerMinion:
                CardScript targetPlayerCard = GetChosenCard(manager.GetPlayerMinionsInPlay(), referenceUnit);
                if (targetPlayerCard != null) {
                    position = targetPlayerCard.cardImage.transform.position;
                }
                break;

            case PositionReference.EnemyCardInHand:
                CardScript enemyCard = GetChosenCard(manager.GetCardsInHandList(true, true, true, false, true), referenceUnit);
                if (enemyCard != null) {
                    position = enemyCard.transform.position;
                }
                break;

            case PositionReference.PlayerCardInHand:
                CardScript playerCard = GetChosenCard(manager.GetCardsInHandList(true, true, true, true, false), referenceUnit);
                if (playerCard != null) {
                    // The tip sits at the card's x, with its height taken from the description
                    // text while the card is showing in hand, and from the cost text otherwise.
                    Transform anchor = playerCard.cardState == CardStateOptions.inHandShowing ? playerCard.descText.transform : playerCard.costText.transform;
                    position = new Vector2(playerCard.transform.position.x, anchor.position.y);
                } else {
                    // Reached only when the hand list is empty, because GetChosenCard otherwise
                    // returns a card.
                    position = manager.playerHand.transform.position;
                }
                break;

            case PositionReference.EnemyMana:
                position = new Vector2(8.1f, 2.3f);
                break;

            case PositionReference.PlayerMana:
                position = new Vector2(8.1f, -1.5f);
                break;

            case PositionReference.ChatButton:
                position = new Vector2(manager.chatButton.transform.position.x - 0.7f, manager.chatButton.transform.position.y + 0.5f);
                break;

            case PositionReference.Cemetery:
                position = new Vector2(manager.cemeteryManager.transform.position.x - 0.5f, manager.cemeteryManager.transform.position.y);
                break;

            case PositionReference.EndTurn:
                position = new Vector2(8.1f, 0.5f);
                break;

            case PositionReference.ActiveAbility:
                Vector2 abilityPos = manager.activeSkillDesc.GetOpenPos();
                position = new Vector2(abilityPos.x - 1.5f, abilityPos.y);
                break;

            case PositionReference.Center:
            default:
                // already in the center, don't need to do anything
                break;
        }

        switch (positionRelation) {
            case PositionRelation.LeftOf:
                position = new Vector2(position.x - offset, position.y);
                break;

            case PositionRelation.RightOf:
                position = new Vector2(position.x + offset, position.y);
                break;

            case PositionRelation.Exact:
            default:
                // position already set, don't need to do anything
                break;
        }

        return position;
    }

    /// <summary>
    /// Matches by reference on rawCardData and returns the first match. With no match or a null
    /// choice, it returns the first unit. Example: list [A, B] and B's raw data gives B; any other
    /// raw data gives A. An empty list logs an error and returns null, which callers treat as not
    /// found.
    /// </summary>
    private CardScript GetChosenCard(List<CardScript> availableUnits, RawCardScript chosenMinion) {
        if (availableUnits.Count == 0) {
            CustomDebug.LogError("No availableUnits");
            return null;
        }
        if (chosenMinion != null) {
            for (int i = 0; i < availableUnits.Count; i++) {
                if (availableUnits[i].rawCardData == chosenMinion) {
                    return availableUnits[i];
                }
            }
        }

        return availableUnits[0];
    }

    #endregion
}

#region Structs
/// <summary>
/// Per-step tip settings. GetTipPosition uses the two position fields, and the rest are copied into
/// SmallTipData; tipDuration also sets GetDelay's wait after a radio step turned into chat.
/// </summary>
[System.Serializable]
public class TutorialTipParams {
    public PositionReference positionReference;
    public PositionRelation positionRelation;
    public bool showLeftArrow;
    public bool showRightArrow;
    public float tipDuration;
    public bool waitForTip;
    public bool preventSkipTip;
}

/// <summary>
/// The constructor copies the arrow, duration, wait and skip flags from the params, while position
/// and text are passed in separately. tipParams must be non-null.
/// </summary>
[System.Serializable]
public class SmallTipData { 
    public string tipText;
    public Vector2 tipPosition;
    public bool showLeftArrow;
    public bool showRightArrow;
    public float tipDuration = 6f;
    public bool waitForTip = false;
    public bool preventSkipTip = false;
    public string tipTextReference;

    public SmallTipData(string tipText, TutorialTipParams tipParams, Vector2 tipPosition, string textReference = "") {
        this.tipText = tipText;
        showLeftArrow = tipParams.showLeftArrow;
        showRightArrow = tipParams.showRightArrow;
        tipDuration = tipParams.tipDuration;
        this.tipPosition = tipPosition;
        waitForTip = tipParams.waitForTip;
        preventSkipTip = tipParams.preventSkipTip;
        tipTextReference = textReference;
    }
}

/// <summary>
/// Settings for one animation: a prefab, start and end positions plus a facing option, three timed
/// phases after a start delay, an optional clip at the given volume, and screen or unit shakes.
/// </summary>
[System.Serializable]
public class AnimInfo {
    public DelayedAsset animPrefabDelayed;
    public PositionOption startPosOption;
    public PositionOption endPosOption;
    public PositionOption pointTowardsOption;
    public float startDelay;
    public float timeAtStartPos;
    public float timeMoving;
    public float timeAtEndPos;
    public MoveMode moveMode;
    public float volume = 1;
    [DelayedAssetType(typeof(AudioClip))] public DelayedAsset clipDelayed;
    public bool pauseDuringAnim = true;
    public bool dontKillAfterPause;
    public ScreenShakeInfo screenShake;
    public List<UnitShakeInfo> unitsShake;
}

/// <summary>
/// Shake settings with defaults of one repetition and a half-second interval between repetitions.
/// </summary>
[System.Serializable]
public class ScreenShakeInfo {
    public int shakeSize;
    public float shakeTime;
    public bool fadeShake;
    public float shakeDelay;
    public int shakeRepetitons = 1;
    public float shakeRepetitonInterval = 0.5f;
}

/// <summary>
/// Serialized shake criteria; UnitShake resolves both ShakingUnit values to cards when built from a
/// BattleAction.
/// </summary>
[System.Serializable]
public class UnitShakeInfo {
    public ShakingUnit shakingUnit;
    public ShakingUnit awayFromUnit;
    public UnitSize shakeSize;
    public float shakeDuration;
    public float shakeDelay;
}

/// <summary>
/// Runtime shake whose two units are resolved once, in the constructor, from the battle action and
/// manager passed in.
/// </summary>
public class UnitShake {
    public CardScript unitShaking;
    public CardScript awayFromUnit;
    public UnitSize shakeSize;
    public float shakeDuration;
    public float shakeDelay;

    public UnitShake(UnitShakeInfo shakeInfo, BattleAction battleAction, BattleManager manager) {
        shakeSize = shakeInfo.shakeSize;
        shakeDuration = shakeInfo.shakeDuration;
        shakeDelay = shakeInfo.shakeDelay;

        unitShaking = GetShakingUnit(shakeInfo.shakingUnit, battleAction, manager);
        awayFromUnit = GetShakingUnit(shakeInfo.awayFromUnit, battleAction, manager);
    }

    /// <summary>
    /// cardTarget and abilityTarget both return the action's target card. The hero cases pick a
    /// side from the caster's isPlayer, so they need a caster card. Any other value returns null.
    /// </summary>
    private CardScript GetShakingUnit(ShakingUnit shakingUnitCriteria, BattleAction battleAction, BattleManager manager) {
        switch (shakingUnitCriteria) {
            case ShakingUnit.self:
                return battleAction.casterCard;
            case ShakingUnit.cardTarget:
            case ShakingUnit.abilityTarget:
                return battleAction.targetCard;
            case ShakingUnit.friendlyHero:
                return manager.GetHero(battleAction.casterCard.isPlayer);
            case ShakingUnit.enemyHero:
                return manager.GetHero(!battleAction.casterCard.isPlayer);
        }
        return null;
    }
}
#endregion
