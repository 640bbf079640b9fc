/*
 * Holds one location's buildings as Building components on child objects, indexed by creation
 * order, and moves their state to and from SaveGame.LocationData by that index. Load must run
 * first, since it sets the location type that AddSlot gives each new building. Save sizes the
 * saved list to the building count before each building writes its own entry.
 */
using UnityEngine;
using System.Collections.Generic;

// A production location: its buildings live on child objects
public class Location : MonoBehaviour
{
    private Database.LocationTypes m_LocationType = Database.LocationTypes.None;
    private List<Building> m_Buildings = new List<Building>();

    // Creates the buildings from the saved data, or the default count when there is none
    public void Load(Database.LocationTypes location, SaveGame.LocationData locationData)
    {
        m_LocationType = location;
        int count = locationData.buildingData.Count;
        // With no saved buildings, the database's default count is created. Those buildings are
        // only initialised, with nothing loaded into them.
        if (count == 0)
        {
            count = Database.Instance.GetDefaultBuildingCount(location);
        }

        for (int i = 0; i < count; ++i)
        {
            Building building = AddSlot();
            if (i < locationData.buildingData.Count)
            {
                building.Load(locationData, i);
            }
        }
    }

    public void Save(SaveGame.LocationData locationData)
    {
        // Grows or trims the saved list to match. For example, 5 saved entries and 3 buildings
        // removes 2 entries starting at index 3.
        while (locationData.buildingData.Count < m_Buildings.Count)
        {
            locationData.buildingData.Add(new SaveGame.BuildingData());
        }
        if (locationData.buildingData.Count > m_Buildings.Count)
        {
            locationData.buildingData.RemoveRange(m_Buildings.Count, locationData.buildingData.Count - m_Buildings.Count);
        }

        for (int i = 0; i < m_Buildings.Count; ++i)
        {
            m_Buildings[i].Save(locationData, i);
        }
    }

    public Building AddSlot()
    {
        // The name and the Init index both use the count before the add, giving Building_0,
        // Building_1 and so on.
        GameObject go = new GameObject("Building_" + m_Buildings.Count);
        go.transform.SetParent(transform);
        Building building = go.AddComponent<Building>();
        building.Init(m_LocationType, m_Buildings.Count);
        m_Buildings.Add(building);
        return building;
    }

    public Database.LocationTypes GetLocationType()
    {
        return m_LocationType;
    }

    public int GetSlotCount()
    {
        return m_Buildings.Count;
    }

    public Building GetBuilding(int index)
    {
        // Out-of-range indexes return null instead of throwing.
        if (index < 0 || index >= m_Buildings.Count)
        {
            return null;
        }
        return m_Buildings[index];
    }

    public int GetAutomationCount()
    {
        int count = 0;
        foreach (Building building in m_Buildings)
        {
            // Every building that is not manual counts as automated.
            if (!building.IsManual())
            {
                count++;
            }
        }
        return count;
    }

    public void AddProduct(Database.Products product, int count)
    {
        // Products go to Gameplay's shared stock, not to a per-location store.
        Gameplay.Instance.AddProduct(product, count);
    }

    public bool HasProductionErrors()
    {
        foreach (Building building in m_Buildings)
        {
            if (building.GetProductionError() != Building.EProductionError.None)
            {
                return true;
            }
        }
        return false;
    }

    public void UpdateProduction(float deltaTime)
    {
        foreach (Building building in m_Buildings)
        {
            building.UpdateProduction(deltaTime, this);
        }
    }
}
