/*
 * Loads prefabs' GPU resources early by instantiating each one from m_PreloadObjects under this
 * object, turning off its scripts and rendering it once through activeCamera. Update empties the
 * list all at once or, when staggered, one prefab per frame while reporting progress to registered
 * callbacks. Instances stay until ClearInstances runs, and once the list is empty with
 * auto-destruct on, the object counts down and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetGPULoader : MonoBehaviour 
{
	public delegate void ProgressUpdate(float value);
	public List<GameObject> m_PreloadObjects					= new List<GameObject>();
	List<GameObject> m_InstantiatedObjects						= new List<GameObject>();
	public Camera activeCamera									= null;
	public bool m_LoadStaggered									= false;
	public bool m_AutoDestruct									= false;
	public float m_AutoDestructTime								= 15;
	int m_TotalCount											= 0;
	ProgressUpdate m_ProgressCallbacks							= null;

	void Start()
	{
		Shader.WarmupAllShaders(); // always never a bad idea.
		// The total is taken before Update starts removing entries, so it stays the denominator
		// for staggered progress.
		m_TotalCount = m_PreloadObjects.Count;
	}

	public void ClearInstances()
	{
		foreach(GameObject obj in m_InstantiatedObjects)
		{
			DestroyImmediate( obj );
		}
		m_InstantiatedObjects.Clear();
	}

	void Update()
	{
		if(m_PreloadObjects.Count == 0 && m_AutoDestruct)
		{
          	// The countdown only starts once the preload list is empty.
          	m_AutoDestructTime -= Time.deltaTime;
			if(m_AutoDestructTime < 0)
				DestroyImmediate(this.gameObject);
		}

		if(m_LoadStaggered == false)
		{
			Update_PreLoadInstant();
		}else
		{
			if(m_PreloadObjects.Count > 0)
			{
				PreloadPrefab(m_PreloadObjects[0]);
				m_PreloadObjects.RemoveAt(0);
				if(m_ProgressCallbacks != null)
				{
					// With 4 prefabs, the first frame leaves 3, giving 1 - 3/4 = 0.25, and the
					// last frame gives 1.0.
					float value = 1.0f - (float) m_PreloadObjects.Count / (float) m_TotalCount;
					m_ProgressCallbacks(value);
				}
			}
		}
	}

	public void SetProgressCallback(ProgressUpdate callMeBack)
	{
		m_ProgressCallbacks += callMeBack;
	}

	void Update_PreLoadInstant()
	{
		if(m_PreloadObjects.Count > 0)
		{
			foreach ( GameObject prefab in m_PreloadObjects )
			{
				PreloadPrefab( prefab );
			}
			m_PreloadObjects.Clear();
		}
	}

    void PreloadPrefab(GameObject obj)
    {
		// Render once and destroy it later!
        GameObject tempInstance	= GameObject.Instantiate(obj);
		tempInstance.transform.SetParent(this.transform);
		
		// Scripts on the temporary copy are disabled so it renders without running its own
		// behaviour.
		MonoBehaviour[] comps 	= tempInstance.GetComponents<MonoBehaviour>();
		foreach( MonoBehaviour comp in comps )
		{
			if(comp != null)
				comp.enabled		= false;
		}

		SnapshotObject( tempInstance );
		m_InstantiatedObjects.Add( tempInstance );
    }

	public void PreLoadObject(GameObject obj)
	{
		SnapshotObject( obj );
	}

	void SnapshotObject(GameObject obj)
	{
		// Puts the object 5 units below the camera and turns the camera toward it, leaving the
		// camera rotated afterwards; activeCamera must be assigned.
		Vector3 far 				= activeCamera.transform.position;
		far -= new Vector3(0,5,0);
		obj.transform.position = far;

		activeCamera.transform.LookAt(obj.transform.position);
        RenderTexture.active = activeCamera.targetTexture;
        activeCamera.Render();
		RenderTexture.active = null; // Reset
	    
	}
}
