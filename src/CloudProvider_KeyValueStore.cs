using UnityEngine;

/// <summary>
/// Cloud provider over the device's cloud key-value store: values are mirrored into the store, and
/// the store's changes from elsewhere come back through the callbacks.
/// </summary>
public class CloudProvider_KeyValueStore : ICloudProvider
{
	private CloudProviderCallbacks _callbacks;

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	// Listens before synchronising, so the values already in the cloud are heard at start.
	public void Init(CloudProviderCallbacks callbacks)
	{
		_callbacks = callbacks;
		CloudKeyValueStore.ValueChangedExternally += OnValueChangedExternally;
		CloudKeyValueStore.Synchronize();
	}

	public void ShowDebugInfo()
	{
	}

	public void SetValue(string key, string value)
	{
		Debug.Log("CloudProvider: SetValue " + key);
		CloudKeyValueStore.SetString(key, value);
	}

	public string GetValue(string key)
	{
		return CloudKeyValueStore.GetString(key);
	}

	public void Remove(string key)
	{
		CloudKeyValueStore.Remove(key);
	}

	void OnValueChangedExternally(string key, string value)
	{
		if (_callbacks.onValueChanged != null)
		{
			_callbacks.onValueChanged(key, value);
		}
	}
}
