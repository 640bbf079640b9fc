/*
 * Holds a shop package's product and, on Init, shows that product's price from IAPSystem on the
 * price label.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour
{
	public UILabel m_PackageGemAmountLabel;
	public UILabel m_PackagePriceLabel;
	public UISprite m_PackageSprite;

	public EProducts m_Product;

	public void Init(EProducts product)
	{
		m_Product = product;
		m_PackagePriceLabel.text = IAPSystem.GetProductPrice(product);
	}
}
