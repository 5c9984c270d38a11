using UnityEngine;

// A crate as sold in the shop: the store item id and the crate it opens.
public class CrateContainerItem : ScriptableObject
{
    public string uniqueId;
    public CrateItem crateItem;
}
