/*
 * Draws the app version and the player manager's playFabId in the top-right corner of the screen
 * each GUI pass.
 */
using UnityEngine;

public class BuildNumber : MonoBehaviour {

	void Start () {
	
	}

    void OnGUI()
    {
        // Nothing is drawn until the player manager singleton exists, or while the HUD flag is
        // off.
        if (PlayerDataManager.singletonManager == null || !GameStaticData.showHUDUI)
            return;

        GUI.Label(new Rect(Screen.width - 180, 0, 180, 200), "v" + Application.version + " (" + PlayerDataManager.singletonManager.playFabId + ")");
    }
}
