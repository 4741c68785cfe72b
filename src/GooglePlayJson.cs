using UnityEngine;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Fields mirror the inner purchase JSON of a Google Play receipt; JsonUtility matches them by
/// exact name, so they must not be renamed.
/// </summary>
public class JsonData
{
    // Json content
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    public int purchaseState;
    public string purchaseToken;
}

/// <summary>
/// The outer receipt payload: the signed inner purchase data arrives as a string in json and is
/// parsed into JsonData.
/// </summary>
public class PayloadData
{
    public JsonData JsonData;

    public string signature;
    public string json;


    public static PayloadData FromJson(string json)
    {
        PayloadData payload = JsonUtility.FromJson<PayloadData>(json);
        // have to use a second pass because Unity doesn't support nested objects
        payload.JsonData = JsonUtility.FromJson<JsonData>(payload.json);
        return payload;
    }
}

public class GooglePurchase
{
    public PayloadData PayloadData;
    public string Store;
    public string TransactionID;
    public string Payload;

    /// <summary>
    /// Parses three layers: the receipt, its Payload string and the json string inside that
    /// payload.
    /// </summary>
    public static GooglePurchase FromJson(string json)
    {
        GooglePurchase purchase = JsonUtility.FromJson<GooglePurchase>(json);
        // have to use a second pass because Unity doesn't support nested objects
        purchase.PayloadData = PayloadData.FromJson(purchase.Payload);
        return purchase;
    }
}
