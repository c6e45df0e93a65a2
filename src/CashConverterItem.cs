/*
 * Represents one cash-converter offer parsed from a CSV row, holding a gold cost, a base cash
 * amount and an optional icon sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class CashConverterItem
{
	#region Members Variables

	private int _cash;
	private int _cost;
	private Sprite _icon;
	
	#endregion
	
	#region Setup
	
	public CashConverterItem(Dictionary<string, string> row)
	{
		_cash = int.Parse(row["cash"]);
		_cost = int.Parse(row["cost"]);
		string icon = row["icon"];
		if (!string.IsNullOrEmpty(icon))
		{
			_icon = SpriteManager.FindSprite(icon, true);	
		}
	}
		
	#endregion
	
	#region Getters/Setters
	
	public int Cash {get{ return GetCash(); }}
	public int Cost {get{return _cost;}}
	public Sprite Icon {get{return _icon;}}
	
	#endregion

	int GetCash()
	{
		int cash = _cash;
		
		if (UpgradeManager.Instance != null)
		{
			// Cash is recomputed through the CashConverterRate upgrades on every read, and the int
			// cast truncates, so an upgraded 150.7 becomes 150. Without an UpgradeManager, the
			// base amount is returned.
			cash = (int)UpgradeManager.Instance.ApplyUpgrades(UpgradeTarget.CashConverterRate, cash);
		}
		
		return cash;
    }
}
