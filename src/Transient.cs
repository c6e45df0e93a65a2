using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easy global access to a variety of variable types. Allows the ability to get an endless amount of callbacks 
/// for never being updated right away.
/// </summary>
/// <example>
/// Transient.Set<float> ("SoftCurrency", _coins);
/// Transient.Set<string>("SoftCurrencyText", Utils.FormatNumber(_coins));
/// Transient.Set<string>("UserFirstName", firstName);
/// Transient.Set<bool>("FirstTimePlaying", false);
/// 
/// Get with default value:
/// var coins = Transient.Get<float> ("SoftCurrency");
/// Transient.Get<string> ("SoftCurrencyText", "100");
/// Transient.Get<string> ("UserFirstName", "Unknown");
/// Transient.Get<bool> ("FirstTimePlaying", true);
/// </example>
public class Transient {

	/// <summary>
	/// Each id maps to one multicast delegate; every Set that actually changes a value invokes it
	/// with the id, whatever the value's type.
	/// </summary>
	private static Dictionary<string, Action<string>> _changedCallbacks = new Dictionary<string, Action<string>>();
	private static Dictionary<string, string> _strings = new Dictionary<string, string>();
	private static Dictionary<string, bool> _booleans = new Dictionary<string, bool>();
	private static Dictionary<string, float> _floats = new Dictionary<string, float>();
	private static Dictionary<string, double> _doubles = new Dictionary<string, double>();
	private static Dictionary<string, int> _ints = new Dictionary<string, int>();
	private static Dictionary<string, decimal> _decimals = new Dictionary<string, decimal>();
	private static Dictionary<string, object> _objects = new Dictionary<string, object>();
	/// <summary>
	/// Records the last typed accessor used for each id, Get as well as Set, so a typed Get on an
	/// unset id also changes what GetType reports.
	/// </summary>
	private static Dictionary<string, TransientType> _typeLookup = new Dictionary<string, TransientType>();



	/// <summary>
	/// Add a callback to be called whenever the value of the target transient changes.
	/// </summary>
	/// <param name="id">ID of the transient to monitor.</param>
	/// <param name="callback">Callback to be called when the value updates.</param>
	public static void AddChangedCallback(string id, Action<string> callback) {
		// Seeds a null entry so the += below has a key to combine into; += on a null delegate
		// yields just the new callback.
		if (!_changedCallbacks.ContainsKey(id)) {
			_changedCallbacks.Add(id, null);
		}
		_changedCallbacks[id] += callback;
	}

	/// <summary>
	/// Remove a callback from the OnChanged action for target transient.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="callback">Callback to remove from the OnChanged event.</param>
	public static void RemoveChangedCallback(string id, Action<string> callback) {
		// Throws KeyNotFoundException if no callback was ever added for this id. Removing the last
		// callback leaves a null entry, which OnValueChanged skips.
		_changedCallbacks[id] -= callback;
	}



	/// <summary>
	/// Generically set a value of any type to the backing store for target id. The type of the passed value will be
	/// the type in the backing store, future Gets should use the same typed Get or an InvalidCastException will occur.
	/// </summary>
	/// <typeparam name="T">The type of value being passed in.</typeparam>
	/// <param name="id">Id of the backing store to set.</param>
	/// <param name="value">Value to set for target id.</param>
	public static void Set<T>(string id, T value) {
		// Dispatches on the static type T, not the runtime type, so Set<object>(id, 1f) goes to
		// the object store and a later GetFloat will not see it.
		if (typeof(T) == typeof(float)) {
			SetFloat(id, (float)(object)value);
		} else if (typeof(T) == typeof(double)) {
			SetDouble(id, (double)(object)value);
		} else if (typeof(T) == typeof(int)) {
			SetInt(id, (int)(object)value);
		} else if (typeof(T) == typeof(bool)) {
			SetBool(id, (bool)(object)value);
		} else if (typeof(T) == typeof(string)) {
			SetString(id, (string)(object)value);
		} else if (typeof(T) == typeof(decimal)) {
			SetDecimal(id, (decimal)(object)value);
		} else {
			SetObject(id, value);
		}
	}

	/// <summary>
	/// Generically get a value of any type for the target id with a default if not set previously. An InvalidCastException
	/// will occur if the type does not match the stored type.
	/// </summary>
	/// <typeparam name="T">The type of the value being stored.</typeparam>
	/// <param name="id">Id of the transient to lookup.</param>
	/// <param name="def">Default value if the lookup id is not found.</param>
	/// <returns>The stored value or the default.</returns>
	public static T Get<T>(string id, T def = default(T)) {
		// The boxing round trips below, (T)(object), are how a generic T is passed to and from the
		// typed getters; they cannot fail because each branch has matched T.
		var outValue = def;
		if (typeof(T) == typeof(float)) {
			outValue = (T)(object)GetFloat(id, (float)(object)def);
		} else if (typeof(T) == typeof(double)) {
			outValue = (T)(object)GetDouble(id, (double)(object)def);
		} else if (typeof(T) == typeof(decimal)) {
			outValue = (T)(object)GetDecimal(id, (decimal)(object)def);
		} else if (typeof(T) == typeof(int)) {
			outValue = (T)(object)GetInt(id, (int)(object)def);
		} else if (typeof(T) == typeof(bool)) {
			outValue = (T)(object)GetBool(id, (bool)(object)def);
		} else if (typeof(T) == typeof(string)) {
			// A null default is swapped for an empty string, so Get<string> on an unset id returns
			// an empty string rather than null.
			outValue = (T)(object)GetString(id, (string)(object)def ?? string.Empty);
		} else {
			// Object ids with no entry log an error and return def.
			outValue = (T)GetObject<object>(id, def);
		}
		return outValue;
	}

	/// <summary>
	/// Keep a dictionary of type lookups, for safer casting or assignment checks.
	/// </summary>
	/// <param name="id">Id of the backing store.</param>
	/// <param name="type">Type of the backing store values have been assigned to.</param>
	private static void CheckTypeLookup(string id, TransientType type) {
		// Later calls overwrite earlier ones; the same id can hold values in several typed stores
		// at once, and only the most recent kind is reported.
		_typeLookup[id] = type;
	}

	/// <summary>
	/// Get the type of the backing store.
	/// </summary>
	/// <param name="id">Id of the backing store.</param>
	/// <returns>Type of the backing store, or TransientType.None if not found.</returns>
	public static TransientType GetType(string id) {
		var type = TransientType.None;
		if (_typeLookup.ContainsKey(id)) {
			type = _typeLookup[id];
		}
		return type;
	}



	/// <summary>
	/// Called whenever a transient value for the target id changes, calls the target callback
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	private static void OnValueChanged(string id) {
		// The ContainsKey check avoids a throw for ids nobody listens to; the null check covers an
		// entry whose callbacks were all removed.
		if (_changedCallbacks.ContainsKey(id) && _changedCallbacks[id] != null) {
			_changedCallbacks[id](id);
		}
	}



	/// <summary>
	/// Generic setter for transient objects.
	/// </summary>
	/// <typeparam name="T">The type of the value being stored.</typeparam>
	/// <param name="id">Id of the transient being set.</param>
	/// <param name="value">Value to store.</param>
	public static void SetObject<T>(string id, T value) {
		if (string.IsNullOrEmpty(id)) {
			return;
		}
		CheckTypeLookup(id, TransientType.Object);
		// Change is judged by reference, so setting the same object again after mutating it raises
		// no notification. Storing null the first time still notifies.
		if (!_objects.ContainsKey(id) || !ReferenceEquals(_objects[id], value)) {
			_objects[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Generic getter for transient objects with a default if the transient has not been set.
	/// </summary>
	/// <typeparam name="T">The type of the transient being stored.</typeparam>
	/// <param name="id">Id of the transient being looked up.</param>
	/// <param name="defaultValue">Default value if the transient has not been set.</param>
	/// <returns>The transient value or the default.</returns>
	public static T GetObject<T>(string id, T defaultValue = default(T)) where T : class {
		if (string.IsNullOrEmpty(id)) {
			return null;
		}
		// Reading also marks the id as Object, even when nothing is stored.
		CheckTypeLookup(id, TransientType.Object);
		if (_objects.ContainsKey(id)) {
			// Throws InvalidCastException if the stored object is not a T.
			return (T)_objects[id];
		}
		Debug.LogErrorFormat("Transient.GetObject: Unable to find '{0}' with id='{1}'", typeof(T).Name, id);
		return defaultValue;
	}



	/// <summary>
	/// Sets a string for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetString(string id, string value) {
		CheckTypeLookup(id, TransientType.String);
		// Unlike SetObject, a null or empty id is not rejected here; a null id throws from the
		// dictionary.
		if (!_strings.ContainsKey(id) || _strings[id] != value) {
			_strings[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static string GetString(string id, string defaultValue = "") {
		CheckTypeLookup(id, TransientType.String);
		if (_strings.ContainsKey(id)) {
			return _strings[id];
		}
		return defaultValue;
	}



	/// <summary>
	/// Sets a boolean for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetBool(string id, bool value) {
		CheckTypeLookup(id, TransientType.Bool);
		if (!_booleans.ContainsKey(id) || _booleans[id] != value) {
			_booleans[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static bool GetBool(string id, bool defaultValue = false) {
		CheckTypeLookup(id, TransientType.Bool);
		if (_booleans.ContainsKey(id)) {
			return _booleans[id];
		}
		return defaultValue;
	}



	/// <summary>
	/// Sets a float for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetFloat(string id, float value) {
		CheckTypeLookup(id, TransientType.Float);
		// Float equality is exact, so tiny rounding differences still count as a change and fire
		// callbacks.
		if (!_floats.ContainsKey(id) || _floats[id] != value) {
			_floats[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static float GetFloat(string id, float defaultValue = 0.0f) {
		CheckTypeLookup(id, TransientType.Float);
		if (_floats.ContainsKey(id)) {
			return _floats[id];
		}
		return defaultValue;
	}



	/// <summary>
	/// Sets a double for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetDouble(string id, double value) {
		CheckTypeLookup(id, TransientType.Double);
		if (!_doubles.ContainsKey(id) || _doubles[id] != value) {
			_doubles[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static double GetDouble(string id, double defaultValue = 0.0) {
		CheckTypeLookup(id, TransientType.Double);
		if (_doubles.ContainsKey(id)) {
			return _doubles[id];
		}
		return defaultValue;
	}



	/// <summary>
	/// Sets an integer for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetInt(string id, int value) {
		CheckTypeLookup(id, TransientType.Int);
		if (!_ints.ContainsKey(id) || _ints[id] != value) {
			_ints[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static int GetInt(string id, int defaultValue = 0) {
		CheckTypeLookup(id, TransientType.Int);
		if (_ints.ContainsKey(id)) {
			return _ints[id];
		}
		return defaultValue;
	}



	/// <summary>
	/// Sets a decimal for a target transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="value">Value to store in this transient.</param>
	public static void SetDecimal(string id, decimal value) {
		CheckTypeLookup(id, TransientType.Decimal);
		if (!_decimals.ContainsKey(id) || _decimals[id] != value) {
			_decimals[id] = value;
			OnValueChanged(id);
		}
	}

	/// <summary>
	/// Get a value with a given transient ID.
	/// </summary>
	/// <param name="id">ID of the transient.</param>
	/// <param name="defaultValue">Default value to be returned if no value has been set.</param>
	/// <returns>The value of this transient, or the default value passed in if no value is set.</returns>
	public static decimal GetDecimal(string id, decimal defaultValue = 0.0M) {
		CheckTypeLookup(id, TransientType.Decimal);
		if (_decimals.ContainsKey(id)) {
			return _decimals[id];
		}
		return defaultValue;
	}

}
