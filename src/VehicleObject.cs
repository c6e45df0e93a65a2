/*
 * Drives a vehicle along the NavMesh toward a target and reports arrival. NewDestination stores
 * the goal, enables the agent and calculates a path. OnFixedUpdate then sets speed, handles
 * parking rotation, recalculates stuck paths and calls ArrivedDestination once close enough.
 * Status moves from STATIC through CALCULATING and MOVING to ARRIVED, and SetStatusStatic resets
 * it. PhysicsHitCheck and collisions switch the Rigidbody between kinematic and simulated, and
 * limos add hit reactions, stars, sounds and bobbing.
 */
using UnityEngine;
using UnityEngine.AI;
using Edelweiss.Coroutine;
using System.Collections;
using System;

public class VehicleObject : ObjectBase {
  public bool showEdgeTraces = false;
  public bool showTraces = false;
  public bool showPath = false;
  public bool showColliderTraces = false;
  public bool showPhysicsTraces = false;
  public bool isLimo = false;
  public bool recalculatePathWhenStuck = true;
  public bool usePhysicsHitCheck = true;

  bool __physicsEnabled = false;
  /// <summary>
  /// Collisions since physics was last enabled; the third one forces physics off.
  /// </summary>
  int __physicsCollisions = 0;
  /// <summary>
  /// Time physics was forced off, or -1 when no forced disable is pending; PhysicsHitCheck waits
  /// 0.5 s after it.
  /// </summary>
  float __forceDisablePhysicsTime = 0;
  NavMeshAgent __agent;
  GameObject __vehicle;
  enum Status { STATIC, CALCULATING, MOVING, ARRIVED };
  Status __status = Status.STATIC;
  Transform __target;
  Vector3 __targetPos;
  Action<GameObject> __reachedDestinationCallback;
  bool __hideWhenReachDestination = false;
  /// <summary>
  /// Path calculations since the last reset; reaching 20 triggers a full agent reset in
  /// OnFixedUpdate.
  /// </summary>
  float __calculatePathAttempts = 0;
  protected SafeCoroutine __activateCheckArrivedCoroutine = null;
  /// <summary>
  /// Arrival and invalid-path checks run only while this is true; NewDestination enables it after 2
  /// s or at once.
  /// </summary>
  bool __checkArrived = false;
  float __journeyStartTime = 0;
  public float distanceStartParkingRotation = 3;
  public float parkingRotationTime = .75F;

  bool __bobbingAnimate = false;
  bool __bobbingLeft = false;
  float __bobblingAnimTime = 0;
  float __bobblingRotateAmount = 0;
  public GameObject __starsParticleEffect;
  public bool __vehicleParking = false;
  public bool __triggerGate = false;
  SoundControl3D __soundControl;
  float _defaultSpeed;

  public string currentStatus { get { return __status.ToString (); } }

  public Transform target {
    get {
      return __target;
    }
    set {
      __target = value;
    }
  }

	public void Awake () {
    __agent = GetComponent<NavMeshAgent> ();
    // For example, an agent speed of 10 gives 7, or 14 for a limo; OnFixedUpdate reapplies this
    // every call, so later changes to the agent speed do not stick.
    _defaultSpeed = __agent.speed * 0.7F;

    if (isLimo) {
      __tapAllowed = true;
      _defaultSpeed *= 2;
      __agent.angularSpeed *= 2;
      // A limo must have a child named Stars, or this line throws.
      __starsParticleEffect = transform.Find ("Stars").gameObject;
      __soundControl = GetComponent<SoundControl3D>();
    }

    // The first child is the part that bobs and whose local pose is reset; the root is what the
    // agent moves.
    __vehicle = transform.GetChild (0).gameObject;
    __bobblingAnimTime = 0.45F;
    __bobblingRotateAmount = 10F;
    DisableAgent (true);
  }

  public void OnEnable () {
    AddListeners ();
	}

	public void OnDisable () {
    RemoveListeners ();
  }

  /// <summary>
  /// Not a Unity message name, so it runs only when other code calls it. Speed is set even when
  /// idle, but path work stops here for STATIC or ARRIVED.
  /// </summary>
  public void OnFixedUpdate () {
    if (!gameObject.activeSelf) return;
    float tempSpeed = _defaultSpeed;
    if (isLimo && UpgradeManager.Instance != null) tempSpeed = (float)UpgradeManager.Instance .ApplyUpgrades (UpgradeTarget.LimoSpeed, tempSpeed);
    __agent.speed = tempSpeed;

    if (__status == Status.STATIC || __status == Status.ARRIVED) {
      if (showTraces) Debug.Log ("RETURNING FROM ONUPDATE\t\t:\t" + __status);
      return;
    }
    if (__agent) {
      float distanceToTarget = Vector3.Distance (transform.position, __targetPos);

      // HACKS TO FIX PARKING ROTATION
      if (!isLimo) {
        // Fires the gate return once, on the first call within 10 units; the flag is cleared so it
        // is not repeated.
        if (__triggerGate && distanceToTarget < 10) {
          __triggerGate = false;
          TownController.Instance .DistributionVehicleReturn ();
        }
        // Rotating special for Parking!
        if (__vehicleParking) {
          Vector3 targetEulerAngles = __target.transform.eulerAngles;
          bool useOutParking = true;
          useOutParking = false;
          float usedDistanceStartParkingRotation = distanceStartParkingRotation;
          // With useOutParking false, the rotation starts at 0.75 times the setting, for example
          // 2.25 units for the default of 3.
          if (!useOutParking) usedDistanceStartParkingRotation = distanceStartParkingRotation * .75F;
          if (distanceToTarget < usedDistanceStartParkingRotation) {
            // The agent stops steering rotation so the tween can turn the vehicle to the target's
            // facing.
            if (__agent.updateRotation) __agent.updateRotation = false;
            iTween.RotateUpdate (gameObject, iTween.Hash ("rotation", targetEulerAngles, "time", parkingRotationTime, "islocal", false));
          }
        }
      }

      if (showPath) StartCoroutine (DrawPath ());

      // IS NOT PARKING
      if (!__vehicleParking && recalculatePathWhenStuck && (__status == Status.MOVING || __status == Status.CALCULATING)) {
        // Each CalculatePath counts as one attempt. Below 20, a path is recalculated when it has
        // no corners, when it is invalid once arrival checks run, or when it is missing.
        if (__calculatePathAttempts < 20) {
          if (__agent.path.corners.Length == 0) {
            CalculatePath (true, "PATH HAS NO CORNERS!");
          } else {
            if (__checkArrived && __agent.pathStatus == NavMeshPathStatus .PathInvalid) CalculatePath (true, "INVALID PATH");
            else if (!__agent.hasPath) CalculatePath (true, "!__agent.hasPath");
          }
        } else {
          // Belt and Braces
          Debug.Log ("VEHICLE STUCK!, FORCE RESETTING PATH !!!\t" + name);
          Debug.Log ("VEHICLE STUCK!, FORCE RESETTING PATH !!!\t" + name);
          Debug.Log ("VEHICLE STUCK!, FORCE RESETTING PATH !!!\t" + name);
          Debug.Log ("VEHICLE STUCK!, FORCE RESETTING PATH !!!\t" + name);
          Debug.Log ("VEHICLE STUCK!, FORCE RESETTING PATH !!!\t" + name);
          // After 20 attempts the agent is disabled, which also resets its path, and then
          // re-enabled; the next call sees no corners and calculates afresh.
          DisableAgent ();
          EnableAgent ();
          __calculatePathAttempts = 0;
        }
      }

      if (showTraces) {
        Debug.Log ("*****");
        Debug.Log ("__calculatePathAttempts" + "\t:\t" + __calculatePathAttempts);
        Debug.Log ("__agent.pathStatus" + "\t\t:\t" + __agent.pathStatus);
        Debug.Log ("__agent.pathPending" + "\t\t:\t" + __agent.pathPending);
        Debug.Log ("__agent.hasPath" + "\t\t\t:\t" + __agent.hasPath);
        if (__status == Status.MOVING) Debug.Log ("__agent.remainingDistance" + "\t:\t" + __agent.remainingDistance);
        Debug.Log ("__checkArrived" + "\t\t\t:\t" + __checkArrived);
        Debug.Log ("__status" + "\t\t\t\t:\t" + __status);
      }

      if (__checkArrived) {
        if (
            __agent.pathStatus == NavMeshPathStatus.PathComplete
            && __agent.remainingDistance != Mathf.Infinity
            && __agent.remainingDistance < 1
          ) {
          if (showTraces) {
            Debug.Log ("distanceToTarget" + "\t\t:\t" + Vector3.Distance (transform.position, __targetPos));
            Debug.Log ("Vector3.Distance(transform.localPosition, __target.localPosition)" + "\t:\t" + Vector3.Distance(transform.localPosition, __target.localPosition));
          }
          // Arrival needs a complete path with a known remaining distance under 1, and a
          // straight-line distance to the stored goal under 5.
          int __distanceToTargetRequired = 5;
          if (distanceToTarget < __distanceToTargetRequired) ArrivedDestination ();
        }
      }
    }
  }

  /// <summary>
  /// The counter is reset only by EnablePhysics, so three hits during one enabled spell force
  /// physics off and start the 0.5 s lockout.
  /// </summary>
  public void OnCollisionEnter (Collision collision) {
    __physicsCollisions += 1;
    if (__physicsCollisions >= 3) DisablePhysics (true);
    if (!showColliderTraces) return;
  }

  /// <summary>
  /// Limo reaction: blocks further hits, punches the scale for 2 s and then sets it to one, stops
  /// bobbing, hides the stars and reports the hit with the body's position.
  /// </summary>
  protected override void WasHit () {
    if (isLimo) {
      __allowHit = false;

      float punchTime = 2F;
      iTween.PunchScale (gameObject,
        iTween.Hash (
          "name", "PunchPress",
          "amount", new Vector3 (0.5F, 0.5F, 0.5F),
          "time", punchTime,
          "delay", 0F,
          "oncomplete", (Action<object>)(newVal => {
            gameObject.transform.localScale = Vector3.one;
          })
        )
      );
      // Clearing the flag keeps a later EnableAgent from restarting the bobbing; stopping the
      // tween ends the current BobAround chain.
      __bobbingAnimate = false;
      iTween.Stop (__vehicle);
      __vehicle.transform.localPosition = Vector3.zero;
      __vehicle.transform.localRotation = Quaternion.Euler (Vector3.zero);

      __starsParticleEffect.SetActive (false);

      TownController.Instance.LimoHit(__vehicle.transform.position);

      if (__soundControl != null)
      {
          __soundControl.Play("Hit", true);
      }
    }
  }

  /// <summary>
  /// Turns physics on when another vehicle lies in a sphere cast ahead and off when none does.
  /// checkArrivedChecker limits the check to vehicles whose arrival checks are active.
  /// </summary>
  public void PhysicsHitCheck (float townLeftXCutoff, float townRightXCutoff, float townTopZCutoff, bool checkArrivedChecker = false) {
    if (checkArrivedChecker && !__checkArrived) return;
    if (!usePhysicsHitCheck) return;
    if (__status == Status.STATIC || __status == Status.ARRIVED) return;
    // After a forced disable at, say, time 10, calls before 10.5 return early.
    if (__forceDisablePhysicsTime != -1) {
      float timeSinceForcedOff = Time.time - __forceDisablePhysicsTime;
      if (timeSinceForcedOff < 0.5F) return;
    }

    int vehiclesLayer = LayerMask.NameToLayer ("World Objects (vehicles)");
    float hitRadius = 3f;
    float rayDistance = 5f;
    // True when the cast hits another vehicle, not when the way is clear.
    bool frontPhysicsHitCheckClear = PhysicsHitCheckFront (vehiclesLayer, hitRadius, rayDistance);
    bool backPhysicsHitCheckClear = false;
    // limit the physics checking to within the town perimeter
    if (
      transform.position.x < townLeftXCutoff
      || transform.position.x > townRightXCutoff
      || transform.position.z > townTopZCutoff
    ) frontPhysicsHitCheckClear = backPhysicsHitCheckClear = false;
    // Outside the town cutoffs both results are false, so physics is turned off there.
    if (__physicsEnabled) {
      if (!frontPhysicsHitCheckClear && !backPhysicsHitCheckClear) DisablePhysics ();
    } else {
      if (frontPhysicsHitCheckClear || backPhysicsHitCheckClear) EnablePhysics ();
    }
  }


  public void NewDestination (
    Transform target,
    Action<GameObject> reachedDestinationCallback = null,
    bool hideWhenReachDestination = false,
    bool applyRandomSphereDistance = false,
    bool vehicleParking = false,
    bool triggerGate = false,
    bool setCheckArrived = false
  ) {
    if (showTraces) Debug.Log ("NewDestination\t\t:\t" + target.position);
    __target = target;
    __targetPos = __target.position;
    if (applyRandomSphereDistance) {
      // Offsets the goal by up to 8 units on X and Z only; the height is kept.
      Vector3 randomVec = UnityEngine.Random.insideUnitSphere * 8F;
      __targetPos = new Vector3 (__targetPos.x + randomVec.x, __targetPos.y, __targetPos.z + randomVec.z);
    }
    __reachedDestinationCallback = reachedDestinationCallback;
    __hideWhenReachDestination = hideWhenReachDestination;
    __vehicleParking = vehicleParking;
    __triggerGate = triggerGate;
    __activateCheckArrivedCoroutine = null;
    __checkArrived = false;
    __journeyStartTime = Time.time;

    EnableAgent ();
    if (!__agent.isActiveAndEnabled) return;

    if (isLimo)
    {
        __allowHit = true;
        __bobbingAnimate = true;
        __starsParticleEffect.SetActive(true);
        // Re-enabling after turning bobbing on makes EnableAgent schedule BobAround, which the
        // first EnableAgent did not do while the flag was off.
        DisableAgent();
        EnableAgent();

        if (__soundControl != null)
        {
            __soundControl.Play("HipHop", true);
        }
    }
    __calculatePathAttempts = 0;
    CalculatePath (false, "INITIAL SETUP");

    // Without parking or setCheckArrived, arrival and invalid-path checks begin 2 s later;
    // otherwise they begin at once.
    if (!__vehicleParking && !setCheckArrived) __activateCheckArrivedCoroutine = this.StartSafeCoroutine (ActivateCheckArrived (2));
    else __checkArrived = true;
  }

  /// <summary>
  /// Marks the vehicle idle at the stored goal, including any random offset. It either snaps there
  /// and may turn over 1 s, or tweens position and facing over 0.2 s.
  /// </summary>
  public void SetStatusStatic (bool rotate = false, float rotateTime = 1, bool updatePositionInstantly = true) {
    if (showTraces) Debug.Log ("SetStatusStatic\t:\t" + name);
    __status = Status.STATIC;
    if (!gameObject.activeSelf) gameObject.SetActive (true);

    // Instant Repositioning for Initial Setup
    if (__target != null && updatePositionInstantly) transform.position = __targetPos;

    float targetRotation = __target != null ? __target.transform.eulerAngles.y : transform.eulerAngles.y;
    if (updatePositionInstantly) {
      if (rotate) iTween.RotateTo (gameObject,
        iTween.Hash (
          "y", targetRotation,
          "time", 1F,
          "easetype", "easeOutBack"
        )
      );
		} else {
      iTween.RotateTo (gameObject,
        iTween.Hash (
          "y", targetRotation,
          "time", 0.2F,
          "easetype", "linear"
        )
      );
      iTween.MoveTo (gameObject,
        iTween.Hash (
          "position", __targetPos,
          "time", 0.2F,
          "easetype", "linear"
        )
      );
    }
  }

  IEnumerator DrawPath () {
    // Waits to the end of the frame, then draws each segment for 3 s: blue for complete, yellow
    // for partial and red for invalid paths.
    yield return new WaitForEndOfFrame ();
    NavMeshPath path = __agent.path;
    Color c = Color.white;
    switch (path.status) {
      case NavMeshPathStatus.PathComplete:
        c = Color.blue;
        break;
      case NavMeshPathStatus.PathInvalid:
        c = Color.red;
        break;
      case NavMeshPathStatus.PathPartial:
        c = Color.yellow;
        break;
    }
    if (path.corners.Length == 0) yield break;
    Vector3 previousCorner = path.corners [0];
    for (var i = 1; i < path.corners.Length; i++) {
      Vector3 currentCorner = path.corners [i];
      Debug.DrawLine (previousCorner, currentCorner, c, 3);
      previousCorner = currentCorner;
    }
    yield break;
  }

  /// <summary>
  /// Activates the object first; when the agent is still not active in the hierarchy, for example
  /// under an inactive parent, the rest is skipped.
  /// </summary>
  void EnableAgent () {
    if (showTraces) Debug.Log ("EnableAgent\t:\t" + name);
    if (!gameObject.activeSelf) gameObject.SetActive (true);
    __agent.enabled = true;
    if (!__agent.isActiveAndEnabled) return;
    __agent.isStopped = false;
    __agent.updatePosition = true;
    __agent.updateRotation = true;
    __forceDisablePhysicsTime = -1;
    if (__bobbingAnimate) Invoke ("BobAround", 0.1F);
  }

  /// <summary>
  /// Stops the agent and detaches it from the transform, makes the body kinematic and, when
  /// bobbing, stops the tween and zeroes the body's local pose.
  /// </summary>
  void DisableAgent (bool resetPath = true) {
    if (showTraces) Debug.Log ("DisableAgent\t:\t" + name);
    __agent.isStopped = true;
    if (resetPath) __agent.ResetPath ();
    __agent.updatePosition = false;
    __agent.updateRotation = false;
    DisablePhysics ();
    __agent.enabled = false;
    if (__bobbingAnimate) {
      iTween.Stop (__vehicle);
      __vehicle.transform.localPosition = Vector3.zero;
      __vehicle.transform.localRotation = Quaternion.Euler (Vector3.zero);
    }
  }

  /// <summary>
  /// Sweeps a sphere of radius hitRadius along forward for rayDistance on the vehicles layer; hits
  /// on this vehicle's own transform are ignored.
  /// </summary>
  bool PhysicsHitCheckFront (int vehiclesLayer, float hitRadius, float rayDistance) {
    bool vehInFront = false;
    RaycastHit[] hits = Physics.SphereCastAll (
      transform.position, hitRadius, transform.forward, rayDistance, 1 << vehiclesLayer
    );
    for (var i = 0; i < hits.Length; i++) {
      // sadly there's no need for private func ISHITWORTHY
      // since the rays aren't being fired from in the veh itself - at the minute anyway
      if (hits[i].transform != transform) vehInFront = true;
    }
    return vehInFront;
	}

  void EnablePhysics () {
    if (!gameObject.GetComponent<Rigidbody> ()) return;
    if (showPhysicsTraces) Debug.Log ("EnablePhysics\t:\t" + name);
    __forceDisablePhysicsTime = -1;
    __physicsCollisions = 0;
    __physicsEnabled = true;
    gameObject.GetComponent<Rigidbody> ().isKinematic = false;
  }

  void DisablePhysics (bool forceDisabled = false) {
    if (!gameObject.GetComponent<Rigidbody> ()) return;
    if (showPhysicsTraces) Debug.Log ("DisablePhysics\t:\t" + name);
    // Only forced disables start the 0.5 s lockout checked by PhysicsHitCheck.
    if (forceDisabled) __forceDisablePhysicsTime = Time.time;
    __physicsEnabled = false;
    gameObject.GetComponent<Rigidbody> ().isKinematic = true;
	}

  /// <summary>
  /// Status stays CALCULATING unless the agent accepts a partial or complete path, so OnFixedUpdate
  /// keeps retrying and counting attempts.
  /// </summary>
  void CalculatePath (bool checkPreviousTime = true, string reason = "INITIAL SETUP") {
    if (showTraces) Debug.Log ("CalculatePath\t\t:\t" + reason);
    __status = Status.CALCULATING;
    __calculatePathAttempts += 1;
    NavMeshPath path = new NavMeshPath ();
    __agent.CalculatePath (__targetPos, path);
    if (showTraces) Debug.Log ("hasPath\t\t1\t:\t" + __agent.hasPath);
    if (showTraces) Debug.Log ("path.status\t1\t:\t" + path.status);
    bool setPathResult = false;
    if (path.status == NavMeshPathStatus.PathPartial || path.status == NavMeshPathStatus.PathComplete) {
      setPathResult = __agent.SetPath (path);
      if (showTraces) Debug.Log ("hasPath\t\t2\t:\t" + __agent.hasPath);
      if (showTraces) Debug.Log ("hasPath\t\t3\t:\t" + setPathResult);
      if (showTraces) Debug.Log ("path.status\t2\t:\t" + path.status);
    }
    if (setPathResult) __status = Status.MOVING;
  }

  IEnumerator ActivateCheckArrived (float delay) {
    yield return new WaitForSeconds (delay);
    __activateCheckArrivedCoroutine = null;
    __checkArrived = true;
  }

  /// <summary>
  /// Hiding takes precedence, so a hidden vehicle never gets its callback. Limos also report that
  /// the run finished.
  /// </summary>
  void ArrivedDestination () {
    if (showTraces) Debug.Log ("ArrivedDestination\t:\t" + name);
    __status = Status.ARRIVED;
    float journeyTotalTime = Time.time - __journeyStartTime;
    if (showTraces) Debug.Log ("journeyTotalTime\t:\t" + journeyTotalTime);
	  DisableAgent ();
    __checkArrived = false;
    if (__hideWhenReachDestination) gameObject.SetActive (false);
    else if (__reachedDestinationCallback != null) __reachedDestinationCallback (gameObject);
    if (isLimo) TownController .Instance .LimoFinished ();
  }

  void BobAround () {
    // Alternates between +10 and -10 degrees about local Z over 0.45 s each. iTween calls
    // BobAround again on completion, so the motion repeats until iTween.Stop is called on the
    // body.
    __bobbingLeft = !__bobbingLeft;
    if (__bobbingLeft) {
      iTween.RotateTo (__vehicle,
        iTween.Hash (
          "z", __bobblingRotateAmount,
          "time", __bobblingAnimTime,
          "easeType", "linear",
          "islocal", true,
          "oncomplete", "BobAround",
          "oncompletetarget", gameObject
        )
      );
    } else {
      iTween.RotateTo (__vehicle,
        iTween.Hash (
          "z", -__bobblingRotateAmount,
          "time", __bobblingAnimTime,
          "easeType", "linear",
          "islocal", true,
          "oncomplete", "BobAround",
          "oncompletetarget", gameObject
        )
      );
    }
  }
}
