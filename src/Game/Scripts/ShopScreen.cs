/*
 * Builds a buy button for each of the four gem packages. OnBuy checks the connection and store
 * readiness, subscribes PurchaseCallback and then starts the purchase. The callback unsubscribes
 * itself and shows a success or error window, and OnDestroy unsubscribes too. Back fades out and
 * shows the game world, and the tween's end goes to the map view.
 */
using UnityEngine;

public class ShopScreen : GameScreen
{
	public TweenAlpha m_FadeOutTween;
	public UIGrid m_ButtonGrid;

	static readonly EProducts[] sGemPackages = { EProducts.GemPackage_Small, EProducts.GemPackage_Medium, EProducts.GemPackage_Large, EProducts.GemPackage_XtraLarge };

	public override void Start()
	{
		base.Start();

		if (ScreenSystem.GetUIRoot() == null)
		{ return; }

		ScreenSystem.ShowTopAndBottomMenu(true);
		GameWorld.Show(false);
		ScreenSystem.ShowBackground(true);
		BottomMenu.SetScreenName(Localization.Get("Shop"));

		foreach (EProducts product in sGemPackages)
		{
			GameObject go = NGUITools.AddChild(m_ButtonGrid.gameObject, Resources.Load("UIElements/ShopButton") as GameObject);
			// Each button is named after its product, so it can be found by that name, e.g.
			// "GemPackage_Medium".
			go.name = product.ToString();
			ShopButton button = go.GetComponent<ShopButton>();
			button.Init(product);
			// Gem amounts are shown with group separators, e.g. 1200 as "1,200" in an English
			// culture.
			button.m_PackageGemAmountLabel.text = Gameplay.GetGemPackageSize(product).ToString("N0");
		}
		m_ButtonGrid.Reposition();
	}

	public void OnBuy(ShopButton button)
	{
		if (!Gameplay.Instance.AreWeOnline() || !IAPSystem.IsInitialized())
		{
			ScreenSystem.ShowConfirmationWindow(Localization.Get("NoInternetConnection"), Localization.Get("SorryNoInternetConnection"), false);
			return;
		}

		// The listener is added before the purchase starts, so a result reported during
		// PurchaseProduct still reaches it.
		IAPSystem.m_IAPResultListeners.AddListener(PurchaseCallback);
		IAPSystem.PurchaseProduct(button.m_Product);
	}

	void PurchaseCallback(EProducts product, bool successful, string message)
	{
		IAPSystem.m_IAPResultListeners.RemoveListener(PurchaseCallback);

		if (successful)
		{
			ScreenSystem.ShowConfirmationWindow(Localization.Get("Shop_PurchaseSuccessful"), Localization.Get("Shop_GemsAdded_XX").Replace("XX", Gameplay.GetGemPackageSize(product).ToString("N0")), false);
		}
		else
		{
			ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), message, false);
		}
	}

	void OnDestroy()
	{
		IAPSystem.m_IAPResultListeners.RemoveListener(PurchaseCallback);
	}

	public void GoToNextScreen()
	{
		ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.MapView);
	}

	public override void OnBack()
	{
		ScreenSystem.CloseOpenWindows();

		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();

		// The game world is shown at once, before the fade-out finishes.
		GameWorld.Show(true);
	}
}
