using UnityEngine;
using TMPro;

public class PopupMenuTip : PopupMenu
{ 
	public TextMeshPro tipText;

	GameMenuManager manager;
    BattleManager battleManager;

	public void Setup (GameMenuManager manager, string text)
	{
		this.manager = manager;
		tipText.text = text;
	}

    public void Setup(BattleManager manager, string text)
    {
        this.battleManager = manager;
        tipText.text = text;
    }

    public void OnCloseMiniTip()
    {
        manager = null;
        if (manager)
        {
            manager.CloseMenuTip();
        }

        battleManager = null;
        if (battleManager)
        {
            battleManager.CloseMenuTip();
        }
    }
}
