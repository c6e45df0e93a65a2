/*
 * Shows or hides this object when a bool transient equals showWhenValueIs, using
 * TransientVisibility.ApplyVisibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransientVisibility_Bool : MonoBehaviour {

	[SerializeField]
	private TransientBool transientValue;
	public bool showWhenValueIs;

	[SerializeField]
	private VisibilityMode _mode;

	private bool _value;
	private Selectable _control;



	void Awake() {
		InitComponents();
		// Subscribes without an immediate call. OnEnable and Start apply the initial state, and an
		// unset id reads as false.
		transientValue.AddChangedCallback(OnChanged, false);
	}

	void Start() {
		if (enabled) {
			OnChanged(transientValue.Id);
		}
	}

	void OnEnable() {
		OnChanged(transientValue.Id);
	}



	private void InitComponents() {
		if (_control == null) {
			_control = GetComponent<Selectable>();
		}
	}

	void OnDestroy() {
		transientValue.RemoveChangedCallback(OnChanged);
	}

	void OnChanged(string id) {
		var show = (transientValue.Value == showWhenValueIs);
		TransientVisibility.ApplyVisibility(gameObject, show, _mode);
	}

}
