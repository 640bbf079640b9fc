/*
 * Keeps a reusable supply of BuildingButton objects built from a prefab loaded in OnEnable.
 * Callers take and return buttons through static methods that go through Instance and do nothing
 * when it is null. A taken button moves from the free stack to the busy list. A returned one is
 * deactivated, pushed back and re-parented under the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildingButtonPool : MonoBehaviour
{
    public static BuildingButtonPool Instance = null;

    private GameObject m_BuildingButtonPrefab;

    [Tooltip( "Create this many instances right at the start" )]
    public int m_StartAmount = 5;

    Stack<BuildingButton> m_AvailableObjectPool = new Stack<BuildingButton>();  // Only top inactive
    List<BuildingButton> m_BusyObjectPool = new List<BuildingButton>();         // All

    void OnEnable()
    {
        Instance = this;

        m_BuildingButtonPrefab = Resources.Load( "UIElements/BuildingButton" ) as GameObject;
    }

    private void InitButtonPool()
    {
        // Pre-builds m_StartAmount buttons, five by default.
        for( int i = 0; i < m_StartAmount; ++i )
        {
            AddNewButton( );
        }
    }

    private void AddNewButton() 
    {
        GameObject instGO = NGUITools.AddChild( gameObject, m_BuildingButtonPrefab );
        BuildingButton button = instGO.GetComponent<BuildingButton>();
        // On a fresh button m_FirstTimeVisible is still true, so this only hides it and
        // unsubscribes no events.
        button.Activate( false );

        m_AvailableObjectPool.Push( button );
    }

    public static BuildingButton GetBuildingButtonFromPool()
    {
        if( Instance == null )
        {
            return null;
        }

        return Instance.GetInstanceFromPool();
    }

    private BuildingButton GetInstanceFromPool()
    {
        // Out of stock
        if( m_AvailableObjectPool.Count == 0 )
        {
            // Grows the pool by one so the Pop below never meets an empty stack.
            AddNewButton( );
        }

        BuildingButton newInst = m_AvailableObjectPool.Pop();
        m_BusyObjectPool.Add( newInst );

        return newInst;
    }

    public static void ReturnBuildingButton( BuildingButton button )
    {
        if( Instance == null || button == null )
        {
            return;
        }

        Instance.ReturnInstanceToPool( button );
    }

    private void ReturnInstanceToPool( BuildingButton objectInstance ) 
    {
        if( objectInstance != null )
        {
            objectInstance.Activate( false );
        }

        if( m_BusyObjectPool != null ) 
        {
            m_BusyObjectPool.Remove( objectInstance );
        }

        if( m_AvailableObjectPool != null )
        {
            m_AvailableObjectPool.Push( objectInstance );
        }

        if( objectInstance != null )
        {
            // Passing false keeps the button's local transform values rather than its world
            // position.
            objectInstance.transform.SetParent( transform, false );
        }
    }
}
