/*
 * Unity asset that holds the list of prebuilt decks and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckCollection : ScriptableObject
{
	public List<PrebuiltDeck> deckCollection;
}
