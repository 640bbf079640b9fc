using UnityEngine;

/// <summary>
/// Shows the boost in a slot and lets the player cancel it through that slot.
/// </summary>
public class BoostInfoWindow : MonoBehaviour 
{
	/// <summary>
	/// The main container
	/// </summary>
	public UIWidget m_MainContainer;

	/// <summary>
	/// The boost object whose data we are seeing
	/// </summary>
	private QuickBoost m_Boost;
	/// <summary>
	/// The image of the boost
	/// </summary>
	public UISprite m_BoostImage;
	/// <summary>
	/// The name of the boost
	/// </summary>
	public UILabel m_BoostName;
	/// <summary>
	/// The description of the boost
	/// </summary>
	public UILabel m_BoostDescription;
	/// <summary>
	/// Tween for closing the window
	/// </summary>
	public TweenPosition m_ClosingTween;

	/// <summary>
	/// The Boost slot object which has this particular boost 
	/// </summary>
	private QuickBoostSlot m_OwnerSlot;
    
    /// <summary>
    /// Load the boost info window with input data
    /// </summary>     
	/// <param item='boostSlot'>
	/// The Boost Slot object whose boost we are informing
	/// </param>
    public void InitBoostInfoWindow(QuickBoostSlot boostSlot)
    {
        //Get boost object
        m_Boost = boostSlot.GetQuickBoost();
		// The slot is kept because cancelling goes through the slot, not the boost.
		m_OwnerSlot = boostSlot;

		//Set image
		m_BoostImage.spriteName = m_Boost.GetBoostIcon();
		//Set description
		m_BoostDescription.text = m_Boost.GetRewardDescription( m_Boost);
		//Set name
		m_BoostName.text = Localization.Get( m_Boost.m_ID);

    }

    //--------------------------------------------------

    /// <summary>
    /// Closes the window
    /// </summary>
    public void CloseWindow()
    {   
        // Unlike the confirmation window, this close path clears the blur itself.
        ScreenSystem.BlurScreen(false);
        //Order main container to move out of screen.

        m_ClosingTween.to.y = -(Screen.height * 2);
        // The tween is enabled and rewound before playing so it always starts from the beginning.
        // CloseTweenDone then removes the window.
        m_ClosingTween.enabled = true;
        m_ClosingTween.ResetToBeginning();
        m_ClosingTween.PlayForward();                
    }

    //--------------------------------------------------


    /// <summary>
    /// Called by tween when its done.
    /// </summary>
    public void CloseTweenDone()
    {
        //destroy self
		ScreenSystem.ShowBoostInfoWindow(false);
    }

	//--------------------------------------------------

	/// <summary>
	/// Raises the cancel boost confirmed event.
	/// </summary>
	public void OnCancelBoostConfirmed()
	{
		//Cancel it
		m_OwnerSlot.CancelBoost();

		UAP_AccessibilityManager.Say("Boost canceled", true);

		//Close the window
		CloseWindow();
	}
    //--------------------------------------------------
}
