using UnityEngine;

/// <summary>
/// Stores a prebuilt deck ready for loading into the WarbandBuilder
/// </summary>
[CreateAssetMenu(fileName = "Prebuilt Sorted Deck", menuName = "PrebuiltSortedDeck")]
public class PrebuiltSortedDeck : PrebuiltDeck
{
}
