/*
 * Help popup that sets the header and activates the content page for a single topic. The Location,
 * Castle and Princess topics take their description from the location argument, while Homestead
 * uses fixed flavour text. Closing removes the blur and slides the window off before ScreenSystem
 * closes it.
 */
using UnityEngine;

public class HelpWindow : MonoBehaviour {
	public enum HelpTopic {
		NONE,
		WORLDMAP,
		CITY,
		CASTLE,
		/// <summary>
		/// The explicit 7 makes BUYLOCATION, LOCATION, PRINCESS and HOMESTEAD equal 7, 8, 9 and 10,
		/// and leaves 4 to 6 without a member.
		/// </summary>
		BUYLOCATION = 7,
		LOCATION,
		PRINCESS,
		HOMESTEAD,
	}

	public UIWidget m_MainContainer;
	public UILabel m_Header;
	public TweenPosition m_ClosingTween;
	public UILabel m_LocationDescription;

	[Header ("Help Content Pages")]
	public GameObject m_Content_WorldMap;
	public GameObject m_Content_BuyLocation;
	public GameObject m_Content_City;
	public GameObject m_Content_Location;
	public GameObject m_Content_Princess;
	public GameObject m_Content_Castle;
	public GameObject m_Content_Homestead;

	public void Init(HelpTopic topic, Database.LocationTypes location) {
		// For example, 1080 / 1.49 = 724.8, which is truncated to 724.
		m_MainContainer.height = (int) (ScreenSystem.GetUIRoot().activeHeight/ 1.49f);
		// Each topic is tested separately. NONE matches no test, so it leaves the header and all
		// pages as they are in the scene. The description label is set only for the Location,
		// Castle, Homestead and Princess topics.
		if(topic == HelpTopic.WORLDMAP) {
			m_Header.text = Localization.Get("WorldMap");
			NGUITools.SetActive(m_Content_WorldMap, true);
		}
		if(topic == HelpTopic.BUYLOCATION) {
			m_Header.text = Localization.Get("BuyLocations");
			NGUITools.SetActive(m_Content_BuyLocation, true);
		}
		if(topic == HelpTopic.CITY) {
			m_Header.text = Localization.Get("City");
			NGUITools.SetActive(m_Content_City, true);
		}
		if(topic == HelpTopic.LOCATION) {
			m_LocationDescription.text = Database.GetLocationDescription(location);
			m_Header.text = Database.GetLocationName(location);
			NGUITools.SetActive(m_Content_Location, true);
		}
		if(topic == HelpTopic.CASTLE) {
			m_LocationDescription.text = Database.GetLocationDescription(location);
			m_Header.text = Localization.Get("Castle");
			NGUITools.SetActive(m_Content_Castle, true);
		}
		if(topic == HelpTopic.HOMESTEAD) {
			m_LocationDescription.text = Localization.Get("FlavorText_Homestead");
			m_Header.text = Localization.Get("Homestead");
			NGUITools.SetActive(m_Content_Homestead, true);
		}
		if(topic == HelpTopic.PRINCESS) {
			m_LocationDescription.text = Database.GetLocationDescription(location);
			m_Header.text = Localization.Get("Princess");
			NGUITools.SetActive(m_Content_Princess, true);
		}
	}


	public void CloseWindow() {
		// The blur is removed when closing starts, not when the tween ends.
		ScreenSystem.BlurScreen(false);
		m_ClosingTween.to.y = -Screen.height * 2f;
		m_ClosingTween.enabled = true;
		m_ClosingTween.ResetToBeginning();
		m_ClosingTween.PlayForward();
	}
	
	public void CloseTweenDone() {
		ScreenSystem.CloseHelpWindow();
	}
}
