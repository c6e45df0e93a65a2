// Stand-in for the device's cloud key-value store (an iCloud-style store; no cloud here): the cloud
// is the file cloud/store.json in the save folder and the device's own copy is cloud_cache.json
// beside it. As the store does after launch, Synchronize tells the listener of every cloud value
// that differs from the device's copy (one written from another device, or a fresh install's).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class CloudKeyValueStore
{
	public static event Action<string, string> ValueChangedExternally;

	static Dictionary<string, string> s_cloud;
	static Dictionary<string, string> s_device;

	static string CloudFile { get { return Path.Combine(Application.persistentDataPath, "cloud", "store.json"); } }
	static string DeviceFile { get { return Path.Combine(Application.persistentDataPath, "cloud_cache.json"); } }

	// ------------------------------------------------------
	public static void Synchronize()
	{
		s_cloud = Read(CloudFile);
		s_device = Read(DeviceFile);
		foreach (var pair in s_cloud)
		{
			string local;
			if (!s_device.TryGetValue(pair.Key, out local) || local != pair.Value)
			{
				s_device[pair.Key] = pair.Value;
				Write(DeviceFile, s_device);
				Debug.Log("Cloud store: " + pair.Key + " changed in the cloud");
				ValueChangedExternally?.Invoke(pair.Key, pair.Value);
			}
		}
	}

	public static void SetString(string key, string value)
	{
		s_cloud[key] = s_device[key] = value;
		Write(CloudFile, s_cloud);
		Write(DeviceFile, s_device);
	}

	public static string GetString(string key)
	{
		string value;
		return s_device.TryGetValue(key, out value) ? value : null;
	}

	public static void Remove(string key)
	{
		s_cloud.Remove(key);
		s_device.Remove(key);
		Write(CloudFile, s_cloud);
		Write(DeviceFile, s_device);
	}

	// ------------------------------------------------------
	static Dictionary<string, string> Read(string file)
	{
		return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
	}

	static void Write(string file, Dictionary<string, string> values)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, JsonConvert.SerializeObject(values));
	}
}
