/*
 * Toggles interactability, or else activity, by whether an object transient holds a non-null
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransientVisibility_Object : MonoBehaviour {

	[SerializeField]
	private string _transientId;
	public bool showWhenValueIs;
	[SerializeField]
	private bool _disableInteractable = true;

	private Selectable _control;



	void Awake() {
		InitComponents();
		Transient.AddChangedCallback(_transientId, OnChanged);
	}

	void OnDestroy() {
		Transient.RemoveChangedCallback(_transientId, OnChanged);
	}

	void Start() {
		OnChanged(_transientId);
	}



	private void InitComponents() {
		if (_control == null) {
			_control = GetComponent<Selectable>();
		}
	}

	void OnChanged(string id) {
		// An id whose type is not Object, including one never set, counts as absent, so with
		// showWhenValueIs true the object is hidden.
		var show = !showWhenValueIs;
		if (Transient.GetType(_transientId) == TransientType.Object) {
			var valueExists = (Transient.GetObject<object>(_transientId, null) != null);
			show = (valueExists == showWhenValueIs);
		}

		// Falls back to SetActive when there is no Selectable or _disableInteractable is off.
		if (_control != null && _disableInteractable) {
			_control.interactable = show;
		} else {
			gameObject.SetActive(show);
		}
	}

}
