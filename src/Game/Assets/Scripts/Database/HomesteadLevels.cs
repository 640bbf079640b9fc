/*
 * One homestead level's three required products and amounts; its gem price is 25 per level, and
 * never less than 25.
 */
using UnityEngine;

public class HomesteadLevels : MonoBehaviour {

    public int m_Level = -1;
    public uint m_GemPrice {
        get {
            if (m_Level < 1)
                return 25;
            return (uint)(25 * m_Level);
        }
    }

    public int[] m_ProductCount = new int[3];
    public Database.Products[] m_Products = new Database.Products[3];
    
}
