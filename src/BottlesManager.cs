/*
 * Runs a bottling machine: it spawns pooled bottles onto motion paths, moves them each fixed step,
 * and drives layered animations, lights and the delivery vehicle's departure from counters updated
 * as bottles finish. Call order matters: assign bottlesHolder and bottlerVehicleReference, then
 * call SetUpBottler to create the pool and read the BottlerInfo, then Reset to create the bottle
 * list and start the loading check. After that, OnUpdate starts the machine whenever bottles exist
 * and stops it once the list empties. OnFixedUpdate advances bottles only while __bottlesOnBelt is
 * true, which becomes true one second after the start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;

public class BottlesManager : MonoBehaviour {


	// 
	// Variables -------------------------------------------------------------||

	// const
	const float BASE_BOTTLE_ANIM_SPEED = 3f;

	// container
	public int bottlerLevel				{ get { return __bottlerLevel; } }
	/// <summary>
	/// Reset reads childCount from this holder, so it must be assigned before Reset runs.
	/// </summary>
	public Transform bottlesHolder		{ set { __bottlesHolder = value; } }
	/// <summary>
	/// Read by the loading check every three seconds, so it must be set before Reset starts that
	/// coroutine.
	/// </summary>
	public VehicleObject bottlerVehicleReference {
		set { __bottlerVehicleReference = value; }
	}
	private Transform __bottlesHolder;
	private VehicleObject __bottlerVehicleReference;

	// bottler state
	private int __bottlerLevel;
	/// <summary>
	/// True from StartBottler until StopBottler; it stops OnUpdate from restarting the bottler
	/// every frame while bottles are queued.
	/// </summary>
	private bool __bottlerStarted;
	/// <summary>
	/// Set only by the delayed StartMovingBottles, so bottles stay still for the first second after
	/// a start.
	/// </summary>
	private bool __bottlesOnBelt;

	// boxing animation
	private float __previousBoxingAnimationTime = 0f;
	/// <summary>
	/// Counts bottles finished since the last boxing animation; a non-zero value makes StopBottler
	/// play one final boxing pass.
	/// </summary>
	private int __bottlesToBeBoxed = 0;

	// loading animation
	private SafeCoroutine __loadingAnimationCheckCoroutine;
	private float __previousLoadingAnimationTime = 0f;
	/// <summary>
	/// Counts finished bottles waiting for the loading animation; the loading check sets it back to
	/// zero before playing.
	/// </summary>
	private int __bottlesToBeMoved = 0;

	// animation states for bottler
	private AnimationState __animationDoNothing;
	/// <summary>
	/// Stay unassigned until SetUpAnimations runs 0.1 s after SetUpBottler. A clip missing from the
	/// Animation leaves its field null, which is why the laser state is tested before use.
	/// </summary>
	private AnimationState __animationStateBottles;
	private AnimationState __animationStateMachine;
	private AnimationState __animationStateLaser;
	private AnimationState __animationStateBoxing;
	private AnimationState __animationStateLoading;

	// bottler components
	private Animation __bottlerAnimation;
	private List<Transform> __bottlerLights;
	private BottlerInfo __bottlerInfo;
	private List<BottlerInfo.PathInfo> __bottlerPaths;

	// bottles containers
	private PrefabPool<BottleObject> __bottlesPool;
	/// <summary>
	/// Null until the first Reset, and OnUpdate does nothing while it is null.
	/// </summary>
	private List<Bottle> __bottles;
	/// <summary>
	/// Index of the next path to use; it wraps in InstantiateBottle so bottles go round-robin
	/// across the capping stations.
	/// </summary>
	private int __lastPathUsed = 0;




	// 
	// MonoBehaviour methods -------------------------------------------------||



	public void OnUpdate()
	{
		// A non-empty list starts the machine once; an empty list stops it only if bottles were
		// actually moving on the belt.
		if (__bottles != null) {
			if (__bottles.Count > 0) {
				if (!__bottlerStarted) {
					StartBottler();
				}
			}else{
				if (__bottlesOnBelt) {
					StopBottler();
				}
			}
		}
	}



	public void OnFixedUpdate()
	{
		// The same base speed is handed to every bottle on every fixed step.
		float animationSpeed = BASE_BOTTLE_ANIM_SPEED;

		if (__bottlesOnBelt) {
			// The loop runs backwards because RemoveBottle deletes index i; a forward loop would
			// skip the bottle that moves into that slot.
			for( int i= __bottles.Count - 1; i > -1; i-- )
			{
				Bottle bottle = __bottles[i];
				// A true return means this bottle has finished its path and must leave the belt.
				bool stopMovement = bottle.OnFixedUpdate(animationSpeed);

				if( stopMovement )
				{					
					RemoveBottle(bottle, i);
				}
			}
		}
	}



	// 
	// Reset ----------------------------------------------||

	public void Reset( bool destroyBottles = true )
	{
		// The argument is overwritten here, so the holder's children and the pool are cleared
		// whatever the caller passes.
		destroyBottles = true;

		// clear bottles
		if (__bottles != null) {
			// Existing bottles go back to the pool before the holder's children are destroyed
			// below.
			ClearBottles ();
		}
		__bottles = new List<Bottle> ();

		// destroy all children of bottles holder
		if( destroyBottles )
		{
			int count = __bottlesHolder.childCount;
			GameObject childGO = null;

			for (int i = 0; i < count; i++) {
				childGO = __bottlesHolder.GetChild (i).gameObject;
				// Unity's Destroy is deferred to the end of the frame, so childCount and the
				// GetChild indexes stay valid for the whole loop.
				Destroy(childGO);
			}
		}

		// clear bottles pool
		if( destroyBottles && __bottlesPool != null )
		{
			__bottlesPool.Clear();
		}

		// reset bottler state
		__bottlerStarted = false;
		__bottlesOnBelt = false;
		__bottlesToBeBoxed = 0;
		__bottlesToBeMoved = 0;

		// start the bottler checking coroutine
		if( __loadingAnimationCheckCoroutine == null )
		{
			// The null check ensures that repeated Resets start only one loading-check coroutine.
			__loadingAnimationCheckCoroutine = this.StartSafeCoroutine (LoadingAnimationCheck ());
		}
	}



	// 
	// Set Up methods --------------------------------------||
	// 

	public void SetUpBottler( Transform bottler, int level )
	{
		// get bottler info component
		__bottlerInfo = bottler.GetComponent<BottlerInfo>();
		// On a missing component nothing else is set up, so the paths, pool and animations stay
		// unassigned.
		if( __bottlerInfo == null ){
			Debug.LogError("Bottler "+ bottler.name +" doesn't have a BottlerInfo component, please add one");
			return;
		}


		// access bottler info and assign it to vars
		__bottlerAnimation 	= __bottlerInfo.bottlerAnimation;
		__bottlerLights 	= __bottlerInfo.bottlerLights;
		__bottlerPaths 		= __bottlerInfo.bottlePaths;

		// setup animations
		Invoke("SetUpAnimations", 0.1f);

		// store bottler level
		__bottlerLevel = level;

		// create bottle pool
		CreateBottlesPool();

		// turn off lights
		SetLightsActive (false);
	}


	/// <summary>
	/// Shows or hides every light object listed in BottlerInfo; it does nothing if the list is
	/// missing.
	/// </summary>
	private void SetLightsActive( bool active )
	{
		if (__bottlerLights == null) {
			return;
		}

		int count = __bottlerLights.Count;
		for (int i = 0; i < count; i++) {
			__bottlerLights [i].gameObject.SetActive (active);
		}
	}







	// 
	// Bottle methods --------------------------------------||
	// 

	public void AddBottles( JallaDex.Recipe recipe = null, int numOfBottles = 1 )
	{
		// The first bottle sits exactly on the path. Each later one gets an offset of 0.15 to 0.25
		// on both X and Z, with an independent random sign, for example (-0.2, 0, 0.17).
		for (int i= 0; i < numOfBottles; i++) {
			Vector3 offset = Vector3.zero;

			if( i > 0 )
			{
				// apply a random offset to the following bottles
				float randomXOffset = Random.Range (0.15f, 0.25f);
				float randomZOffset = Random.Range (0.15f, 0.25f);
				if (Random.Range (0f, 1f) > 0.5f) {
					randomXOffset = -randomXOffset;
				}
				if (Random.Range (0f, 1f) > 0.5f) {
					randomZOffset = -randomZOffset;
				}

				offset = new Vector3 (randomXOffset, 0f, randomZOffset);
			}

			InstantiateBottle( offset, recipe );
		}
	}



	/// <summary>
	/// Every three seconds it plays the loading animation when the belt has stopped, at least one
	/// bottle is waiting, the vehicle reports "STATIC" and loading is not already playing.
	/// </summary>
	private IEnumerator LoadingAnimationCheck()
	{
		while (true) {
			yield return new WaitForSeconds (3f);

			if (!__bottlesOnBelt && __bottlesToBeMoved > 0 && __bottlerVehicleReference.currentStatus == "STATIC" ) {
				if( !__animationStateLoading.enabled)
				{
					__bottlesToBeMoved = 0;
					LoadingAnimation ();
				}
			}
		}

	}




	/// <summary>
	/// Takes a pooled BottleObject, places it at the start of the next path and wraps it in a
	/// Bottle that records the capping point, so OnFixedUpdate can move it. With three paths,
	/// successive calls use paths 0, 1, 2, 0 and so on.
	/// </summary>
	private void InstantiateBottle( Vector3 offset, JallaDex.Recipe recipe = null )
	{
		// check bottler paths exist
		int numBottlerPaths = __bottlerPaths.Count;
		if( numBottlerPaths <= 0 ){
			Debug.LogError ("Bottler Lvl " + bottlerLevel + "hasn't got any bottlerpaths");
			return;
		}

		// select path, reset if reached end
		if (__lastPathUsed >= numBottlerPaths) {
			// The wrap is checked before use rather than after the increment, so it still holds if
			// the path list has shrunk since the last call.
			__lastPathUsed = 0;
		}
		BottlerInfo.PathInfo pathInfo = __bottlerPaths[__lastPathUsed];
		Vector3 startPosition = pathInfo.path.PointOnNormalizedPath (0); // 0 is start of path

		// Transform values are reset because a pooled object may come back with a previous
		// bottle's placement.
		BottleObject bottleObject = __bottlesPool.Take ();
		bottleObject.positionOffset = offset;

		bottleObject.transform.position = startPosition;
		bottleObject.transform.rotation = Quaternion.identity;
		bottleObject.transform.localScale = Vector3.one;
		bottleObject.transform.SetParent (__bottlesHolder);

		BottleRenderer bottleRenderer = bottleObject.transform.GetComponent<BottleRenderer>();

		Bottle bottle = new Bottle (
			bottleRenderer, 
			pathInfo.path,
			pathInfo.normalisedPosForCapping,
			recipe
		);

		// Every new bottle starts with TownController's blank label, whatever recipe it carries.
		bottle.bottleRenderer.ResetBottleSettings (SingletonBehaviour<TownController>.Instance.blankLabel);

		__bottles.Add (bottle);

		// increment next bottler path
		__lastPathUsed++;
	}



	private void CreateBottlesPool()
	{
		// get prefab object
		GameObject bottlePrefab = SingletonBehaviour<TownController>.Instance.bottlePrefab;
		// get BottleObject component
		BottleObject bottleObject = bottlePrefab.GetComponent<BottleObject> ();
		// create pool
		__bottlesPool = new PrefabPool<BottleObject> (bottleObject);

		// Registered as the pool's ClearFunc, so each BottleObject the pool clears gets
		// Reset(true).
		__bottlesPool.ClearFunc = (BottleObject x) => {
			x.Reset(true);
		};
	}



	/// <summary>
	/// Empties the list from the end and hands every bottle's BottleObject back to the pool. It
	/// does not change any counters.
	/// </summary>
	private void ClearBottles()
	{
		for( int i= __bottles.Count - 1; i > -1; i-- )
		{
			Bottle bottle = __bottles[i];
			__bottles.RemoveAt(i);
			BottleObject bottleObject = bottle.gameObject.transform.GetComponent<BottleObject> ();
			__bottlesPool.Return (bottleObject);
		}

	}



	/// <summary>
	/// The caller passes the loop index, so the removal uses RemoveAt(index) instead of a search.
	/// Each removed bottle counts toward boxing and loading.
	/// </summary>
	private void RemoveBottle( Bottle bottle, int bottleNum )
	{
		__bottles.RemoveAt (bottleNum);

		// return to pool
		BottleObject bottleObject = bottle.gameObject.transform.GetComponent<BottleObject> ();
		__bottlesPool.Return (bottleObject);

		// box bottle if possible
		BoxingAnimation (false);
	}





	// 
	// Animation methods -----------------------------------||
	// 

	private void StartBottler ()
	{
		__bottlerStarted = true;
		BottlesAnimation();
		// The one-second Invoke lets the bottles' jiggle animation play before the belt, lights
		// and movement begin.
		Invoke ("StartMovingBottles", 1f);
	}

	private void StartMovingBottles()
	{
		__bottlesOnBelt = true;
		SetLightsActive (true);
		BeltAnimations ();
	}

	private void StopBottler()
	{
		__bottlerStarted = false;
		__bottlesOnBelt = false;
		SetLightsActive (false);

		// stop all animation
		StopAnimationState( __animationStateMachine, false );
		// The machine layer is left to finish its current loop, but the laser is cut off at once.
		if (__animationStateLaser) {
			__animationStateLaser.enabled = false;
		}

		// if bottles to be boxed, run boxing animation
		if( __bottlesToBeBoxed > 0 )
		{
			// The boxing pass bypasses the ten-second throttle so that bottles left over from the
			// last window still get boxed.
			BoxingAnimation (true);
		}
	}




	// Setup animation states
	private void SetUpAnimations()
	{
		__animationDoNothing = __bottlerAnimation ["doNothing"];
		__animationStateBottles = __bottlerAnimation ["bottles"];
		__animationStateMachine = __bottlerAnimation ["machine"];
		__animationStateLaser = __bottlerAnimation ["laser"];
		__animationStateBoxing = __bottlerAnimation ["boxing"];
		__animationStateLoading = __bottlerAnimation ["loading"];

		// Each state's layer is its index here: doNothing is a blended base on layer 0, and
		// bottles through loading sit additively on layers 1 to 5. A null entry is skipped without
		// moving the others.
		AnimationState[] animationStates = {
			__animationDoNothing,
			__animationStateBottles, 
			__animationStateMachine, 
			__animationStateLaser, 
			__animationStateBoxing,
			__animationStateLoading
		};

		foreach( AnimationState animationState in animationStates )
		{
			if (animationState) {
				int index = System.Array.IndexOf (animationStates, animationState);
				animationState.layer = index;
				animationState.weight = 1.0f;
				if (index > 0) {
					animationState.blendMode = AnimationBlendMode.Additive;
				}
				animationState.enabled = false;
			}
		}

		// play animation do nothing to start
		__bottlerAnimation.Play ("doNothing");
	}



	// Play layered animations
	private void PlayAnimation( AnimationState animationState )
	{
		// A state that is already playing is not restarted, so repeated calls do not snap it back
		// to frame zero.
		if (animationState.enabled == true) {
			return;
		}

		animationState.weight = 1.0f;
		animationState.time = 0.0f;
		animationState.enabled = true;
	}

	private void BottlesAnimation()
	{
		// play bottles jiggling animation on wedge belt
		PlayAnimation(__animationStateBottles);
	}

	private void BeltAnimations()
	{
		// play machine animation (belt movement)
		PlayAnimation(__animationStateMachine);

		// play laser animation (only relevant for level 2)
		if( __animationStateLaser )
		{
			PlayAnimation(__animationStateLaser);
		}
	}

	/// <summary>
	/// With skipChecker false, it counts the finished bottle and plays only if ten seconds have
	/// passed. For example, bottles finishing at 20 s, 25 s and 28 s play at 20 s, then leave
	/// __bottlesToBeBoxed at 2 for StopBottler.
	/// </summary>
	private void BoxingAnimation( bool skipChecker = false )
	{
		// check if 10 seconds have passed, so the animation doesn't spam
		if( !skipChecker )
		{			
			__bottlesToBeBoxed += 1;
			__bottlesToBeMoved += 1;

			// A previous time of 0 means boxing has never played, and the 100 s default lets the
			// first call through.
			float secondsPassedFromLastBoxingAnimation = 100f;
			if( __previousBoxingAnimationTime != 0f )
			{
				secondsPassedFromLastBoxingAnimation = Mathf.Abs (Time.time - __previousBoxingAnimationTime);
			}
			if (secondsPassedFromLastBoxingAnimation < 10f) {
				return;
			}
		}

		// reset bottles to be boxed
		__bottlesToBeBoxed = 0;

		__previousBoxingAnimationTime = Time.time;

		PlayAnimation(__animationStateBoxing);
	}




	/// <summary>
	/// It does nothing unless the vehicle reports "STATIC". Otherwise it plays loading and, after
	/// the clip's length, calls LoadingAnimationComplete, which 0.1 s later stops the clip and
	/// tells TownController the vehicle leaves.
	/// </summary>
	public void LoadingAnimation()
	{

		// check if bottler vehicle is static in order to run the animation
		if( __bottlerVehicleReference.currentStatus != "STATIC" ){
			return;
		}

		PlayAnimation(__animationStateLoading);
		Invoke ("LoadingAnimationComplete", __animationStateLoading.length);
	}


	private void LoadingAnimationComplete()
	{
		Invoke ("BottlerVehicleLeave", 0.1f);
	}

	private void BottlerVehicleLeave()
	{
		// stop loading animation
		StopAnimationState( __animationStateLoading, true );

		// set van leave action from singleton
		SingletonBehaviour<TownController>.Instance.BottlerVehicleLeave();

	}




	// Stop animation
	private void StopAnimationState( AnimationState state, bool reset_time = true )
	{
		// true rewinds and disables at once. false waits for the current loop to end, which lets a
		// looping clip such as the machine stop without a visual jump.
		if( reset_time )
		{
			state.time = 0;
			state.enabled = false;
		}
		else
		{
			// wait for animation full loop and then turn off
			StartCoroutine( WaitForLoopToDisable( state ) );
		}
	}



	/// <summary>
	/// The target is the current loop's 95% point: a normalizedTime of 2.3 waits until it passes
	/// 2.95.
	/// </summary>
	private IEnumerator WaitForLoopToDisable( AnimationState state )
	{
		// it's 95% not 100% to fix a weird bug in cap blending when stopping at 100%
		var loop_normalised_time = Mathf.Floor (state.normalizedTime) + 0.95f; 
		yield return new WaitUntil( () => state.normalizedTime > loop_normalised_time );

		state.time = 0;
		state.enabled = false;

	}


}
