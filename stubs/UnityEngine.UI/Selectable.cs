// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, Slider; the
// engine is not rebuilt): they keep their state and fire their events; their looks are not drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool _interactable = true;

		public bool interactable
		{
			get { return _interactable; }
			set { _interactable = value; }
		}

		/// <summary>Interactable, and no CanvasGroup above it turns interaction off.</summary>
		public virtual bool IsInteractable()
		{
			if (!_interactable)
			{
				return false;
			}
			// This walk checks every enabled CanvasGroup up to the root, while Unity's Selectable
			// stops at the first group whose ignoreParentGroups is set.
			for (var t = transform; t != null; t = t.parent)
			{
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// In this stub these handlers do nothing. In Unity they update the selection state behind
		/// the transition, and pointer down also selects the object in the EventSystem.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	// ------------------------------------------------------
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent _onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return _onClick; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Here any pointer button clicks, while Unity's Button reacts only to the left button.
			if (IsActive() && IsInteractable())
			{
				_onClick.Invoke();
			}
		}
	}

	// ------------------------------------------------------
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] bool _isOn;
		[SerializeField] ToggleGroup _group = null;
		[SerializeField] ToggleEvent _onValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged
		{
			get { return _onValueChanged; }
		}

		public bool isOn
		{
			get { return _isOn; }
			set { Set(value, true); }
		}

		public void SetIsOnWithoutNotify(bool value)
		{
			Set(value, false);
		}

		bool InActiveGroup
		{
			get { return _group != null && _group.isActiveAndEnabled && IsActive(); }
		}

		// In a group that may not be all off, the toggle that is on stays on until another turns on.
		internal void Set(bool value, bool notify)
		{
			if (_isOn == value || (!value && InActiveGroup && _group.MustStayOn(this)))
			{
				return;
			}
			_isOn = value;
			if (value && InActiveGroup)
			{
				_group.TurnOthersOff(this, notify);
			}
			if (notify)
			{
				_onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Here any pointer button toggles, while Unity's Toggle reacts only to the left
			// button.
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (_group != null)
			{
				_group.Register(this);
			}
		}

		protected override void OnDisable()
		{
			if (_group != null)
			{
				_group.Unregister(this);
			}
			base.OnDisable();
		}
	}

	// Keeps at most one of its toggles on, and one on unless allowSwitchOff.
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool _allowSwitchOff = false;
		readonly List<Toggle> _toggles = new List<Toggle>();

		internal void Register(Toggle toggle)
		{
			if (!_toggles.Contains(toggle))
			{
				_toggles.Add(toggle);
			}
		}

		internal void Unregister(Toggle toggle)
		{
			_toggles.Remove(toggle);
		}

		// The last toggle on, in a group that may not be all off.
		internal bool MustStayOn(Toggle toggle)
		{
			return !_allowSwitchOff && !_toggles.Exists(t => t != toggle && t.isOn);
		}

		internal void TurnOthersOff(Toggle toggle, bool notify)
		{
			foreach (var t in _toggles.ToArray())
			{
				if (t != toggle)
				{
					t.Set(false, notify);
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			var on = _toggles.Find(t => t.isOn);
			if (on != null)
			{
				TurnOthersOff(on, true);
			}
			else if (!_allowSwitchOff && _toggles.Count > 0)
			{
				_toggles[0].isOn = true;
			}
		}
	}

	// ------------------------------------------------------
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float _minValue = 0f;
		[SerializeField] float _maxValue = 1f;
		[SerializeField] bool _wholeNumbers = false;
		[SerializeField] float _value;
		[SerializeField] RectTransform _fillRect = null;
		[SerializeField] SliderEvent _onValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return _onValueChanged; }
		}

		public RectTransform fillRect
		{
			get { return _fillRect; }
		}

		/// <summary>Clamped to the range, rounded when whole numbers; a change fires onValueChanged.</summary>
		public float value
		{
			get { return _value; }
			set
			{
				float v = Mathf.Clamp(value, Mathf.Min(_minValue, _maxValue), Mathf.Max(_minValue, _maxValue));
				if (_wholeNumbers)
				{
					v = (float)Math.Round(v);
				}
				if (v != _value)
				{
					// This stub never resizes the fill rect, while Unity moves its anchors on each
					// value change.
					_value = v;
					_onValueChanged.Invoke(v);
				}
			}
		}

		public float normalizedValue
		{
			get { return _minValue == _maxValue ? 0f : Mathf.Clamp01((_value - _minValue) / (_maxValue - _minValue)); }
			set { this.value = Mathf.Lerp(_minValue, _maxValue, value); }
		}
	}
}
