/*
 * Keeps a pooled list of UI items under _listContent. Subclasses implement RefreshList, which runs
 * whenever the enclosing Screen shows, and fill the list with SpawnItem. DespawnItem and Clear
 * reverse this, calling each item's Clear before returning it to SimplePool, and both spawning and
 * despawning raise signals for listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseList<T> : MonoBehaviour where T : MonoBehaviour, IListItem {

	[SerializeField]
	protected Transform _listContent;
	[SerializeField]
	protected T _itemPrefab;
	[SerializeField]
	private bool _reverseOrder;
	protected List<T> _items = new List<T>();

	private Screen _screen;

	public System.Action<T> sigItemSpawned;
	public System.Action<T> sigItemDespawned;



	public List<T> Items {
		get { return _items; }
	}



	protected virtual void Awake() {
		if (_listContent == null) {
			Debug.LogWarning("No ListContent for " + name);
		}
		if (_itemPrefab != null) {
			// The prefab is only a template. Hiding it keeps it out of the visible list, and
			// AddToListContents reactivates each spawned copy.
			_itemPrefab.gameObject.SetActive(false);
		} else {
			Debug.LogWarning("No ItemPrefab for " + name);
		}

		_screen = GetComponentInParent<Screen>();
		if (_screen != null) {
			_screen.sigShow += OnScreenShow;
			// If the screen is already showing or shown at wake, the list is built at once instead
			// of waiting for the next sigShow.
			if (_screen.IsShowing || _screen.IsShown) {
				OnScreenShow(_screen, ScreenTransition.Push);
			}
		}
	}

	private void OnScreenShow(Screen screen, ScreenTransition transition) {
		RefreshList();
	}



	public virtual void Clear() {
		// Walks backwards because DespawnItem removes each item from _items.
		for (int i = _items.Count - 1; i >= 0; i--) {
			var item = _items[i];
			DespawnItem(item);
		}
		_items.Clear();
	}

	public T SpawnItem() {
		return SpawnItem(_itemPrefab);
	}

	public virtual T SpawnItem(T prefab) {
		var item = SimplePool.Spawn<T>(prefab, Vector3.zero, Quaternion.identity);
		// The item is parented before it is added to _items, so in forward order its sibling index
		// is the count before adding. For example, the third item gets index 2.
		AddToListContents(item.transform);
		_items.Add(item);

		if (sigItemSpawned != null) {
			sigItemSpawned(item);
		}

		return item;
	}

	public virtual void DespawnItem(T item) {
		if (sigItemDespawned != null) {
			sigItemDespawned(item);
		}
		item.Clear();
		SimplePool.Despawn<T>(item);
		_items.Remove(item);
	}

	abstract public void RefreshList();

	/// <summary>
	/// Must be used when not reverse ordering item list!
	/// </summary>
	public void AddToListContents(Transform transform) {
		transform.gameObject.SetActive(true);
		transform.SetParent(_listContent);
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		var localPosition = transform.localPosition;
		localPosition.z = 0;
		transform.localPosition = localPosition;

		if (_reverseOrder) {
			transform.SetAsFirstSibling();
		} else {
			transform.SetSiblingIndex(_items.Count);
		}
	}

}
