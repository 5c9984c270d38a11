/*
 * Rating prompt whose buttons forward to the game menu manager: rate runs the manager's coroutine,
 * feedback opens the help FAQ when that helper exists, and close dismisses the popup.
 */
using UnityEngine;

public class RatePopup : PopupMenu {

	private GameMenuManager manager;

	public void Setup(GameMenuManager mgr){
		manager = mgr;
	}

	public void ClickedRate(){
		StartCoroutine(manager.RateGame());
	}

	public void ClickedFeedback(){
		if (manager.playerData.helpshiftManager != null) {
			manager.playerData.helpshiftManager.ShowFAQ();
		} else {
			Debug.LogError("playerData.helpshiftManager is missing");
		}
	}

    public void ClickClosePopup()
    {
        manager.CloseRatePopup(false);
    }
}
