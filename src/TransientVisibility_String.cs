/*
 * Activates this object only when a string transient equals _targetValue, or only when it differs
 * if _showWhenEqual is off. The id is polled each frame and resubscribed when it changes.
 */
using UnityEngine;

public class TransientVisibility_String : MonoBehaviour {

	public string id;
	private string _id;
	[SerializeField]
	private string _targetValue;
	[SerializeField]
	private string _value;

	[SerializeField]
	private bool _showWhenEqual = true;

	private void Awake() {
		_value = null;
		Update();
	}

	private void OnDestroy() {
		if(_id != null)
		{
			Transient.RemoveChangedCallback(_id, OnChanged);
			_id = null;
		}
	}

	private void Update() {
		if(_id != id)
		{
			if(_id != null)
			{
				Transient.RemoveChangedCallback(_id, OnChanged);
			}
			_id = id;
			if(_id != null)
			{
				Transient.AddChangedCallback(_id, OnChanged);
			}
			OnChanged(id);
		}
	}

	private void OnChanged(string id)
	{
		// An unset id reads as an empty string, so an empty _targetValue matches it.
		_value = Transient.GetString(id);
		var isEqual = _targetValue == _value;
		if (!_showWhenEqual) {
			isEqual = !isEqual;
		}
		gameObject.SetActive(isEqual);
	}

}
