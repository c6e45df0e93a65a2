/*
 * Holds one purchasable product built from a CSV row: its localization ids, tier, default price,
 * store id, granted stat and amount, consumable flag and icon. The purchased flag is read from and
 * written to secured prefs under the id plus "_PURCHASED". Changes to that flag or to the amount
 * raise per-product events. Once the store initialises, StoreProduct links the store's listing,
 * and the shown price comes from it instead of the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;
using static PrefsManager;

[Serializable]
public class InAppProduct
{
	public InAppProduct(Dictionary<string, string> row)
	{
        // Each of these keys must be in the row; a missing key throws from the dictionary indexer,
        // and malformed numbers throw from Parse.
        _id = row["id"];

        // Localization ids derive from the id; for id "gems" the title id is "gems" and the
        // description id is "gems_DESC".
        _titleId = _id;
        _descId = _id + "_DESC";
		_descFormatId = _id + "_DESC_FORMAT";

        _tier = int.Parse(row["tier"]);
        // Invariant culture makes "1.99" parse as 1.99 whatever the device locale.
        _defaultCost = float.Parse(row["defaultPrice"], CultureInfo.InvariantCulture);
        // The store-specific id registered for Google Play.
        _platformId = row["id_GooglePlayGames"];

        _statId = row["stat"];
        _amount = int.Parse(row["amount"]);

        // Only the exact text "yes" marks a consumable; any other value, "Yes" included, gives a
        // non-consumable.
        _type = row["consumable"] == "yes" ? ProductType.Consumable : ProductType.NonConsumable;

        var s = row["icon"];
        if(!string.IsNullOrEmpty(s))
        {
            _icon = SpriteManager.FindSprite(s, true);
        }

        _purchased = GetSecuredBool(_id + "_PURCHASED", false);
	}
	// ------------------------------------------------------
	public string Id 
	{
		get { return _id; }
	}
	// ------------------------------------------------------
	public string TitleId 
	{
		get { return _titleId; }
	}
	// ------------------------------------------------------
	public string DescId 
	{
		get { return _descId; }
	}
	// ------------------------------------------------------
	public string DescFormatId 
	{
		get { return _descFormatId; }
	}
	// ------------------------------------------------------
	public int Tier 
	{
		get { return _tier; }
	}
	// ------------------------------------------------------
	public float DefaultCost 
	{
		get { return _defaultCost; }
	}
	// ------------------------------------------------------
	public string PlatformId 
	{
		get { return _platformId; }
	}
	// ------------------------------------------------------
	public ProductType Type 
	{
		get { return _type; }
	}
	// ------------------------------------------------------
	public string StatId
	{
		get { return _statId; }
	}
	// ------------------------------------------------------
	public int Amount 
	{
		get { return _amount; }
		set { SetAmount(value); }
	}
	// ------------------------------------------------------
	public bool Purchased 
	{
		get { return _purchased; }
		set { SetPurchased(value); }
	}
	// ------------------------------------------------------
	public Sprite Icon 
	{
		get { return _icon; }
	}
	// ------------------------------------------------------
	public Product StoreProduct
	{
		get { return _storeProduct; }
		set { SetStoreProduct(value); }
	}
	// ------------------------------------------------------
	public string LocalizedPrice
	{
		get 
		{ 
			// The store's price string once a store product is linked, otherwise the formatted
			// default price.
			return _storeProduct != null ? _storeProduct.metadata.localizedPriceString : GetDefaultPriceLocalized();
		}
	}
	// ------------------------------------------------------
	string GetDefaultPriceLocalized()
	{
        // For a default cost of 1.5 this gives "£1.50", formatted with the current culture.
        return "£" + _defaultCost.ToString("F2");

	}
	// ------------------------------------------------------
	public void SetStoreProduct(Product storeProduct)
	{
		// Stores the listing without raising an event, so items already shown keep their old price
		// text until refreshed.
		_storeProduct = storeProduct;
	}
	// ------------------------------------------------------
	void SetAmount(int amount)
	{
		if(_amount != amount)
		{
			_amount = amount;

			if(sigAmountChanged != null)
			{
				sigAmountChanged(this, _amount);
			}
		}
	}
	// ------------------------------------------------------
	void SetPurchased(bool purchased)
	{
		if(_purchased != purchased)
		{
			_purchased = purchased;

			// A change is persisted at once under the same key the constructor reads.
			PrefsManager.SetSecuredBool(_id + "_PURCHASED", _purchased);

			if(sigPurchasedChanged != null)
			{
				sigPurchasedChanged(this, _purchased);
			}
		}
	}
	// ------------------------------------------------------
	public void OnPurchaseSuccessful()
	{
		// Consumables never set Purchased; they only raise sigPurchaseSuccessful, and granting the
		// amount is left to listeners.
		if(_type == ProductType.NonConsumable)
		{
			SetPurchased(true);
		}

		if(sigPurchaseSuccessful != null)
		{
			sigPurchaseSuccessful(this);
		}
	}
	// ------------------------------------------------------
	[SerializeField] string _id;
	[SerializeField] string _titleId;
	[SerializeField] string _descId;
	[SerializeField] string _descFormatId;
	[SerializeField] int _tier;
	[SerializeField] float _defaultCost;
	[SerializeField] string _platformId;

	[SerializeField] ProductType _type;
	[SerializeField] string _statId;
	[SerializeField] int _amount;

	[SerializeField] bool _purchased = false;

	[SerializeField] Sprite _icon;

	Product _storeProduct;

	public Action<InAppProduct> sigPurchaseSuccessful;
	public Action<InAppProduct, bool> sigPurchasedChanged;
	public Action<InAppProduct, float> sigAmountChanged;
}
