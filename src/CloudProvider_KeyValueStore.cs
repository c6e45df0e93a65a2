using UnityEngine;

/// <summary>
/// Cloud provider over the device's cloud key-value store: values are mirrored into the store, and
/// the store's changes from elsewhere come back through the callbacks.
/// </summary>
public class CloudProvider_KeyValueStore : ICloudProvider
{
	private CloudProviderCallbacks _callbacks;
	private bool _enabled;

	// Synchronising tells the listener, set in Init, of the values in the cloud.
	public void OnEnable()
	{
		_enabled = true;
		CloudKeyValueStore.Synchronize();
	}

	// A disabled provider sends nothing, and hears nothing as it does not synchronise.
	public void OnDisable()
	{
		_enabled = false;
	}

	public void Init(CloudProviderCallbacks callbacks)
	{
		_callbacks = callbacks;
		CloudKeyValueStore.ValueChangedExternally += OnValueChangedExternally;
	}

	public void ShowDebugInfo()
	{
	}

	public void SetValue(string key, string value)
	{
		if (!_enabled)
		{
			return;
		}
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
