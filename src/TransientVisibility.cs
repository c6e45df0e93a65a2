/*
 * Shows or hides this object by comparing a numeric transient against target using the chosen
 * criteria, and applies the result through ApplyVisibility, which TransientVisibility_Bool also
 * uses. The public id is polled each frame in Update. When it changes, the callback moves to the
 * new id and the state is recomputed at once, and Awake runs this immediately so the object starts
 * in the right state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransientVisibility : MonoBehaviour {

	public enum Criteria {
		ShowWhenLT,
		ShowWhenLTEq,
		ShowWhenEq,
		ShowWhenGTEq,
		ShowWhenGT
	}



	public string id;
	private string _id;
	public float target;

	[SerializeField]
	private double _value;
	public Criteria criteria;

	[SerializeField]
	private VisibilityMode _mode;

	private Animator _animator;



	private void Awake() {
		InitProperties();
		Update();
	}

	private void InitProperties() {
		if (_animator == null) {
			_animator = GetComponent<Animator>();
		}
	}

	private void Update() {
		if (_id != id) {
			if (!string.IsNullOrEmpty(_id)) {
				Transient.RemoveChangedCallback(_id, OnChanged);
			}
			_id = id;
			Transient.AddChangedCallback(_id, OnChanged);
			OnChanged(_id);
		}
	}

	private void OnDestroy() {
		if (!string.IsNullOrEmpty(_id)) {
			Transient.RemoveChangedCallback(_id, OnChanged);
		}
	}

	private void OnChanged(string transientId) {
		bool show = false;

		// Grab value.
		var type = Transient.GetType(_id);
		// Only Float, Double, Int and Decimal are read; any other type leaves _value as it was.
		// The comparison is done as a double, so with target 10 and ShowWhenGTEq a value of 10
		// shows.
		if (type == TransientType.Float) {
			_value = Transient.GetFloat(_id);
		} else if (type == TransientType.Double) {
			_value = Transient.GetDouble(_id);
		} else if (type == TransientType.Int) {
			_value = Transient.GetInt(_id);
		} else if (type == TransientType.Decimal) {
			_value = (double)Transient.GetDecimal(_id);
		}

		// Then compare against.
		if (criteria == Criteria.ShowWhenLT) {
			show = (_value < target);
		}
		if (criteria == Criteria.ShowWhenLTEq) {
			show = (_value <= target);
		}
		if (criteria == Criteria.ShowWhenEq) {
			show = (_value == target);
		}
		if (criteria == Criteria.ShowWhenGTEq) {
			show = (_value >= target);
		}
		if (criteria == Criteria.ShowWhenGT) {
			show = (_value > target);
		}

		// Apply visibility.
		ApplyVisibility(gameObject, show, _mode);
	}

	public static void ApplyVisibility(GameObject gameObject, bool show, VisibilityMode mode) {

		if (mode == VisibilityMode.SelectableInteractive) {
			var selectable = gameObject.GetComponent<Selectable>();
			if (selectable != null) {
				selectable.interactable = show;
			}
		} else if (mode == VisibilityMode.AnimateScale) {
			// Scales to one or zero over 0.2 seconds instead of deactivating, so the object keeps
			// running.
			iTween.ScaleTo(gameObject, iTween.Hash("scale", (show ? Vector3.one : Vector3.zero), "time", 0.2f));
		} else if (mode == VisibilityMode.PlayAnimation) {
			var animator = gameObject.GetComponent<Animator>();
			if (animator != null) {
				animator.SetBool("Show", show);
			}
		} else if (mode == VisibilityMode.GameObjectActive) {
			gameObject.SetActive(show);
		} else if (mode == VisibilityMode.ChildGameObjectActive) {
			// Only direct children are toggled; this object stays active.
			var childCount = gameObject.transform.childCount;
			for (var i = 0; i < childCount; i++) {
				var child = gameObject.transform.GetChild(i);
				if (child != null) {
					child.gameObject.SetActive(show);
				}
			}
		}

	}

}
