/*
 * Shows one quick boost's icon, name (localized under its ID) and reward text. A click opens the
 * confirmation window for that boost.
 */
using UnityEngine;

public class QuickBoostButton : MonoBehaviour
{
    public UISprite m_Icon;
    public UILabel m_NameLabel;
    public UILabel m_DescriptionLabel;

    private QuickBoost m_Boost;

    public void Init(QuickBoost boost)
    {
        m_Boost = boost;
        m_Icon.spriteName = boost.GetBoostIcon();
        m_NameLabel.text = Localization.Get(boost.m_ID);
        m_DescriptionLabel.text = boost.GetRewardDescription(boost);
    }

    public void OnClick()
    {
        ScreenSystem.ShowBoostConfirmationWindow(true, m_Boost);
    }
}
