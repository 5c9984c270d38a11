/*
 * Serialized mana-effect settings that by default give one mana, both creating and refilling it.
 */
using UnityEngine;

[System.Serializable]
public class ManaBuff {
	public int manaAmount = 1;
	public bool createMana = true;
	public bool refillMana = true;
	public bool friendlyPlayer;
	public bool enemyPlayer;
	public bool untilEndOfTurn;
}
