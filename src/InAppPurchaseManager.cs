/*
 * Owns the product catalogue and the link to Unity IAP. Awake parses the CSV asset into
 * InAppProduct objects and marks the store offline. Start registers every product with a
 * ConfigurationBuilder and initialises UnityPurchasing, which answers through the IStoreListener
 * methods here. On success each store product is attached to its InAppProduct and the online flag
 * is set. Completed purchases arrive through ProcessPurchase, which marks the product, shows a
 * success message and raises sigOnProductPurchased. Purchases start directly through TryPurchase,
 * or after a yes/no confirmation through AskPurchase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using static PrefsManager;

public class InAppPurchaseManager : SingletonBehaviour<InAppPurchaseManager>, IStoreListener
{
	public TextAsset inAppPurchasesCSVFile;

	/// <summary>
	/// Static, so once set they outlive this instance, and a later Init in the same run returns
	/// immediately.
	/// </summary>
	private static IStoreController _storeController;
	private static IExtensionProvider _storeExtensionProvider;
    /// <summary>
    /// Raw CSV rows, one dictionary per row keyed by column name, each turned into an InAppProduct
    /// in Awake.
    /// </summary>
    List<Dictionary<string, string>> _database = new List<Dictionary<string,string>>();

	[SerializeField]
	List<InAppProduct> _products = new List<InAppProduct>();
    [SerializeField] private TransientBool _onlineStatus = "IAP_STORE_ONLINE";

	public static System.Action<bool> sigOnInitialised;
	public static System.Action<InAppProduct> sigOnProductPurchased;

	// ------------------------------------------------------
	public List<InAppProduct> Products
    {
        get { return _products; }
    }
	// ------------------------------------------------------
	public bool IsInitialized
    {
        get { return _storeController != null && _storeExtensionProvider != null; }
    }
	// ------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		if (inAppPurchasesCSVFile != null)
		{
            CSVTools.ParseCSV(inAppPurchasesCSVFile.text, _database);
            for(int i = 0; i < _database.Count; i++)
            {
                var product = new InAppProduct(_database[i]);
                _products.Add(product);
            }
		}

        // The store counts as offline until OnInitialized sets this true; a failed init leaves it
        // false.
        _onlineStatus.SetValue(false);

        // Clears every purchased flag when persisted state is reset.
        PersistenceManager.sigResetState.Add(ResetPurchases, 0);
	}
	// ------------------------------------------------------
	void Start()
	{
		Init();
	}
	// ------------------------------------------------------
	public void Init()
	{
		if (IsInitialized)
			return;

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for(int i = 0; i < _products.Count; i++)
        {
            InAppProduct product = _products[i];
            // Each product is registered under its own id, mapped to its PlatformId for Google
            // Play only.
            builder.AddProduct(product.Id, product.Type, new IDs { { product.PlatformId, GooglePlay.Name } });
        }

		UnityPurchasing.Initialize(this, builder);
	}
	// ------------------------------------------------------
	public InAppProduct FindProduct(string id)
	{
		for (int i = 0; i < _products.Count; i++)
		{
			if (_products[i].Id == id)
			{
				return _products[i];
			}
		}

		// A missing id logs an error and returns null, so callers must check the result.
		Debug.LogError("No IAP with id=" + id);
		return null;
	}
	// ------------------------------------------------------
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		_storeController = controller;
		_storeExtensionProvider = extensions;

		// find each product from the associated store listing and copy it over locally
		for (int i = 0; i < _storeController.products.all.Length; i++)
        {
			Product product = _storeController.products.all[i];
			// Store products were registered from _products in Init, so each store id is looked up
			// by that same id.
			InAppProduct myIapProduct = FindProduct(product.definition.id);
			myIapProduct.StoreProduct = product;
        }

		if(sigOnInitialised != null)
		{
			sigOnInitialised(true);
		}

        _onlineStatus.SetValue(true);
	}
	// ------------------------------------------------------
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

		if(sigOnInitialised != null)
		{
			sigOnInitialised(false);
		}
	}
	// ------------------------------------------------------
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

        InAppProduct ip = FindProduct(args.purchasedProduct.definition.id);
		if(ip != null)
		{
			OnPurchaseSuccessful(ip);
		}
		else
		{
			Debug.LogError(string.Format("No product declared as '{0}'", args.purchasedProduct.definition.id));
		}

		// Complete tells Unity IAP the purchase is finished, even for an unknown id, so it is not
		// delivered again.
		return PurchaseProcessingResult.Complete;
	}
	// ------------------------------------------------------
	void OnPurchaseSuccessful(InAppProduct product)
	{
		product.OnPurchaseSuccessful();

        var m = SingletonBehaviour<MessageBoxManager>.Instance;
        if (m != null)
        {
            string title = LocalizationManager.Localize("MENU_PURCHASE_SUCCESSFUL");
            string message = LocalizationManager.Localize("MENU_PURCHASE_SUCCESSFUL_MSG");
            m.ShowMessageBox(title, message, MessageBoxManager.OkAction, null);
        }

		if (sigOnProductPurchased != null)
		{
			sigOnProductPurchased(product);
		}
	}
	// ------------------------------------------------------
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
			product.definition.storeSpecificId, failureReason));
	}
	// ------------------------------------------------------
	// Native
	// ------------------------------------------------------
	public void AskPurchase(string id)
	{
        var messageBoxManager = SingletonBehaviour<MessageBoxManager>.Instance;
        if (messageBoxManager == null)
        {
            return;
        }

		var iap = FindProduct(id);
		if (iap != null)
		{
			// Title and message are passed as null and then set on the returned box; only answer
			// index 0, the first of YesNoActions, starts the purchase.
			var messageBox = messageBoxManager.ShowMessageBox(null, null,
				MessageBoxManager.YesNoActions, 
				x => 
				{
					if (x == 0)
					{
						TryPurchase(iap);
					}
				});

			if (messageBox.Title != null)
			{
				string title = LocalizationManager.Localize(iap.Id);
				messageBox.Title.SetText(title);
			}

			if(messageBox.Message != null)
			{
				// The confirmation text is formatted with the localized description and the
				// current price string.
				string message = LocalizationManager.LocalizeFormat("IAP_ASK_PURCHASE_MSG", LocalizationManager.Localize(iap.DescId), iap.LocalizedPrice);
				messageBox.Message.SetText(message);
			}
		}
	}
	// ------------------------------------------------------
	public bool TryPurchase(InAppProduct product)
	{
		// Returns false without any message when the store is not ready; true means only that a
		// purchase was started, and the result arrives through ProcessPurchase or
		// OnPurchaseFailed.
		if (!IsInitialized)
			return false;

		_storeController.InitiatePurchase(product.Id);

		return true;
	}
	// ------------------------------------------------------
	public void ResetPurchases()
	{
        for (int i = 0; i < _products.Count; i++)
        {
            // Goes through the Purchased setter, so each change is saved to prefs and raises
            // sigPurchasedChanged.
            _products[i].Purchased = false;
        }
	}
	// ------------------------------------------------------
	public void RestorePurchases()
	{
		if(!IsInitialized)
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restore is attempted only on the iOS and macOS players, through the Apple extension;
		// other platforms just log.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
            if(apple != null)
            {
                apple.RestoreTransactions((result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
	}
	// ------------------------------------------------------
}
