using System;
using UnityEngine;

/// <summary>
/// Reference with a potention derived name: TransientFloat, TransientString, TransientDouble, etc. Derived from TransientValue.
/// </summary>
/// <example>
/// To add to another object, add a member and edit it in the inspector.
/// 
/// [SerializeField]
/// private TransientString _userNameId = "UserName";
/// 
/// To set from code, use the Value property to set and get:
/// _userNameId.Value = userName;
/// Debug.LogFormat("User name is {0}", _userNameId.Value);
/// </example>
[Serializable]
public abstract class TransientValue<T> {

	/// <summary>Id of transient.</summary>
	[SerializeField]
	protected string _id;



	/// <summary>Construct from string.</summary>
	public TransientValue(string id) {
		// Ids stay untrimmed; a null or empty id makes GetValue return default(T) and SetValue do
		// nothing.
		_id = id;
	}

	/// <summary>Set transient id or get the... id.</summary>
	public string Id {
		get { return _id; }
		set { SetId(value); }
	}

	/// <summary>Set transient value or get the value associated with this transient referece.</summary>
	public T Value {
		get { return GetValue(); }
		set { SetValue(value); }
	}



	private void SetId(string id) {
		if (_id != id) {
			_id = id;
		}
	}

	/// <summary>Get the value from a transient id.</summary>
	public T GetValue() {
		if (!string.IsNullOrEmpty(_id)) {
			// An unset id returns default(T); for string, Transient.Get substitutes an empty
			// string, not null.
			return Transient.Get<T>(_id);
		}
		return default(T);
	}

	/// <summary>Set the value to the transient id.</summary>
	public void SetValue(T value) {
		if (string.IsNullOrEmpty(_id)) {
			return;
		}
		Transient.Set<T>(_id, value);
	}

	/// <summary>Add callback to be executed when value of transient changes.</summary>
	public void AddChangedCallback(Action<string> callback, bool callImmediately) {
		// Unlike GetValue and SetValue, an empty id is not filtered here; a null id throws from
		// the dictionary.
		Transient.AddChangedCallback(_id, callback);
		if (callImmediately) {
			callback(_id);
		}
	}

	/// <summary>Remove callback to be execute when value of transient changes.</summary>
	public void RemoveChangedCallback(Action<string> callback) {
		Transient.RemoveChangedCallback(_id, callback);
	}

}
