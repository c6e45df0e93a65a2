/*
 * Flies a tappable drone through a repeating cycle. A 30-second coroutine calls EnterTown, and
 * then Update steers the drone each frame through Seek toward random points near its parent. After
 * 30 seconds alive, or after a hit, it flies to a distant exit point and reports DroneFinished to
 * TownController. The status field picks Update's branch, and __maxSpeed and __turnSpeed switch
 * between the enter/exit values and the normal values.
 */
using System;
using System.Collections;
using Edelweiss.Coroutine;
using UnityEngine;
using Random = UnityEngine.Random;

public class DroneObject : ObjectBase
{
	private enum Status
	{
		WAITING,
		ENTERING,
		MOVING,
		HIT,
		LEAVING
	}

	#region Member Variables

	private GameObject __box;

	/// <summary>
	/// Defaults to WAITING, the enum's first value, so the drone stays still until EnterTown is
	/// called.
	/// </summary>
	private Status __status;

	private float __enterTownTime;

	private SafeCoroutine __startCheckCoroutine;

	private float __enterExitSpeed;
	private float __enterExitTurnSpeed;
	private float __normalSpeed;
	private float __normalTurnSpeed;

	/// <summary>
	/// These are the active limits that Seek reads. EnterTown and LeaveTown set them to the
	/// enter/exit values, and an ENTERING drone switches to the normal values when it reaches its
	/// first target.
	/// </summary>
	private float __maxSpeed;
	private float __turnSpeed;

	private Vector3 __currentTargetPos;
	private Vector3 __currentVelocity;
	private Vector3 __desiredVelocity;
	private Vector3 __steering;

	private SoundControl3D __soundController;

	#endregion

	#region Properties

	public float Speed
	{
		set
		{
			SetSpeed(value);
		}
		get
		{
			return __normalSpeed;
		}
	}

	public float DefaultSpeed
	{
		get
		{
			return 0.2f;
		}
	}

	#endregion

	#region Lifecycle Methods

	public void Awake()
	{
		__soundController = GetComponent<SoundControl3D>();
		__enterExitSpeed = 0.9f;
		__enterExitTurnSpeed = 3.0f;
		__normalSpeed = DefaultSpeed;
		__normalTurnSpeed = 2.0f;

		__box = transform.Find("inner/Drone_Box").gameObject;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(__currentTargetPos, 5.0f);
	}

	public void Start()
	{
		__tapAllowed = true;
	}

	public void Update()
	{
		if (__status == Status.WAITING)
		{
			return;
		}

		if (__status == Status.LEAVING)
		{
			// Within 10 units of the exit point the flight ends and the drone parks in WAITING.
			if (GetDistanceToTarget() < 10.0f)
			{
				__soundController.FadeOut();
				SingletonBehaviour<TownController>.Instance.DroneFinished();
				__status = Status.WAITING;
			}
		}
		else
		{
			// ENTERING, MOVING and HIT all share this branch, and the 30-second timer counts from
			// EnterTown. LeaveTown switches the status, so this branch stops running on the next
			// frame.
			if (GetDistanceToTarget() < 10.0f)
			{
				ReachedTarget();
			}
			float droneAliveTime = Time.time - __enterTownTime;
			if (droneAliveTime > 30.0f)
			{
				LeaveTown();
			}
		}

		Seek();
	}

	#endregion

	// Sets the default speed of the drone for all future trips
	private void SetSpeed(float speed)
	{
		if (__normalSpeed != speed) {
			__normalSpeed = speed;
		}
	}

	/// <summary>
	/// HIT has no case, so a hit drone keeps its current target until the shake callback calls
	/// LeaveTown.
	/// </summary>
	private void ReachedTarget()
	{
		switch (__status)
		{
		case Status.MOVING:
			GetNextTarget();
			break;
		case Status.ENTERING:
			__status = Status.MOVING;
			__maxSpeed = __normalSpeed;
			__turnSpeed = __normalTurnSpeed;
			break;
		case Status.LEAVING:
			__currentTargetPos = Vector3.zero;
			SingletonBehaviour<TownController>.Instance.DroneFinished();
			__status = Status.WAITING;
			break;
		}
	}

	private void GetNextTarget()
	{
		const int yPos = 12;
		const int minX = -10;
		const int maxX = 10;
		const int minZ = -25;
		const int maxZ = 40;
		// Random.Range with ints excludes the maximum, so x falls in -10..9 and z in -25..39. The
		// point sits at height 12 in the parent's local space and is then converted to world
		// space.
		var randTargetPos = new Vector3(Random.Range(minX, maxX),  yPos, Random.Range(minZ, maxZ));
		__currentTargetPos = transform.parent.TransformPoint(randTargetPos);
	}

	private void Seek()
	{
		__desiredVelocity = __currentTargetPos - transform.position;
		var distance = __desiredVelocity.magnitude;
		float maxSpeed = __maxSpeed;
		if (SingletonBehaviour<UpgradeManager>.Instance != null) {
			maxSpeed =
				(float)SingletonBehaviour<UpgradeManager>.Instance.ApplyUpgrades(
					UpgradeTarget.DroneSpeed,
					maxSpeed
				);
		}
		__desiredVelocity = __desiredVelocity.normalized * maxSpeed;
		// Steering halves the gap between the desired and current velocity and is scaled by frame
		// time. For example, at speed 0.2 from rest with deltaTime 0.02, the velocity grows by
		// 0.002 in one frame.
		__steering = __desiredVelocity - __currentVelocity;
		__steering /= 2;

		__currentVelocity += __steering * Time.deltaTime;

		// Clamp the y position so it doesn't fly too high or low
		Vector3 newPos = transform.position + __currentVelocity;
		newPos.y = Mathf.Clamp(newPos.y, 15.0f, 17.0f);

		transform.position = newPos;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(__currentVelocity), Time.deltaTime * __turnSpeed);
	}

	private float GetDistanceToTarget()
	{
		return Vector3.Distance(transform.position, __currentTargetPos);
	}

	#region Interaction Methods

	/// <summary>
	/// Lets every qualifying tap through ObjectBase.Hit without the 1.5-second cooldown.
	/// </summary>
	protected override bool AllowConstantTap()
	{
		return true;
	}

	// Overriden from ObjectBase
	protected override void WasHit()
	{
		__soundController.Play("Hit");
		__status = Status.HIT;
		__allowHit = false;
		__box.SetActive(false);

		iTween.ShakePosition(gameObject, iTween.Hash(
			"amount", new Vector3(1.2f, 0, 1.2f),
			"time", 0.5f, "delay", 0.0f,
			"easetype", "linear",
			"oncomplete", (Action<object>)((newVal) =>
		{
			LeaveTown(true);
		})));

		SingletonBehaviour<TownController>.Instance.DroneHit(__box.transform.position, __box.transform.rotation);
	}

	#endregion
	#region Public/Protected Methods

	/// <summary>
	/// Any running StartCheck is stopped first, so only one coroutine ever calls EnterTown.
	/// </summary>
	public void StartCycle()
	{
		if (__startCheckCoroutine != null) {
			__startCheckCoroutine.Stop();
			__startCheckCoroutine = null;
		}

		__startCheckCoroutine = this.StartSafeCoroutine(StartCheck());
	}

	public void PositionOffScreenLeft()
	{
		SingletonBehaviour<TownController>.Instance.DroneFinished();

		__status = Status.WAITING;
		GetNextTarget();
		__currentVelocity = Vector3.zero;

		transform.localPosition = new Vector3(0, 10f, Random.Range(-200.0f, -250.0f));
	}

	public void EnterTown()
	{
		__soundController.Play("Flying");
		__status = Status.ENTERING;
		__allowHit = true;
		__enterTownTime = Time.time;
		// The parent's rotation is set before GetNextTarget, because that method converts the
		// target through the parent transform.
		transform.parent.rotation = Quaternion.Euler(Vector3.one);
		__box.SetActive(true);
		__maxSpeed = __enterExitSpeed;
		__turnSpeed = __enterExitTurnSpeed;
		__desiredVelocity = Vector3.zero;
		__currentVelocity = Vector3.zero;
		GetNextTarget();
	}

	#endregion
	#region Private/Protected Methods

	private IEnumerator StartCheck()
	{
		while (true) {
			// EnterTown runs every 30 seconds whatever the current status, so a drone still in
			// flight is re-entered from where it is.
			yield return new WaitForSeconds(30.0f);

			EnterTown();
		}
	}

	private void LeaveTown(bool wasHit = false)
	{
		__soundController.Play("Flying");
		__status = Status.LEAVING;
		__allowHit = false;
		__maxSpeed = __enterExitSpeed;
		__turnSpeed = __enterExitTurnSpeed;

		// Normalising a random point inside the unit circle gives a direction. The exit point is
		// 160 units out along world x and z, at height 10.
		var endPoint = UnityEngine.Random.insideUnitCircle.normalized * 160;
		__currentTargetPos = new Vector3(endPoint.x, 10.0f, endPoint.y);
	}

	#endregion
}
