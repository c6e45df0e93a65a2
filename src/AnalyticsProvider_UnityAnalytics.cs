using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using System;


/// <summary>
/// This class provides integration with UnityAnalytics for analytics management.
/// </summary>
public class AnalyticsProvider_UnityAnalytics : IAnalyticsProvider
{
    #region IAnalyticsProvider Methods

    /// <summary>
    /// Initializes the provider. Unity analytics works out of the box and needs no registration.
    /// </summary>
    public void Init()
    {
    }

    /// <summary>
    /// Provides the developer with debug information about the provider.
    /// </summary>
    public void ShowDebugInfo()
    {
        // not used for the moment. just unity analytics.
    }

    /// <summary>
    /// Marks down a design event as occurred.
    /// </summary>
    /// <param name="name">The name of the event.</param>
    /// <param name="value">The event value.</param>
    public void MarkDesignEvent(string name, float value)
    {
        Analytics.CustomEvent(name, new Dictionary<string, object> { { "value", value } });
    }

    /// <summary>
    /// Marks down a design event as occurred.
    /// </summary>
    /// <param name="name">The name of the event.</param>
    public void MarkDesignEvent(string name)
    {
        Analytics.CustomEvent(name);
    }

    /// <summary>
    /// Registers a game progression event.
    /// </summary>
    public void MarkProgressionEvent(AnalyticsProgressionState state, string value1, string value2, string value3)
    {
        // The first value becomes the event name; the state name and other values go in as data.
        Analytics.CustomEvent(value1, new Dictionary<string, object> { { "state", Enum.GetName(typeof(AnalyticsProgressionState), state) }, { "value2", value2 }, { "value3", value3 } });
    }

    /// <summary>
    /// Registers a custom event with the specified name and value data.
    /// </summary>
    public void MarkCustomEvent(string name, IDictionary<string, object> eventData)
    {
        Analytics.CustomEvent(name, eventData);
    }

    /// <summary>
    /// Registers an in app purchase event.
    /// </summary>
    /// <param name="productID">The identifier of the product being sold.</param>
    /// <param name="price">The price of the product.</param>
    /// <param name="currency">The currency used in the transaction.</param>
    /// <param name="receipt">The purchase receipt.</param>
    /// <param name="signature">The purchase signature.</param>
    public void MarkMonetisationEvent(string productID, decimal price, string currency, string receipt = null, string signature = null)
    {
        Analytics.Transaction(productID, price, currency, receipt, signature);
    }

    /// <summary>
    /// Builds a transaction from the store product's localized price and currency code.
    /// </summary>
    public void MarkMonetisationEvent(InAppProduct product)
    {
        Product storeProdcut = product.StoreProduct;

        string productID = product.Id;
        decimal price = storeProdcut.metadata.localizedPrice;
        string currency = storeProdcut.metadata.isoCurrencyCode;
        string receipt = null;

        // Without a receipt both receipt and signature stay null.
        if (storeProdcut.hasReceipt)
        {
            receipt = storeProdcut.receipt;
        }

        string signature = GetSignature(receipt);

        MarkMonetisationEvent(productID, price, currency, receipt, signature);
    }

    /// <summary>
    /// Pulls the signature from the receipt's Payload json; returns null whenever a layer is
    /// missing or empty.
    /// </summary>
    string GetSignature(string receipt)
    {
        if (string.IsNullOrEmpty(receipt))
        {
            return null;
        }


        Dictionary<string, object> receiptWrapper = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);
        if (null == receiptWrapper)
        {
            return null;
        }

        // A receipt without a "Payload" key makes this indexer throw rather than return null.
        string payload = (string)receiptWrapper["Payload"];
        Dictionary<string, object> payloadWrapper = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
        if (null == payloadWrapper || !payloadWrapper.ContainsKey("signature"))
        {
            return null;
        }

        string signature = (string)payloadWrapper["signature"];

        if (string.IsNullOrEmpty(signature))
        {
            return null;
        }

        return signature;
    }
    #endregion // IAnalyticsProvider Methods
}
