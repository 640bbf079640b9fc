/*
 * Help arrow placed at a position and rotated to point at an angle. Hide fades it out, and
 * RemoveArrow destroys its object.
 */
using UnityEngine;

public class HelpArrow : MonoBehaviour {
	public UIWidget m_Container;
	public UIWidget m_RotationWidget;
	public UIWidget m_Arrow;
	public TweenAlpha m_FadeIn;
	public TweenAlpha m_FadeOut;
	public Vector2 m_CenterPos = new Vector2(0f,0f);
	public float m_PointAtAngle;

	public void Init(Vector2 pos, float angle) {
		m_PointAtAngle = angle;
		m_CenterPos = pos;
		m_Container.transform.position = pos;
		// The angle is in degrees about the z axis, e.g. 90 turns the arrow a quarter turn
		// counterclockwise.
		m_RotationWidget.transform.rotation = Quaternion.Euler(0f,0f,angle);
	}

	public void Hide() {
		m_FadeOut.enabled = true;
		m_FadeOut.PlayForward();
	}

	public void RemoveArrow() {
		Destroy(this.gameObject);
	}
}
