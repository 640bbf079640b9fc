/*
 * Runs a buy-building button for one location. Init stores the callback and location and shows the
 * price from Database. A click runs the callback only when the money covers the price; otherwise
 * it plays the no-money tween and sound and announces the shortage.
 */
using UnityEngine;

public class AddBuildingButton : MonoBehaviour
{
    public delegate void AddBuildingCallback();

    public UIWidget m_Container;
    public UILabel m_PriceLabel;
    public TweenScale m_NoMoneyTween;
    public UIPlaySound m_ErrorSound;

    private AddBuildingCallback m_Callback;
    private Database.LocationTypes m_Location;

    public void Init( AddBuildingCallback callback, Database.LocationTypes location )
    {
        m_Callback = callback;
        m_Location = location;
        UpdatePrice();
    }

    private uint GetPrice()
    {
        return (uint)Database.Instance.GetBuildingPrice( m_Location );
    }

    private void UpdatePrice()
    {
        m_PriceLabel.text = Gameplay.FormatMoneyString( GetPrice(), false );
    }

    public void OnClick()
    {
        // The price is equal to or below the money, so an exact amount is enough. The button only
        // checks; the callback does the buying.
        if( GetPrice() <= Gameplay.Instance.GetMoney() )
        {
            m_Callback();
            // Refreshed after the callback, so the label shows whatever price Database now gives
            // for this location.
            UpdatePrice();
        }
        else
        {
            m_NoMoneyTween.enabled = true;
            m_NoMoneyTween.ResetToBeginning();
            m_NoMoneyTween.PlayForward();
            m_ErrorSound.Play();
            UAP_AccessibilityManager.Say( Localization.Get( "Accessibility_NotEnoughGold" ), true, true, UAP_AudioQueue.EInterrupt.Elements );
        }
    }
}
