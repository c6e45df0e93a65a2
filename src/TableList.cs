/*
 * Spawns and removes list items under a content transform through one shared prefab pool.
 * SpawnItem points the pool at the requested prefab, takes an instance and parents it under
 * _content. RemoveItem and Clear give instances back to the pool.
 */
using UnityEngine;


public class TableList : MonoBehaviour 
{
	[SerializeField]
	public Transform			_content;

	private PrefabPool<Transform> _itemPool;
	public PrefabPool<Transform>  ItemPool { get { return _itemPool; } }

	#region Unity:

	void Awake()
	{
		InitComponents();
	}

	#endregion

	private void InitComponents()
	{
		if(_itemPool == null)
		{
			_itemPool = new PrefabPool<Transform>(null);
		}

		if(_content == null)
		{
			_content = transform;
		}
	}

	public void Clear()
	{
		// Walks the children from last to first, so indices stay valid if returned children leave
		// _content. Children that the pool does not list as active are only deactivated.
		for (int i = _content.childCount - 1; i >= 0; i--)
		{
			Transform child = _content.GetChild(i);
			if(_itemPool.Active.Contains(child))
			{
				_itemPool.Return(child);
			}
			else
			{
				child.gameObject.SetActive(false);
			}
		}
		
		_itemPool.Clear();
	}

	public T SpawnItem<T>( T prefab ) where T:MonoBehaviour {
		_itemPool.SetPrefab(prefab.transform);
		Transform newItem = _itemPool.Take();

		//Store the original prefab scale so it can be applied later.
		Vector3 originalPrefabScale = newItem.transform.localScale;

		newItem.transform.SetParent(_content, false);
		
		newItem.transform.localScale = originalPrefabScale;

		return newItem.GetComponent<T>();
	}

	public void RemoveItem<T>( T item ) where T:MonoBehaviour {
		if (!_itemPool.Active.Contains(item.transform))
		{
			Debug.LogErrorFormat("TableList.RemoveItem - Item {0} not in list!", item.name);
			return;
		}

		_itemPool.Return(item.transform);
	}
}
