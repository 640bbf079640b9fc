/*
 * Per-location lists of building and automation prices, indexed by tier. Start stores the step
 * between the last two entries of each list. Lookups past the end extend the list linearly by that
 * step, and negative indices cost 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class DepartmentPriceTable : MonoBehaviour {

    public Database.LocationTypes m_Location;

    public List<int> m_BuildingPrices = new List<int>();
    /// <summary>
    /// Stays zero until Start runs, and for lists with fewer than two entries, in which case
    /// lookups past the end repeat the last price.
    /// </summary>
    int m_BuildingPrices_LastDelta;

    public List<int> m_AutomationPrices = new List<int>();
    int m_AutomationPrices_LastDelta;

    void Start()
    {
        // Pre-calc price delta
        m_BuildingPrices_LastDelta = 0;
        if (m_BuildingPrices.Count > 1)
        {
            m_BuildingPrices_LastDelta = m_BuildingPrices[m_BuildingPrices.Count - 1] - m_BuildingPrices[m_BuildingPrices.Count - 2];
        }

        // Pre-calc price delta
        m_AutomationPrices_LastDelta = 0;
        if (m_AutomationPrices.Count > 1)
        {
            m_AutomationPrices_LastDelta = m_AutomationPrices[m_AutomationPrices.Count - 1] - m_AutomationPrices[m_AutomationPrices.Count - 2];
        }        
    }

    /// <summary>
    /// Returns this so the caller can set the location and keep using the table in one expression;
    /// with no argument it sets None.
    /// </summary>
    public DepartmentPriceTable SetLocationType(Database.LocationTypes location = Database.LocationTypes.None)
    {
        m_Location = location;

        return this;
    }

    public float GetBuildingPrice(int index)
    {
        // Rewards first building for free
        if (index < 0)
        {
            return 0;
        }

        // if we go over the list of pre-changed prices, do some math
        if (index >= m_BuildingPrices.Count)
        {
            int lastIndex = m_BuildingPrices.Count - 1;
            // Prices 100, 150, 250 give a step of 100, so index 3 yields 250 + 1·100 = 350 and
            // index 4 yields 450.
            int diffIndex = 1 + index - m_BuildingPrices.Count;

            return m_BuildingPrices[lastIndex] + (diffIndex * m_BuildingPrices_LastDelta);
        }

        return m_BuildingPrices[index];
    }

    /// <summary>
    /// Same scheme as GetBuildingPrice, over the automation list with its own step.
    /// </summary>
    public float GetAutomationPrice(int index)
    {
        // Rewards first automation for free
        if (index < 0)
        {
            return 0;
        }

        // if we go over the list of pre-changed prices, do some math
        if (index >= m_AutomationPrices.Count)
        {
            int lastIndex = m_AutomationPrices.Count - 1;
            int diffIndex = 1 + index - m_AutomationPrices.Count;

            return m_AutomationPrices[lastIndex] + (diffIndex * m_AutomationPrices_LastDelta);
        }

        return m_AutomationPrices[index];
    }
}
