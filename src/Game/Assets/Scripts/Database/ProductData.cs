/*
 * Definition, edited in the Inspector, of one product: sale, broker and recipe prices, owning
 * department, production time in seconds, icon name and ingredients; Database finds entries by
 * m_Product.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProductData : MonoBehaviour {
    public Database.Products m_Product;

    public int m_ProductSalePrice;
    public Database.LocationTypes m_Department;
    public bool m_NeedsRecipe;
    public int m_ProductBrokerPrice = 1000;
    public int m_RecipePrice;
    public int m_ProductionTime = 10;
    public string m_IconName = string.Empty;
    public List<int> m_IngredientCount = new List<int>();
    public List<Database.Products> m_Ingredients = new List<Database.Products>();
}
