using UnityEngine;

#if UNITY_ANALYTICS
using UnityEngine.Analytics;
#endif

using UnityEngine.Events;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

[Serializable]
public class IAPResultCallback : UnityEvent<EProducts, bool, string>
{
	
}

public class IAPSystem : MonoBehaviour, IStoreListener
{
	// statics
	private static IAPSystem instance = null;
	public static IAPResultCallback m_IAPResultListeners = new IAPResultCallback();
	// Temp until Wallet refactoring!
	public static bool Temp_Adfree_Helper_JalnenixDontUse = false;
	public static bool Temp_HasWelcomeOffer_Helper_JalnenixDontUse = false;

	public bool m_DebugMode = false;
	public bool m_DebugOutput = false;
	[SerializeField] bool m_UseReceiptVerification = true;

	private ProductCatalog catalog = null;

	protected IStoreController controller;
	protected IExtensionProvider extensions;

	private bool m_ReinitNeeded = false;
	
	//################################################################################################################
	[Serializable]
	public class ReceiptData
	{
		public string Store;
		public string TransactionID;
		public string Payload;
	}
	
	[Serializable]
	public class AndroidPayloadData
	{
		public string json;
		public string signature;
	}
	
	//################################################################################################################
	
	void Awake()
	{
		if (instance != null && instance != this) 
		{
			DestroyImmediate(gameObject);
			return;
		}

		instance = this;
		
		DontDestroyOnLoad(gameObject);
		InitStore();
	}
	
	public static IAPSystem Instance
	{
		get
		{
			return instance;
		}
	}
	
	//################################################################################################################
	// Core Functions
	
	public void InitStore()
	{
		var module = StandardPurchasingModule.Instance();
		module.useFakeStoreUIMode = m_DebugMode ? FakeStoreUIMode.DeveloperUser : FakeStoreUIMode.StandardUser;
		
		// Begin to configure our connection to Purchasing
		var builder = ConfigurationBuilder.Instance(module); 

		// Don't use the Microsoft mock billing system
		builder.Configure<IMicrosoftConfiguration>().useMockBillingSystem = false;

		// load ist from product catalog asset
		catalog = ProductCatalog.LoadDefaultCatalog();
		
		IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog);
		
		Log("Attempting to initialize Unity purchasing module");
		UnityPurchasing.Initialize(this, builder);	// let's roll!
	}
	
	//--------------------------------------------------------------
	
	public static bool IsInitialized()
	{
		// Only say we are initialized if the store controller is set.
		
		if (instance == null)
		{
			return false;
		}
		
		if (instance.controller == null)
		{
			return false;
		}
		
		return true;
	}
	
	//--------------------------------------------------------------
	
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		Log("IAP system successfully initialized");

		// save for later
		this.controller = controller;
		this.extensions = extensions;
		
		// Sign up for Apple deferred purchase callback
		extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnDeferred);

		foreach (var prod in controller.products.all) 
		{
			Log("### " + prod.definition.id);
			Log("### " + prod.metadata.localizedTitle);
			Log("### " + prod.metadata.localizedDescription);
			Log("### " + prod.metadata.localizedPriceString);
		}
	}
	
	//--------------------------------------------------------------
	
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		// Unity IAP could not init your store, so it's useless
		// Purchasing failed to initialize
		Debug.LogError(string.Format("Purchasing failed to initialize. Reason: {0}", error.ToString()));
	}

	//--------------------------------------------------------------

	public bool HasProductInCatalog(string productID)
	{
		return GetProduct(productID) != null;
	}

	//--------------------------------------------------------------

	public Product GetProduct(string productID)
	{
		if (controller != null && controller.products != null && !string.IsNullOrEmpty(productID)) 
		{			
			Product product = controller.products.WithID(productID);
			return product;
		}

		return null;
	}

	//--------------------------------------------------------------
	
	public static string GetProductPrice(EProducts productID)
	{
		if (instance == null)
		{
			Debug.LogError("IAP system not initialized");
			return "...";
		}
		
		var product = instance.GetProduct(GetProductID(productID));
		
		if (product == null)
		{
			Debug.LogError("Unknown product " + productID);
			return "...";
		}
		
		return product.metadata.localizedPriceString;
	}
	
	//--------------------------------------------------------------
	
	public static void PurchaseProduct(EProducts productID)
	{
		if (instance == null)
		{
			Debug.LogError("Purchase failed because IAP system was not initialized correctly");
			m_IAPResultListeners.Invoke(productID, false, "Purchase failed because IAP system was not initialized correctly");
			return;
		}
		
		instance.InitiatePurchase(productID);
	}
	
	public void InitiatePurchase(EProducts productID)
	{
		if (controller == null)
		{
			Debug.LogError("Purchase failed because IAP system was not initialized correctly");
			m_IAPResultListeners.Invoke(productID, false, "Purchase failed because IAP system was not initialized correctly");
			return;
		}

		string IAP_Store_ProductIdentifier_Ongame = GetProductID(productID);
		if (HasProductInCatalog(IAP_Store_ProductIdentifier_Ongame) == false)
		{
			Debug.LogError("Purchase failed because IAP id is not in catalog");
			m_IAPResultListeners.Invoke(productID, false, "Purchase failed because IAP id is not in catalog");
			return;
		}
		
		Log("Attempting to purchase '" + IAP_Store_ProductIdentifier_Ongame + "'");

		UAP_AccessibilityManager.Say ("Please resume TalkBack to complete your transaction.", false, true, UAP_AudioQueue.EInterrupt.Elements);
		controller.InitiatePurchase(IAP_Store_ProductIdentifier_Ongame);
	}
	
	//--------------------------------------------------------------
	
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// DEBUG
		if (e != null && e.purchasedProduct != null && e.purchasedProduct.definition != null)
		{
			Log ("Purchase of " + e.purchasedProduct.definition.id + " successful. Now performing receipt validation.");
		}
		else
		{
			Log ("ProcessPurchase called, but parameter isn't valid");
		}

		bool unlock = true;
		
		//----------------------------------------------------------
		// Receipt Validation

		if (e.purchasedProduct.receipt.Length == 0)
		{
			Debug.LogError("No purchase receipt included");
			m_IAPResultListeners.Invoke(GetProductID(e.purchasedProduct.definition.id), false, "No purchase receipt included");
			return PurchaseProcessingResult.Complete;	// Validation complete (failed but what can we do here?)
		}
		else
		{
			Log("Receipt: " + e.purchasedProduct.receipt);
		}
		
		if (m_UseReceiptVerification == true)
		{
			// Prepare the validator with the secrets we prepared in the Editor
			// obfuscation window.
			var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
			                                           AppleTangle.Data(),
			                                           Application.identifier);
			
			try
			{
				// On Google Play, result has a single product ID.
				// On Apple stores, receipts contain multiple products.
				
				Log("Asking validator to validate receipt");
				IPurchaseReceipt[] pieces = validator.Validate(e.purchasedProduct.receipt);
				
				// For informational purposes, we list the receipt(s)
				Log("Receipt is valid. Contents: " + pieces.Length.ToString("0") + " entries.");

				// assume an invalid unless we find a corresponding entry in the valid list
				unlock = false;

				// check if current product is among the receipt(s)
				foreach (IPurchaseReceipt p in pieces)
				{
					if (e.purchasedProduct.definition.id.CompareTo(p.productID) == 0)
					{
						unlock = true;
					}

					Log(p.productID);
					Log(p.purchaseDate.ToShortDateString());
					Log(p.transactionID);
				}
			}
			catch (IAPSecurityException)
			{
				Log("Invalid receipt, not unlocking content");
				unlock = false;
			}			
		}

		//----------------------------------------------------------
		// Unlock content
		
		if (unlock)
		{
			// Unlock the appropriate content here
			
			Log("Applying purchased product");
			m_IAPResultListeners.Invoke(GetProductID(e.purchasedProduct.definition.id), true, 
			                                      string.Empty);
			
			if (GetProductID(e.purchasedProduct.definition.id) == EProducts.AdFreeBoosts)
			{
				Log("Unlocking Ad free Boosts");
				Temp_Adfree_Helper_JalnenixDontUse = true;
				Gameplay.OnAdFreeBoostsPurchased();
			}
			
			if (GetProductID(e.purchasedProduct.definition.id) == EProducts.WelcomeOffer)
			{
				Log("Unlocking Welcome Offer");
				Temp_HasWelcomeOffer_Helper_JalnenixDontUse = true;
				if (SaveGame.saveGame != null)
				{
					if (SaveGame.saveGame.playerData_LowFrequency != null)
					{
						if (SaveGame.saveGame.playerData_LowFrequency.m_UsedWelcomeOffer != 1)
						{
							SaveGame.saveGame.playerData_LowFrequency.m_UsedWelcomeOffer = 1;
							SaveGame.saveGame.playerData_LowFrequency.Save();
						}
					}
				}
			}
		}
		else
		{
			m_IAPResultListeners.Invoke(GetProductID(e.purchasedProduct.definition.id), false, "Purchase Invalid, Receipt Verification Failed");
		}

		//----------------------------------------------------------

		// Indicate we have handled this purchase, we will not be informed of it again.		
		return PurchaseProcessingResult.Complete;
	}

	//--------------------------------------------------------------

	public void OnPurchaseFailed (Product product, PurchaseFailureReason reason)
	{
		Debug.LogError("Purchase of " + product.definition.id + " failed: " + reason.ToString());
		m_IAPResultListeners.Invoke(GetProductID(product.definition.id), false, reason.ToString());
	}
	
	//--------------------------------------------------------------

	private void OnDeferred(Product item)
	{
		Log("Purchase deferred: " + item.definition.id);
		m_IAPResultListeners.Invoke(GetProductID(item.definition.id), false, "Purchase deferred, awaiting approval");
	}

	//--------------------------------------------------------------
	
	private static string GetProductID(EProducts product)
	{
		switch (product)
		{
		case EProducts.AdFreeBoosts:
			return "adfreeboosts";
			
		case EProducts.GemPackage_Small:
			return "gempackage_small";
		case EProducts.GemPackage_Medium:
			return "gempackage_medium";
		case EProducts.GemPackage_Large:
			return "gempackage_large";
		case EProducts.GemPackage_XtraLarge:
			return "gempackage_xtralarge";
		
		case EProducts.WelcomeOffer:
			return "welcomeoffer_firsttimebuyers";
		}
		
		return "<unknown product: " + product + ">";
	}
	
	private static EProducts GetProductID(string product)
	{
		for (int i = 0; i < 7; i++)
		{
			if (GetProductID((EProducts)i).CompareTo(product) == 0)
			{
				return (EProducts)i;
			}
		}
		
		return EProducts.Invalid;	// invalid
	}
	//--------------------------------------------------------------

	/// <summary>
	/// Manual restoring of purchases is only needed on iOS. Android and PC both auto-restore as part
	/// of the login process, so this only reports that to the listeners.
	/// </summary>
	public static void RestorePurchases()
	{
		m_IAPResultListeners.Invoke(EProducts.Invalid, false, "Manual restoring of purchases only needed on iOS.");
	}
	
	//--------------------------------------------------------------
	
	private static void Log(string message)
	{
		if (instance != null && instance.m_DebugOutput == false)
		{
			return;
		}
		
		Debug.Log("[IAP System] " + message);
	}


}
