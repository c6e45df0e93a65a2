/*
 * Maps the content's position to a normalized scroll value per axis and drives it from polled
 * touch or mouse input. Pointer events only set flags. Each Update rereads the value from the
 * content position, adds drag, auto-scroll or momentum movement, and pulls released overshoot back
 * toward 0 or 1. SetScrollValue then notifies listeners and moves the content.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	// Variables
	[SerializeField] RectTransform _viewport;
	[SerializeField] RectTransform _content;
	[SerializeField] bool _horizontal = true;
	/// <summary>
	/// Content units scrolled by a drag across the full screen width; with 100 and content 1000
	/// wide, a half-screen drag moves the value by 0.05, opposite to the finger.
	/// </summary>
	[SerializeField] float _horizontalSensitivity = 100;
	[SerializeField] bool _vertical = false;
	[SerializeField] float _verticalSensitivity = 100;

	/// <summary>
	/// Normalized position per axis: 0 and 1 are the two end positions in SyncContentPosition, and
	/// values can overshoot while held.
	/// </summary>
	[SerializeField] Vector2 _scrollValue = Vector2.zero;

	[SerializeField] Vector2 _velocity = Vector2.zero;
	/// <summary>
	/// Each frame velocity loses _friction times deltaTime of itself, so 1.2 at 60 fps removes 2
	/// percent.
	/// </summary>
	[SerializeField] float _friction = 1.2f;
	/// <summary>
	/// When nonzero and not pressed, scrolls at this many content units per second in place of the
	/// stored velocity, which is left as it is.
	/// </summary>
	[SerializeField] Vector2 _autoScroll = Vector2.zero;
	/// <summary>
	/// How quickly a stored velocity above the drag speed eases down to it while held.
	/// </summary>
	[SerializeField] float _inputDamping = 10.0f;
	/// <summary>
	/// Rate at which a released value outside 0 to 1 is pulled back.
	/// </summary>
	[SerializeField] float _elasticity = 10.0f;

	[SerializeField] bool _isDown = false;
	/// <summary>
	/// Set on press so the first delta is skipped, rather than measured from the last position
	/// before the press.
	/// </summary>
	bool _isJustDown = false;
	[SerializeField] bool _isDragging = false;

	Vector2 _prevInputPosition = Vector2.zero;

	Vector2 _viewportSize;
	Vector2 _contentSize;

	public System.Action<Vector2> sigScrollValueChanged;

	// Properties
	public RectTransform Viewport { get { return _viewport; } set { _viewport = value; } }

	public RectTransform Content { get { return _content; } set { _content = value; } }

	public bool Horizontal { get { return _horizontal; } set { _horizontal = value; } }

	public float HorizontalSensitivity { get { return _horizontalSensitivity; } set { _horizontalSensitivity = value; } }

	public bool Vertical { get { return _vertical; } set { _vertical = value; } }

	public float VerticalSensitivity { get { return _verticalSensitivity; } set { _verticalSensitivity = value; } }

	public Vector2 ScrollValue { get { return _scrollValue; } }

	public float HorizScrollValue { get { return _scrollValue.x; } set { SetHorizScrollValue(value); } }
	
	/// <summary>
	/// Gets or sets the velocity.
	/// Keep in mind the velocity gets reset when the player taps the screen.
	/// Optionally, use AutoScroll to move the scroll continually even when
	/// the scroll is not touched.
	/// </summary>
	/// <value>The velocity.</value>
	public Vector2 Velocity { get { return _velocity; } set { _velocity = value; } }


	#region MonoBehaviour Functions
	void Start ()
	{
	}
	#endregion

	/// <summary>
	/// Listeners are notified before the content is moved to match.
	/// </summary>
	public void SetScrollValue(Vector2 scrollValue)
	{
		if (_scrollValue != scrollValue)
		{
			_scrollValue = scrollValue;
			if (sigScrollValueChanged != null)
			{
			    sigScrollValueChanged(_scrollValue);
			}
			SyncContentPosition();
		}
	}

	void SetHorizScrollValue(float value)
	{
		if (_scrollValue.x != value)
		{
			var newValue = _scrollValue;
			newValue.x = value;
			SetScrollValue(newValue);
		}
	}

	Vector2 GetInputPosition()
	{
		Vector2 inputPos = Vector2.zero;

		if (Input.touches.Length > 0)
		{
			inputPos = Input.touches[0].position;
		}
		else
		{
			inputPos = Input.mousePosition;
		}

		return inputPos;
	}

	Vector2 UpdateDeltaPosition()
	{
		Vector2 deltaPos = Vector2.zero;

		Vector2 inputPos = GetInputPosition();

		if (!_isJustDown)
		{
			deltaPos = inputPos - _prevInputPosition;
		}
		else
		{
			// Skip delta calculation for when first tapped
			_isJustDown = false;
		}

		_prevInputPosition = inputPos;

		return deltaPos;
	}

	void Update ()
	{
		if (_viewport == null || _content == null)
		{
			Debug.LogFormat("ScrollView Invalid setup viewport={0} content={1}", _viewport, _content);
			return;
		}

		// Unscaled time keeps dragging and auto-scroll working with timeScale 0.
		float deltaTime = Time.unscaledDeltaTime;
		_viewportSize = _viewport.rect.size;
		_contentSize = _content.rect.size;

		Vector2 deltaPosition = UpdateDeltaPosition();

		Vector2 scrollDelta;

		// Starts from the content's current position, so moves made elsewhere are kept.
		Vector2 newValue = CalculateCurrentScrollValue();

		if (_isDown)
		{
			Vector2 sensitivity = Vector2.zero;

			if (_horizontal)
			{
 				sensitivity.x = -(deltaPosition.x / UnityEngine.Screen.width) * _horizontalSensitivity;
			}
			if (_vertical)
			{
				sensitivity.y = -(deltaPosition.y / UnityEngine.Screen.height) * _verticalSensitivity;
			}

			scrollDelta = sensitivity;

			// Calculate velocity to maintain speed when dragging.
			Vector2 maintainVelocity = sensitivity / deltaTime;
			// A fling faster than the current drag speed eases toward it rather than being cut;
			// the result is the velocity carried after release.
			if (_velocity.magnitude > maintainVelocity.magnitude)
			{
				// Dampen velocity we don't go over velocity set by screen swiping
				maintainVelocity = Vector2.Lerp(_velocity, maintainVelocity, _inputDamping * deltaTime);
			}
			_velocity = maintainVelocity;
		}
		else if (_autoScroll.magnitude > 0)
		{
			scrollDelta = _autoScroll * deltaTime;
		}
		else
		{
			// Friction and the move both use unscaled time, so velocity decays even with
			// timeScale 0.
			_velocity -= _velocity * _friction * deltaTime;
			scrollDelta = _velocity * deltaTime;
		}

		if (_horizontal)
		{
			newValue.x += scrollDelta.x / _contentSize.x;
		}

		if (_vertical)
		{
			newValue.y += scrollDelta.y / _contentSize.y;
		}

		// Elastic pull applies only after release: 1.2 with elasticity 10 over a 0.016 s frame
		// becomes about 1.168, and that axis's velocity is zeroed.
		if (!_isDown)
		{
			if (newValue.x < 0 ||
				newValue.x > 1)
			{
				var endValue = newValue.x > 1 ? 1 : 0;
				_velocity.x = 0;
				newValue.x = Mathf.Lerp(newValue.x, endValue, _elasticity * Time.unscaledDeltaTime);
			}

			if (newValue.y < 0 ||
				newValue.y > 1)
			{
				var endValue = newValue.y > 1 ? 1 : 0;
				_velocity.y = 0;
				newValue.y = Mathf.Lerp(newValue.y, endValue, _elasticity * Time.unscaledDeltaTime);
			}
		}

		SetScrollValue(newValue);
	}

	void SyncContentPosition()
	{
		Vector2 halfViewportSize = new Vector2(
			_viewport.rect.width * 0.5f,
			_viewport.rect.height * 0.5f);

		Vector2 pos = _content.localPosition;
		// LerpUnclamped lets overshooting values place the content past either end; live rect
		// sizes are used here, not the cached ones.
		pos.x = Mathf.LerpUnclamped(-halfViewportSize.x, -_content.rect.width + halfViewportSize.x, _scrollValue.x);
		pos.y = Mathf.LerpUnclamped(-halfViewportSize.y, -_content.rect.height + halfViewportSize.y, _scrollValue.y);
		_content.localPosition = pos;
	}

	Vector2 CalculateCurrentScrollValue()
	{
		Vector2 pos = _content.localPosition;

		float halfWidth = _viewportSize.x * 0.5f;
		float halfHeight = _viewportSize.y * 0.5f;

		var minPos = new Vector2(-(halfWidth), -(halfHeight));
		var maxPos = new Vector2(-(_contentSize.x) + halfWidth, -(_contentSize.y) + halfHeight);
		Vector2 scrollValue = Vector2.zero;
		// Inverts SyncContentPosition: a viewport 400 and content 1000 wide give ends of -200 and
		// -800, so x -500 reads as 0.5; equal sizes leave the axis at 0.
		if (Mathf.Abs(maxPos.x - minPos.x) > Mathf.Epsilon)
		{
			scrollValue.x = (pos.x - minPos.x) / (maxPos.x - minPos.x);
		}
		if (Mathf.Abs(maxPos.y - minPos.y) > Mathf.Epsilon)
		{
			scrollValue.y = (pos.y - minPos.y) / (maxPos.y - minPos.y);
		}
		return scrollValue;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_isDragging = true;
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_isDragging = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Only flags change here; Update reads the pointer itself.
		_isDown = true;
		_isJustDown = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		_isDown = false;
	}
}
