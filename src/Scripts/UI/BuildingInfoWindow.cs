/*
 * Runs a building's product window. Init creates one button per product of the location's
 * department, shows the building's current product and fills in the automation prices. Picking a
 * product with an owned recipe selects it on the building. Picking one with an unowned recipe only
 * shows that recipe's price, and OnBuyRecipe then buys it. Automation and closing both refresh the
 * location screen's state. TipsManagement is told when the window opens, when a product is
 * selected and when the window closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingInfoWindow : MonoBehaviour {

	public UILabel m_HeadingLabel;
	public UILabel m_ProductNameLabel;
	public UIGrid m_ProductGrid;
	public UILabel m_RecipePriceLabel;
	public UILabel m_AutomatePriceLabel;
	public UILabel m_AutomateGemPriceLabel;
	public UIButton m_AutomateButton;
	public UIButton m_AutomateGemsButton;
	public TweenScale m_NoMoneyTween;
	public UIPlaySound m_ErrorSound;

	public Transform m_ArrowTarget_FirstProduct;
	public Transform m_ArrowTarget_OKButton;
	public Transform m_ArrowTarget_Automate;

	private Building m_Building;
	private Database.LocationTypes m_LocationType;
	/// <summary>
	/// This is the product currently shown whose recipe is not owned. None means there is nothing
	/// to buy, and OnBuyRecipe does nothing.
	/// </summary>
	private Database.Products m_RecipeProduct = Database.Products.None;
	private List<BuildingProductButton> m_ProductButtons = new List<BuildingProductButton>();

	public void Init(Location location, Building building) {
		m_Building = building;
		m_LocationType = location.GetLocationType();

		m_HeadingLabel.text = Database.GetLocationName(m_LocationType);

		GameObject prefab = Resources.Load("UIElements/BuildingProductButton") as GameObject;
		foreach( Database.Products product in Database.Instance.GetProductListForDepartment(m_LocationType) ) {
			BuildingProductButton button = NGUITools.AddChild(m_ProductGrid.gameObject, prefab).GetComponent<BuildingProductButton>();
			button.name = "BuildingProductButton_" + product;
			// Each button gets its state code and the building's current product.
			button.Init(product, OnProductButton, GetProductState(product), building.GetProduct());
			m_ProductButtons.Add(button);
		}
		m_ProductGrid.Reposition();

		if( m_ProductButtons.Count > 0 ) {
			// This replaces the inspector-assigned target with the first product button, so help
			// arrows can point at it.
			m_ArrowTarget_FirstProduct = m_ProductButtons[0].transform;
		}

		ShowProduct(building.GetProduct());
		UpdateAutomation();

		TipsManagement.Instance.OnBuildingInfoWindowOpened(this, m_LocationType);
	}

	// 0 owned, 1 recipe to buy, 2 secret while an ingredient's location is not owned
	private int GetProductState(Database.Products product) {
		// An owned recipe is state 0 before any ingredient is checked. After that, the first
		// ingredient whose producing location is not owned gives 2. A null ingredient list, or a
		// list whose locations are all owned, gives 1.
		if( Gameplay.Instance.OwnsRecipe(product) ) {
			return 0;
		}

		List<Database.Products> ingredients = Database.Instance.GetIngredientsForProduct(product);
		if( ingredients != null ) {
			foreach( Database.Products ingredient in ingredients ) {
				if( !Gameplay.Instance.OwnsLocation(Database.Instance.GetProductLocation(ingredient)) ) {
					return 2;
				}
			}
		}
		return 1;
	}

	private void ShowProduct(Database.Products product) {
		m_ProductNameLabel.text = product == Database.Products.None ? Localization.Get("No_Product_Selected") : Database.Instance.GetProductName(product);

		// Locked means a real product whose recipe is not owned; None is never locked.
		bool locked = product != Database.Products.None && !Gameplay.Instance.OwnsRecipe(product);
		m_RecipeProduct = locked ? product : Database.Products.None;
		NGUITools.SetActive(m_RecipePriceLabel.gameObject, locked);
		if( locked ) {
			m_RecipePriceLabel.text = Gameplay.FormatMoneyString(Database.Instance.GetProductRecipePrice(product), false);
		}
	}

	private void OnProductButton(Database.Products product) {
		ShowProduct(product);

		// Only an owned recipe changes the building's product. An unowned one stays on display
		// with its price.
		if( Gameplay.Instance.OwnsRecipe(product) ) {
			m_Building.SelectProduct(product);
			TipsManagement.Instance.OnProductSelected(this, m_LocationType, product);
		}
	}

	public void OnBuyRecipe() {
		if( m_RecipeProduct == Database.Products.None ) {
			return;
		}

		if( !Gameplay.Instance.BuyRecipe(m_RecipeProduct) ) {
			NoMoneyFeedback("Accessibility_NotEnoughGold");
			return;
		}

		// After the purchase every button's state is recomputed, because the new recipe can change
		// more than the bought product's own button. Then the bought product is selected.
		foreach( BuildingProductButton button in m_ProductButtons ) {
			button.SetButtonState(GetProductState(button.m_Product));
		}
		OnProductButton(m_RecipeProduct);
	}

	public void OnAutomate() {
		Automate(false);
	}

	public void OnAutomateForGems() {
		Automate(true);
	}

	private void Automate(bool withGems) {
		// Only a manual building can be automated; otherwise the click does nothing.
		if( !m_Building.IsManual() ) {
			return;
		}

		if( !Gameplay.Instance.AutomateBuilding(m_LocationType, m_Building, withGems) ) {
			NoMoneyFeedback(withGems ? "NotEnoughGems" : "Accessibility_NotEnoughGold");
			return;
		}

		UpdateAutomation();
	}

	private void UpdateAutomation() {
		m_AutomatePriceLabel.text = Gameplay.FormatMoneyString(Database.Instance.GetAutomationPrice(m_LocationType), false);
		m_AutomateGemPriceLabel.text = Database.Instance.GetAutomationPrice_Gems(m_LocationType).ToString("0");
		// Both automate buttons turn off once the building is no longer manual.
		m_AutomateButton.isEnabled = m_Building.IsManual();
		m_AutomateGemsButton.isEnabled = m_Building.IsManual();
	}

	private void NoMoneyFeedback(string textKey) {
		m_NoMoneyTween.enabled = true;
		m_NoMoneyTween.ResetToBeginning();
		m_NoMoneyTween.PlayForward();
		m_ErrorSound.Play();
		UAP_AccessibilityManager.Say(Localization.Get(textKey), true, true, UAP_AudioQueue.EInterrupt.Elements);
	}

	public void OnOK() {
		ScreenSystem.ShowBuildingInfoWindow(false);
		TipsManagement.Instance.OnBuildingInfoWindowClosed(m_LocationType);

		GameObject screen = ScreenSystem.GetCurrentScreen();
		LocationScreen locationScreen = screen != null ? screen.GetComponent<LocationScreen>() : null;
		// After the window closes, the location screen, if it is the current one, refreshes each
		// building's production info and its stats.
		if( locationScreen != null ) {
			foreach( BuildingButton button in locationScreen.m_AllBuildings ) {
				button.UpdateProductionInfo();
			}
			locationScreen.UpdateLocationStats();
		}
	}
}
