using System.Collections.Generic;

public class CashConverterList : BaseList<CashConverterListItem>
{
	void OnEnable()
	{
		RefreshList();
	}

	/// <summary>
	/// Rebuilds every row from the manager's items; skipped if the content root or manager is
	/// missing, which leaves the old rows in place.
	/// </summary>
	public override void RefreshList()
	{
		if (_listContent == null)
		{
			return;
		}
			
		// Make sure item manager is available
		CashConverterManager itemManager = CashConverterManager.Instance;
		if (itemManager == null)
		{
			return;
		}
			
		// Clear all existing items
		Clear();
			
		// Spawn all item list options
		List<CashConverterItem> items = itemManager.Items;
		for (int ii = 0; ii < items.Count; ii++)
		{
			// Spawn
			CashConverterListItem listItem = SpawnItem();

			// Assign CashConverterItem
			listItem.SetItem(items[ii]);
		}
	}
}
