/*
 * Starts the current animation at a random point each time the object is enabled, so copies of it
 * fall out of step.
 */
using UnityEngine;

public class StartAnimAtRandomTime : MonoBehaviour 
{
    private Animator _animator;
    
	void Awake () 
	{
        _animator = GetComponent<Animator>();
	}

    void OnEnable()
    {
        if (_animator != null)
        {
            var state = _animator.GetCurrentAnimatorStateInfo(0);
            // Restarts the state now playing on layer 0 at a random normalized time between 0 and
            // 1.
            _animator.Play(state.fullPathHash, -1, UnityEngine.Random.Range(0f, 1f));
        }
    }
}
