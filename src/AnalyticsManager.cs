/*
 * Holds one static analytics provider and forwards design, progression, custom and monetisation
 * events to it through static methods, echoing most of them to the Unity console. The provider is
 * created in Start, so any call made before then is silently dropped. It also listens to the game
 * session signals, reporting a session start and its finish as progression events, and
 * unsubscribes when destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour {

	private static IAnalyticsProvider _provider;
	
	private void Start() {

		_provider = new AnalyticsProvider_UnityAnalytics();

		if (_provider != null) {
			_provider.Init();
		}

		GameManager.sigSessionStart += OnSessionStart;
		GameManager.sigSessionFinish += OnSessionFinish;
	}

	private void OnDestroy() {
		GameManager.sigSessionStart -= OnSessionStart;
		GameManager.sigSessionFinish -= OnSessionFinish;
	}

	public static void MarkDesignEvent(string name, float value) {
		if (_provider != null) {
			_provider.MarkDesignEvent(name, value);
			LogAnalyticEvent(name, new Dictionary<string, object>() {{"value", value}});
		}
	}

	public static void MarkDesignEvent(string name) {
		if (_provider != null) {
			_provider.MarkDesignEvent(name);
			LogAnalyticEvent(name, null);
		}
	}

	public static void MarkProgressionEvent(AnalyticsProgressionState state, string value1, string value2 = null, string value3 = null) {
		if (_provider != null) {
			_provider.MarkProgressionEvent(state, value1, value2, value3);
			LogAnalyticEvent(value1, new Dictionary<string, object>() {{"State", state.ToString()}});
		}
	}

	public static void MarkCustomEvent(string name, Dictionary<string, object> eventData) {
		if (_provider != null) {
			_provider.MarkCustomEvent(name, eventData);
			LogAnalyticEvent(name, eventData);
		}
	}

	public static void MarkMonetisationEvent(InAppProduct product) {
		if (_provider != null) {
			_provider.MarkMonetisationEvent(product);
			LogAnalyticEvent("IAP purchased", new Dictionary<string, object>(){{"Id", product.Id}, {"Amount", product.Amount}, {"Cost", product.DefaultCost}});
		}
	}

	/// <summary>
	/// MarkDesignEvent("Jump", 2) produces the line "Analytics: Jump, value : 2"; a null data
	/// dictionary logs just the name.
	/// </summary>
	static void LogAnalyticEvent(string eventName, Dictionary<string, object> data = null) {
		string message = "Analytics: " + eventName;
		if (data != null) {
			foreach (KeyValuePair<string, object> entry in data) {
				message += ( ", " + entry.Key + " : " + entry.Value );
			}
		}
		Debug.Log(message);
	}

	/// <summary>
	/// Unlike the other Mark methods, this overload forwards to the provider without writing a log
	/// line.
	/// </summary>
	public  static void MarkMonetisationEvent(string productID, decimal price, string currency, string receipt = null, string signature = null) {
		if (_provider != null) {
			_provider.MarkMonetisationEvent(productID, price, currency, receipt, signature);
		}
	}

	private void OnSessionStart() {
		MarkProgressionEvent(AnalyticsProgressionState.Start, "GameSession");
	}

	/// <summary>
	/// Victory is reported as Complete and PlayerQuit as Fail; any other finish type sends nothing.
	/// </summary>
	private void OnSessionFinish(GameManager.SessionFinish type) {
		if (type == GameManager.SessionFinish.Victory) {
			MarkProgressionEvent(AnalyticsProgressionState.Complete, "GameSession");
		}
		if (type == GameManager.SessionFinish.PlayerQuit) {
			MarkProgressionEvent(AnalyticsProgressionState.Fail, "GameSession");
		}
	}		
}
