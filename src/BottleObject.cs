using UnityEngine;

// Bottle object, moved along the bottler motion path
public class BottleObject : ObjectBase
{
	// Time to ease bottle movement into and out of motion path start and end points
	private int __easeTime;
	
	// Tween bottle object along its own Motion Path
	private bool __tweenPutOnPath;
	
	// Tween bottle object along a calculated Motion Path for Bottler Vehicle
	private bool __tweenPutOnPathConstantSpeed;

	// Motion path point array
	private Vector3[] __path;
	
	// MotionPath holder
	private MotionPath __motionPath;
	
	// The length of the full motion path drive of the bottler vehicle
	private float __pathLength;
	
	// Movspd, for movement along a MotionPath, how many meters per second AT CONSTANT SPEED we are moving along the path. This works best if the path is sufficiently smooth and has enough interpolation steps to create enough smaller path segments
	private float __speed;
	
	// Current time of bottle object movement
	private float __movementTime;
	
	// Tween position of object
	private float __movementPositon;
	
	// Loop the tween
	private bool __loop;

	// Position offset for bottle, for particular one that is flying to the sky but gets offset
	private Vector3 __positionOffset;
	
	// Cap object
	private GameObject __cap;

	// Awake called
	public void Awake()
	{
		// The MovementUpdate cycle lasts easeTime × targetFrameRate steps; e.g. 7 × 60 = 420.
		__easeTime = 7;
		__tweenPutOnPath = false;
		// Only constant-speed mode is enabled, so the PutOnPath branch does not run.
		__tweenPutOnPathConstantSpeed = true;
		transform.localScale = Vector3.one * 1.0f;
	}
	
	// Start called
	public void Start()
	{
		// Zeroes progress without deactivating the bottle.
		Reset(false);
		
		// The path is only read by PutOnPath mode.
		__path = new Vector3[0];
		
		if (__tweenPutOnPath)
		{
			__speed = 1.0f;
		}
	}
	
	// Getter for MovementPosition, for access by Bottler when summing out movement of each bottle on the path
	public float movementPositon
	{
		get
		{
			return __movementPositon;
		}
	}

	// Getter and setter for PositionOffset, mainly for setting for offset for activeBottle that is flying to sky
	public Vector3 positionOffset
	{
		get
		{
			return __positionOffset;
		}
		set
		{
			__positionOffset = value;
		}
	}
	
	// Reset, called from Bottler
	public void Reset(bool deactivate = true)
	{
		__movementTime = 0.0f;
		__movementPositon = 0.0f;

		if (deactivate)
		{
			gameObject.SetActive(false);
		}
	}
	
	// OnFixedUpdate is called by Bottler as it moved each Bottle along the path at constant speed tweening the position offset discretely
	public void OnFixedUpdate(float speed)
	{
		if (__tweenPutOnPath)
		{
			// Tween bottle object along its own Motion Path
			MovementUpdate();
			iTween.PutOnPath(gameObject, __path, __movementPositon);
		   	// Looks slightly ahead to face the direction of travel; e.g. 0.995 + 0.01 = 1.005
		   	// wraps to 0.005.
		   	float lookAhead = __movementPositon + 0.01f;
		    if (lookAhead < 0f) {
		        lookAhead = 1f - lookAhead;
		    }
		    if (lookAhead > 1f) {
		        lookAhead--;
		    }
			Vector3 targetPos = iTween.PointOnPath (__path, lookAhead);
			gameObject.transform.LookAt(targetPos);
		}
		else if (__tweenPutOnPathConstantSpeed)
		{
			// Check if null first as OnFixedUpdate called before SetUp called
			if (__motionPath == null)
			{
				return;
			}

			// How far to move each bottle object every fixed update to move at a constant speed overall along the motion path, the difference is how many fixed updates happen each frame because they are set to be variable
			__speed = speed;
			// Metres per second over path length gives the fraction per second; e.g. speed 2,
			// length 40, step 0.02 s adds 0.001, so a full lap takes 20 s.
			__movementPositon += __speed / __pathLength * Time.fixedDeltaTime;
			// Loop positions around once they have passed 1 or less than 0
			if (__loop)
			{
				// Wraps into 0 to 1; e.g. -0.1 becomes 0.9 and 1.25 becomes 0.25.
				__movementPositon = ((__movementPositon < 0f ? 1f+__movementPositon : __movementPositon) % 1f);
			}
			// Calculate a Vector3 of PointOnNormalizedPath based on the above tween position and an offset between 0 and 1
			Vector3 newPosition = __motionPath.PointOnNormalizedPath(__movementPositon);
            Vector3 normal = __motionPath.NormalOnNormalizedPath(__movementPositon);
			// The y offset is ignored, so the bottle keeps the path's height.
			newPosition = new Vector3(newPosition.x + __positionOffset.x, newPosition.y, newPosition.z + __positionOffset.z);
			transform.position = newPosition;
			// Forwards or Backwards, depending on the speed tweening direction
			transform.forward = (__speed > 0f ? normal : -normal);
		}
	}

	// Set up bottle object
	public void SetUp(MotionPath motionPath)
	{
		__motionPath = motionPath;
		// The length is cached, so SetUp must run again if the path changes; it must be non-zero,
		// since it is divided by.
		__pathLength = __motionPath.length;
	}
	
	// MovementUpdate
	private void MovementUpdate()
	{
		__movementTime += __speed;

		if (__movementTime >= (float)__easeTime * (float)Application.targetFrameRate)
		{
			__movementTime = 0.0f;
		}

		// Maps the step count to 0 to 1; e.g. 210 / 60 / 7 = 0.5.
		__movementPositon = __movementTime / Application.targetFrameRate / __easeTime;
	}
}
