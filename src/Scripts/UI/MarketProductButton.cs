/*
 * Runs one product row on the market screen. Init sets the product's name and sprite, and
 * UpdateProductCount shows the stored count and the sale price. Sell sells through gameplay,
 * resets the slider and has MarketScreen refresh money and storage.
 */
using UnityEngine;

public class MarketProductButton : MonoBehaviour {

	public Database.Products m_Product;
	public UIWidget m_Container;
	public UISlider m_SaleSlider;
	public Transform m_SliderThumb;
	public Transform m_ArrowTargetSlider;
	public UISprite m_ProductSprite;
	public UILabel m_NameLabel;
	public UILabel m_CountLabel;
	public UILabel m_PriceLabel;

	public void Init(Database.Products product) {
		m_Product = product;
		name = "MarketProductButton_" + product;
		m_ProductSprite.spriteName = Database.Instance.GetProductSpriteName(product);
		m_NameLabel.text = Database.Instance.GetProductName(product);
		UpdateProductCount();
	}

	private int GetCount() {
		// The storage count is cast to int for the label and the sale amounts.
		return (int)Gameplay.Instance.GetProductCountInStorage(m_Product);
	}

	public void UpdateProductCount() {
		m_CountLabel.text = GetCount().ToString("N0");
		m_PriceLabel.text = Gameplay.FormatMoneyString(Database.Instance.GetProductSalePrice(m_Product), false);
	}

	public void OnSell() {
		int count = GetCount();
		if( count > 0 ) {
			// The slider fraction times the count, rounded and at least 1: with 10 stored and the
			// slider at 0.04, that gives 0.4, which rounds to 0 and is raised to 1.
			Sell(Mathf.Max(1, Mathf.RoundToInt(m_SaleSlider.value * count)));
		}
	}

	public void OnSellAll() {
		int count = GetCount();
		if( count > 0 ) {
			Sell(count);
		}
	}

	private void Sell(int count) {
		Gameplay.Instance.SellProduct(m_Product, count);
		m_SaleSlider.value = 0;

		MarketScreen.Instance.UpdateMoneyAndStorageDisplay();
	}
}
