/*
 * Shows a tip text for either a game menu manager or a battle manager, and on close asks whichever
 * one set it up to close the tip.
 */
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
        // Each manager reference is cleared before its close call, so a repeated close triggered
        // during that call reaches no manager twice.
        GameMenuManager closingManager = manager;
        manager = null;
        if (closingManager)
        {
            closingManager.CloseMenuTip();
        }

        BattleManager closingBattleManager = battleManager;
        battleManager = null;
        if (closingBattleManager)
        {
            closingBattleManager.CloseMenuTip();
        }
    }
}
