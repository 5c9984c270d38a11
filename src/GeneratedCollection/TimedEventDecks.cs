/*
 * An asset that holds a list of prebuilt decks.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimedEventDecks : ScriptableObject {

	#region members

	public List<PrebuiltDeck> availableDecks;

	#endregion

};
