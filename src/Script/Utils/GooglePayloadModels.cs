/*
 * Models a Google Play purchase receipt that JsonUtility parses in three layers. GooglePurchase
 * reads the outer object, its Payload string is parsed as PayloadData, and that object's json
 * string is parsed again into JsonData.
 */
using UnityEngine;

public class JsonData
{
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    public int purchaseState;
    public string purchaseToken;
}

public class PayloadData
{
    public JsonData JsonData;
    public string signature;
    public string json;

    public static PayloadData FromJson(string json)
    {
        var data = JsonUtility.FromJson<PayloadData>(json);
        data.JsonData = JsonUtility.FromJson<JsonData>(data.json);
        return data;
    }
}

public class GooglePurchase
{
    public PayloadData PayloadData;
    public string Store;
    public string TransactionID;
    public string Payload;

    public static GooglePurchase FromJson(string json)
    {
        var data = JsonUtility.FromJson<GooglePurchase>(json);
        // global:: is needed because the PayloadData field hides the class name inside this class.
        data.PayloadData = global::PayloadData.FromJson(data.Payload);
        return data;
    }
}
