/*
 * Holds references to the main menu's popup prefabs as a ScriptableObject asset for other code to
 * read.
 */
using UnityEngine;

[System.Serializable]
public class MainMenuPrefabs : ScriptableObject 
{
	public GameObject settingsPopup;
	public GameObject leaderboardPopup;
	public GameObject battlelogPopup;
	public GameObject practicePopup;
	public GameObject friendsPopup;
	public GameObject rewardsPopup;
	public GameObject messagesPopup;
	public GameObject ratePopup;
}
