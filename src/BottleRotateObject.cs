/*
 * Spins this object about its local up axis from a horizontal velocity. On every AppManager tick
 * while enabled, it also eases the object and an optional child bottle toward target poses.
 * Callers set the targets and the velocity. While the pointer is held, the velocity stays as set
 * and the object snaps to its target. After release, the x spin decays, and once the velocity
 * magnitude is 1 or below the object is eased toward its target instead of snapping.
 */
using UnityEngine;

public class BottleRotateObject : MonoBehaviour
{
	[SerializeField] Transform _bottle = null;
	[SerializeField] float _damping = 1f, _transitionSpeed = 5f;

	Vector3 _targetPosition = Vector3.zero, _bottlePosition;
	Quaternion _targetRotation = Quaternion.identity, _bottleRotation = Quaternion.identity;
	Vector2 _velocity = Vector2.zero;
	bool _pointerDown = false;

	public Vector3 TargetPosition { get { return _targetPosition; } set { _targetPosition = value; } }
	public Quaternion TargetRotation { get { return _targetRotation; } set { _targetRotation = value; } }
	public Vector3 BottlePosition { get { return _bottlePosition; } set { _bottlePosition = value; } }
	public Quaternion BottleRotation { get { return _bottleRotation; } set { _bottleRotation = value; } }
	public Vector2 Velocity { get { return _velocity; } set { SetVelocity(value); } }
	public bool PointerDown { get { return _pointerDown; } set { SetPointerDown(value); } }

	void OnEnable()
	{
		AppManager.sigTick += Tick;
	}

	void OnDisable()
	{
		AppManager.sigTick -= Tick;
	}

	/// <summary>
	/// Lerps each Euler component with LerpAngle so the ease takes the short way round: 350 easing
	/// toward 10 passes through 0, not through 180.
	/// </summary>
	Vector3 VectorLerpAngle(Vector3 a, Vector3 b, float t)
	{
		a.x = Mathf.LerpAngle(a.x, b.x, t);
		a.y = Mathf.LerpAngle(a.y, b.y, t);
		a.z = Mathf.LerpAngle(a.z, b.z, t);
		return a;
	}

	void Tick(float deltaTime)
	{
		if(!_pointerDown)
		{
			// Decays the spin by a fraction dt*damping per tick. With damping 1 at 60 fps, an x of
			// 100 drops to about 98.3 in one frame.
			_velocity.x = Mathf.Lerp(_velocity.x, 0f, Time.deltaTime * _damping);
		}
		// Reads x as degrees per second, so 90 turns the target 1.5 degrees in a 1/60 s frame. The
		// target keeps accumulating even while the object is only being eased toward it.
		_targetRotation *= Quaternion.AngleAxis(_velocity.x * Time.deltaTime, Vector3.up);
		if(_pointerDown || _velocity.magnitude > 1f)
		{
			transform.localPosition = _targetPosition;
			transform.localRotation = _targetRotation;
		}
		else
		{
			transform.localPosition = Vector3.Lerp(transform.localPosition, _targetPosition, deltaTime * _transitionSpeed);
			Vector3 euler = VectorLerpAngle(transform.localRotation.eulerAngles, _targetRotation.eulerAngles, deltaTime * _transitionSpeed);
			transform.localRotation = Quaternion.Euler(euler);
		}

		if(_bottle != null)
		{
			_bottle.localPosition = Vector3.Lerp(_bottle.localPosition, _bottlePosition, deltaTime * _transitionSpeed);
			Vector3 euler = VectorLerpAngle(_bottle.localRotation.eulerAngles, _bottleRotation.eulerAngles, deltaTime * _transitionSpeed);
			_bottle.localRotation = Quaternion.Euler(euler);
		}
	}

	void SetVelocity(Vector2 velocity)
	{
		if(_velocity != velocity)
		{
			_velocity = velocity;
		}
	}

	void SetPointerDown(bool pointerDown)
	{
		if(_pointerDown != pointerDown)
		{
			_pointerDown = pointerDown;
			if(_pointerDown)
			{
				// Pressing stops any leftover spin, so a drag starts from rest.
				_velocity = Vector2.zero;
			}
		}
	}
}
