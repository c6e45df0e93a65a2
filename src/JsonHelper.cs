using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// JsonUtility cannot write a bare list, so lists go through a wrapper object: {"Items":[...]}.
/// </summary>
public static class JsonHelper
{
	[Serializable]
	private class Wrapper<T>
	{
		public List<T> Items = new List<T>();
	}
	// ------------------------------------------------------
	public static string ToJson<T>(List<T> list)
	{
		var wrapper = new Wrapper<T>();
		wrapper.Items = list;
		return JsonUtility.ToJson(wrapper);
	}
	// ------------------------------------------------------
	public static List<T> FromJsonList<T>(string json)
	{
		var wrapper = new Wrapper<T>();
		JsonUtility.FromJsonOverwrite(json, wrapper);
		return wrapper.Items;
	}
}
