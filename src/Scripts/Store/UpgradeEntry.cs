/*
 * Displays one entry by writing a sprite name and two strings into the sprite and labels assigned
 * to it.
 */
using UnityEngine;

public class UpgradeEntry : MonoBehaviour
{
    public UIWidget m_Container;
    public UISprite m_Icon;
    public UILabel m_EntryName;
    public UILabel m_EntryValues;

    /// <summary>
    /// Leaves m_Container untouched; the three fields it uses must be assigned before the call.
    /// </summary>
    public void Init(string spriteName, string name, string text)
    {
        m_Icon.spriteName = spriteName;
        m_EntryName.text = name;
        m_EntryValues.text = text;
    }
}
