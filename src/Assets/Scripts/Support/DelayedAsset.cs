using System;
using UnityEngine;

// A serialised reference to an asset (a prefab, a clip...) that is only loaded when first asked for.
// The field that holds it names the asset's type with [DelayedAssetType(typeof(T))]; without it the asset is a GameObject.
[Serializable]
public class DelayedAsset
{
    [SerializeField]
    private UnityEngine.Object asset;

    public DelayedAsset()
    {
    }

    public DelayedAsset(UnityEngine.Object asset)
    {
        this.asset = asset;
    }

    public UnityEngine.Object Load()
    {
        return asset;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class DelayedAssetTypeAttribute : Attribute
{
    public Type assetType;

    public DelayedAssetTypeAttribute(Type assetType)
    {
        this.assetType = assetType;
    }
}
