/*
 * Shows a purchase offer for one location, payable in either gold or gems. Init sizes and places
 * the window, picks the picture by location type, reads both prices, fills the labels and the four
 * product slots, runs a first affordability check and notifies the tips manager. Update repeats
 * that check once a second, turning unaffordable costs red and caching two flags. The buy handlers
 * read those flags to either play an error animation, sound and spoken message, or buy and slide
 * the window away. CloseTweenDone then hides the window through the screen system.
 */
using UnityEngine;
using System.Collections.Generic;


public class BuyLocationWindow : MonoBehaviour
{
    public UIWidget m_MainContainer;
    public UISprite m_LocationTexture;
    public UILabel m_LocationName;
    public UILabel m_LocationGoldCost;
    public UILabel m_LocationGemCost;
    public UILabel m_LocationDescription;
    public UIButton m_BuyButton;
    public UIPlaySound m_BuyLocationSFX; 

    private uint m_LocationPrice = 0;
    private uint m_LocationGemPrice = 0;
    private bool m_GoldTooExpensive = false;
    private bool m_GemsTooExpensive = false;

    public Transform m_ArrowTarget_BuyButtonGold;

    private Database.LocationTypes m_Location;

    [Header("Product Sprites")]
    public UISprite m_Product1Texture;
    public UISprite m_Product2Texture;
    public UISprite m_Product3Texture;
    public UISprite m_Product4Texture;

    public UAP_BaseElement[] m_Products;


    public TweenPosition m_NotEnoughMoneyTween;
    public TweenPosition m_NotEnoughGemsTween;

    public TweenPosition m_ClosingTween;

    public UIPlaySound m_ClosingSound;
    public UIPlaySound m_ErrorSound;

    /// <summary>
    /// Starts at one second because Init already checks affordability, so the first periodic check
    /// comes a second later.
    /// </summary>
    private float m_AffordabilityTimer = 1;

    public void Init(Database.LocationTypes location)
    {
        m_Location = location;

        // The container height is the UI root's active height divided by 1.75; for example, 1750
        // gives 1000.
        m_MainContainer.height = (int)((ScreenSystem.GetUIRoot().activeHeight / 1.75f));
        Vector3 pos = m_MainContainer.transform.position;
        pos.y = 0.1f;
        m_MainContainer.transform.position = pos;

        Database database = Database.Instance;

        //set the picture
        string pictureName = "";
        switch (m_Location)
        {
            case Database.LocationTypes.Blacksmith:
                pictureName = "Blacksmith_Normal";
                break;

            case Database.LocationTypes.Lumberyard:
                pictureName = "Lumberyard_Normal";
                break;

            case Database.LocationTypes.Mine:
                pictureName = "Mine_Normal";
                break;

            case Database.LocationTypes.Jeweler:
                pictureName = "Jeweler_Normal";
                break;

            case Database.LocationTypes.Quarry:
                pictureName = "Quarry_Normal";
                break;

            case Database.LocationTypes.Workshop:
                pictureName = "Workshop_Normal";
                break;

            case Database.LocationTypes.Furnace:
                pictureName = "Furnace_Normal";
                break;
            case Database.LocationTypes.Farm:
                pictureName = "Farm_Normal";
                break;
            default:
                break;
        }

        m_LocationTexture.spriteName = pictureName;

        // Both prices are kept so that UpdateAffordability can compare them again each second
        // without asking the database.
        m_LocationPrice = (uint)database.GetLocationPrice(location);
        m_LocationGemPrice = database.GetLocationPrice_Gems(location);

        m_LocationGoldCost.text = Gameplay.FormatMoneyString(m_LocationPrice, true);
        m_LocationName.text = Database.GetLocationName(location);
        m_LocationDescription.text = Database.GetLocationDescription(location);
        m_LocationGemCost.text = Gameplay.FormatMoneyString(m_LocationGemPrice, true);

        // Checked here so that the flags are valid before the first Update tick, in case a buy
        // button is pressed at once.
        UpdateAffordability();
        
        List<Database.Products> products = database.GetProductListForDepartment(location);

        // Pads the list with None so that indexes 0 to 3 exist; a department with two products
        // gets two None entries.
        while (products.Count < 4)
        {
            products.Add(Database.Products.None);
        }

        m_Product1Texture.spriteName = database.GetProductSpriteName(products[0]);
        m_Product2Texture.spriteName = database.GetProductSpriteName(products[1]);
        m_Product3Texture.spriteName = database.GetProductSpriteName(products[2]);
        m_Product4Texture.spriteName = database.GetProductSpriteName(products[3]);

        // m_Products needs at least four elements, one per slot.
        for (int i = 0; i < 4; i++)
        {
            m_Products[i].m_Text = database.GetProductName(products[i]);
        }

        TipsManagement.Instance.OnBuyLocationWindowOpened(this, location);
    }

    public void Update()
    {
        // With frames of about 0.016 seconds, the countdown passes zero after about 63 frames and
        // then resets.
        m_AffordabilityTimer -= Time.deltaTime;

        if (m_AffordabilityTimer < 0)
        {
            m_AffordabilityTimer = 1;
            UpdateAffordability();
        }
    }

    public void UpdateAffordability()
    {
        // The comparison is strict, so holding exactly the price counts as affordable.
        m_GoldTooExpensive = m_LocationPrice > Gameplay.Instance.GetMoney();
        if (m_GoldTooExpensive)
        {
            m_LocationGoldCost.color = Gameplay.Instance.m_RedColor;
        }
        else
        {
            m_LocationGoldCost.color = Color.white;
        }

        m_GemsTooExpensive = m_LocationGemPrice > Gameplay.GetPlayerGemCount();
        if (m_GemsTooExpensive)
        {
            m_LocationGemCost.color = Gameplay.Instance.m_RedColor;
        }
        else
        {
            m_LocationGemCost.color = Color.white;
        }
    }

    public void OnCancel()
    {
        ScreenSystem.BlurScreen(false);
        // Cancelling removes the blur and tells the tips manager before closing. The buy paths
        // only close.
        TipsManagement.Instance.OnBuyLocationWindowClosed(m_Location);
        CloseWindow();
    }

    public void OnBuy()
    {
        // Uses the cached flag, which may be up to a second old. The gold path passes true to
        // BuyLocation, and the gem path passes false.
        if (m_GoldTooExpensive)
        {
            // Can't afford this - play fail
            m_NotEnoughMoneyTween.enabled = true;
            m_NotEnoughMoneyTween.ResetToBeginning();
            m_NotEnoughMoneyTween.PlayForward();
            m_ErrorSound.Play();
            UAP_AccessibilityManager.Say(Localization.Get("Accessibility_NotEnoughGold"), true, true, UAP_AudioQueue.EInterrupt.Elements);
        }
        else
        {
            // Can afford this - buy it
            GameWorld.BuyLocation(m_Location, true);
            m_BuyLocationSFX.Play();
            CloseWindow();
        }
    }

    public void OnBuyForGems()
    {
        if (m_GemsTooExpensive)
        {
            // Can't afford this - play fail
            m_NotEnoughGemsTween.enabled = true;
            m_NotEnoughGemsTween.ResetToBeginning();
            m_NotEnoughGemsTween.PlayForward();
            m_ErrorSound.Play();
            UAP_AccessibilityManager.Say(Localization.Get("NotEnoughGems"), true, true, UAP_AudioQueue.EInterrupt.Elements);
        }
        else
        {
            // Can afford this - buy it
            GameWorld.BuyLocation(m_Location, false);
            m_BuyLocationSFX.Play();
            CloseWindow();
        }
    }

    public void CloseWindow()
    {
        m_ClosingSound.Play();
        // Sends the window to twice the screen height below the origin; on a 1080-pixel screen the
        // target y is -2160.
        m_ClosingTween.to.y = -Screen.height * 2.0f;
        m_ClosingTween.enabled = true;
        // Resetting first replays the slide from its start on each close.
        m_ClosingTween.ResetToBeginning();
        m_ClosingTween.PlayForward();
    }

    public void CloseTweenDone()
    {
        // Hides the whole window through the screen system once the slide has finished.
        ScreenSystem.ShowBuyLocationWindow(false);
    }
}
