/*
 * Holds the decks and replay settings for an editor test entry point into a battle.
 * CheckDataLoaded waits for player data to finish loading, then appends the remote card library
 * and calls MoveToNextScene. That method resets analytics, stops the blocking overlay and applies
 * the test player deck. In its callback it either fetches a stored match for replay or sets up an
 * offline practice match against enemyDeck, and then loads the Battle scene.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;

// This class is used to store the data and player states for test (editor) mode.
public class TestLoginManager : MonoBehaviour {

	#region members

	/// <summary>
	/// Static, so one value is shared by every instance and survives scene loads.
	/// </summary>
	public static bool testMode = false;

	public PlayerDataManager playerData;

	public CardsCollection remoteCardCollection;

	public PrebuiltDeck playerDeck;

	public PrebuiltDeck enemyDeck;

	public string playerIdForReplay;

	public string matchNameForReplay;

	#endregion

	#region properties

	private BlockingOverlay blockingOverlay => playerData.blockingOverlay;

	#endregion

	#region methods

	void Start() {
		CustomDebug.Log("TestLoginManager Start");
		CustomDebug.LogError("Can't start TestMode. Wrong environment");
	}


	/// <summary>
	/// Polls in 0.2 second steps so that cards are added to the full collection only after loading
	/// has finished.
	/// </summary>
	IEnumerator CheckDataLoaded() {
		while(!playerData.HasFinishedLoading()) {
			yield return new WaitForSeconds(0.2f);
		}

		for(int i = 0; i < remoteCardCollection.cardLibrary.Count; i++) {
			playerData.fullCardCollection.Add(remoteCardCollection.cardLibrary[i]);
		}

		MoveToNextScene();
	}


	void MoveToNextScene() {
		CustomDebug.Log("TestLoginManager MoveToNextScene");

		// Reset the analytics user
		playerData.gameAnalytics.SetupAnalytics(playerData.gameVersion, "testScene", false);

		blockingOverlay.StopSpinning();

		playerData.SetTestData(playerDeck, delegate {
			// A non-empty playerIdForReplay selects replay mode; otherwise an offline practice
			// match starts at once.
			if(!string.IsNullOrEmpty(playerIdForReplay)) {
				SetReplayMatch(playerIdForReplay, matchNameForReplay);
			}
			else {
				SetTestMatch();
				StartBattle();
			}
		});
	}


	void StartBattle() {
		CustomDebug.Log("Starting battle in mode " + GameMenuManager.matchData.playMode + " match type " + GameMenuManager.matchData.matchType);
		SceneManager.LoadScene("Battle");
	}


	// Used for debugging purposes only
	void SetReplayMatch(string targetPlayerId, string targetMatchName) {
		// Logs in with empty credentials, ignores the success flag and error, then fetches the
		// named recording stored for targetPlayerId.
		playerData.LoginToPlayFab(string.Empty, string.Empty, delegate(bool success, PlayFabError error) {
			playerData.RecoverMatchRecording(targetMatchName, delegate(BattleRecordData matchRecording) {
				// Without a recording, the battle is never started and the current scene stays
				// loaded.
				if(matchRecording != null) {
					CustomDebug.Log("Found match recording");
					GameMenuManager.matchData = new MatchData(PlayModes.Replay, playerData);
					GameMenuManager.matchData.SetMatchRecording(matchRecording, playerData);
					StartBattle();
				}
			}, targetPlayerId);
		});
	}


	void SetTestMatch() {
		// The player deck was applied through SetTestData, and here enemyDeck becomes the bot
		// opponent's deck.
		GameMenuManager.matchData = new MatchData(PlayModes.OfflinePractice, playerData);
		GameMenuManager.matchData.SetBotOpponentDeck(enemyDeck, playerData);
	}

	#endregion

}
