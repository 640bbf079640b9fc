/*
 * Copies a product sprite's size, position and sprite name into a popup, spins it one full turn in
 * a random direction, drifts it sideways each frame, and destroys it on FadedOut.
 */
using System;
using UnityEngine;

public class ProductPopup : MonoBehaviour
{
	public UISprite m_ProductTexture;
	public UIWidget m_Widget;
	public TweenRotation m_RotationTween;

	private float m_Direction;
	private Vector3 m_RotationVector = new Vector3( 0f, 0f, 0f );
	private Vector3 m_SideMovement = new Vector3( 0f, 0f, 0f );

	public void Init ( UISprite texture )
	{
		UIWidget sourceWidget = texture.GetComponent<UIWidget>();
		m_Widget.width = sourceWidget.width;
		m_Widget.height = sourceWidget.height;
		m_Widget.transform.position = sourceWidget.transform.position;
		m_ProductTexture.spriteName = texture.spriteName;
		// The integer Range excludes its maximum, so this yields 0 or 1, giving each spin
		// direction even odds.
		if ( UnityEngine.Random.Range( 0, 2 ) == 1 )
		{
			m_RotationVector.z = 360f;
		}
		else
		{
			m_RotationVector.z = -360f;
		}
		m_RotationTween.to = m_RotationVector;
		m_SideMovement = m_Widget.transform.position;
		m_Direction = UnityEngine.Random.Range(-0.5f, 0.5f);
	}

	public void Update ()
	{
		m_SideMovement = m_Widget.transform.position;
		// Drift scales by frame time, so a direction of 0.5 moves the widget 0.5 world units per
		// second along x.
		m_SideMovement.x += m_Direction * Time.deltaTime;
		m_Widget.transform.position = m_SideMovement;
	}

	public void FadedOut ()
	{
		NGUITools.Destroy( gameObject );
	}
}
