/*
 * Contract for an analytics backend: setup, debug output, and design, progression, custom and
 * monetisation events.
 */
using System.Collections.Generic;

public interface IAnalyticsProvider {

    void Init();

    void ShowDebugInfo();

    void MarkDesignEvent( string name, float value );
    void MarkDesignEvent( string name );

    void MarkProgressionEvent( AnalyticsProgressionState state, string value1, string value2, string value3 );
    void MarkCustomEvent( string name, IDictionary<string, object> eventData );
    /// <summary>
    /// Receipt and signature default to null, so callers may pass only product, price and currency.
    /// </summary>
    void MarkMonetisationEvent( string productID, decimal price, string currency, string receipt = null, string signature = null );
    void MarkMonetisationEvent( InAppProduct product );

}
