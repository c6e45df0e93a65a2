using UnityEngine;

/// <summary>
/// The engine resets an Animator when its object is deactivated; this plays the state it was in
/// again when the object comes back. Clear forgets the kept state.
/// </summary>
public class PersistAnimatorState : MonoBehaviour
{
	private Animator _animator;
	private AnimatorStateInfo _state;
	private bool _hasState;

	private void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	private void OnDisable()
	{
		if (_animator != null)
		{
			_state = _animator.GetCurrentAnimatorStateInfo(0);
			_hasState = true;
		}
	}

	private void OnEnable()
	{
		if (_hasState && _animator != null)
		{
			_animator.Play(_state.fullPathHash, 0, _state.normalizedTime);
		}
	}
	// ------------------------------------------------------
	public void Clear()
	{
		_hasState = false;
	}
}
