/*
 * A ScriptableObject asset listing promotion entries, each pairing a promotion id with a prize id,
 * a campaign stage and a registration flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class PromotionsEditorObject : ScriptableObject
{
    public List<PromotionData> promotions;
}

[System.Serializable]
public class PromotionData
{
    public string promotionId;
    public string prizeId;
    public int campaignStage;
    public bool registrationNeeded;
}
