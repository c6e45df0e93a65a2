using UnityEngine;

/// <summary>
/// One component per type: the first to wake keeps the slot. Instance is null when none exists.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
	protected static T _instance;

	public static T Instance
	{
		get
		{
			// A component that has not woken yet is found in the scene, so Awake order does not matter.
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			return _instance;
		}
	}
	// ------------------------------------------------------
	protected virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = (T)this;
		}
	}
}
