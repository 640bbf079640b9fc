// Stand-in for More Effective Coroutines (MEC): IEnumerator<float> coroutines stepped once a frame by a runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
	public enum Segment
	{
		Update,
		LateUpdate,
	}

	public class Timing : MonoBehaviour
	{
		class Routine
		{
			public IEnumerator<float> m_Coroutine;
			public int m_LastFrame;
		}

		static Timing s_Runner;

		readonly List<Routine> m_Update = new List<Routine>();
		readonly List<Routine> m_LateUpdate = new List<Routine>();

		public static void RunCoroutine(IEnumerator<float> coroutine)
		{
			RunCoroutine(coroutine, Segment.Update);
		}

		// Runs to the first yield at once, then one step a frame (from the next frame on) in its segment.
		public static void RunCoroutine(IEnumerator<float> coroutine, Segment segment)
		{
			if (s_Runner == null) s_Runner = new GameObject("MEC Timing").AddComponent<Timing>();
			if (!MoveNext(coroutine)) return;
			Routine routine = new Routine { m_Coroutine = coroutine, m_LastFrame = Time.frameCount };
			(segment == Segment.LateUpdate ? s_Runner.m_LateUpdate : s_Runner.m_Update).Add(routine);
		}

		void Update()
		{
			Step(m_Update);
		}

		void LateUpdate()
		{
			Step(m_LateUpdate);
		}

		static void Step(List<Routine> routines)
		{
			foreach (Routine routine in routines.ToArray())
			{
				if (routine.m_LastFrame == Time.frameCount) continue;
				routine.m_LastFrame = Time.frameCount;
				if (!MoveNext(routine.m_Coroutine)) routines.Remove(routine);
			}
		}

		static bool MoveNext(IEnumerator<float> coroutine)
		{
			try
			{
				return coroutine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return false;
			}
		}
	}
}
