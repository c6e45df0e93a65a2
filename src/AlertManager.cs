/*
 * Pools alert prefabs as children of this transform and shows each one at once or through a queue.
 * CreateAlert takes an instance, initialises and places it, then shows or queues it. Update
 * releases queued alerts. When an alert finishes hiding, it leaves the queue and goes back to the
 * pool. The manager registers itself in Transient under _id, and returning to the main menu hides
 * every active alert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AlertManager : MonoBehaviour
{
	#region Inspector

	[SerializeField] private string _id;
	[SerializeField] private bool _reverseOrdering;
	[SerializeField] private bool _queueAlerts;

	[SerializeField] private AlertPrefab _defaultAlert;
	#endregion

	protected MultiPrefabPool<AlertPrefab> _alerts;

	public string Id { get { return _id; } }
	public MultiPrefabPool<AlertPrefab> Alerts { get { return _alerts; } }

	private List<AlertPrefab> _alertQueue = new List<AlertPrefab>();

	private void Awake()
	{
		_alerts = new MultiPrefabPool<AlertPrefab>();
		_alerts.ClearFunc = x =>
		{
			x.Clear();
			x.gameObject.SetActive(false);
		};

		GameManager.sigBackToMainMenu += Clear;

		// Reset the alerts
		for (int c = transform.childCount - 1; c >= 0; --c)
		{
			// Children present at Awake start deactivated, so only alerts created later appear.
			Transform child = transform.GetChild(c);
			child.gameObject.SetActive(false);
		}


		Transient.SetObject(_id, this);
	}

	private void OnDestroy()
	{
		GameManager.sigBackToMainMenu -= Clear;
	}

	public void Clear()
	{
		// Walks backwards so that an alert leaving Active during Hide would not shift entries
		// still to be visited.
		for (int i = _alerts.Active.Count - 1; i >= 0; --i)
		{
			AlertPrefab alertPrefab = _alerts.Active[i];
			alertPrefab.Hide();
		}
	}

	private void Update()
	{
		if (_alerts == null)
		{
			return;
		}

		// Count the visible alerts
		int visibleCount = 0;
		List<AlertPrefab> activeAlerts = _alerts.Active;
		for (int i = activeAlerts.Count - 1; i >= 0; --i)
		{
			AlertPrefab alertPrefab = activeAlerts[i];
			if (!alertPrefab.IsHidden && !_alertQueue.Contains(alertPrefab))
			{
				visibleCount++;
			}
		}

		// Show the alerts
		if (_alertQueue.Count > 0)
		{
			// With queueing on, the next alert waits until no unqueued alert is visible. Without
			// it, the queue holds only alerts created while inactive, and one is shown per frame.
			if (!_queueAlerts || visibleCount == 0)
			{
				_alertQueue[0].Show();
				_alertQueue.RemoveAt(0);
			}
		}
	}

	public T CreateAlert<T>(T prefab, string message, string title, Sprite icon, float duration) where T : AlertPrefab
	{
		AlertPrefab typedPrefab = prefab;
		if (typedPrefab == null)
		{
			typedPrefab = _defaultAlert;
		}
		if (typedPrefab == null)
		{
			Debug.LogError("AlertManager.Add - Inavlid alert prefab");
			return null;
		}
		AlertPrefab alert = _alerts.Take(typedPrefab);

		alert.Init(message, title, icon, duration);

		alert.sigHideCompleted += OnAlertHideCompleted;

		// Scale and size are captured before SetParent, which by default keeps world space and can
		// change local scale, and are restored afterwards.
		RectTransform rect = alert.GetComponent<RectTransform>();
		Vector3 scale = rect.localScale;
		Vector2 size = rect.sizeDelta;
		rect.SetParent(transform);

		if (_reverseOrdering)
		{
			rect.SetAsLastSibling();
		}
		else
		{
			rect.SetAsFirstSibling();
		}

		rect.anchoredPosition = Vector3.zero;
		rect.localRotation = Quaternion.identity;
		rect.localScale = scale;
		rect.sizeDelta = size;

		// Alerts made while this object is inactive are queued, because Update cannot show them
		// until it is active again.
		if (_queueAlerts || !gameObject.activeInHierarchy)
		{
			_alertQueue.Add(alert);
		}
		else
		{
			alert.Show();
		}

		return (T)alert;
	}

	private void OnAlertHideCompleted(AlertPrefab alert)
	{
		if (_alertQueue.Contains(alert))
		{
			_alertQueue.Remove(alert);
		}
		_alerts.Return(alert);
		// Unsubscribing stops the handler from piling up when the pool hands this instance out
		// again.
		alert.sigHideCompleted -= OnAlertHideCompleted;
	}
}
