/*
 * Polls Unity mouse input once per frame through OnUpdate, gated by allow flags that callers
 * toggle through the Set methods. A release that is not part of a swipe ray-casts from the town
 * camera and sends "Hit" to the object struck; presses over UI or off-screen are ignored. While
 * the button is held, DetectMouse records a thinned path of press points; once two points exist
 * the gesture counts as swiping, and on release CalculateSwipe packs the path and timings into a
 * Swipe. Disabling app, UI or scene interaction resets press, swipe and zoom state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class InputController {
    /// <summary>
    /// Boxed Vector2 points of the swipe in progress; null means no swipe is being recorded, which
    /// makes MoveSwipe, EndSwipe and CalculateSwipe return early.
    /// </summary>
    static ArrayList __touchArray;
    static float __swipeStartTime;
    static float __swipePreviousTime;

    static bool __allowAppInteraction;
    public static bool allowAppInteraction {
        get {
            return __allowAppInteraction;
        }
    }
    static bool __allowUIInteraction;
    public static bool allowUIInteraction {
        get {
            return __allowUIInteraction;
        }
    }
    static bool __allowSceneInteraction;
    public static bool allowSceneInteraction {
        get {
            return __allowSceneInteraction;
        }
    }
    static bool __allowTappingInteraction;
    public static bool allowTappingInteraction {
        get {
            return __allowTappingInteraction;
        }
    }
    static bool __allowDroppingInteraction;
    public static bool allowDroppingInteraction {
        get {
            return __allowDroppingInteraction;
        }
    }
    static bool __allowSwiping;
    public static bool allowSwiping {
        get {
            return __allowSwiping;
        }
    }
	/// <summary>
	/// StartSwipe records the first point, so one later move of more than 10 pixels reaches this
	/// count and switches into swiping.
	/// </summary>
	static int __swipeRegisterMinimumLength = 2;

    static bool __uiHit;
    public static bool uiHit {
        get {
            return __uiHit;
        }
    }
    static bool __swiping;
    public static bool swiping {
        get {
            return __swiping;
        }
    }
    static Swipe __swipe;
    public static Swipe swipe {
        get {
            return __swipe;
        }
    }
	/// <summary>
	/// Set by SetCancelSwipe and consumed by the next MoveSwipe, which ends the current swipe at
	/// that point.
	/// </summary>
	static bool __cancelSwipe;

	static bool __pressing;
    public static bool pressing {
		get {
			return __pressing;
		}
	}
	static bool __previousZoomingState;
	public static bool previousZoomingState {
		get {
			return __previousZoomingState;
		}
	}
    static bool __zooming;
	public static bool zooming {
		get {
			return __zooming;
		}
	}
	static Vector2 __currentPressPoint;
	public static Vector2 currentPressPoint {
		get {
			return __currentPressPoint;
		}
	}
	static Vector2 __previousPressPoint;
	public static Vector2 previousPressPoint {
		get {
			return __previousPressPoint;
		}
	}
	static float __uiInteractionDisabledStartTime;
	/// <summary>
	/// Seconds since UI interaction was last disabled; if it never was, the start time is 0 and
	/// this equals Time.time.
	/// </summary>
	public static float uiInteractionDisabledTime {
		get {
			return Mathf.Abs(Time.time - __uiInteractionDisabledStartTime);
		}
	}


	public static void SetAllowAppInteraction(bool allow) {
        __allowAppInteraction = allow;
		if(!__allowAppInteraction) {
			__swiping = false;
			__pressing = false;
			__previousZoomingState = false;
			__zooming = false;
        }
	}

    public static void SetAllowUIInteraction(bool allow) {
        __allowUIInteraction = allow;
        if (!__allowUIInteraction) {
            __uiInteractionDisabledStartTime = Time.time;
			__swiping = false;
			__pressing = false;
			__previousZoomingState = false;
			__zooming = false;
        }
    }

    public static void SetAllowSceneInteraction(bool allow) {
        __allowSceneInteraction = allow;
		if(!__allowSceneInteraction) {
			__swiping = false;
			__pressing = false;
			__previousZoomingState = false;
			__zooming = false;
        }
    }

    public static void SetAllowTappingInteraction(bool allow) {
        __allowTappingInteraction = allow;
    }

    public static void SetAllowDroppingInteraction(bool allow) {
        __allowDroppingInteraction = allow;
    }

    public static void SetAllowSwiping(bool allow) {
        __allowSwiping = allow;
        if (!__allowSwiping) {
            // Dropping the point list aborts any swipe in progress without producing a Swipe,
            // because EndSwipe returns early on null.
            __touchArray = null;
            __swiping = false;
			__previousZoomingState = false;
			__zooming = false;
		}
	}

	public static void SetUIHit(bool hit) {
		__uiHit = hit;
	}

	public static void SetSwipe(Swipe data) {
		__swipe = data;
	}

	public static void SetCancelSwipe(bool cancel = true) {
		__cancelSwipe = cancel;
	}

	public static void SetZooming(bool zooming, bool doTrace = false) {
		if(doTrace) {
			Debug.Log("SetZooming");
		}
		// Keeping the prior value lets callers detect the frame zooming starts or stops by
		// comparing previousZoomingState with zooming.
		__previousZoomingState = __zooming;
		__zooming = zooming;
	}

    public static void OnUpdate() {
        // Nothing is polled, not even press tracking, unless both app and scene interaction are
        // allowed.
        if (!__allowAppInteraction || !__allowSceneInteraction) {
            return;
        }
        // HitTest runs before DetectMouse, so on the release frame __swiping still reflects
        // earlier moves and a drag suppresses the tap.
        if (Input.GetMouseButtonUp(0) && __allowTappingInteraction) {
            HitTest();
        }
		// When HitTest has already ended the swipe, this call reaches EndSwipe with a null list
		// and does nothing.
		DetectMouse();
		if (Input.GetMouseButton(0) && Input.touchCount < 2 && !IsPointerOverUIObject()) {
			SetPressing(true);
        }
        else {
			SetPressing(false);
			__previousPressPoint = __currentPressPoint;
        }
    }

	static void SetPressing(bool pressing) {
		if(__pressing == pressing) {
			return;
		}
		__pressing = pressing;
	}

	public static bool IsPointerOverUIObject() {
		EventSystem eventSystemCurrent = EventSystem.current;
		// Without an EventSystem no UI raycast is possible, so the pointer counts as over UI only
		// while a ScreenManager instance reports IsTransitioning.
		if(eventSystemCurrent == null) {
			if(SingletonBehaviour<ScreenManager>.Instance == null || SingletonBehaviour<ScreenManager>.Instance.IsTransitioning == false) {
				return false;
			}
			else {
                return true;
            }
		}
        PointerEventData eventDataCurrentPosition = new PointerEventData(eventSystemCurrent);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        // A pointer outside the screen rectangle is treated as over UI, so off-screen positions
        // never press or tap the scene.
        if (eventDataCurrentPosition.position.x < 0f || eventDataCurrentPosition.position.x > UnityEngine.Screen.width || eventDataCurrentPosition.position.y < 0f || eventDataCurrentPosition.position.y > UnityEngine.Screen.height) {
            return true;
        }

        List<RaycastResult> results = new List<RaycastResult>();
        eventSystemCurrent.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    static void HitTest() {
		if (IsPointerOverUIObject()) {
			__uiHit = false;
			return;
		}
        // A release that is not a swipe is a tap: it ray-casts into the scene unless a UI hit was
        // flagged through SetUIHit.
        if (Input.GetMouseButtonUp(0) && !__swiping) {
            if (__allowSceneInteraction && !__uiHit) {
                if (SingletonBehaviour<TownController>.Instance.townCamera) {
                    Touched3DObject();
                }
            }
            __uiHit = false;
        }
        else {
			// OnUpdate calls HitTest only on a release, so this branch means a swipe just ended;
			// DetectMouse then ends it and builds the Swipe.
			if (Input.GetMouseButtonUp(0)) {
				__uiHit = false;
			}
			if(!__pressing) {
				__pressing = true;
			}
			DetectMouse();
		}
    }

    static bool Touched3DObject() {
        Vector3 mousePosition;
        if (!Application.isMobilePlatform) {
            mousePosition = Input.mousePosition;
        }
        else {
            mousePosition = Input.touches[0].position;
        }
        Ray ray = SingletonBehaviour<TownController>.Instance.townCamera.Camera.ScreenPointToRay(mousePosition);
        RaycastHit hit = new RaycastHit();
        // The vehicles layer is tested first, so a vehicle anywhere along the 1024-unit ray takes
        // the hit even when an interactive object is nearer.
        if (Physics.Raycast(ray.origin, ray.direction, out hit, 1024f, 1 << LayerMask.NameToLayer("World Objects (vehicles)"))) {
            hit.transform.gameObject.SendMessage("Hit", hit, SendMessageOptions.DontRequireReceiver);
            return true;
        }
        if (Physics.Raycast(ray.origin, ray.direction, out hit, 1024f, 1 << LayerMask.NameToLayer("World Objects (Interactive)"))) {
            hit.transform.gameObject.SendMessage("Hit", hit, SendMessageOptions.DontRequireReceiver);
            return true;
        }
        return false;
    }

    static bool MouseUsed() {
        return Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0);
    }

    static void DetectMouse() {
		__currentPressPoint = Input.mousePosition;
        // Down, up and held states map to start, end and move of a swipe; only one of them runs
        // per frame.
        if (Input.GetMouseButtonDown(0)) {
            StartSwipe(__currentPressPoint);
        } else if (Input.GetMouseButtonUp(0)) {
            EndSwipe(__currentPressPoint);
        } else if (Input.GetMouseButton(0)) {
            MoveSwipe(__currentPressPoint);
        }
    }

    static void DetectTouch() {
        Touch touch = Input.touches[0];
        __currentPressPoint = touch.position;
        switch (touch.phase) {
            case TouchPhase.Began:
                StartSwipe(__currentPressPoint);
                break;
            case TouchPhase.Moved:
                MoveSwipe(__currentPressPoint);
                break;
            case TouchPhase.Ended:
                EndSwipe(__currentPressPoint);
                break;
        }
    }

    static void StartSwipe(Vector2 p) {
        if (!__allowSwiping) {
            return;
        }
        // A fresh list per press discards any earlier unfinished path; MoveSwipe then records p as
        // the first point.
        __touchArray = new ArrayList();
        __swipeStartTime = __swipePreviousTime = Time.time;
        MoveSwipe(p);
    }

    static void MoveSwipe(Vector2 p) {
		if (__touchArray == null) {
			return;
		}
		// EndSwipe calls MoveSwipe again, but the flag is already cleared, so the recursion stops
		// after one level.
		if(__cancelSwipe) {
			__cancelSwipe = false;
			EndSwipe(p);
			return;
		}
		// Points within 10 pixels of the last recorded one are dropped: after a press at (0,0), a
		// move to (6,8) is exactly 10 away and ignored, while (9,8) is about 12 away, is recorded
		// and starts swiping.
		if (__touchArray.Count == 0 || Vector2.Distance(p, (Vector2)__touchArray[__touchArray.Count - 1]) > 10f) {
            __touchArray.Add(p);
            if (__touchArray.Count >= __swipeRegisterMinimumLength) {
                __swiping = true;   // Once the swipe has registered enough movement, start swipe mode.
            }
        }
    }

    static void EndSwipe(Vector2 p) {
        if (__touchArray == null) {
            return;
        }
        if (__touchArray.Count == 0) {
            return;
        }
        MoveSwipe(p); // ensure last swipe direction is updated

        __swiping = false;

        CalculateSwipe();
        // Nulling the list marks the gesture finished, so further EndSwipe or MoveSwipe calls do
        // nothing until the next StartSwipe.
        __touchArray = null;
    }

    static void CalculateSwipe() {
        if (__touchArray == null) {
            return;
        }
        int i = 0;
        Vector2[] touchArray = new Vector2[__touchArray.Count];
        foreach (Vector2 v in __touchArray) {
            touchArray[i] = v;
            i++;
        }
        if (touchArray.Length == 0) {
            return;
        }
        // StartSwipe sets __swipePreviousTime to the start time and this method runs once per
        // swipe, so both times are measured from the press: press at 2.0 s, release at 2.5 s gives
        // 0.5 for each.
        float deltaTime = Time.time - __swipePreviousTime;
        __swipePreviousTime = Time.time;
        float totalTime = Time.time - __swipeStartTime;
        __swipe = new Swipe(touchArray, totalTime, deltaTime);
    }
}
