/*
 * Wraps Unity logging in methods marked Conditional("DEBUG"), so calls to them, arguments
 * included, are dropped from builds compiled without the DEBUG symbol.
 */
using UnityEngine;
using System.Diagnostics;

public class DebugOnly : MonoBehaviour
{
	[Conditional("DEBUG")]
	public static void Log( string format )
	{
		UnityEngine.Debug.Log(format);
	}

	[Conditional("DEBUG")]
	public static void LogFormat( string format, params object[] args )
	{
		UnityEngine.Debug.LogFormat(format, args);
	}

	[Conditional("DEBUG")]
	public static void LogWarning( string format )
	{
		UnityEngine.Debug.LogWarning(format);
	}

	[Conditional("DEBUG")]
	public static void LogWarningFormat( string format, params object[] args )
	{
		UnityEngine.Debug.LogWarningFormat(format, args);
	}

	[Conditional("DEBUG")]
	public static void AssertFormat( bool condition, string format, params object[] args )
	{
	}

	/// <summary>
	/// An instance placed in a scene deactivates its own GameObject on load.
	/// </summary>
	void Awake()
	{
		gameObject.SetActive(false);
	}
}
