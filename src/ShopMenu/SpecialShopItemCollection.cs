/*
 * Serialized asset that holds two lists: crate containers and deck items.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialShopItemCollection : ScriptableObject
{
	public List<CrateContainerItem> crateContainers;
	public List<DeckItem> deckItems;
}
