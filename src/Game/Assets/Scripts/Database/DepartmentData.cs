/*
 * Definition, edited in the Inspector, of one location type: icon name, prices, whether production
 * needs recipes and the starting building count; Database looks entries up by m_DepartmentType.
 */
using UnityEngine;

public class DepartmentData : MonoBehaviour {

    // General
    [Header("General")]
    public Database.LocationTypes m_DepartmentType;
    public string m_DepartmentIcon;

    // Prices
    [Header("Prices")]
    public int m_DepartmentPrice;
    public int m_BuildingPrice;
    public int m_MachinePrice;

    // Product
    [Header("Product")]
    public bool m_RequiresRecipes;

    // Buildings
    [Header("Buildings")]
    public int m_DefaultBuildingCount = 1;
}
