/*
 * Lazy singleton: Instance creates a T on first access when none is stored, and SetSingleton
 * replaces the stored instance.
 */
using System;

public class Singleton<T> where T : new()
{
	protected static T _instance;
	public static void SetSingleton(T instance)
	{
		_instance = instance;
	}
	
	public static T Instance
	{
	    get
	    {
	        if (_instance == null)
	        {
	            _instance = Activator.CreateInstance<T>();
	        }
	        return _instance;
	    }
	}
}
