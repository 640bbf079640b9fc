/*
 * Sets up one selectable product button: Init stores the product and a selection callback, fills
 * the product sprite from the database, applies a lock state and turns the toggle on only when
 * this product is the chosen one. A click hands the stored product back through that callback.
 */
using UnityEngine;

public class BuildingProductButton : MonoBehaviour
{
    public UISprite m_ProductTexture;

    public UISprite m_LockedIcon;
    public UISprite m_SecretIcon;

    public Database.Products m_Product;

    private SelectProductDelegate m_ProductSelectedCallback;

    public delegate void SelectProductDelegate(Database.Products product);

    public void Init(Database.Products product, SelectProductDelegate callback, int iState, Database.Products chosenProduct)
    {
        m_Product = product;
        m_ProductSelectedCallback = callback;
        m_ProductTexture.spriteName = Database.Instance.GetProductSpriteName(product);

        SetButtonState(iState);

        GetComponent<UIToggle>().Set(chosenProduct == product, true);
    }

    public void ProductButtonClicked()
    {
        // With no callback stored, for example before Init or when Init got null, a click does
        // nothing.
        if (m_ProductSelectedCallback != null)
        {
            m_ProductSelectedCallback.Invoke(m_Product);
        }
    }

    public void SetButtonState(int iState)
    {
        // 0 == no lock, 1 == locked, 2 = secret
        if (iState == 0) // UnLocked
        {
            // Unlocked
            NGUITools.SetActive(m_ProductTexture.gameObject, true);
            // Each state sets all three icons and the button's enabled flag, so states can be
            // switched in any order. A value other than 0, 1 or 2 changes nothing and leaves the
            // previous state showing.
            NGUITools.SetActive(m_LockedIcon.gameObject, false);
            NGUITools.SetActive(m_SecretIcon.gameObject, false);
            GetComponent<UIButton>().isEnabled = true;
        }
        else if (iState == 1) // Locked
        {
            // Locked
            NGUITools.SetActive(m_ProductTexture.gameObject, true);
            NGUITools.SetActive(m_LockedIcon.gameObject, true);
            NGUITools.SetActive(m_SecretIcon.gameObject, false);
            // A locked product stays clickable, so the callback still receives it. Only the secret
            // state disables the button.
            GetComponent<UIButton>().isEnabled = true;
        }
        else if (iState == 2) // Secret
        {
            // Secret
            NGUITools.SetActive(m_ProductTexture.gameObject, false);
            NGUITools.SetActive(m_LockedIcon.gameObject, false);
            NGUITools.SetActive(m_SecretIcon.gameObject, true);
            GetComponent<UIButton>().isEnabled = false;
        }
    }
}
