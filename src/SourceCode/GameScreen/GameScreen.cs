/*
 * Serves as the base of the screens. Start, Open, OnBack and OnClose are empty hooks for
 * subclasses. Close runs OnClose and then destroys the object, Resume clears the closing flag and
 * runs Open again, and a "back" system key calls OnBack.
 */
using UnityEngine;

public class GameScreen : MonoBehaviour
{
    public ScreenSystem.ScreenId m_ScreenId = ScreenSystem.ScreenId.None;
    public bool m_IsClosing = false;

    public virtual void Start()
    {
    }

    public virtual void Open()
    {
    }

    public virtual void OnBack()
    {
    }

    protected virtual void OnClose()
    {
    }

    public void Close()
    {
        OnClose();
        Destroy( gameObject );
    }

    public void Resume()
    {
        m_IsClosing = false;
        Open();
    }

    public void ResolutionChanged()
    {
    }

    public void HandleSystemKey( string key )
    {
        if( key == "back" )
        {
            OnBack();
        }
    }

    public void BackgroundClicked()
    {
    }
}
