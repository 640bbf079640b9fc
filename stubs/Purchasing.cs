// Stand-in for Unity IAP (UnityEngine.Purchasing + .Security), the billing service: a store that declines every purchase unless a test makes it pay.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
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
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public interface IMicrosoftConfiguration
	{
		/// <summary>
		/// The flag is stored but changes nothing in this stub; in Unity IAP it switches the
		/// Windows store to its mock billing.
		/// </summary>
		bool useMockBillingSystem { get; set; }
	}

	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum FakeStoreUIMode
	{
		StandardUser,
		DeveloperUser
	}

	/// <summary>
	/// Only Complete exists here; Unity IAP also has Pending, which keeps a purchase open until the
	/// app confirms it.
	/// </summary>
	public enum PurchaseProcessingResult
	{
		Complete
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
		DuplicateTransaction
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }

		internal ProductMetadata(string priceString, string title, string description)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Every product counts as purchasable here, whereas in Unity IAP this reflects what the
		/// store reports for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public override string ToString()
		{
			return definition.id;
		}
	}

	public class ProductCollection
	{
		private readonly Product[] m_Products;

		internal ProductCollection(Product[] products)
		{
			m_Products = products;
		}

		public Product[] all { get { return m_Products; } }

		public Product WithID(string id)
		{
			return m_Products.FirstOrDefault(product => product.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public class StandardPurchasingModule
	{
		private static StandardPurchasingModule sInstance;
		internal static bool sStorePays;

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			if (sInstance == null)
			{
				sInstance = new StandardPurchasingModule();
			}
			return sInstance;
		}

		// Test hook: only a test's own call makes the store take the payment (and write a signed receipt).
		public static void MakeStorePayForTests(bool pay)
		{
			sStorePays = pay;
		}
	}

	public class ConfigurationBuilder : IMicrosoftConfiguration
	{
		internal readonly List<Product> m_Products = new List<Product>();
		private bool m_UseMockBillingSystem;

		bool IMicrosoftConfiguration.useMockBillingSystem
		{
			get { return m_UseMockBillingSystem; }
			set { m_UseMockBillingSystem = value; }
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>()
		{
			return (T)(object)this;
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			// The store knows what it sells: the catalog's price and texts for this id.
			ProductCatalogItem item = ProductCatalog.LoadDefaultCatalog().products.FirstOrDefault(product => product.id == id);
			return AddProduct(id, type, item == null ? new ProductMetadata(string.Empty, string.Empty, string.Empty) : new ProductMetadata(item.price, item.title, item.description));
		}

		internal ConfigurationBuilder AddProduct(string id, ProductType type, ProductMetadata metadata)
		{
			m_Products.Add(new Product(new ProductDefinition(id, type), metadata));
			return this;
		}
	}

	// One product of the catalog file: {"products":[{"id":"adfreeboosts","type":"NonConsumable","price":"$2.99","title":"...","description":"..."}]}
	public class ProductCatalogItem
	{
		public string id;
		public ProductType type;
		public string price;
		public string title;
		public string description;
	}

	public class ProductCatalog
	{
		public List<ProductCatalogItem> products = new List<ProductCatalogItem>();

		public static ProductCatalog LoadDefaultCatalog()
		{
			TextAsset asset = Resources.Load("IAPProductCatalog") as TextAsset;
			if (asset == null)
			{
				Debug.LogError("[Purchasing] No product catalog IAPProductCatalog found");
				return new ProductCatalog();
			}
			return JsonConvert.DeserializeObject<ProductCatalog>(asset.text);
		}
	}

	public static class IAPConfigurationHelper
	{
		public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
		{
			foreach (ProductCatalogItem item in catalog.products)
			{
				builder.AddProduct(item.id, item.type, new ProductMetadata(item.price, item.title, item.description));
			}
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_Products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreController controller = new StoreController(listener, new ProductCollection(builder.m_Products.ToArray()));
			// OnInitialized runs before Initialize returns here; Unity IAP calls it later, once
			// the store has answered.
			listener.OnInitialized(controller, controller);
		}
	}

	// The store itself: declines every purchase unless StandardPurchasingModule.MakeStorePayForTests(true).
	internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		// Receipts this store wrote; the validator accepts only these.
		internal static readonly Dictionary<string, Security.IPurchaseReceipt> sIssuedReceipts = new Dictionary<string, Security.IPurchaseReceipt>();

		private readonly IStoreListener m_Listener;

		public ProductCollection products { get; private set; }

		internal StoreController(IStoreListener listener, ProductCollection products)
		{
			m_Listener = listener;
			this.products = products;
		}

		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			if (product == null)
			{
				Debug.LogWarning("[Purchasing] Unable to purchase unknown product with id: " + productId);
				return;
			}
			if (!StandardPurchasingModule.sStorePays)
			{
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
			{
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
				return;
			}

			Security.IPurchaseReceipt issued = new Security.PurchaseReceipt(productId, "standin." + Guid.NewGuid().ToString("N"), DateTime.Now);
			string receipt = JsonConvert.SerializeObject(new
			{
				Store = "StandInStore",
				TransactionID = issued.transactionID,
				Payload = new { productId = issued.productID, purchaseDate = issued.purchaseDate },
				Signature = "signed-by-standin-store"
			});
			sIssuedReceipts[receipt] = issued;
			product.transactionID = issued.transactionID;
			product.receipt = receipt;
			// What ProcessPurchase returns is not read here, so no purchase is left pending.
			m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>()
		{
			return (T)(object)this;
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			// Restoring always reports failure here; Unity IAP passes true once a restore
			// succeeds.
			callback(false);
		}

		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
			// This store never defers a purchase.
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	internal class PurchaseReceipt : IPurchaseReceipt
	{
		public string productID { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public string transactionID { get; private set; }

		internal PurchaseReceipt(string productID, string transactionID, DateTime purchaseDate)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.purchaseDate = purchaseDate;
		}
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public class CrossPlatformValidator
	{
		/// <summary>
		/// The keys and bundle id are ignored here: Validate only looks the receipt text up among
		/// the receipts this store issued in the current process, while Unity's validator checks
		/// the store signatures with these keys.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			IPurchaseReceipt receipt;
			if (unityIAPReceipt == null || !StoreController.sIssuedReceipts.TryGetValue(unityIAPReceipt, out receipt))
			{
				throw new IAPSecurityException("Receipt was not signed by the store");
			}
			return new IPurchaseReceipt[] { receipt };
		}
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return System.Text.Encoding.UTF8.GetBytes("stand-in Google Play public key");
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return System.Text.Encoding.UTF8.GetBytes("stand-in Apple root certificate");
		}
	}
}
