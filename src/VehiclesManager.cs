using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;

// Vehicles manager. Town vehicle, tap pass vehicle etc
public class VehiclesManager : MonoBehaviour
{
	// Coroutine for checking physics hits between vehicles
	private SafeCoroutine __physicsCheckCoroutine;
	// Coroutine for defining when next random vehicle can start moving
	private SafeCoroutine __startMovingRandomVehiclesCoroutine;
	// Start moving random vehicles count
	private int __randomVehiclesStartedMoving;
	/// <summary>
	/// Restarted by StartLimoCycle; the first limo starts only after one full wait.
	/// </summary>
	private SafeCoroutine __limoStartCheckCoroutine;
	// Holder for random vehicles
	private Transform __randomVehiclesHolder;
	// List of random vehicle objects
	private List<RandomVehicle> __randomVehicles; 
	// List of town parking spaces
	private List<TownParkingSpace> __townParkingSpaces;
	// Array of brewhouse targets for parking 
	private Transform[] __brewhouseTargets;
	// Array of plot targets for parking
	private Transform[] __plotTargets;
	// Bottler target for parking
	private Transform __bottlerTarget;	
	// Warehouse target for bottler to drive to at start
	private Transform __warehouseTarget;
	// Tunnel target for random vehicles to end up in to be hidden in limo	
	private Transform __tunnelTarget;
	// South west corner target for limo to drive to before cycling it around town
	private Transform __southWestTownTarget;
	// Array of targets for vehicles to drive to off screen
	private Transform[] __offscreenTargets;
	// Bottler vehicle
	private Transform __bottlerVehicle;
	// Whether bottler is delivering or not
	private bool __bottlerVehicleDelivering; 
	// Limo GameObject holder
	private GameObject __limoVehicle;

	// FixedUpdate to pass onto child objects
    public void OnFixedUpdate()
    {
		// Update all random vehicles' movements
		if (__randomVehicles != null)
		{
			// The list is null until Reset runs, so nothing moves before then.
			foreach (var vehicle in __randomVehicles)
			{
				vehicle.gameObject.GetComponent<VehicleObject>().OnFixedUpdate();
			}
		}
		// Update limo vehicles movements if active
		if (__limoVehicle != null && __limoVehicle.activeSelf) {
			__limoVehicle.GetComponent<VehicleObject>().OnFixedUpdate();
		}
		// Update delivering bottler's movement if active
		if (__bottlerVehicleDelivering) {
			// Only updated between BottlerVehicleLeave and its return, so the parked bottler stays
			// still.
			__bottlerVehicle.GetComponent<VehicleObject>().OnFixedUpdate();
		}
	}

	// Set random vehicles holder, not needed for Unity level
	public Transform randomVehiclesHolder { set {
		__randomVehiclesHolder = value;
	}}

	// Get bottler vehicle object, not needed for Unity level
	public VehicleObject bottlerVehicleObject {
		get {
			return __bottlerVehicle.GetComponent<VehicleObject>();
		}
	}

	// Set bottler vehicle, not needed for Unity level
	public Transform bottlerVehicle { set {
		__bottlerVehicle = value;
	}}

	// Set bottler target, not needed for Unity level
	public Transform bottlerTarget { set {
		__bottlerTarget = value;
	}}

	// Set warehouse target, not needed for Unity level
	public Transform warehouseTarget { set {
		__warehouseTarget = value;
	}}

	// Set tunnel target, not needed for Unity level
	public Transform tunnelTarget { set {
		__tunnelTarget = value;
	}}

	// Set south west town target, not needed for Unity level
	public Transform southWestTownTarget { set {
		__southWestTownTarget = value;
	}}

	// Set offscreen targets, not needed for Unity level
	public Transform[] offscreenTargets { set {
		__offscreenTargets = value;
	}}

	// Reset random vehicles and start physics checks
	public void Reset()
	{
		// Remove any randomvehicles
		foreach(Transform child in __randomVehiclesHolder)
		{
			// Destroy takes effect at the end of the frame, so removing children while enumerating
			// the holder does not disturb this loop. The limo is also parented to this holder, so
			// it is destroyed here too.
			Destroy(child.gameObject);
		}
		__randomVehicles = new List<RandomVehicle>();
		// Start physics checks if not already running
		if (__physicsCheckCoroutine == null)
		{
			// Started only once; the same check keeps running across later resets. It reads
			// __limoVehicle without a null check, so SetUpLimo must run before its first 0.3 s
			// tick.
			__physicsCheckCoroutine = this.StartSafeCoroutine(VehiclePhysicsCheck());
		}
	}

	// Set town parking spaces, not needed for Unity level
	public void SetTownParkingSpaces(Transform[] brewhouseTargets, Transform[] plotTargets)
	{
		// Set brewhouse and plot town parking space transform variables
		__brewhouseTargets = brewhouseTargets;
		__plotTargets = plotTargets;
		// Create town parking spaces
		Transform[] allTargets = new Transform[__brewhouseTargets.Length + __plotTargets.Length];
		__brewhouseTargets.CopyTo(allTargets, 0);
		__plotTargets.CopyTo(allTargets, __brewhouseTargets.Length);
		__townParkingSpaces = new List<TownParkingSpace>();
		for (int i=0; i<allTargets.Length; i++)
		{
			__townParkingSpaces.Add(new TownParkingSpace(allTargets[i]));
		}
	}

	// Add town parking space, not needed for Unity level
	public void AddTownParkingSpace(Transform brewhouseTarget)
	{
		// Add town parking space for the brewhouse target
		__townParkingSpaces.Add(new TownParkingSpace(brewhouseTarget));
	}

	// Bottler vehicle leave
	public void BottlerVehicleLeave()
	{
		// Set before the new destination so OnFixedUpdate and the physics check start driving the
		// bottler.
		__bottlerVehicleDelivering = true;
		// Set new destination of warehouse, pass to DestinationComplete callback
		__bottlerVehicle.GetComponent<VehicleObject>().NewDestination(__warehouseTarget, DestinationComplete, false, false, false, false, false);
	}

	// Set up random vehicles
	public void SetUpRandomVehicles(float gameProgressPercent, bool useCollisionTestingVehicles, bool useDistributionTestingVehicles, GameObject[] vehiclesCollisionTesting, GameObject[] vehiclesDistributionTesting, int minRandomVehicles, int maxRandomVehicles)
	{
		// Create random vehicles
		Transform[] startTargets = null;
		// Empty by default, so the allocation loop does nothing if no vehicles are produced.
		var vehiclesToSpawn = new GameObject[0];
		if (!useCollisionTestingVehicles && !useDistributionTestingVehicles)
		{
			// Work out how many random vehicles to generate
			int vehiclesToGenerate = RandomVehiclesToGenerate(gameProgressPercent, minRandomVehicles, maxRandomVehicles);
			startTargets = new Transform[vehiclesToGenerate];
			vehiclesToSpawn = new GameObject[vehiclesToGenerate];
			for (int i = 0; i < vehiclesToGenerate; i++)
			{
				startTargets[i] = RandomOffScreenTarget();
				vehiclesToSpawn[i] = InstantiateRandomVehicle(VehicleType.VEHICLE_CAR, startTargets[i], true);
			}
        }
		else
		{
			if (useCollisionTestingVehicles)
			{
				vehiclesToSpawn = vehiclesCollisionTesting;
			}
			// When both testing flags are set, the distribution set wins.
			if (useDistributionTestingVehicles)
			{
				vehiclesToSpawn = vehiclesDistributionTesting;
			}
		}

		// Add all random vehicles to vehicles list and define parking space 
		for (int i = 0; i < vehiclesToSpawn.Length; i++)
		{
			__randomVehicles.Add(new RandomVehicle(VehicleType.VEHICLE_CAR, vehiclesToSpawn[i]));
			// Testing vehicles get a null start target, so they match no parking space and keep a
			// null target.
			AllocateTownParkingSpace(__randomVehicles[__randomVehicles.Count - 1], startTargets != null ? startTargets[i] : null);
		}
	}

	// Check and add random vehicle
	public void CheckAddRandomVehicle(float gameProgressPercent, int minRandomVehicles, int maxRandomVehicles)
	{
		// Check for changes in amount of random cars that should be active
		int vehiclesToGenerate = RandomVehiclesToGenerate(gameProgressPercent, minRandomVehicles, maxRandomVehicles);
		// Only the shortfall is added; zero or a negative count adds nothing.
		for (int i = 0; i < vehiclesToGenerate; i++)
		{
			AddRandomVehicle();
		}
	}

	// Add random vehicle
	public void AddRandomVehicle()
	{
		// Set brand new random vehicle 
		Transform startTarget = RandomOffScreenTarget();
		GameObject instantiatedPrefab = InstantiateRandomVehicle(VehicleType.VEHICLE_CAR, startTarget, true);
		__randomVehicles.Add(new RandomVehicle(VehicleType.VEHICLE_CAR, instantiatedPrefab));
		
		// The vehicle's target becomes its start target, so the off-screen pick that follows
		// avoids the spot it spawned at.
		AllocateTownParkingSpace(__randomVehicles[__randomVehicles.Count - 1], startTarget);
		SendVehicleToRandomDestination(instantiatedPrefab);
	}
	// Start moving random vehicles
	public void StartMovingRandomVehicles(Transform[] targetsCollisionTesting, bool useCollisionTestingVehicles)
	{
		// Shuffle random vehicles, randomise their movement and sort out their destinations
		CommonToolsNonGeneric.ShuffleList(__randomVehicles);
		__randomVehiclesStartedMoving = 0;
		// Kick off instant moving of random vehicles once then a set
		if (__startMovingRandomVehiclesCoroutine != null)
		{
			// Stopped first so two coroutines never advance the shared start counter at once.
			__startMovingRandomVehiclesCoroutine.Stop();
			__startMovingRandomVehiclesCoroutine = null; 
		}
		__startMovingRandomVehiclesCoroutine = this.StartSafeCoroutine(StartMovingRandomVehicle());
	}
	
	// Set up limo vehicle
	public void SetUpLimo()
	{
		// Create limo vehicle and set target
		__limoVehicle = InstantiateRandomVehicle(VehicleType.VEHICLE_LIMO, __tunnelTarget, true);
		// Kept inactive; the update and physics checks skip it while inactive.
		__limoVehicle.SetActive(false);
	}

	// Start limo cycle
	public void StartLimoCycle()
	{
		// Restart the limo check coroutine
		if (__limoStartCheckCoroutine != null)
		{
			__limoStartCheckCoroutine.Stop();
			__limoStartCheckCoroutine = null; 
		}
		__limoStartCheckCoroutine = this.StartSafeCoroutine(StartLimoCheck());
	}

	// Start limo
	public void StartLimo()
	{
		// Set limo spawn position and rotation
		Vector3 spawnPosition = __tunnelTarget.position;
		bool applyRandomSphereDistance = true;
		if (applyRandomSphereDistance)
		{
			// insideUnitSphere × 8 gives up to 8 units of offset, but only x and z are used, so
			// the spawn height stays on the tunnel target.
			var randomOffset = (UnityEngine.Random.insideUnitSphere * 8f);
			spawnPosition = new Vector3(spawnPosition.x + randomOffset.x, spawnPosition.y, spawnPosition.z + randomOffset.z);
		}
		Quaternion spawnRotation = __tunnelTarget.rotation;
		// Set up limo object position and rotation
		__limoVehicle.transform.position = spawnPosition;
		__limoVehicle.transform.rotation = spawnRotation;
		// Kick off SouthWest target for limo
		__limoVehicle.GetComponent<VehicleObject>().NewDestination(__southWestTownTarget, null, true, false, false, false, false);
	}

	// Start limo check
	private IEnumerator StartLimoCheck()
	{
		// Start the limo every minute
		while (true)
		{
			// The wait comes before the start, so the first limo appears after 60 s, not at once.
			yield return new WaitForSeconds(60.0f);
			StartLimo();
		}
	}
	
	// Coroutine for starting random vehicles moving
	private IEnumerator StartMovingRandomVehicle()
	{
		// Generic vehicle movement setup code, each moves in random linear patterns randomly in and out of town view
		while (true)
		{
			// Wait 0.75 seconds for next random vehicle to start moving
			yield return new WaitForSeconds(0.75f);

			// If not all random vehicles are moving, move the next one, otherwise stop the coroutine
			if (__randomVehiclesStartedMoving < __randomVehicles.Count)
			{
				// The counter indexes the shuffled list in order, one vehicle per 0.75 s; e.g. 8
				// vehicles are all moving after 6 s.
				SendVehicleToRandomDestination(__randomVehicles[__randomVehiclesStartedMoving].gameObject);
				__randomVehiclesStartedMoving++;
			}
			else
			{
				// Stops itself once every vehicle has been started.
				__startMovingRandomVehiclesCoroutine.Stop();
				__startMovingRandomVehiclesCoroutine = null;
			}
		}
	}

	// Coroutine for checking physics hits between vehicles
	private IEnumerator VehiclePhysicsCheck()
	{
		// Check every 0.3 seconds for vehicle x and z positions exceeding cutoff, naughty vehicles get destroyed and new ones orginate from offscreen 
		while (true)
		{
			// Wait 0.3 seconds for next random vehicle check
			yield return new WaitForSeconds(0.3f);
			// Bounds handed to each vehicle's PhysicsHitCheck: x from -50 to 50, z up to 100.
			float townLeftXCutoff = -50.0f;
			float townRightXCutoff = 50.0f;
			float townTopZCutoff = 100.0f;
			// Iterate over random vehicles and check position against map boundaries, if going off map destroy and reinstantiate the vehicle
			if (__randomVehicles != null)
			{
				foreach (var vehicle in __randomVehicles)
				{
					vehicle.gameObject.GetComponent<VehicleObject>().PhysicsHitCheck(townLeftXCutoff, townRightXCutoff, townTopZCutoff, false);
				}
			}
			// Iterate over limo vehicle and check position against map boundaries, if going off map destroy and reinstantiate the vehicle
			if (__limoVehicle.activeSelf) {
				__limoVehicle.GetComponent<VehicleObject>().PhysicsHitCheck(townLeftXCutoff, townRightXCutoff, townTopZCutoff, false);
			}
			// Iterate over delivering bottler vehicle and check position against map boundaries, if going off map destroy and reinstantiate the vehicle
			if (__bottlerVehicleDelivering) {
				__bottlerVehicle.GetComponent<VehicleObject>().PhysicsHitCheck(townLeftXCutoff, townRightXCutoff, townTopZCutoff, false);
			}
		}
	}

	// Send vehicle to a random destination
	private void SendVehicleToRandomDestination(GameObject vehicle, bool hideWhenReachDestination = false)
	{
		SendVehicleOffScreen(vehicle, hideWhenReachDestination);
	}

	// Send vehicle off screen
	private void SendVehicleOffScreen(GameObject vehicle, bool hideWhenReachDestination = false, int targetNum = -1, Transform[] targetsTesting = null)
	{
		// Randomly choose a destination and move the vehicle to it at a speed, passing to the DestinationComplete callback
		Transform destinationTarget = RandomOffScreenTarget(vehicle);
		// -1 means a random target; any other value needs targetsTesting to hold that index.
		if (targetNum != -1) {
			destinationTarget = targetsTesting[targetNum];
		}
		vehicle.GetComponent<VehicleObject>().NewDestination(destinationTarget, DestinationComplete, hideWhenReachDestination, true, false, false, false);
	}

	// Random offscreen target, make sure is not same target as current target
	private Transform RandomOffScreenTarget(GameObject vehicle = null)
	{
		// The int overload of Random.Range excludes the maximum, so any index is valid; the array
		// must not be empty.
		Transform destinationTarget = __offscreenTargets[UnityEngine.Random.Range(0, __offscreenTargets.Length)];
		if (vehicle != null && vehicle.GetComponent<VehicleObject>().target != null && destinationTarget == vehicle.GetComponent<VehicleObject>().target)
		{
			// Needs at least two distinct off-screen targets, or this loop never ends.
			while (destinationTarget == vehicle.GetComponent<VehicleObject>().target)
			{
				destinationTarget = __offscreenTargets[UnityEngine.Random.Range(0, __offscreenTargets.Length)];
			}
		}
		return destinationTarget;
	}
	
	// Choose parking destination, choose a townparkingspace from the town parking spaces list
    private Transform ChooseRandomTownTarget(GameObject vehicle)
	{
		// Find random vehicle that called function
		RandomVehicle callingVehicle = null;
		// The vehicle must be in __randomVehicles; otherwise callingVehicle stays null and is
		// dereferenced below.
		for (int i = 0; i < __randomVehicles.Count; i++)
		{
			if(__randomVehicles[i].gameObject == vehicle)
			{
				callingVehicle = __randomVehicles[i];
				break;
			}
		}

		// Shuffle parking spaces list
		CommonToolsNonGeneric.ShuffleList(__townParkingSpaces);
		
		// Iterate parking spaces and check if there no random vehicle is assigned one
		Transform destinationTarget = null;
		int emptyTownParkingSpaces = 0;
		for (int i = 0; i < __townParkingSpaces.Count; i++)
		{
			// Is parking space available, if so allocate to vehicle
			if (__townParkingSpaces[i].vehicle == null)
			{
				// Clear away current parking space if there is one
				if (callingVehicle.parkingSpace != null)
				{
					// The old space is freed before the new one is claimed, so the vehicle only
					// ever holds one space.
					EmptyTownParkingSpace(callingVehicle);
				}
				// Allocate parking space to vehicle
				__townParkingSpaces[i].vehicle = callingVehicle;
				callingVehicle.parkingSpace = __townParkingSpaces[i];
				destinationTarget = __townParkingSpaces[i].transform;
				break;
			}
			emptyTownParkingSpaces++;
		}
		// No spaces, clear away current parking space if there is one
		if (destinationTarget == null && callingVehicle.parkingSpace != null)
		{
			// Returns null when every space is taken, after releasing the vehicle's old space.
			EmptyTownParkingSpace(callingVehicle);
		}

		return destinationTarget;
	}

	// Handle destination completed callback
	private void DestinationComplete(GameObject vehicle)
	{
		// Check if it is the vehicle being unloaded and move it back depending on its destination
		if (vehicle == __bottlerVehicle.gameObject)
		{
			// Arrival at the warehouse marks the outbound leg; any other arrival is the return to
			// the bottler target.
			if (__bottlerVehicle.GetComponent<VehicleObject>().target == __warehouseTarget)
			{
				// Wait at the warehouse then return to start position
				iTween.MoveTo(vehicle, iTween.Hash("time", 2.0f, "oncomplete", new System.Action<object>((object newVal) => { BottlerVehicleReturn(); })));
			}
			else
			{
				BottlerVehicleReturned();
			}
		}
		else
		{
			// Start a random vehicle moving after a delay
			float delayTime = UnityEngine.Random.Range(3.0f, 6.0f);
			// Each car pauses between 3 and 6 s before picking a new off-screen destination.
			iTween.MoveTo(vehicle, iTween.Hash("time", delayTime, "oncomplete", new System.Action<object>((object newVal) => { SendVehicleToRandomDestination(vehicle); })));
		}
	}

	// Return bottler to bottler start target
	private void BottlerVehicleReturn()
	{
		__bottlerVehicle.GetComponent<VehicleObject>().NewDestination(__bottlerTarget, DestinationComplete, false, false, false, false, false);
	}
	
	// Bottler returned
	private void BottlerVehicleReturned()
	{
		__bottlerVehicleDelivering = false;
		__bottlerVehicle.GetComponent<VehicleObject>().SetStatusStatic(true, 1f, true);
	}
	
	// Work out how many random vehicles should be on screen in relation to game progress percentage, return number of vehicles to generate
	private int RandomVehiclesToGenerate(float percentToGenerate, int minRandomVehicles, int maxRandomVehicles)
	{
		// The percent is a fraction from 0 to 1. E.g. min 2, max 10, 0.5 gives floor(2 + 8 × 0.5)
		// = 6. Only the upper bound is clamped.
		int toGenerate = (int)Mathf.Floor(minRandomVehicles + ((maxRandomVehicles - minRandomVehicles) * percentToGenerate));
		if (toGenerate > maxRandomVehicles) toGenerate = maxRandomVehicles;
		// Returns the difference from the current count, e.g. 6 wanted with 4 existing gives 2. It
		// is negative when there are more vehicles than wanted.
		return toGenerate - __randomVehicles.Count;
	}

	// Instantiate a random vehicle in a random shive vehicle type
	private GameObject InstantiateRandomVehicle(VehicleType vehicleType, Transform startTarget, bool applyRandomSphereDistance = false)
	{
		// Instantiate a car prefab
		var vehiclePrefabs = new GameObject[] { TownController.Instance.car1Prefab, TownController.Instance.car2Prefab, TownController.Instance.car3Prefab, TownController.Instance.car4Prefab, TownController.Instance.car1Prefab, TownController.Instance.car3Prefab, TownController.Instance.car4Prefab };
		// car1, car3 and car4 are listed twice, so each has a 2/7 chance and car2 has 1/7.
		var vehiclePrefab = vehiclePrefabs[UnityEngine.Random.Range(0, vehiclePrefabs.Length)];
		if (vehicleType == VehicleType.VEHICLE_LIMO) {
			// A limo replaces the car choice; a random pick is still drawn first.
			vehiclePrefab = TownController.Instance.limoPrefab;
		}
		
		// Instantiate prefab at target position
		Vector3 spawnPosition = startTarget.position;
		if (applyRandomSphereDistance)
		{
			var randomOffset = (UnityEngine.Random.insideUnitSphere * 8f);
			spawnPosition = new Vector3(spawnPosition.x + randomOffset.x, spawnPosition.y, spawnPosition.z + randomOffset.z);
		}
		Quaternion spawnRotation = startTarget.rotation;
		GameObject instantiatedPrefab = Instantiate(vehiclePrefab, spawnPosition, spawnRotation);

		// Rename instantiated prefab
		instantiatedPrefab.transform.SetParent(__randomVehiclesHolder);
        // Unity names clones "prefab(Clone)", and the count includes this child, so the third
        // child becomes e.g. "car1(Clone)-3".
        instantiatedPrefab.name = instantiatedPrefab.name + "-" + __randomVehiclesHolder.childCount;

		return instantiatedPrefab;
	}

	// Random start brewhouse targets
	private Transform[] RandomStartBrewhouseTargets()
	{
		List<Transform> edited = new List<Transform>(__brewhouseTargets);
		// Keeps the first half in order, rounded up; e.g. 5 targets keep 3.
		int toRemove = Mathf.CeilToInt(edited.Count * 0.5f);
		edited.RemoveRange(toRemove, edited.Count - toRemove);
		return edited.ToArray();
	}

	// Allocate a random vehicle to a random parking space
	private bool AllocateTownParkingSpace(RandomVehicle randomVehicle, Transform parkingSpace)
	{
		var spaceFound = false;
		// The target is set even when no free space matches.
		randomVehicle.gameObject.GetComponent<VehicleObject>().target = parkingSpace;
		for (int i = 0; i < __townParkingSpaces.Count; i++)
		{
			// The loop does not stop at the first match, so every free space with this transform
			// is given to the vehicle.
			if (__townParkingSpaces[i].vehicle == null && __townParkingSpaces[i].transform == parkingSpace)
			{
				spaceFound = true;
				__townParkingSpaces[i].vehicle = randomVehicle;
				randomVehicle.parkingSpace = __townParkingSpaces[i];
			}
		}
		return spaceFound;
	}

	// Random vehicle empty town parking space
	private void EmptyTownParkingSpace(RandomVehicle randomVehicle)
	{
		for (int i = 0; i < __townParkingSpaces.Count; i++)
		{
			if (__townParkingSpaces[i].vehicle == randomVehicle)
			{
				__townParkingSpaces[i].vehicle = null;
				randomVehicle.parkingSpace = null;
				break;
			}
		}
	}
}
