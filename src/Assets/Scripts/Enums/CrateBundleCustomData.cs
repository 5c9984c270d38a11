/*
 * Serializable flags and identifiers describing a shop crate bundle or special offer.
 */
using UnityEngine;
using UnityEngine.Purchasing;

[System.Serializable]
public struct CrateBundleCustomData {

	public bool isDeckBundle;
	public bool isSpecialOffer;

	public string itemId;
	public string itemIAPId;
}
