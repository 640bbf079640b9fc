/*
 * Runs the tutorial popup. Init builds the localization keys from the tutorial id's name, and only
 * the first tutorial also starts a help arrow on the map view.
 */
using UnityEngine;

public class TutorialWindow : MonoBehaviour {

	public enum ETutorialID {
		None,
		Tut_01_WorldMap,
		Tut_02_SelectLogs,
		Tut_03_ManualProduction,
		Tut_04_FirstSell,
		Tut_05_Automate,
		Tut_06_Boosts,
		Tut_07_SpeedUpAutomation
	}

	/// <summary>
	/// These are the targets a help arrow can point at. TipsManagement receives them.
	/// </summary>
	public enum EHelpArrowTargetId {
		None,
		Lumberyard,
		LumberyardFirstBuilding,
		LumberyardFirstProduct,
		LumberyardBuildingInfoOKButton,
		LumberyardFirstBuildingManualButton,
		LumberyardBuildingInfoAutomateButton,
		Market,
		Castle,
		CastleBoostButton,
		BackButton
	}

	public UILabel m_HeadingLabel;
	public UILabel m_TextLabel;

	public void Init(ETutorialID id) {
		// Tut_02_SelectLogs reads the keys Tut_02_SelectLogs_Heading and Tut_02_SelectLogs_Text.
		m_HeadingLabel.text = Localization.Get(id.ToString() + "_Heading");
		m_TextLabel.text = Localization.Get(id.ToString() + "_Text");

		// The first tip starts the help arrows: to the Lumberyard on the world map
		if (id == ETutorialID.Tut_01_WorldMap) {
			TipsManagement.Instance.ShowHelpArrow(ScreenSystem.ScreenId.MapView, EHelpArrowTargetId.Lumberyard, id);
		}
	}

	public void OnClose() {
		ScreenSystem.ShowTutorialWindow(false);
	}
}
