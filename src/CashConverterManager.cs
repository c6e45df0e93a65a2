/*
 * Loads the cash-converter offers from a CSV asset during main load and keeps them in row order.
 * The list is exposed directly and is read by the converter list UI.
 */
using System.Collections.Generic;
using UnityEngine;

public class CashConverterManager : SingletonBehaviour<CashConverterManager>
{
	#region Exposed Properties
	
	[SerializeField]
	private TextAsset _csvCashConverterItems;
	
	#endregion
	
	#region Member Variables
	
	private List<CashConverterItem> _items = new List<CashConverterItem>();
	
	#endregion
	
	#region Getters/Setters
	
	public List<CashConverterItem> Items{get{return _items;}}
	
	#endregion
	
	#region Setup
	
	protected override void Awake()
	{
		base.Awake();
		
		// Set Up Events
		AppManager.sigAppMainLoad.Add(MainLoad, 5);	
	}
	
	private void MainLoad()
	{
		// Load
		LoadItems();
	}
	
	#endregion
		
	#region Initialization

	void LoadItems()
	{
		// A missing asset logs an error and leaves the list empty.
		if (_csvCashConverterItems == null)
		{
			Debug.LogError("CashConverterManager.LoadItems - No csv specified!");
			return;
		}
		
		// Parse csv
		List<Dictionary<string, string>> rowsData = CSVTools.ParseCSV(_csvCashConverterItems.text, null);
		// Every parsed row becomes one item, and blank rows are not filtered out.
		for (int ii = 0; ii < rowsData.Count; ii++)
		{
			// Create CashConverterItem
			CashConverterItem item = new CashConverterItem(rowsData[ii]);
			_items.Add(item);
		}
	}
	
	#endregion
}
