/*
 * Animates a press by scaling the object and tinting a rounded-rect border from a UIButtonStyle,
 * and sizes a BoxCollider to a chosen RectTransform. A click is reported when the pointer is
 * released less than 15 units from where it went down. The click raises sigGlobalClicked,
 * sigClicked and the serialized UnityEvent in that order, then plays the SFX preset. _interactable
 * gates input, while _disabled changes only the border color.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Scripts.Core.Tools.UIShapes;

[RequireComponent(typeof(RectTransform))]
public class UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField]
    private UIButtonStyle _style;

	[SerializeField]
	private UIRoundRectBorder _uiRectBorder;

	[SerializeField]
	private SFXPreset _sfxPreset;

	[SerializeField]
	private RectTransform _collisionBounds;

	private bool _isDirty;

	[SerializeField]
	private bool _interactable = true;

	[SerializeField]
	private bool _disabled = false;
	public bool IsDisabled { get { return _disabled; } set { SetDisabled(value); } }

	private RectTransform _rectTransform;
	private BoxCollider _collider;
	[SerializeField]
	private Vector3 _padding = Vector3.zero;

	float _timer = 0;
	float _duration = 0.05f;
	/// <summary>
	/// Largest pointer travel between down and up, in InputHelper.MousePosition units, that still
	/// counts as a click.
	/// </summary>
	float _clickThreshold = 15;
	bool _isDown = false;
	public static System.Action<UIButton> sigGlobalClicked;
	public System.Action<UIButton> sigClicked;
	[SerializeField]
	private UnityEngine.Events.UnityEvent _sigButtonClicked;

	Vector2 _mouseDownPosition;
	Bounds _bounds = new Bounds();
	Vector3[] _corners = new Vector3[4];

	void Start()
	{
		InitProperties();
		_isDirty = true;
	}

	/// <summary>
	/// Fills any reference left unset: a trigger BoxCollider is added when none exists, and the
	/// collider follows the button's own rect by default.
	/// </summary>
	void InitProperties()
	{
		if (_rectTransform == null)
		{
			_rectTransform = GetComponent<RectTransform>();
		}
        
		if (_uiRectBorder == null)
		{
			_uiRectBorder = GetComponentInChildren<UIRoundRectBorder>();
		}
        
		if (_collider == null)
		{
			_collider = GetComponent<BoxCollider>();
			if (_collider == null)
			{
				_collider = gameObject.AddComponent<BoxCollider>();
				_collider.isTrigger = true;
			}
		}

		if (_collisionBounds == null)
		{
			_collisionBounds = _rectTransform;
		}
	}

	void Update()
	{
		if (_isDirty)
		{
			UpdateCollider();
			_isDirty = false;
		}

		float v = _isDown ? 1: 0;
		// Blends over _duration after each press or release: 0.02 s into a press v is 0.4, and
		// 0.02 s into a release it is 0.6; afterwards v is 1 while held, else 0.
		if (_timer > 0)
		{
			_timer -= Time.unscaledDeltaTime;
			float v2 = Mathf.Clamp01(_timer / _duration);

			if (_isDown)
			{
				v2 = 1 - v2;
			}

			v = v2;
		}

		if (_style != null)
		{
			var scaler = Mathf.Lerp(1, _style.PressedScale, v);
			transform.localScale = new Vector3(scaler, scaler, scaler);

			if (_uiRectBorder != null)
			{
				var color = Color.Lerp(_style.Color, _style.PressedColor, v);
				// Disabled overrides the press tint, but the scale animation still plays.
				if (_disabled)
				{
					color = _style.DisabledColor;
				}
				
				_uiRectBorder.color = color;
			}    
		}
	}

	void UpdateCollider()
	{
		if (_rectTransform == null ||
			_collisionBounds == null ||
			_collider == null)
		{
			return;
		}

		_collisionBounds.GetLocalCorners(_corners);

		for (int i = 0; i < _corners.Length; ++i)
		{
			if (i == 0)
			{
				_bounds.center = _corners[i];
				_bounds.size = Vector3.zero;
			}
			else
			{
				_bounds.Encapsulate(_corners[i]);
			}
		}

		// Bounds.Expand grows the full size by _padding, half on each side.
		_bounds.Expand(_padding);

		// Set _collider bounds to encapsulate size of _collisionBounds,
		// except position relative to _rectTransform
		_collider.center = _rectTransform.InverseTransformPoint(_collisionBounds.TransformPoint(_collisionBounds.rect.center));
		_collider.size = _bounds.size;
	}

	/// <summary>
	/// Can run before Start, while references may still be unset; UpdateCollider then returns
	/// early.
	/// </summary>
	void OnRectTransformDimensionsChange()
	{
		UpdateCollider();
	}

	void OnClicked()
	{
		if (sigGlobalClicked != null)
		{
			sigGlobalClicked(this);
		}

		if (sigClicked != null)
		{
			sigClicked(this);
		}

		if (_sigButtonClicked != null)
		{
			_sigButtonClicked.Invoke();
		}

		SFXManager.PlaySFX(_sfxPreset);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!_interactable)
		{
			return;
		}

		_timer = _duration;
		_mouseDownPosition = InputHelper.MousePosition;
		_isDown = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!_interactable)
		{
			return;
		}

		_timer = _duration;
		_isDown = false;

		if (Vector2.Distance(_mouseDownPosition, InputHelper.MousePosition) < _clickThreshold)
		{
			OnClicked();
		}
	}

	/// <summary>
	/// Only stores the flag; Update shows it through the border color on the next frame.
	/// </summary>
	public void SetDisabled(bool disabled)
	{
		if (_disabled != disabled)
		{
			_disabled = disabled;
		}
	}
}
