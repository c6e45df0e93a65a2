/*
 * Displays one CashConverterItem in a list row and runs its purchase. SetItem stores the item and
 * refreshes the cash label, the cost comparison and the icon. BuyCash asks for confirmation, takes
 * the cost from the decrementer's stat, starts a cash flock from the row and raises a static
 * bought event.
 */
using UnityEngine;
using UnityEngine.UI;

public class CashConverterListItem : MonoBehaviour, IListItem
{
	#region Exposed Properties

	[SerializeField]
	private MarkupText _cashLabel;
	[SerializeField]
	private StatDecrementer _costStatDecrementer;
	[SerializeField] 
	private Image _iconImage;
	
	#endregion 
	
	#region Member Variables
	
	private CashConverterItem _item;

	public static System.Action<string,CashConverterItem> sigCashConverterItemBought;
	
	#endregion
	
	#region Setup

	public void SetItem(CashConverterItem item)
	{
		// Refresh runs only when a different item is assigned.
		if (_item != item)
		{
			// Assign our item
			_item = item;
			
			// Refresh our display
			Refresh();
		}
	}
	
	public void Clear()
	{
		// Pass a null item
		SetItem(null);
	}
	
	#endregion 

	#region Public API

	public void Refresh()
	{
		if (_item == null)
		{
			return;
		}

		// Cost Value	
		if (_cashLabel != null)
		{
			string cashLabel = StatsManager.FormatUnitValue("UNIT_CASH", _item.Cash);
			_cashLabel.Text = cashLabel;
		}
		
		// Cost Stat
		if (_costStatDecrementer != null)
		{
			// The cost is handed to the decrementer as its comparison value.
			_costStatDecrementer.ComparisonValue = _item.Cost;		
		}
		
		// Icon
		if (_iconImage != null)
		{
			_iconImage.sprite = _item.Icon;
		}
	}
	
	public void BuyCash()
	{
		if (_item == null)
		{
			return;
		}

		// A purchase needs a decrementer with a stat, because the cost is taken from that stat.
		if (_costStatDecrementer == null || _costStatDecrementer.Stat == null)
		{
			return;
		}

		// Ask user for affirmatives
		string title = LocalizationManager.Localize("MENU_CASH_CONVERTER");
		string currencyLabel = StatsManager.FormatUnitValue("UNIT_GOLD_CAPS", _item.Cost);
		string itemValueLabel = StatsManager.FormatUnitValue("UNIT_CASH", _item.Cash);
		string message = LocalizationManager.LocalizeFormat("MENU_CASH_CONVERTER_MSG", currencyLabel, itemValueLabel);
		MessageBoxManager.Instance.ShowMessageBox(title, message, MessageBoxManager.YesNoActions, delegate(int x)
		{
			// Yes
			if (x == 0)
			{
				// Try to purchase
				if (_costStatDecrementer.Stat.TryTake(StatScope.Lifetime, _item.Cost))
				{
					// Reached only after TryTake succeeds for the cost at lifetime scope; a
					// refused take changes nothing and raises no event.
					RectTransform rectTransform = _costStatDecrementer.transform as RectTransform;
					Flocker.Instance.StartFlockFromUI(rectTransform, "STAT_CASH", _item.Cash);

					if(sigCashConverterItemBought != null)
					{
						// The event names the spent currency stat, not the cash received.
						sigCashConverterItemBought("STAT_GOLD_CAPS", _item);
					}
				}
			}
		});
	}

	#endregion
}
