/*
 * Shows a money amount placed at another widget's position, at 1.5 times that widget's height, and
 * destroys itself when FadedOut is called.
 */
using UnityEngine;

public class MoneyPopup : MonoBehaviour
{
	public UIWidget m_Widget;
	public UILabel m_Value;

	public void Init ( int fValue, GameObject position )
	{
		m_Widget.height = (int)( position.GetComponent<UIWidget>().height * 1.5f );
		gameObject.transform.position = position.transform.position;
		m_Value.text = Gameplay.FormatMoneyString( (ulong)fValue, false );
	}

	public void FadedOut ()
	{
		NGUITools.Destroy( gameObject );
	}
}
