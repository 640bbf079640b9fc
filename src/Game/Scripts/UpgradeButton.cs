/*
 * Builds an upgrade panel: AddEntry puts a copy of the entry prefab under the entry table and
 * fills it, while Init sets the title and repositions the table, laying out the entries added
 * before it.
 */
using UnityEngine;

public class UpgradeButton : MonoBehaviour
{
	public UIWidget m_Container;
	public UILabel m_TitleLabel;
	public UITable m_EntryTable;

	public void AddEntry(string spriteName, string name, string text)
	{
		UpgradeEntry entry = NGUITools.AddChild(m_EntryTable.gameObject,
			Resources.Load("UIElements/UpgradeEntry") as GameObject).GetComponent<UpgradeEntry>();
		entry.Init(spriteName, name, text);
	}

	public void Init(string title)
	{
		m_TitleLabel.text = title;
		m_EntryTable.Reposition();
	}
}
