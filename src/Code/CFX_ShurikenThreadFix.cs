using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class CFX_ShurikenThreadFix : MonoBehaviour 
{
	
	ParticleSystem[] systems;

	void OnEnable()
	{
		systems = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem system in systems)
		{
			// Fix for thread multithread errors. Toggle gameObject activation for delayed systems.
			system.Stop(true);
			system.Clear(true);
		}

		// Playback restarts one frame later, after every system has been stopped and cleared.
		Timing.RunCoroutine( _WaitFrame() );
	}

	IEnumerator<float> _WaitFrame()
	{
		// fix for using shurikenthread from InstantiationManager. Thread sensitive bug fix.
		yield return 0;
		// The component may have been destroyed or disabled during that frame.
		if (this == null || !isActiveAndEnabled) yield break;
		foreach(ParticleSystem system in systems)
		{
			system.Play(true);
		}
	}
}
