/*
 * Shows one InAppProduct: title, description, granted amount, price, icon, and whether the
 * purchase or purchased controls are active. It listens to the product's purchase,
 * purchased-changed and amount-changed events only while enabled. SetProduct moves those
 * subscriptions so they always belong to the current product. A consumable purchase also starts a
 * flock effect from the purchase controls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IapListItem : MonoBehaviour, IListItem
{
	/// <summary>
	/// When set, OnEnable looks this id up and shows that product.
	/// </summary>
	[SerializeField] private string _iapId;

	[SerializeField] private MarkupText _titleLabel;
	[SerializeField] private MarkupText _descLabel;
	[SerializeField] private MarkupText _amountLabel;
    [SerializeField] private MarkupText costLabel;

    [SerializeField] private Transform _purchaseControls;
    [SerializeField] private Transform _purchasedControls;

	[SerializeField] private Image _icon;

	InAppProduct _product;
	/// <summary>
	/// Records whether handlers are attached, so EnableCallbacks never adds or removes them twice.
	/// </summary>
	bool _callbacksConnected = false;

	// ------------------------------------------------------
	protected void OnEnable()
	{
		// Before AppManager finishes initialising, this returns early and skips both the _iapId
		// lookup and the callback hookup.
		if (!AppManager.IsInitialised)
		{
			return;
		}

		// in case product was set before awake
		if (!string.IsNullOrEmpty(_iapId))
		{
			var product = SingletonBehaviour<InAppPurchaseManager>.Instance.FindProduct(_iapId);
			SetProduct(product);
		}

		EnableCallbacks(true);
	}
	// ------------------------------------------------------
	protected void OnDisable()
	{
		EnableCallbacks(false);
	}
	// ------------------------------------------------------
	void EnableCallbacks(bool connected)
	{
		if (_callbacksConnected != connected)
		{
			// Detaches using the old connected state, before the flag is updated.
			if (_callbacksConnected && _product != null)
			{
				_product.sigPurchaseSuccessful -= OnProductPurchaseSuccessful;
				_product.sigPurchasedChanged -= OnProductPurchased;
				_product.sigAmountChanged -= OnProductAmountChanged;
			}

			_callbacksConnected = connected;

			if (_callbacksConnected && _product != null)
			{
				_product.sigPurchaseSuccessful += OnProductPurchaseSuccessful;
				_product.sigPurchasedChanged += OnProductPurchased;
				_product.sigAmountChanged += OnProductAmountChanged;
			}
		}
	}
	// ------------------------------------------------------
	public void Clear()
	{
		SetProduct(null);
	}
	// ------------------------------------------------------
	public void SetProduct(InAppProduct product)
	{
		// The same product returns early, with no resubscribe and no refresh.
		if (_product == product)
		{
			return;
		}

		// Order matters: handlers come off the old product, then _product changes, then handlers
		// go on the new one; if reversed, the new product would lose them and the old one would
		// keep them.
		if (isActiveAndEnabled)
		{
			EnableCallbacks(false);
		}

		_product = product;

		if (isActiveAndEnabled)
		{
			EnableCallbacks(true);
		}

		Refresh();
	}
	// ------------------------------------------------------
	void OnProductPurchaseSuccessful(InAppProduct product)
	{
        if(product.Type == UnityEngine.Purchasing.ProductType.Consumable)
        {
            var rt = _purchaseControls as RectTransform;
            // The flock uses the product's stat and amount, starting at the purchase controls'
            // rect.
            SingletonBehaviour<Flocker>.Instance.StartFlockFromUI(rt, product.StatId, product.Amount, null);
        }
	}
	// ------------------------------------------------------
	void OnProductPurchased(InAppProduct product, bool purchased)
	{
		Refresh();
	}
	// ------------------------------------------------------
	void OnProductAmountChanged(InAppProduct product, float amount)
	{
		Refresh();
	}
	// ------------------------------------------------------
	public void Refresh()
	{
		// A null product leaves the labels as they were, so Clear does not blank the display.
		if (_product == null)
		{
			return;
		}

		if (_titleLabel != null)
		{
			_titleLabel.SetLocalizedId(_product.TitleId);
		}

		if (_descLabel != null)
		{
            string s = LocalizationManager.Localize(_product.DescId);
			_descLabel.SetText(s);
		}

		if (_amountLabel != null)
		{
			// Stays null when the product grants no stat, so the amount label gets null text.
			string s = null;

			if (!string.IsNullOrEmpty(_product.StatId))
			{
				s = StatsManager.FormatStatValue(_product.StatId, _product.Amount);
			}

			_amountLabel.SetText(s);
		}

        if (costLabel != null)
        {
            costLabel.Text = _product.LocalizedPrice;
        }

        // Exactly one of the two control groups is active: purchase controls before buying,
        // purchased controls after.
        var purchased = _product.Purchased;

		if (_purchaseControls != null)
		{
            _purchaseControls.gameObject.SetActive(!purchased);
		}

		if (_purchasedControls != null)
		{
            _purchasedControls.gameObject.SetActive(purchased);
		}

		if (_icon != null)
		{
			_icon.sprite = _product.Icon;
		}
	}
	// ------------------------------------------------------
	public void TryPurchase()
	{
		if (_product != null)
		{
			SingletonBehaviour<InAppPurchaseManager>.Instance.TryPurchase(_product);
		}
	}
	// ------------------------------------------------------
}
