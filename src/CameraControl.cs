/*
 * SetupTransition fades a camera setup in or out by ramping an amount between 0 and 1. It forwards
 * updates to the setup and raises the setup's show and hide signals at the start and end of each
 * fade. SimpleFollow eases its object toward a target transform plus an offset, at a per-second
 * speed. It does this in whichever Unity update callback updateMode selects.
 */
using UnityEngine;
using System;


[Serializable]
public class SetupTransition
{
	private enum State
	{
		Activating,
		Active,
		Deactivating,
		Deactive,
    }

    public CameraSetupInstance  setup;
    [SerializeField]
    private float _amount;
    public float speed;
    public bool autoRemove;

    [SerializeField]
	private State _state = State.Deactive;

    public float Amount => _amount;

	public bool IsActive => _state == State.Active;
    public bool IsActivating => _state == State.Activating;
    public bool IsDeactivating => _state == State.Deactivating;
    public bool IsDeactive => _state == State.Deactive;

	public void Clear()
	{
		setup = null;
		_state = State.Deactive;
		_amount = 0;
        speed = 0;
        autoRemove = false;
    }

    /// <summary>
    /// While activating or deactivating, setup must be non-null. The amount moves by speed per
    /// second, so speed 2 completes a fade in 0.5 s. The completion signal fires once, when the
    /// state settles.
    /// </summary>
    public void Update(Camera camera, float timeDelta)
    {
        if (IsDeactive)
            return;

        setup.UpdateCameraInstance(camera, timeDelta);

		if(IsActivating)
		{
			_amount += speed * timeDelta;
			if(_amount >= 1f)
			{
				_amount = 1f;
				_state = State.Active;
				if(setup.sigShowCompleted != null)
				{
					setup.sigShowCompleted();
				}
			}
		}
		else if(IsDeactivating)
		{
			_amount -= speed * timeDelta;
			if (_amount <= 0f)
			{
				_amount = 0f;
				_state = State.Deactive;
				if(setup.sigHideCompleted != null)
				{
					setup.sigHideCompleted();
				}
			}
		}
    }

	public void Activate(Camera camera)
	{
		// The amount is not reset, so activating during a fade-out resumes from the current amount
		// rather than from 0; Deactivate behaves the same way.
		_state = State.Activating;

        setup.nextUpdateImmediate = true;
        setup.UpdateCameraInstance(camera, 0);

		if(setup.sigShow != null)
		{
			setup.sigShow();
		}
	}

	public void Deactivate()
	{
		_state = State.Deactivating;

		if(setup.sigHide != null)
		{
			setup.sigHide();
		}
	}
}

[ExecuteInEditMode]
public class SimpleFollow : MonoBehaviour
{
	public enum UpdateMode
	{
		NormalUpdate,
		LateUpdate,
		PhysicsUpdate
	}

	public UpdateMode updateMode = UpdateMode.LateUpdate;
    public Transform transformToFollow;
    public float translateSpeed = 1f;
    public float rotateSpeed = 1f;
    public bool rotateX = false;
    public Vector3 offset;
    [SerializeField, HideInInspector]
    private Vector3 _velocity;
    public bool useUnscaledTime;


	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if(updateMode == UpdateMode.NormalUpdate)
		{
			DoUpdate();
		}
	}

	private void LateUpdate()
	{
		if (updateMode == UpdateMode.LateUpdate)
		{
			DoUpdate();
		}
	}

	void FixedUpdate()
	{
		if (updateMode == UpdateMode.PhysicsUpdate)
		{
			DoUpdate();
		}
	}

    void DoUpdate()
    {
        if (transformToFollow == null)
            return;


	    var delta = Time.deltaTime;
		if (useUnscaledTime)
		{
            delta = Time.unscaledDeltaTime;
        }

        var skip = false;

        Vector3 euler = transformToFollow.rotation.eulerAngles;
        // Dropping pitch keeps the follower's forward direction level. Roll never changes the
        // forward direction used below.
        if (rotateX == false)
        {
            euler.x = 0f;
        }
        Quaternion rot = Quaternion.Euler(euler);
        var lookAtDir = rot * Vector3.forward;
        // TransformVector applies the target's rotation and scale to offset, so offset is given in
        // the target's local axes.
        var targetPosition = transformToFollow.position + transformToFollow.TransformVector(offset);

        if (translateSpeed > 0f && !skip)
        {
            // This is the interpolation factor per step. For example, translateSpeed 5 at 0.02 s
            // gives 0.1, closing 10% of the remaining gap; a speed of 0 or less snaps straight to
            // the target.
            var speed = Mathf.Clamp01(translateSpeed * delta);
            transform.position = Vector3.Lerp(
                transform.position, 
                targetPosition, 
                speed);
        }
        else
        {
            transform.position = targetPosition;
        }

        if (rotateSpeed > 0f && !skip)
        {
            var speed = Mathf.Clamp01(rotateSpeed * delta);
            transform.forward = Vector3.Slerp(transform.forward, lookAtDir, speed);
        }
        else
        {
            transform.forward = lookAtDir;
        }
	}
}
