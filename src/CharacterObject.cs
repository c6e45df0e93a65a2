/*
 * Moves a character along a NavMesh path toward a target transform and reports arrival, while a
 * coroutine bobs and tilts its visible child. NewDestination sets the goal and enables the agent.
 * CalculatePath sets a path or, on failure, calls NewDestination again with a random offset.
 * OnUpdate does work only when called: it retries stalled paths and calls ArrivedDestination once
 * the agent is close enough. __status gates that flow and also picks fast or slow bobbing,
 * __checkArrived keeps arrival off until a delay passes or the character is placed at the goal,
 * and PositionOffscreen parks the character and sets __speedUp for its next trip.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using Edelweiss.Coroutine;

public class CharacterObject : ObjectBase {

    public bool usePhysicsHitCheck = false;
    public bool showTraces = false;
    public bool showPath = false;
    public Material[] materials;
    public bool walkNoLegJumpAnim = false;
    public bool walkJumpingAnim = false;
    public bool walkBasicJumpAnim = false;

    NavMeshAgent __agent;
    float __agentSpeed;
    /// <summary>
    /// First child of this object; bobbing, tilting, materials and the speed-up reveal act on it,
    /// so the root's agent-driven transform is untouched.
    /// </summary>
    GameObject __character;
    Status __status;
    Transform __target;
    /// <summary>
    /// Actual goal, which may be offset from __target by up to 8 units on x and z.
    /// </summary>
    Vector3 __targetPos;
    System.Action<GameObject> __reachedDestinationCallback;
    bool __hideWhenReachDestination;
    /// <summary>
    /// Counts CalculatePath calls since the last NewDestination; once it reaches 20, OnUpdate stops
    /// retrying and picks a new goal instead.
    /// </summary>
    float __calculatePathAttempts;
    protected SafeCoroutine __activateCheckArrivedCoroutine;
    /// <summary>
    /// Arrival is tested only while this is true.
    /// </summary>
    bool __checkArrived;
    float __journeyStartTime;
    bool __bobbingAnimate;
    bool __bobbingLeft;
    float __bobblingAnimTime;
    float __bobblingRotateAmount;
    float __bobblingBounceAmount;
    float __bobblingAnimTimeSlow;
    float __bobblingRotateAmountSlow;
    float __bobblingBounceAmountSlow;
    public bool recalculatePathWhenStuck = true;
    /// <summary>
    /// Set by PositionOffscreen; it triples agent speed on the next NewDestination and is cleared
    /// by ScaleUpShow.
    /// </summary>
    bool __speedUp;

    /// <summary>
    /// STATIC and ARRIVED make OnUpdate return at once. CALCULATING lasts only inside CalculatePath
    /// unless no path gets set, and MOVING enables stuck-path retries and fast bobbing.
    /// </summary>
    enum Status {
        STATIC,
        CALCULATING,
        MOVING,
        ARRIVED
    }

    public void Awake() 
    {
        __agent = this.GetComponent<NavMeshAgent>();
        // Base speed read once from the agent; NewDestination restores it on each trip before any
        // speed-up.
        __agentSpeed = __agent.speed;
        __character = this.transform.GetChild(0).gameObject;

        //bobbing setup
        __bobblingAnimTime = Random.Range(0.25f, 0.35f);
        // Each character gets its own random bob timing and size so a crowd doesn't move in step;
        // the bounce amounts are negative, so the fast range dips the body 0.10 to 0.20 below its
        // rest height.
        __bobblingRotateAmount = Random.Range(10f, 15f);
        __bobblingBounceAmount = Random.Range(-0.10f, -0.20f);
        __bobblingAnimTimeSlow = Random.Range(0.45f, 0.65f);
        __bobblingRotateAmountSlow = Random.Range(1f, 3f);
        __bobblingBounceAmountSlow = Random.Range(-0.02f, -0.04f);

        if(__agent) {
            // Starts with the path reset and the agent disabled, so nothing moves until
            // NewDestination.
            DisableAgent(true, false);
        }

        UpdateMaterial();
    }

    public void OnEnable () {
        AddListeners();
    }

    public void OnDisable () {
        RemoveListeners();
    }

    protected override void WasHit () {
        Debug.Log ("CHARACTER HIT");
    }

    public string currentStatus {
        get {
            return __status.ToString();
        }
    }

    public Transform target {
        get {
            return __target;
        }
        set {
           
            __target = value;
            
        }
    }

    public void NewDestination(Transform target, System.Action<GameObject> reachedDestinationCallback = null, bool hideWhenReachDestination = false, bool applyRandomSphereDistance = false, bool startAtDestination = false) {
        
        if (showTraces) {
            Debug.Log ("NewDestination\t\t:\t" + target.position);
        }

        __target = target;

        __targetPos = __target.position;

        if (applyRandomSphereDistance) {
            // Only x and z of the sphere sample are used, giving a random horizontal offset under
            // 8 units while keeping the target's height.
            Vector3 randSphere = (UnityEngine.Random.insideUnitSphere * 8);
            __targetPos = new Vector3 (
                              __targetPos.x + randSphere.x,
                              __targetPos.y,
                              __targetPos.z + randSphere.z
                          );
        }

        __reachedDestinationCallback = reachedDestinationCallback;
        __hideWhenReachDestination = hideWhenReachDestination;

        // Arrival checking is switched off for the new trip, and the journey clock restarts for
        // the log in ArrivedDestination.
        __activateCheckArrivedCoroutine = null;
        __checkArrived = false;
        __journeyStartTime = Time.time;

        //bobbing
        __bobbingAnimate = true;

        //reset initial speed
        __agent.speed = __agentSpeed;
        if (__speedUp) {
            __agent.speed = __agentSpeed * 3;
        }
       
        // __bobbingAnimate is already set at this point, so EnableAgent restarts BobCoroutine.
        EnableAgent();

        // EnableAgent can leave the agent inactive, for example under an inactive parent; the trip
        // is then dropped with __status unchanged.
        if (!__agent.isActiveAndEnabled) {
            return;
        }

        __calculatePathAttempts = 0;

        //start through __activateCheckArrived() after some delay
        //so need to delay the calculate path and set destination
        if (! startAtDestination) {
            //calculate path and set destination
            iTween.MoveTo (this.gameObject, iTween.Hash (
                "time", 0.1f,
                "oncomplete", (System.Action<object>)(newVal => {
                    // Runs from the oncomplete of a 0.1 MoveTo that has no position, so path
                    // calculation happens a moment after the agent is enabled.
                    CalculatePath (
						reason: "INITIAL SETUP",
                        checkPreviousTime: false
                    );
                })
            )
            );

            // Arrival checks switch on 2 seconds into the trip, so no arrival is detected before
            // then.
            __activateCheckArrivedCoroutine = this.StartSafeCoroutine(ActivateCheckArrived(2));
        } else {
            // For a start at the goal, the path is still computed, then the transform moves there
            // and arrival checking is on at once, so the next OnUpdate with a complete path can
            // end the trip.
            CalculatePath (
				reason: "INITIAL SETUP",
                checkPreviousTime: false
            );

            this.transform.position = __targetPos;
            __checkArrived = true;

            if (__speedUp) {
                //hide and then scale character up when you reach dest
                //just visual but makes it look better for speed up routines
                __character.transform.localScale = Vector3.zero;
                // On a speed-up trip the visible child is hidden at zero scale; ScaleUpShow
                // restores it when a 0.95 ScaleTo with no scale value completes, and also clears
                // __speedUp.
                iTween.ScaleTo (this.gameObject, iTween.Hash (
                    "time", 0.95f,
                    "oncomplete", (System.Action<object>)(newVal => {
                        ScaleUpShow ();
                    })
                )
                );
            }
        }
    }

    public void PositionOffscreen(Transform target) {

        if (showTraces) {
            Debug.Log ("PositionOffscreen\t:\t" + this.name);
        }

        // Marks the next NewDestination as a speed-up trip and sets STATIC so OnUpdate ignores the
        // character while parked.
        __speedUp = true;
        __status = Status.STATIC;

        // Stops pending tweens on this object, such as a deferred CalculatePath, and disables the
        // agent before the position is set directly.
        iTween.Stop (this.gameObject);
        DisableAgent ();

        Vector3 targetPos = target.position;
        Vector3 randSphere = (UnityEngine.Random.insideUnitSphere * 8);
        targetPos = new Vector3 (
                targetPos.x + randSphere.x,
                targetPos.y,
                targetPos.z + randSphere.z
                );

        this.transform.position = targetPos;
    }

    void UpdateMaterial() {

        // Picks a random material and applies it to the first child of the visible child.
        int newMaterialIndex = Random.Range(0, materials.Length);
        Material newMaterial = materials[newMaterialIndex];
        GameObject plot = __character.transform.GetChild(0).gameObject;
        plot.GetComponent<Renderer>().material = newMaterial;
    }

    /// <summary>
    /// Waits for end of frame, then draws each segment between path corners for 3 seconds: blue for
    /// a complete path, red for invalid, yellow for partial.
    /// </summary>
    IEnumerator DrawPath()
    {
        yield return new WaitForEndOfFrame();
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
        
        Vector3 previousCorner = path.corners[0];

        for (int i = 1; i < path.corners.Length; i++)
        {
            Vector3 currentCorner = path.corners[i];
            Debug.DrawLine(previousCorner, currentCorner, c, 3);
            previousCorner = currentCorner;
        }
    }

    void ScaleUpShow() {
        __character.transform.localScale = Vector3.one;
        __speedUp = false;
    }

    public void OnUpdate() {

        // Nothing runs while parked or arrived; CALCULATING skips the retries but still reaches
        // the arrival test.
        if (__status == Status.STATIC || __status == Status.ARRIVED) {
            if (showTraces) {
                Debug.Log ("RETURNING FROM ONUPDATE\t\t:\t" + __status);
            }

            return;
        }

        if (__agent) 
        {
            if (showPath) {
                // Started on every call while showPath is set, so the drawn lines overlap frame
                // after frame.
                StartCoroutine (DrawPath ());
            }

            if (recalculatePathWhenStuck) {
                if (__status == Status.MOVING) {
                    // Retry causes are checked in order: no corners, an invalid path once arrival
                    // checking is on, then no path. Each retry raises the count: the first
                    // CalculatePath makes it 1, so after 19 retries it is 20 and the next MOVING
                    // call goes through NewDestination with a fresh random offset, which sets the
                    // count back to 0 when the agent enables.
                    if (__calculatePathAttempts < 20f) {
                        if (__agent.path.corners.Length == 0) {
                            CalculatePath (reason: "PATH HAS NO CORNERS!");
                        } else if (__checkArrived && __agent.pathStatus == NavMeshPathStatus.PathInvalid) {
                            CalculatePath (reason: "INVALID PATH");
                        } else if (!__agent.hasPath) {
                            CalculatePath (reason: "!__agent.hasPath");
                        }
                    } else {
                        NewDestination (__target, __reachedDestinationCallback, __hideWhenReachDestination, true);
                    }
                }
            }
             

            if (showTraces) {
                Debug.Log ("*****");
                Debug.Log ("__calculatePathAttempts\t:\t" + __calculatePathAttempts);
                Debug.Log ("__agent.pathStatus\t\t:\t" + __agent.pathStatus);
                Debug.Log ("__agent.pathPending\t\t:\t" + __agent.pathPending);
                Debug.Log ("__agent.hasPath\t\t\t:\t" + __agent.hasPath);
                if (__status == Status.MOVING) {
                    Debug.Log ("__agent.remainingDistance\t:\t" + __agent.remainingDistance);
                }
                Debug.Log ("__checkArrived\t\t\t:\t" + __checkArrived);
                Debug.Log ("__status\t\t\t\t:\t" + __status);
            }

            // Arrival needs arrival checking on, a complete path, a finite remaining distance
            // under 1, and the root within 5 units of __targetPos; NavMeshAgent reports infinity
            // when the remaining distance is unknown, hence that test.
            if (__checkArrived && __agent.pathStatus == NavMeshPathStatus.PathComplete
                && __agent.remainingDistance != Mathf.Infinity
                && __agent.remainingDistance < 1) {

                if (showTraces) {
                    Debug.Log ("Vector3.Distance(transform.position, __targetPos)\t\t:\t" + Vector3.Distance(this.transform.position, __targetPos));
                    Debug.Log ("Vector3.Distance(transform.localPosition, __target.localPosition)\t:\t" + Vector3.Distance(this.transform.localPosition, __target.localPosition));
                }

                int distanceFromHome = 5;
                if (Vector3.Distance(this.transform.position, __targetPos) < distanceFromHome) {
                    ArrivedDestination();
                }
            } 
        }
    }

    void EnableAgent() {
        if (showTraces) {
            Debug.Log ("EnableAgent\t:\t" + this.name);
        }

        // The object is activated first because a NavMeshAgent on an inactive object cannot run;
        // isActiveAndEnabled also needs active parents, hence the return below.
        if(! this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
        }
        __agent.enabled = true;

        if (! __agent.isActiveAndEnabled) {
            return;
        }

        __agent.isStopped = false;

        __agent.updatePosition = true;
        __agent.updateRotation = true;

        if (__bobbingAnimate) {
            // Stopping by name before starting keeps a single BobCoroutine loop; the string form
            // is required because StopCoroutine(string) only stops coroutines started by name.
            StopCoroutine("BobCoroutine");
            StartCoroutine("BobCoroutine");
        }
    }

    /// <summary>
    /// Parameters let callers keep the path, keep the agent enabled, or also stop bobbing; Awake
    /// leaves bobbing alone, and ArrivedDestination keeps the agent enabled but stopped.
    /// </summary>
    void DisableAgent(bool resetPath = true, bool stopBobbing = false, bool setEnabledFalse = true) {
        if (showTraces) {
            Debug.Log ("DisableAgent\t:\t" + this.name);
        }

        __agent.isStopped = true;
        if (resetPath) {
            __agent.ResetPath();
        }
        __agent.updatePosition = false;
        __agent.updateRotation = false;

        if (setEnabledFalse) {
            __agent.enabled = false;
        }

        if (stopBobbing) {
            if (__bobbingAnimate) {
                // StopAllCoroutines ends every coroutine on this behaviour, including
                // ActivateCheckArrived and DrawPath, then the visible child snaps back to its rest
                // pose.
                StopAllCoroutines();
                iTween.Stop(__character);
                __character.transform.localPosition = Vector3.zero;
                __character.transform.localRotation = Quaternion.identity;
            }
        }
    }

    void CalculatePath(bool checkPreviousTime = true, string reason = "INITIAL SETUP") {
        
        if (showTraces) {
            Debug.Log ("CalculatePath\t\t:\t" + reason);
        }

        // Status stays CALCULATING unless SetPath succeeds below, so OnUpdate's retries don't run
        // meanwhile.
        __status = Status.CALCULATING;
        __calculatePathAttempts += 1;
        NavMeshPath navMeshPath = new NavMeshPath ();
        __agent.CalculatePath (__targetPos, navMeshPath);

        if (showTraces) {
            Debug.Log ("hasPath\t\t1\t:\t" + __agent.hasPath);
        }
        if (showTraces) {
            Debug.Log ("path.status\t1\t:\t" + navMeshPath.status);
        }
        bool hasSetPath = false;
        // Only partial or complete paths are handed to the agent; a partial one still moves the
        // character toward the closest reachable point.
        if (navMeshPath.status == NavMeshPathStatus.PathPartial 
            || navMeshPath.status == NavMeshPathStatus.PathComplete)
        {
            hasSetPath = __agent.SetPath (navMeshPath);
            if (showTraces) {
                Debug.Log ("hasPath\t\t2\t:\t" + __agent.hasPath);
            }
            if (showTraces) {
                Debug.Log ("hasPath\t\t3\t:\t" + hasSetPath);
            }
            if (showTraces) {
                Debug.Log ("path.status\t2\t:\t" + navMeshPath.status);
            }
        }

        // A failed path starts a new trip to a random spot near the same target, with the same
        // callback and hide flag.
        if (!hasSetPath) {
            NewDestination (__target, __reachedDestinationCallback, __hideWhenReachDestination, true);
        }

        if (hasSetPath) {
            __status = Status.MOVING;
        }
    }

    /// <summary>
    /// Turns arrival checks on after delay seconds and clears the handle stored by NewDestination.
    /// </summary>
    IEnumerator ActivateCheckArrived (float delay) {

        yield return new WaitForSeconds(delay);

        __activateCheckArrivedCoroutine = null;
        __checkArrived = true;
    }


    void ArrivedDestination()
    {
        if (showTraces) {
            Debug.Log ("ArrivedDestination\t:\t" + this.name);
        }

        // ARRIVED stops further OnUpdate work. The agent is stopped and its path reset but it
        // stays enabled, and bobbing keeps running in its slow mode.
        __status = Status.ARRIVED;

        var journeyTotalTime = Time.time - __journeyStartTime;
        if (showTraces) {
            Debug.Log ("journeyTotalTime\t:\t" + journeyTotalTime);
        }

        DisableAgent (true, false, false);
        __checkArrived = false;

        // A hidden character is deactivated without the callback; otherwise the callback runs
        // before the turn tween starts.
        if (__hideWhenReachDestination) {
            this.gameObject.SetActive (false);
        } else {
            if (__reachedDestinationCallback != null) {
                __reachedDestinationCallback (this.gameObject);
            }

            //turn to face camera
            iTween.RotateTo (this.gameObject, iTween.Hash (
                    "y", Random.Range(-60f, -300f),
                    "time", 1f,
                    "easetype", "easeOutBack"
                )
            );
        }
    }

    /// <summary>
    /// Loops until stopped. Each cycle flips the tilt side, picks fast values while MOVING and slow
    /// ones otherwise, starts a tilt that runs alongside, then moves the body in two halves of the
    /// cycle time.
    /// </summary>
    IEnumerator BobCoroutine () {
        while (true) {
            // toggle __bobbingLeft
            __bobbingLeft = !__bobbingLeft;

            float bobblingAnimTime;
            float bobblingRotateAmount;
            // BobRoutine moves to an absolute height, and the second half targets the negated
            // current height: with a bounce of -0.15 the body goes to -0.15, then to +0.15, and
            // the next cycle back to -0.15.
            float bobblingBounceAmount;

            // Values are chosen again on every cycle, so a status change takes effect on the next
            // one.
            if (__status == Status.MOVING) {
                bobblingAnimTime = __bobblingAnimTime;
                bobblingRotateAmount = __bobblingRotateAmount;
                bobblingBounceAmount = __bobblingBounceAmount;
            } else {
                bobblingAnimTime = __bobblingAnimTimeSlow;
                bobblingRotateAmount = __bobblingRotateAmountSlow;
                bobblingBounceAmount = __bobblingBounceAmountSlow;
            }

            // rotation routine
            StartCoroutine(RotationRoutine(bobblingRotateAmount, bobblingAnimTime));

            // bob-up
            yield return StartCoroutine(
                BobRoutine(
                    bobblingBounceAmount, // amount
                    bobblingAnimTime * .5f // time
                    )
                );
            // bob-down
            yield return StartCoroutine(
                BobRoutine(
                    -__character.transform.localPosition.y, // amount
                    bobblingAnimTime * .5f // time
                    )
                );
        }
    }
    
    /// <summary>
    /// Lerps the tilt about z from its current value toward +amount or -amount. t rises by
    /// deltaTime / time each frame: with time 0.3 and 0.1 per frame it applies t = 0, 0.33 and
    /// 0.67, then the loop ends.
    /// </summary>
    IEnumerator RotationRoutine (float amount, float time) {
        Quaternion target_rot =  // target rotation
            __bobbingLeft ?
            Quaternion.Euler(0f, 0f, amount) :
            Quaternion.Euler(0f, 0f, -amount);
            
        Quaternion start_rot = __character.transform.localRotation;  // starting rotation

        float t = 0f; // interpolant
        while (t < 1f) {
            __character.transform.localRotation = Quaternion.Lerp(start_rot, target_rot, t);
            t += Time.deltaTime / time;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Uses the same stepping as RotationRoutine, applied to the local position of the visible
    /// child.
    /// </summary>
    IEnumerator BobRoutine (float amount, float time) {
        Vector3 target_pos = Vector3.up * amount;  // target position
        Vector3 start_pos = __character.transform.localPosition;  // starting position

        float t = 0f; // interpolant
        while (t < 1f) {
            __character.transform.localPosition = Vector3.Lerp(start_pos, target_pos, t);
            t += Time.deltaTime / time;
            yield return new WaitForEndOfFrame();
        }
    }

}
