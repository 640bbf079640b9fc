/*
 * Market screen that lists a sell button for each product that has had stock in storage and shows
 * storage usage with a coloured fill bar. Product buttons are created on demand from a Resources
 * prefab and then kept in m_AllProductButtons. Update polls money and storage every half second
 * and also redraws one frame after LockUpdate(false); LockUpdate(true) stops the product part of
 * the redraw. Start draws the display once and resets the scroll view a frame later.
 */
using UnityEngine;
using MEC;

public class MarketScreen : GameScreen {

	public TweenAlpha				m_FadeInTween			= null;
	public TweenAlpha				m_FadeOutTween			= null;

    [Header( "Storage" )]
	public UILabel					m_StorageUsageLabel		= null;
	public UIProgressBar			m_StorageFillBar		= null;
	public UAP_BaseElement			m_StorageSize_Access	= null;

	[Header( "Buy Storage Buttons" )]
	public UIButton					m_Buy50Button			= null;
	public UILabel					m_Buy50CostLabel		= null;
	public UIButton					m_Buy100Button			= null;
	public UILabel					m_Buy100CostLabel		= null;

	public TweenScale				m_Buy50NoMoneyTween		= null;
	public TweenScale				m_Buy100NoMoneyTween	= null;

	public UIButtonScale			m_Buy50Scale			= null;
	public UIButtonScale			m_Buy100Scale			= null;

	public UIScrollView				m_ScrollView			= null;
	public UIGrid					m_ProductGrid			= null;

	public BetterList<MarketProductButton> m_AllProductButtons = new BetterList<MarketProductButton>();

	private bool					m_Locked				= false;
	private bool					m_NeedsUpdate			= false;
	/// <summary>
	/// Counts down each frame. It starts at one second and is reset to half a second after each
	/// poll.
	/// </summary>
	private float					m_PriceRecheckTimer		= 1f;

	private ScreenSystem.ScreenId   m_NextScreen 			= ScreenSystem.ScreenId.None;

	public static MarketScreen Instance = null;

	public override void Start() {
		base.Start();

		// Instance is set before the UI-root check, so it is assigned even when Start returns
		// early.
		Instance = this;

		if( ScreenSystem.GetUIRoot() == null ) {
			// This should be the first frame of the game, and not be hit again.
			return;
		}
		
		ScreenSystem.ShowTopAndBottomMenu( true);

		UpdateMoneyAndStorageDisplay();

		GameWorld.Show(false);
		ScreenSystem.ShowBackground( false );
		BottomMenu.SetScreenName(Localization.Get("City"));
		Timing.RunCoroutine(_ResetScrollView());
	}

	void UpdateBuyStorageButtons(){
		
	}

	public override void Open() {}

	public void GoToNextScreen() {
		ScreenSystem.SwitchToScreen( m_NextScreen );
	}

	public override void OnBack() {
		ScreenSystem.CloseOpenWindows();

		m_NextScreen = ScreenSystem.ScreenId.MapView;

		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();

		GameWorld.Show( true );
	}

	public void UpdateMoneyAndStorageDisplay() {
		UpdateBuyStorageButtons();
		UpdateStorage();

		// Ignore updates if locked.
		if( m_Locked ) {
			return;
		}
		
		int count = Database.sProductCount;

		for( int i = 0; i < count; i++ ) {
			Database.Products product = (Database.Products)i;
			// Indices 0 to sProductCount minus one are cast straight to the product enum, and the
			// int cast truncates any fractional stock.
			int productCount = (int)( Gameplay.Instance.GetProductCountInStorage( product ) );

			// A button is created only when the product has stock. A product that never had stock
			// gets no button, while an existing button keeps updating after its stock falls to
			// zero.
			MarketProductButton button = GetProductButton( product, productCount > 0 );

			// Nothing to see here, move along.
			if( productCount == 0 && button == null ) {
				continue;
			}

			if( button == null ) {
				Debug.LogWarning( "There are " + productCount.ToString( "0" ) + " " + product + " in storage, but the code didn't create a button for the market place" );
				continue;
			}

			button.UpdateProductCount();
		}
	}

	private MarketProductButton GetProductButton( Database.Products product, bool addIfNotExists ) {
		// Linear search over the created buttons. Creation only happens after this search fails,
		// so each product gets at most one button.
		foreach( MarketProductButton button in m_AllProductButtons ) {
			if( button.m_Product == product ) {
				return button;
			}
		}

		if( addIfNotExists == false ) {
			return null;
		}

		MarketProductButton newButton = NGUITools.AddChild( m_ProductGrid.gameObject,
			Resources.Load("UIElements/MarketProductButton") as GameObject).GetComponent<MarketProductButton>();
		// Sized to the panel width and anchored on both sides so the button stretches with the
		// scroll view.
		newButton.m_Container.width = (int)m_ScrollView.panel.width;
		newButton.m_Container.leftAnchor.target = m_ScrollView.panel.transform;
		newButton.m_Container.rightAnchor.target = m_ScrollView.panel.transform;
		newButton.Init( product );
		m_AllProductButtons.Add( newButton );

		m_ProductGrid.Reposition();

		return newButton;
	}

	public void UpdateMarketButtons() {
		
	}

	System.Collections.Generic.IEnumerator<float> _ResetScrollView() {
		// Update a frame later.
		yield return 0f;

		if( m_AllProductButtons.size > 0 ) {
			m_ProductGrid.cellHeight = m_AllProductButtons[0].m_Container.height;
			m_ProductGrid.Reposition();
		}
		foreach( MarketProductButton button in m_AllProductButtons ) {
			// Each slider starts at zero and its thumb is made 1.25 times the slider height, so a
			// 40-pixel slider gets a 50-pixel thumb.
			button.m_SaleSlider.value = 0;
			button.m_SliderThumb.GetComponent<UIWidget>().height = (int)(button.m_SaleSlider.GetComponent<UIWidget>().height*1.25f);
		}

		m_ScrollView.RestrictWithinBounds(true);
		m_ScrollView.ResetPosition();

		m_ProductGrid.Reposition();

		TipsManagement.Instance.OnMarketEntered(this);
	}
	
	public void BuyExtraStorage() {
		ScreenSystem.ShowBuyExtraStorageWindow( true );
	}

	public void SellAllProducts() {
		for( int i = 0; i < m_AllProductButtons.size; i++ ) {
			m_AllProductButtons[i].OnSellAll();
		}
	}

	public void BuyStorage_Small() {
		ulong money = Gameplay.Instance.GetMoney();
		uint cost = Gameplay.Instance.GetStoragePrice();

		// Money (ulong) is compared with the uint price. On a shortfall only the shake tween of
		// the 50 button plays.
		if( cost <= money ) {
			Gameplay.Instance.BuyStorage();
		} else {
			m_Buy50NoMoneyTween.enabled = true;
			m_Buy50NoMoneyTween.ResetToBeginning();
			m_Buy50NoMoneyTween.PlayForward();
		}
	}

	public void LockUpdate( bool locked ) {
		// If we're locked, no more updates.
		if( locked ) {
			m_Locked = true;
			m_NeedsUpdate = false;
		} else {
			// Tell Market Screen we need to update, but unlock the next frame.
			m_NeedsUpdate = true;
		}
	}

	private void Update() {
		m_PriceRecheckTimer -= Time.deltaTime;

		// On the first frame after LockUpdate(false), this drops the lock and does nothing else,
		// so the redraw happens a frame later.
		if( m_NeedsUpdate && m_Locked ) {
			m_Locked = false;
			return;
		}

		// Don't poll the values again for a little while.
		if( m_PriceRecheckTimer < 0 ) {
			// The timed poll also consumes any pending one-frame update, so the display is not
			// redrawn twice.
			m_NeedsUpdate = false;
			m_PriceRecheckTimer = 0.5f;
			UpdateMoneyAndStorageDisplay();
			return;
		}

		// One-frame updates. This somewhat fixes when UIButtons disable themselves
		// after the parent UIScrollView is dragging and then updates next frame.
		// Still doesn't resolve why, but it does prevent it.
		if( m_NeedsUpdate == true && m_Locked == false ) {
			m_NeedsUpdate = false;
			UpdateMoneyAndStorageDisplay();
		}
	}

	public void UpdateStorage() {
		// The fill fraction drives both the bar and its colour: up to 0.65 is green, up to 0.8
		// yellow, above that red. A fraction of 0.7 shows yellow.
		float fillAmount = Gameplay.Instance.GetStorageUsage() / Gameplay.Instance.GetStorage();
		
		m_StorageUsageLabel.text = Gameplay.Instance.GetStorageUsageString();
		m_StorageSize_Access.m_Text = Localization.Get("Accessibility_StorageSize") + " " + Gameplay.FormatMoneyString( (uint)Gameplay.Instance.GetStorage(), false );
		m_StorageFillBar.value = fillAmount;

		if( fillAmount <= 0.65f) {
			m_StorageFillBar.foregroundWidget.color = Color.green;
		} else if( fillAmount <= 0.8f) {
			m_StorageFillBar.foregroundWidget.color = Color.yellow;
		} else {
			m_StorageFillBar.foregroundWidget.color = Color.red;
		}
	}

}
