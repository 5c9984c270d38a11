using UnityEngine;

/// <summary>
/// Stores an array of shop item definitions to build the store
/// </summary>
public class ShopItemCollection : ScriptableObject
{
    public ShopItemDefinition[] itemCollection;
    public SpecialOfferCustomData specialCustomData;
}

public class ShopItemDefinition : ScriptableObject
{
    public string itemDesc;
    public ItemData itemData;
}
