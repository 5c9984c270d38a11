/*
 * Runs a battle from start to finish: the opening sequence, the mulligan exchange, countdowns
 * while either side is disconnected, and the end-of-battle stage that works out, records and saves
 * the result. The start is a chain of coroutines: StartBattleSequence, then SetupMulliganPhase,
 * then ClickMulliganDone, then FinishMulligan, then StartBattlePhase. Each step checks the shared
 * fields UIstate, savedUIState, battleStage and the receivedEnemyMulligan/receivedMulliganAck
 * flags. Coroutines that must be cancellable are stopped by name with StopCoroutine. DeadHero is
 * the single way into PostBattle, and it starts a callback chain from RecordMatchResult to
 * SaveMatchResult to FinishedSavingMatchResult.
 */
using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using DG.Tweening; using TMPro; using I2.Loc;

public partial class BattleManager : MonoBehaviour {

	IEnumerator AttemptReconnect() {
		// The budget shrinks by 5 seconds per disconnect but never drops below 10. For example,
		// with maxSecToReconnect 40 and one earlier disconnect, it is 40 - 5*2 = 30 seconds.
		int secLeft = Math.Max(10, globalVars.maxSecToReconnect - 5 * (playerDisconnects + 1));
		playerDisconnects++;
		CustomDebug.Log("Start AttemptReconnect with secLeft " + secLeft + ", playerDisconnects " + playerDisconnects);

		// On the sixth disconnect and after, playerDisconnects is above 5, so the loop is skipped
		// and the player fails to reconnect at once.
		while(playerDisconnects <= 5 && secLeft > 0 && battleNetworkManager.battleConnectionStatus == BattleConnectionStatus.tryingToReconnect) {
			// Pads single-digit seconds: 12 shows "0 : 12", and 7 shows "0 : 07".
			disconnectTimerText.text = secLeft >= 10 ? "0 : " + secLeft : "0 : 0" + secLeft;
			yield return oneSecDelay;
			// Unity's == reports a destroyed MonoBehaviour as null. Any status change away from
			// tryingToReconnect, such as a success, ends this coroutine quietly without calling
			// the failure path.
			if(this == null || battleNetworkManager == null || battleNetworkManager.battleConnectionStatus != BattleConnectionStatus.tryingToReconnect) {
				yield break;
			}
			secLeft--;
			// A new reconnect attempt is made every fourth second of the countdown. For example,
			// 30 counts down to attempts at 28, 24, 20 and so on.
			if(secLeft % 4 == 0) {
				battleNetworkManager.TryReconnecting(false);
			}
		}

		CustomDebug.LogWarning("Finished countdown on AttemptReconnect, with battleConnectionStatus " + battleNetworkManager.battleConnectionStatus);
		FailedToReconnectAfterDisconnect();
	}

	/// <summary>
	/// Ends an unrecovered player disconnect. During the mulligan the match is cancelled with no
	/// result; after that the player's hero is treated as dead with BattleResult.Disconnect.
	/// </summary>
	public void FailedToReconnectAfterDisconnect(bool showDialog = false) {
		StopCoroutine("AttemptReconnect");
		StartCoroutine(disconnectPopup.ClosePopup(0.1f));
		// Restores the UI state that was saved before the disconnect popup, so DeadHero sees the
		// real state and not the popup one.
		UIstate = savedUIState;
		if(battleStage == BattleStage.Mulligan) {
			CustomDebug.LogWarning("Failed to reconnect but match hasn't started yet!");
			CancelMatchWithoutResult();
			return;
		}
		DeadHero(true, BattleResult.Disconnect);
		if(showDialog) {
			DisplayMessage(LocalizationManager.GetTranslation("Battle/HUD/MatchAlreadyFinished"));
		}
	}

	IEnumerator ForfeitDisconnectedEnemy() {
		// Unlike the player countdown, this one uses the count before incrementing and has a floor
		// of 15. For example, with 40 and no earlier enemy disconnects, it is 40 - 0 = 40 seconds.
		int secLeft = Math.Max(15, globalVars.maxSecToReconnect - 5 * enemyDisconnects);
		enemyDisconnects++;
		CustomDebug.Log("Start ForfeitDisconnectedEnemy with secLeft " + secLeft + ", enemyDisconnects " + enemyDisconnects);

		// The connection status is not checked each second. A reconnecting opponent ends this
		// coroutine through StopCoroutine in SuccessfulReconnection.
		while(secLeft > 0) {
			disconnectTimerText.text = secLeft >= 10 ? "0 : " + secLeft : "0 : 0" + secLeft;
			yield return oneSecDelay;
			if(this == null) {
				yield break;
			}
			secLeft--;
		}

		StartCoroutine(disconnectPopup.ClosePopup(0.2f));

		CustomDebug.LogWarning("Finished countdown on ForfeitDisconnectedEnemy, with battleConnectionStatus " + battleNetworkManager.battleConnectionStatus);
		// The enemy is forfeited only if the opponent is still awaited. Otherwise the battle
		// continues and an error is logged.
		if(battleNetworkManager.battleConnectionStatus == BattleConnectionStatus.waitingOpponentReconnection) {
			battleNetworkManager.LeaveBattleRoom();
			UIstate = savedUIState;
			DeadHero(false, BattleResult.Disconnect);
		} else {
			CustomDebug.LogError("Avoid leaving battle because connection status is " + battleNetworkManager.battleConnectionStatus);
		}
	}

	/// <summary>
	/// Shared by both sides' reconnections. It stops both countdowns, then replays anything the
	/// other side may have missed: the player's mulligan if it was already confirmed, and lost
	/// actions when it is not the player's turn.
	/// </summary>
	public void SuccessfulReconnection(bool isPlayerWhoReconnected) {
		StopCoroutine("AttemptReconnect");
		StopCoroutine("ForfeitDisconnectedEnemy");
		UIstate = savedUIState;
		CustomDebug.Log("SuccessfulReconnection; setting UIState to " + UIstate);
		if(disconnectPopup != null) {
			StartCoroutine(disconnectPopup.ClosePopup(0.2f));
		}
		if(clockManager != null) {
			clockManager.UnpauseClock();
		}
		if(UIstate == UIstateOptions.mulliganFinished) {
			SendMulliganCards();
		}
		if(!IsPlayerTurn()) {
			commsManager.ResendLostActions();
		}
	}

	public void SendMulliganCards() {
		// matchData.playerMulligan is only filled in by ClickMulliganDone, so sending before that
		// would send nothing useful.
		if(!finishedOwnMulligan) {
			CustomDebug.LogError("Mulligan isn't decided yet");
			return;
		}
		commsManager.SendMulliganCards(matchData.playerMulligan);
	}

	/// <summary>
	/// Answers a resend request. It resends whichever halves of the exchange are already known: our
	/// own mulligan, and the confirmation that the enemy's mulligan arrived.
	/// </summary>
	public void ResendMulligan() {
		if(finishedOwnMulligan) {
			SendMulliganCards();
		}
		if(receivedEnemyMulligan) {
			commsManager.ConfirmMulliganReceived(matchData.enemyMulligan);
		}
	}

	public void ReceiveEnemyForfeit() {
		StopCoroutine("ForfeitDisconnectedEnemy");
		StartCoroutine(disconnectPopup.ClosePopup(0.2f));
		DeadHero(false, BattleResult.Forfeit);
	}

	public void ShowEnemyCardSeen(int uniqueInGameID) {
		// The loop does not stop at the first match, so every hand card with that uniqueInGameID
		// is revealed.
		List<CardScript> enemyCardsInHand = GetCardsInHandList(true, true, true, false, true);
		for(int i = 0; i < enemyCardsInHand.Count; i++) {
			if(enemyCardsInHand[i].uniqueInGameID == uniqueInGameID) {
				StartCoroutine(enemyCardsInHand[i].ShowEnemyCardInHand());
			}
		}
	}

	public void ShowEnemyHandReorder(int uniqueInGameID, int newIndex) {
		List<CardScript> enemyCardsInHand = GetCardsInHandList(true, true, true, false, true);
		for(int i = 0; i < enemyCardsInHand.Count; i++) {
			if(enemyCardsInHand[i].uniqueInGameID == uniqueInGameID) {
				enemyHand.HandCardMovedToNewIndex(enemyCardsInHand[i], newIndex);
			}
		}
	}

	IEnumerator StartBattleSequence() {
		// Tutorial and campaign troops are placed before the doors open, so they are already on
		// the board when revealed.
		if(IsTutorialMatch() || matchType == MatchType.Campaign) {
			SetupStartingTroops();
		}

		// Every yield is followed by a destroyed-object check, because the scene can be unloaded
		// while waiting.
		yield return StartCoroutine(OpenDoorAnim());
		if(this == null) {
			yield break;
		}

		if(IsPremulliganScriptAvailable()) {
			TurnScriptedData stepByStep = GetPremulliganScriptedData();
			yield return StartCoroutine(ExecuteScriptedTurn(stepByStep, true, false));
			if(this == null) {
				yield break;
			}
		}

		// Tutorials follow their own start flow, and every other match type goes through the
		// mulligan.
		if(IsTutorialMatch()) {
			StartCoroutine(TutorialStartSequence());
		} else {
			StartCoroutine(SetupMulliganPhase());
		}
	}

	IEnumerator OpenDoorAnim() {
		if(battleDoor == null) {
			yield break;
		}
		battleDoor.DoAnim(true);
		// Waits one frame after starting the door animation before the shake and sound begin. Both
		// the shake and the wait last battleDoor.animDuration.
		yield return null;
		camShake.DoTimedCameraShake(ShakeOptions.big, battleDoor.animDuration);
		PlaySound(BattleSounds.MetalDoorsRise);
		yield return new WaitForSeconds(battleDoor.animDuration);
	}


	IEnumerator StartBattlePhase() {
		if(!IsTutorialOrCampaignMatch()) {
			// Started without waiting on it, so the intro chat plays alongside the first turn.
			StartCoroutine(ShowHeroesIntroMessage());
		}

		battleStage = BattleStage.MatchProper;
		duringBattleFlag = true;
		UIstate = UIstateOptions.normalBattle;

		// Turn one only begins once earlier queued actions have drained.
		yield return StartCoroutine(WaitForEmptyActionQueue());
		if(this == null) {
			yield break;
		}
		StartCoroutine(NextTurn(playerGoesFirst));
	}

	IEnumerator ShowHeroesIntroMessage() {
		// Chat is blocked for the whole intro. The first hero's message runs its full duration,
		// then the other hero speaks, and chat reopens 1.5 seconds after that.
		chatAvailable = false;
		bool playerIntroFirst = ChatManager.IsPlayerFirstIntro(this, playerGoesFirst);
		float chatDuration = DisplayChatMessage(ChatMessage.Intro, playerIntroFirst, true);
		yield return new WaitForSeconds(chatDuration);

		DisplayChatMessage(ChatMessage.Intro, !playerIntroFirst, true);
		yield return new WaitForSeconds(1.5f);
		if(this == null) {
			yield break;
		}
		chatAvailable = true;
	}

	IEnumerator SetupMulliganPhase() {
		battleStage = BattleStage.Mulligan;
		UIstate = savedUIState = UIstateOptions.mulliganSetup;

		// Offline games have no remote mulligan or acknowledgement, so both flags are set here and
		// FinishMulligan will not wait for them.
		if(!IsNetworkedGame()) {
			receivedEnemyMulligan = true;
			receivedMulliganAck = true;
		}

		yield return new WaitForSeconds(globalVars.introStageStepTime);
		if(this == null) {
			yield break;
		}

		// Both hands deal their mulligan cards at the same time. The wait is startingHand *
		// timeToDrawPlayerCard; for example, 4 cards at 0.5 seconds each is 2 seconds.
		StartCoroutine(playerHand.AddCardsToMulligan(playerGoesFirst));
		StartCoroutine(enemyHand.AddCardsToMulligan(!playerGoesFirst));
		if(scenarioVariables.startingHand > 0) {
			yield return new WaitForSeconds(scenarioVariables.startingHand * globalVars.timeToDrawPlayerCard);
			if(this == null) {
				yield break;
			}
		}

		// stopMulliganFlag is set by CancelMulliganAfterBattleEnd. If the battle already ended
		// during dealing, the mulligan UI is never opened.
		if(!playerHand.stopMulliganFlag) {
			shade.SwitchShade(true);
			yield return new WaitForSeconds(globalVars.timeToDrawPlayerCard);
			mulliganManager.ActivateMulligan();
			UIstate = savedUIState = UIstateOptions.mulligan;
		}

		// Started by name, because StopCoroutine("MulliganCountdown") can only stop a coroutine
		// started through the string overload.
		StartCoroutine("MulliganCountdown");
	}

	public void ClickMulliganDone() {
		CustomDebug.Log("ClickMulliganDone in state " + UIstate);
		// Both the button and the countdown's timeout arrive here. Only the first call while in
		// the mulligan state is acted on.
		if(UIstate != UIstateOptions.mulligan) {
			return;
		}
		UIstate = UIstateOptions.mulliganFinished;
		// Replays keep the recorded discards instead of reading them from the hand.
		if(matchType != MatchType.Replay) {
			matchData.playerMulligan = playerHand.GetMulliganCardsToDiscardIds();
		}
		finishedOwnMulligan = true;

		if(matchType == MatchType.Replay) {
			SetupReplayMulligan();
		} else if(IsNetworkedGame()) {
			SendMulliganCards();
			// Started by name so FinishMulligan can stop it with
			// StopCoroutine("MulliganFallbackCountdown").
			StartCoroutine("MulliganFallbackCountdown");
			if(battleNetworkManager.battleConnectionStatus == BattleConnectionStatus.waitingOpponentReconnection) {
				DisconnectedDuringBattle(false);
			}
		} else {
			matchData.enemyMulligan = aiManager.GetAiMulliganCards(enemyHand);
		}

		// The waiting-for-enemy state is only shown when the enemy's choice has not already
		// arrived.
		if(!receivedEnemyMulligan) {
			mulliganManager.SetWaitingForEnemy();
		}
		StartCoroutine(FinishMulligan());
	}

	/// <summary>
	/// Applies both recorded discard lists to the hands. A missing list is only logged here before
	/// being passed on.
	/// </summary>
	void SetupReplayMulligan() {
		CustomDebug.Log("Setup replay mulligan");
		if(matchData.playerMulligan != null) {
			CustomDebug.Log("Player mulligan " + matchData.playerMulligan.Length);
		} else {
			CustomDebug.Log("Missing Player mulligan");
		}
		if(matchData.enemyMulligan != null) {
			CustomDebug.Log("Enemy mulligan " + matchData.enemyMulligan.Length);
		} else {
			CustomDebug.Log("Missing enemy mulligan");
		}
		playerHand.SetMulliganCardsToDiscard(matchData.playerMulligan);
		enemyHand.SetMulliganCardsToDiscard(matchData.enemyMulligan);
	}

	IEnumerator MulliganCountdown() {
		PlaySound(BattleSounds.Mulligan);
		// The limit is truncated to whole seconds, and the on-screen timer appears only in the
		// last 9 seconds.
		int secondsLeftCounter = (int)globalVars.mulliganTimeLimit;
		while(secondsLeftCounter > 0) {
			if(secondsLeftCounter < 10) {
				mulliganManager.SetMulliganTimer(secondsLeftCounter);
			}
			yield return oneSecDelay;
			if(this == null) {
				yield break;
			}
			// The counter only goes down while UIstate is mulligan, so time in any other state
			// pauses the countdown.
			if(UIstate == UIstateOptions.mulligan) {
				secondsLeftCounter--;
			}
		}
		// On timeout, the current selection is confirmed through the mulligan UI, the same way a
		// click would.
		if(UIstate == UIstateOptions.mulligan) {
			CustomDebug.Log("Calling ClickMulliganDone after countdown");
			mulliganManager.ClickMulliganDone();
		}
	}

	/// <summary>
	/// Keeps pushing the mulligan exchange until both the enemy's mulligan and the acknowledgement
	/// of ours have arrived. There is one 4-second interval between each round.
	/// </summary>
	IEnumerator MulliganFallbackCountdown() {
		float intervalTime = 4f;
		WaitForSeconds intervalDelay = new WaitForSeconds(intervalTime);
		yield return intervalDelay;

		int attemptsCount = 0;
		while(this != null && (!receivedEnemyMulligan || !receivedMulliganAck)) {
			// Attempts are not counted while the opponent is reconnecting.
			while(battleNetworkManager.battleConnectionStatus == BattleConnectionStatus.waitingOpponentReconnection) {
				yield return oneSecDelay;
				if(this == null) {
					yield break;
				}
			}
			attemptsCount++;
			CustomDebug.Log("MulliganFallbackCountdown finished countdown. UIstate " + UIstate + ". Attempt: " + attemptsCount);

			// If the enemy's mulligan is missing, it is requested again. Otherwise our
			// confirmation of receipt is resent.
			if(!receivedEnemyMulligan) {
				commsManager.RequestMulliganResend(attemptsCount);
			} else {
				commsManager.ConfirmMulliganReceived(matchData.enemyMulligan);
			}
			yield return intervalDelay;

			// After 11 unanswered requests, the match is cancelled as a win. That happens about 48
			// seconds after the start, not counting time spent waiting for reconnection.
			if(this != null && attemptsCount > 10 && !receivedEnemyMulligan) {
				CancelMatchWithVictory("Failed MulliganFallbackCountdown after 10 attempts for player " + playerName + ", opponent " + matchData.opponentId);
				yield break;
			}
		}
	}

	IEnumerator FinishMulligan() {
		CustomDebug.Log("Received enemy mulligan: " + receivedEnemyMulligan + ", received MulliganAck " + receivedMulliganAck);
		if(blockingOverlay != null) {
			blockingOverlay.StartSpinning(true);
		}
		// Polls the two flags until both are set. Offline games already have them from
		// SetupMulliganPhase.
		while(this != null && (!receivedEnemyMulligan || !receivedMulliganAck)) {
			yield return secFractionDelay;
			if(this == null) {
				yield break;
			}
		}
		CustomDebug.Log("Finished waitingForEnemyMulligan");
		StopCoroutine("MulliganFallbackCountdown");
		mulliganManager.StopMulligan();

		// A false result is only logged, and the mulligan goes on.
		bool correctMulligan = enemyHand.SetMulliganCardsToDiscard(matchData.enemyMulligan);
		if(!correctMulligan) {
			CustomDebug.LogError("Error setting up enemy mulligan");
		}
		// The two hands finish their mulligan one after the other, with whoever goes first
		// finishing first. Both decks are shuffled only after both hands have returned their
		// cards.
		PlayerHand firstPlayerToMulligan = playerGoesFirst ? playerHand : enemyHand;
		PlayerHand secondPlayerToMulligan = playerGoesFirst ? enemyHand : playerHand;
		yield return StartCoroutine(firstPlayerToMulligan.FinishMulligan());
		yield return StartCoroutine(secondPlayerToMulligan.FinishMulligan());
		ShuffleDeck(playerGoesFirst);
		ShuffleDeck(!playerGoesFirst);

		CustomDebug.Log("Completing mulligan phase");
		shade.SwitchShade(false);
		// The enemy's completion runs alongside the player's, and only the player's completion is
		// waited on.
		StartCoroutine(enemyHand.CompleteMulliganPhase());
		yield return StartCoroutine(playerHand.CompleteMulliganPhase());

		if(this == null) {
			yield break;
		}
		if(blockingOverlay != null) {
			blockingOverlay.StopSpinning();
		}
		yield return new WaitForSeconds(globalVars.introStageStepTime);
		if(this == null) {
			yield break;
		}
		StartCoroutine(StartBattlePhase());
	}

	/// <summary>
	/// Draws the top card (index 0) of the chosen shuffled deck. It activates both that card and
	/// the one under it. An empty deck logs an error and returns null.
	/// </summary>
	public CardScript GetMulliganCard(bool isPlayer) {
		List<CardScript> shuffledDeck = isPlayer ? playerShuffledDeck : enemyShuffledDeck;

		if(shuffledDeck.Count > 1) {
			shuffledDeck[1].gameObject.SetActive(true);
		}
		if(shuffledDeck.Count > 0) {
			shuffledDeck[0].gameObject.SetActive(true);
			CardScript cardOut = shuffledDeck[0];
			shuffledDeck.RemoveAt(0);
			return cardOut;
		}
		CustomDebug.LogError("Not enough cards to Mulligan for player " + isPlayer);
		return null;
	}

	public void ShowTip(string tipText) {
		// A tip that is identical to the last queued one is ignored.
		if(tipQueue.Count > 0 && tipQueue[tipQueue.Count - 1] == tipText) {
			return;
		}
		// When the queue is full, index 1 is dropped instead of index 0, because index 0 is the
		// tip DisplayTip is showing. For example, with size 3, [A(showing), B, C] plus D becomes
		// [A, C, D].
		if(tipQueue.Count >= globalVars.tipQueueSize && tipQueue.Count >= 2) {
			tipQueue.RemoveAt(1);
		}
		tipQueue.Add(tipText);
		// An active startText means the DisplayTip loop is already running and will pick up the
		// new entry.
		if(!startText.gameObject.activeSelf) {
			StartCoroutine(DisplayTip());
		}
	}

	public void ShowTutorialTip(SmallTipData tipData, bool useSmirkill = false) {
		// Tips marked waitForTip raise waitingForTutorialTipFlag before being shown.
		if(tipData.waitForTip) {
			waitingForTutorialTipFlag = true;
		}
		StartCoroutine(tutorialTip.ShowTip(tipData));
	}

	public void ShowRadioMessage(SmallTipData tipData, Sprite speakerSprite) {
		if(tipData.waitForTip) {
			waitingForTutorialTipFlag = true;
		}
		radioMessage.gameObject.SetActive(true);
		StartCoroutine(radioMessage.ShowRadioMessage(tipData, speakerSprite));
	}

	IEnumerator DisplayTip() {
		startText.gameObject.SetActive(true);
		// Each tip shows for tipDuration and is removed only after that, so ShowTip can rely on
		// index 0 being the visible tip.
		while(tipQueue.Count > 0) {
			startText.text = tipQueue[0];
			yield return new WaitForSeconds(globalVars.tipDuration);
			if(this == null) {
				yield break;
			}
			tipQueue.RemoveAt(0);
		}
		startText.gameObject.SetActive(false);
	}

	public void ShareScreenResult() {
		string shareText = LocalizationManager.GetTranslation("Sharing/BattleResult");
		CustomDebug.Log("ShareScreenResult with opponentName " + matchData.opponentId);
		playerData.ShareScreenPicture(string.Format(shareText, matchData.opponentId), ShareLocation.endMatch);
	}

	public void DeadHero(bool isPlayerDying, BattleResult battleResult) {
		CustomDebug.Log("called DeadHero, isPlayer " + isPlayerDying + ", battleResult " + battleResult + ", UIstate " + UIstate + ", battleStage " + battleStage);
		// Makes the method idempotent, because disconnects, forfeits, cancels and hero deaths can
		// all report the end of the match.
		if(battleStage == BattleStage.PostBattle) {
			CustomDebug.LogWarning("Battle is already in post battle stage. Ignoring");
			return;
		}
		battleStage = BattleStage.PostBattle;
		StopBattleAfterBattleEnd();

		// While still waiting for an opponent, the battle is simply left and no result is
		// recorded.
		if(UIstate == UIstateOptions.waitForOpponent) {
			battleNetworkManager.LeaveBattle();
			return;
		}

		UIstate = UIstateOptions.inactive;
		CustomDebug.Log("UIstate set to inactive by DeadHero method");
		duringBattleFlag = false;
		_rankedMatchResult = new RankedMatchResult (playerData.currentEloRating, playerData.currentXp);
		_rankedMatchResult.SetBattleResult (battleResult, GetWinnerAfterBattleEnd(isPlayerDying, battleResult));
		// Match length in minutes, measured from matchStartTime.
		_rankedMatchResult.duration = (float)DateTime.Now.Subtract (matchStartTime).TotalMinutes;

		if(matchType == MatchType.Tutorial) {
			playerData.gameAnalytics.SendTutorialFinished();
		}
		CustomDebug.Log ("Saving match result");
		RecordMatchResult ();
		StartCoroutine (BattleFinished());
	}

	/// <summary>
	/// Re-entrant by design. It passes itself as the second callback, and once recording has
	/// finished, a repeat call goes straight to saving.
	/// </summary>
	private void RecordMatchResult() {
		CustomDebug.Log ("Record match result. winner " + _rankedMatchResult.battleWinner);
		if (finishedRecordMatchResult) {
			CustomDebug.LogWarning ("Already finished Record Match Result");
			SaveMatchResult();
			return;
		}
		// A successful recording continues in SaveMatchResult.
		playerData.RecordMatchResult(_rankedMatchResult.GetWinner(), matchData, SaveMatchResult, RecordMatchResult);
	}
		
	private void SaveMatchResult() {
		CustomDebug.Log ("Save match result. winner " + _rankedMatchResult.battleWinner);
		// Marks recording as done, so a later RecordMatchResult call does not record again.
		finishedRecordMatchResult = true;
		if (_rankedMatchResult.finishedProcessingResult) {
			CustomDebug.LogError ("Already finished processing Result");
			return;
		}
		// Passes itself as the second callback. FinishedSavingMatchResult sets
		// finishedProcessingResult, which makes later calls return early.
		playerData.SaveMatchResult(_rankedMatchResult.GetWinner(), matchData, FinishedSavingMatchResult, SaveMatchResult);
	}
		
	private void FinishedSavingMatchResult(OnlineRankedMatchResult onlineRankedMatchResult, List<BattleLogMatch> battleLogData) {
		CustomDebug.Log ("Finished saving match result. winner " + _rankedMatchResult.battleWinner);
		_rankedMatchResult.onlineRankedMatchResult = onlineRankedMatchResult;
		_rankedMatchResult.finishedProcessingResult = true;
		SaveMatchResultAnalytics(_rankedMatchResult);
		SaveMatchRecording(battleLogData, _rankedMatchResult.battleResult == BattleResult.Cancelled);
	}
		
	private void SaveMatchResultAnalytics(RankedMatchResult rankedMatchResult) {
		// Event AI matches report the event's enemy deck ID in place of an opponent ID.
		string opponentIdToParse = (matchType == MatchType.EventAI) ? GameMenuManager.eventStageData.EnemyDeckID : matchData.opponentId;
		playerData.gameAnalytics.SendMatchResultGA (matchType, rankedMatchResult.battleWinner, IsNetworkedGame(), rankedMatchResult.battleResult, rankedMatchResult.duration, playerRawBattleData, enemyRawBattleData, opponentIdToParse);
	}
		
	private void SaveMatchRecording(List<BattleLogMatch> battleLogData, bool matchCancelled) {
		// A match with a battle log is stored under the first entry's recordingIndex. A cancelled
		// match without one is stored under "Cancelled" plus the match type.
		if (IsBattleLogCreated (battleLogData)) {
			playerData.SaveMatchRecording (new BattleRecordData(matchData, playerData.currentServerTime), "" + battleLogData[0].recordingIndex, matchCancelled);
		} else if (matchCancelled) {
			playerData.SaveMatchRecording (new BattleRecordData(matchData, playerData.currentServerTime), "Cancelled" + matchType, false);
		}
	}
		
	private bool IsBattleLogCreated(List<BattleLogMatch> battleLogData) {
		// True only for the eight listed match types, and only when the log is non-empty.
		return (matchType == MatchType.Ranked || matchType == MatchType.Unranked || matchType == MatchType.RankedBot || matchType == MatchType.UnrankedBot || matchType == MatchType.ClosedDeck || matchType == MatchType.ClosedDeckBot || matchType == MatchType.Practice || matchType == MatchType.Duel) && battleLogData != null && battleLogData.Count > 0;
	}

	/// <summary>
	/// Stops every running countdown by name, and stops the music, tutorial, clock and popups. It
	/// then blocks further actions from both sides.
	/// </summary>
	private void StopBattleAfterBattleEnd() {
		StopCoroutine("AttemptReconnect");
		StopCoroutine("ForfeitDisconnectedEnemy");
		StopCoroutine("MulliganCountdown");
		StopCoroutine("InBattleFallbackCountdown");

		if(GameStaticData.musicOn) {
			bgAudioSource.FadeOut(0.4f);
		}

		CancelMulliganAfterBattleEnd ();
		tutorialPointer.StopAnim();
		tutorialTip.gameObject.SetActive(false);
		clockManager.StopClock();
		ClosePopupsAfterBattleEnd();
		allowPlayerActionsFlag = false;
		allowEnemyActionsFlag = false;
	}
		
	private void CancelMulliganAfterBattleEnd() {
		// These flags make SetupMulliganPhase skip opening the mulligan if dealing is still in
		// progress.
		playerHand.stopMulliganFlag = true;
		enemyHand.stopMulliganFlag = true;

		// Mulligan cards are hidden only if the mulligan was actually on screen.
		if(UIstate == UIstateOptions.mulligan) {
			CustomDebug.Log("Stopping mulligan");
			mulliganManager.StopMulligan();
			for(int i = 0; i < playerHand.currentMulligan.Count; i++) {
				playerHand.currentMulligan[i].gameObject.SetActive(false);;
			}
			for(int i = 0; i < enemyHand.currentMulligan.Count; i++) {
				enemyHand.currentMulligan[i].gameObject.SetActive(false);;
			}
		}
	}
		
	private void ClosePopupsAfterBattleEnd() {
		if(settingsPopup.gameObject.activeSelf) {
			StartCoroutine(CloseSettingsPopup());
		}
		if(chatPopup.gameObject.activeSelf) {
			StartCoroutine(CloseChatPopup());
		}
		if(disconnectPopup.gameObject.activeSelf) {
			StartCoroutine(disconnectPopup.ClosePopup(0.1f));
		}
		activeSkillDesc.gameObject.SetActive(false);
	}
		
	private BattleWinner GetWinnerAfterBattleEnd(bool isPlayerDying, BattleResult battleResult) {
		// The side that is not dying wins by default.
		BattleWinner battleWinner = isPlayerDying ? BattleWinner.Enemy : BattleWinner.Player;
		CardScript survivingHero = GetHero(!isPlayerDying);
		// If the surviving hero is also dying or already dead, the result is a draw. For example,
		// when the player's hero is dying and the enemy's is waitingToDie, the result is Draw. The
		// draw button also gives a draw.
		if(survivingHero.cardState == CardStateOptions.waitingToDie || survivingHero.cardState == CardStateOptions.inCemetery || battleResult == BattleResult.DrawButton) {
			battleWinner = BattleWinner.Draw;
		}
		// Campaign stages flagged playerAlwaysWins override any result, including a draw.
		if(matchType == MatchType.Campaign && GetCurrentTutorialStage() != null && GetCurrentTutorialStage().playerAlwaysWins) {
			CustomDebug.LogWarning("playerAlwaysWins stage");
			battleWinner = BattleWinner.Player;
		}
		return battleWinner;
	}
		
	/// <summary>
	/// Fills in a fixed offline outcome. A win stores 30 for rating, xp and elo, and in campaign
	/// moves to the next stage.
	/// </summary>
	private void HandleOfflineBattleResult() {
		StartCoroutine (BattleFinished ());

		if (_rankedMatchResult.battleWinner == BattleWinner.Player) {
			_rankedMatchResult.onlineRankedMatchResult.EarnedRating = 30;
			_rankedMatchResult.onlineRankedMatchResult.NewRating = 30;
			PlayerPrefs.SetInt ("xp", 30);
			PlayerPrefs.SetInt ("elo", 30);
			if (matchType == MatchType.Campaign) {
				playerData.tipsData.campaignStageIndex++;
				// The campaign index wraps to 0 after the last stage. For example, with 5 stages,
				// index 4 becomes 5 and then 0.
				if (playerData.tipsData.campaignStageIndex == playerData.campaignStages.Length) {
					playerData.tipsData.campaignStageIndex = 0;
				}
				PlayerPrefs.SetInt ("campaignIndex", playerData.tipsData.campaignStageIndex);
			}
		}

		// Marks the result as saved and fully processed, the flags that SaveMatchResult checks.
		_rankedMatchResult.resultSaved = true;
		_rankedMatchResult.finishedProcessingResult = true;
	}

	/// <summary>
	/// Used when a match cannot continue and must not count, for example a failed reconnect during
	/// the mulligan.
	/// </summary>
	public void CancelMatchWithoutResult(string errorLog = "") {
		CustomDebug.LogError("Cancel match without result: " + errorLog);
		UIstate = UIstateOptions.inactive;

		StartCoroutine(disconnectPopup.ClosePopup(0.1f));
		if(GameStaticData.musicOn) {
			bgAudioSource.FadeOut(globalVars.timeToShowHero);
		}
		playerData.CancelMatch(matchData.opponentId, IsDuringBattle(true), GetUIState().ToString());
		// The battle is left from the message's callback. It checks for destruction first, because
		// the manager may be gone by the time the callback runs.
		DisplayMessage(LocalizationManager.GetTranslation("Battle/EnemySyncError"), () => {
			if(this == null) {
				return;
			}
			battleNetworkManager.LeaveBattle();
		});
	}

	public void CancelMatchWithVictory(string errorLog = "") {
		CustomDebug.LogError("Cancel match with victory: " + errorLog);
		// Only the first cancel-with-victory is recorded and shown.
		if(alreadyCancelledMatch) {
			return;
		}
		alreadyCancelledMatch = true;
		playerData.RecordMatchWonByCancel(matchData.opponentId);
		DisplayMessage(LocalizationManager.GetTranslation("Battle/EnemySyncError"), () => {
			if(this == null) {
				return;
			}
			// isPlayerDying is false, so the player wins. The only exceptions are the draw rules
			// in GetWinnerAfterBattleEnd.
			DeadHero(false, BattleResult.Cancelled);
		});
	}
		
	/// <summary>
	/// Debug helper that logs each card's index, name and uniqueInGameID.
	/// </summary>
	void PrintCardIds() {
		for(int i = 0; i < allCardsInGame.Count; i++) {
			if(allCardsInGame != null) {
				CustomDebug.Log(i + ": " + allCardsInGame[i].cardName + " (" + allCardsInGame[i].uniqueInGameID + ")");
			}
		}
	}
	
	/// <summary>
	/// Destroys every cemetery card, and every card in each shuffled deck except the top one at
	/// index 0.
	/// </summary>
	void DestroyHiddenCards() {
		CustomDebug.Log("Destroying cards in cemetery");
		List<CardScript> cardsToDestroy = GetCardsInCemetery(true, true, true, true, true);
		for(int i = cardsToDestroy.Count-1; i >= 0; i--) {
			Destroy(cardsToDestroy[i]);
		}
		CustomDebug.Log("Destroying hidden cards in decks");
		if(playerShuffledDeck != null && playerShuffledDeck.Count > 1) {
			for(int i = playerShuffledDeck.Count-1; i > 0; i--) {
				Destroy(playerShuffledDeck[i]);
			}
		}
		if(enemyShuffledDeck != null && enemyShuffledDeck.Count > 1) {
			for(int i = enemyShuffledDeck.Count-1; i > 0; i--) {
				Destroy(enemyShuffledDeck[i]);
			}
		}
	}
}
