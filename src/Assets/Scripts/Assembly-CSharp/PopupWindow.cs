/*
 * Shows a heading and body text set through Init, and destroys its own game object when
 * OnCloseButton is called.
 */
using UnityEngine;

public class PopupWindow : MonoBehaviour
{
	public enum EImage
	{
		STOPWATCH
	}

	public UILabel m_Heading;
	public UILabel m_Text;
	public UITexture m_Image;

	public void Start ()
	{
	}

	public void Init ( string sHeader, string sText, EImage image )
	{
		m_Heading.text = sHeader;
		m_Text.text = sText;
	}

	public void OnCloseButton ()
	{
		NGUITools.Destroy( gameObject );
	}
}
