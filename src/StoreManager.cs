/*
 * Builds the full store item list from a CSV asset on Start and answers flag queries against it.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreManager : SingletonBehaviour<StoreManager>
{ 
	public TextAsset cvsStoreItems;

	[SerializeField] private List<StoreItem> _items = new List<StoreItem>();

	public List<StoreItem> AllItems { get { return _items; } }

	private void Start()
	{
		LoadItems();
	}
	
	private void LoadItems()
	{
		var dataList = new List<Dictionary<string,string>>(); 
		CSVTools.ParseCSV(cvsStoreItems.text, dataList);
		
		for(int i=0; i<dataList.Count; i++)
		{
			StoreItem storeItem = new StoreItem(dataList[i]);
			_items.Add(storeItem);
		}
	}

	public void GetItemsWithFlag(string flag, List<StoreItem> items)
	{
		for(int i=0; i<_items.Count; i++)
		{
			// A null or empty flag matches every item. Results are appended to the caller's list,
			// which is not cleared first.
			if(string.IsNullOrEmpty(flag) || _items[i].HasFlag(flag))
			{
				items.Add(_items[i]);
			}
		}
	}
}
