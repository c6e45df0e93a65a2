// Stand-in for Unity IAP (UnityEngine.Purchasing, not served): the store initialises with the
// game's own product list and answers every purchase unpaid (OnPurchaseFailed, PaymentDeclined).
// Only a test's own call, StandInStore.SucceedNextPurchaseForTest = true, lets the next one through.
// The stand-in store lists no prices: each product's price is 0, currency "XXX" (none).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);

		void OnInitializeFailed(InitializationFailureReason error);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(string productId);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	// ------------------------------------------------------
	// Store-specific ids of a product: store name -> id in that store.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> _ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
			{
				_ids[store] = id;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			// The module argument is ignored.
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// Only the GooglePlay id is kept, and the product's own id is used when there is none;
			// Unity's builder keeps each store's id for the running store to choose from.
			string storeId = id;
			foreach (var pair in storeIDs)
			{
				if (pair.Key == GooglePlay.Name)
				{
					storeId = pair.Value;
				}
			}
			_products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// The listener hears OnInitialized before Initialize returns, where Unity's store
			// answers asynchronously.
			var store = new StandInStore(listener, builder._products);
			Debug.Log("Purchasing: store initialised with " + builder._products.Count + " products");
			listener.OnInitialized(store, store);
		}
	}

	// ------------------------------------------------------
	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }

		public ProductMetadata(decimal price, string currency)
		{
			localizedPrice = price;
			// This gives a string such as 0.00 in the invariant culture with no currency symbol,
			// where a real store supplies its own localized price string.
			localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture);
			isoCurrencyCode = currency;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		// The stand-in store gives no receipts.
		public bool hasReceipt { get { return false; } }
		public string receipt { get { return null; } }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	// ------------------------------------------------------
	// The stand-in's own store (controller and extension provider): it has no extensions.
	public class StandInStore : IStoreController, IExtensionProvider
	{
		// Test hook: only a test sets it; the next purchase then succeeds and it goes back to false.
		public static bool SucceedNextPurchaseForTest;

		readonly IStoreListener _listener;

		public ProductCollection products { get; private set; }

		internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			_listener = listener;
			var all = new Product[definitions.Count];
			for (int i = 0; i < all.Length; i++)
			{
				all[i] = new Product(definitions[i], new ProductMetadata(0m, "XXX"));
			}
			products = new ProductCollection(all);
		}

		public void InitiatePurchase(string productId)
		{
			var product = Array.Find(products.all, p => p.definition.id == productId);
			if (product == null)
			{
				Debug.LogError("Purchasing: unknown product " + productId);
				return;
			}
			if (SucceedNextPurchaseForTest)
			{
				SucceedNextPurchaseForTest = false;
				Debug.Log("Purchasing: " + productId + " paid (test)");
				// The listener's answer is ignored, so Pending has no effect here, where Unity
				// keeps such a purchase pending until it is confirmed.
				_listener.ProcessPurchase(new PurchaseEventArgs(product));
				return;
			}
			Debug.Log("Purchasing: " + productId + " not paid");
			_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		public T GetExtension<T>()
		{
			return default(T);
		}
	}
}
