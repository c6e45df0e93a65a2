// Stand-in for the Edelweiss.Coroutine asset (safe coroutines, not rebuilt): StartSafeCoroutine runs the
// routine through the engine's coroutines (an exception is logged and ends it) and gives a handle to stop it.
using System.Collections;
using UnityEngine;

namespace Edelweiss.Coroutine
{
	public class SafeCoroutine
	{
		readonly MonoBehaviour _owner;
		readonly UnityEngine.Coroutine _coroutine;

		internal SafeCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_coroutine = owner.StartCoroutine(routine);
		}

		public void Stop()
		{
			_owner.StopCoroutine(_coroutine);
		}
	}

	// ------------------------------------------------------
	public static class SafeCoroutineExtensions
	{
		public static SafeCoroutine StartSafeCoroutine(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return new SafeCoroutine(behaviour, routine);
		}
	}
}
