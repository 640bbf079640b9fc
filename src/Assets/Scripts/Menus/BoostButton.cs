/*
 * Shows one quick-boost slot each frame: a padlock when locked, an empty potion, or the active
 * boost's icon with its time left. EnableBoostButton sets the slot index and enabled state; until
 * it runs, the button shows as locked and ignores clicks. Clicking an empty slot stores its index
 * in BoostsScreen.CurrentSlotIndex and opens the Boosts screen; a filled slot opens its info
 * window.
 */
using UnityEngine;

public class BoostButton : MonoBehaviour
{
    public UIButton m_Button;
    public UISprite m_Icon;
    public UILabel m_TimeLabel;
    public GameObject m_LockedIcon;

    private bool m_Enabled = false;
    private int m_SlotIndex = 0;

    public void EnableBoostButton(bool enabled, int slotIndex)
    {
        m_Enabled = enabled;
        m_SlotIndex = slotIndex;
        m_Button.isEnabled = enabled;
        NGUITools.SetActive(m_LockedIcon, !enabled);
        UpdateDisplay();
    }

    public bool IsButtonEnabled()
    {
        return m_Enabled;
    }

    void Update()
    {
        UpdateDisplay();
    }

    private QuickBoostSlot GetSlot()
    {
        // A locked button, or one with no Gameplay, has no slot.
        if (!m_Enabled || Gameplay.Instance == null)
        {
            return null;
        }
        return Gameplay.Instance.m_BoostsAndUpgrades.GetBoostSlot(m_SlotIndex);
    }

    private void UpdateDisplay()
    {
        if (!m_Enabled)
        {
            m_Icon.spriteName = "icon_padlock";
            m_TimeLabel.text = Localization.Get("BoostSlot_Locked");
            return;
        }

        QuickBoostSlot slot = GetSlot();
        QuickBoost boost = slot != null ? slot.GetQuickBoost() : null;
        if (boost == null)
        {
            m_Icon.spriteName = "boost_potion_empty";
            m_TimeLabel.text = Localization.Get("BoostSlot_Empty");
        }
        else
        {
            m_Icon.spriteName = boost.GetBoostIcon();
            // The label shows the slot's remaining seconds as formatted by
            // Gameplay.FormatTimeString.
            m_TimeLabel.text = Gameplay.FormatTimeString(slot.GetRemainingDurationInSeconds(), false);
        }
    }

    public void OnClick()
    {
        QuickBoostSlot slot = GetSlot();
        if (slot == null)
        {
            return;
        }

        if (slot.GetQuickBoost() == null)
        {
            BoostsScreen.CurrentSlotIndex = m_SlotIndex;
            ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Boosts);
        }
        else
        {
            ScreenSystem.ShowBoostInfoWindow(true, slot);
        }
    }
}
