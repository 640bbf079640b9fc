/*
 * Shows the refresh-all info text. It uses the first quest whose reward is RefreshAll for the
 * location stored in GameWorld.m_SelectedLocation, and that quest's description replaces XX.
 */
using UnityEngine;

public class RefreshAllInfoWindow : MonoBehaviour {

	public UILabel m_HeadingLabel;
	public UILabel m_TextLabel;

	public void Init() {
		m_HeadingLabel.text = Localization.Get("RefreshAll_Heading");
		m_TextLabel.text = Localization.Get("RefreshAll_Info");

		foreach( Quest quest in Database.Instance.GetQuests() ) {
			if( quest.m_RewardType == BoostBase.RewardType.RefreshAll && quest.m_AffectedDepartment == GameWorld.m_SelectedLocation ) {
				m_TextLabel.text = Localization.Get("RefreshAll_Quest_XX").Replace("XX", quest.GetQuestDescription());
				break;
			}
		}
	}

	public void OnClose() {
		ScreenSystem.ShowRefreshAllInfoWindow(false);
	}
}
