/// <summary>
/// Button for buying/entering a department.
/// </summary>

using UnityEngine;

public class DepartmentButton : MonoBehaviour {

	public UITexture m_DepartmentIcon;
	public UILabel m_DepartmentName;
	public UIWidget m_Container;	// using this to disable/enable the button so it cannot be used/clicked. 


	/// <summary>
	/// This only logs the click; no purchase or entry happens here.
	/// </summary>
	public void OnButtonClick() {
		Debug.Log("Department clicked!");
	}
}
