/*
 * Spawns town characters from male or female prefabs and routes them between offscreen points, the
 * pub and shared town spots. TownTargetSpot records which RandomCharacter holds each brewhouse or
 * plot spot, so two characters are not sent to the same place at once. Before use, assign the
 * holder, offscreen targets and pub target, call SetTownTargetSpots, then call Reset to create the
 * character list. SetUpRandomCharacters spawns characters without moving them;
 * StartMovingRandomCharacters then sends them to the pub one by one. When a character arrives, a
 * random idle delay passes before it is sent to the pub again. OnUpdate must be called each frame
 * to drive every CharacterObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;

/// <summary>
/// Pairs a spawned character with the town spot it currently holds, if any; ChooseRandomTownTarget
/// looks it up by GameObject.
/// </summary>
public class RandomCharacter
{
	public CharacterType type;
	public GameObject gameObject;
	/// <summary>
	/// Null when the character holds no town spot; it is kept in step with the spot's own character
	/// field.
	/// </summary>
	public TownTargetSpot targetSpot;


	public RandomCharacter( CharacterType characterType, GameObject go )
	{
		type = characterType;
		gameObject = go;
	}

}

/// <summary>
/// Position and rotation are copied when the spot is built, so moving the transform later does not
/// change them.
/// </summary>
public class TownTargetSpot
{
	public Transform transform;
	public Vector3 position;
	public Quaternion rotation;
	/// <summary>
	/// The occupying character, or null when the spot is free.
	/// </summary>
	public RandomCharacter character;

	public TownTargetSpot( Transform trans )
	{
		transform = trans;
		position = trans.position;
		rotation = trans.rotation;
	}
}

public class CharactersManager : MonoBehaviour {


	// 
	// Variables -------------------------------------------------------------||

	// coroutine
	private SafeCoroutine __startMovingRandomCharactersCoroutine;

	// members
	private int __randomCharactersStartedMoving = 0;

	// container
	public Transform randomCharactersHolder { set { __randomCharactersHolder = value; } }
	public Transform[] offscreenTargets { set { __offscreenTargets = value; } }
	public Transform pubTarget { set { __pubTarget = value; } }
	private Transform __randomCharactersHolder;
	private List<RandomCharacter> __randomCharacters;
	private List<TownTargetSpot> __townTargetSpots;
	private Transform[] __brewhouseTargets;
	private Transform[] __plotTargets;
	private Transform[] __offscreenTargets;
	private Transform __pubTarget;

	// options
	private bool __forceCharactersStartAtDestination = false;




	// 
	// MonoBehaviour methods -------------------------------------------------||

	public void OnUpdate()
	{
		if (__randomCharacters != null) {
			foreach (RandomCharacter randomCharacter in __randomCharacters) {
				CharacterObject characterObject = randomCharacter.gameObject.GetComponent<CharacterObject> ();
				characterObject.OnUpdate ();
			}
		}
	}



	// 
	// Reset ----------------------------------------------||

	public void Reset()
	{
		// Destroy is deferred to the end of the frame, so enumerating the holder's children while
		// destroying them is allowed.
		foreach (Transform child in __randomCharactersHolder) {
			Destroy (child.gameObject);
		}

		__randomCharacters = new List<RandomCharacter> ();
	}




	// 
	// Public methods --------------------------------------||
	// 

	public void SetTownTargetSpots( Transform[] brewhouseTargets, Transform[] plotTargets )
	{
		__brewhouseTargets = brewhouseTargets;
		__plotTargets = plotTargets;

		// create a list of target for characters to walk around in
		Transform[] startTargets = new Transform[__brewhouseTargets.Length + __plotTargets.Length];
		__brewhouseTargets.CopyTo (startTargets, 0);
		__plotTargets.CopyTo (startTargets, __brewhouseTargets.Length);

		// instantiate town target spots info, used to prevent characters of being at the same place at the same time
		__townTargetSpots = new List<TownTargetSpot>();
		for( int i= 0; i < startTargets.Length; i++ )
		{
			__townTargetSpots.Add(new TownTargetSpot(startTargets[i]));
		}
	}


	/// <summary>
	/// Spawns the count returned by RandomCharactersToGenerate at random offscreen points and
	/// registers them. They get no destination here; StartMovingRandomCharacters provides one.
	/// </summary>
	public void SetUpRandomCharacters( float gameProgressPercent, int minRandomCharacters, int maxRandomCharacters )
	{
		Transform[] charactersTargets = null;
		GameObject[] characterObjects = null;

		int totalCharactersToGenerate = RandomCharactersToGenerate (
			gameProgressPercent, 
			minRandomCharacters, 
			maxRandomCharacters
		);
		// This result feeds only the log output below.
		Transform[] startBrewhouseTargets = RandomStartBrewhouseTargets ();

		charactersTargets = new Transform[totalCharactersToGenerate];
		characterObjects = new GameObject[totalCharactersToGenerate];

		Debug.Log("startBrewhouseTargets.Length\t\t:\t"+startBrewhouseTargets.Length);
		Debug.Log("__brewhouseTargets.Length\t\t:\t"+__brewhouseTargets.Length);
		Debug.Log("__plotTargets.Length\t\t\t:\t"+__plotTargets.Length);
		Debug.Log("__offscreenTargets.Length\t\t:\t"+__offscreenTargets.Length);
		Debug.Log("totalCharacters\t\t\t\t:\t"+totalCharactersToGenerate);

		// instantiate characters at off screen targets
		for (int i = 0; i < totalCharactersToGenerate; i++) {
			charactersTargets [i] = ChooseRandomOffScreenTarget ();
			characterObjects[i] = InstantiateRandomCharacter (
				CharacterType.PUB,
				charactersTargets[i],
				true
			);
		}

		// add random characters
		for( int i = 0; i < characterObjects.Length; i++ )
		{
			__randomCharacters.Add (new RandomCharacter (CharacterType.PUB, characterObjects[i]));
			// The offscreen transform only claims a spot if it is also in the spot list. Either
			// way it becomes the CharacterObject's current target, which later offscreen picks
			// avoid.
			AllocateTownTargetSpot (__randomCharacters [__randomCharacters.Count - 1], charactersTargets [i]);
		}

	}




	/// <summary>
	/// Tops the population up toward the target for the current progress; a delta of zero or less
	/// adds no one.
	/// </summary>
	public void CheckAddRandomCharacter(float gameProgressPercent, int minRandomCharacters, int maxRandomCharacters)
	{
		int totalCharactersToGenerate = RandomCharactersToGenerate (
			gameProgressPercent, 
			minRandomCharacters, 
			maxRandomCharacters
		);

		for( int i = 0; i < totalCharactersToGenerate; i++ )
		{
			AddRandomCharacter ();
		}


	}

	public void AddRandomCharacter()
	{
		Transform offscreenTarget = ChooseRandomOffScreenTarget();
		GameObject characterObject = InstantiateRandomCharacter (
			CharacterType.PUB,
			offscreenTarget,
			true
		);

		__randomCharacters.Add (new RandomCharacter (CharacterType.PUB, characterObject));
		AllocateTownTargetSpot (__randomCharacters [__randomCharacters.Count - 1], offscreenTarget);

		// Unlike SetUpRandomCharacters, a character added here is sent to the pub right away.
		NewPubDestination (characterObject);
	}




	public void StartMovingRandomCharacters()
	{
		// Shuffling varies which character starts first; the counter restarts so the coroutine
		// works through the whole list again.
		CommonToolsNonGeneric.ShuffleList<RandomCharacter>( __randomCharacters );
		__randomCharactersStartedMoving = 0;

		// stop the moving coroutine if it is already running
		if( __startMovingRandomCharactersCoroutine != null )
		{
			__startMovingRandomCharactersCoroutine.Stop();
			__startMovingRandomCharactersCoroutine = null;
		}

		__startMovingRandomCharactersCoroutine = this.StartSafeCoroutine (StartMovingRandomCharacter());
	}


	public void SendRandomCharactersOffscreen()
	{
		// start from the same target. should all come back close to one another.
		// might need to still stagger their route, especially the first few steps
		Transform offscreenTarget = ChooseRandomOffScreenTarget();

		// The Invoke is inside the loop, so N characters schedule N calls 0.1 s later. Each call
		// stops the stagger coroutine and starts it again from the beginning.
		for( int i = 0; i < __randomCharacters.Count; i++ )
		{
			__randomCharacters [i].gameObject.GetComponent<CharacterObject> ().PositionOffscreen (offscreenTarget);
			__forceCharactersStartAtDestination = true;
			Invoke ("StartMovingRandomCharacters", 0.1f); // with a small delay
		}

	}


	// 
	// Utils methods -------------------------------------||
	// 

	private IEnumerator StartMovingRandomCharacter()
	{
		// Starts one character every 0.05 s, so 20 characters need about one second, then stops
		// itself. Each character is either placed at the pub directly or walks there.
		while (true) {
			yield return new WaitForSeconds (0.05f);
			if( __randomCharactersStartedMoving < __randomCharacters.Count )
			{
				bool startAtDestination = false;
				float startAtDestinationCheck = Random.Range(0f, 1f); // 50% chance of starting at destination
				if( startAtDestinationCheck > 0.5f )
				{
					startAtDestination = true;
				}

				if( __forceCharactersStartAtDestination )
				{
					startAtDestination = true;
				}

				NewPubDestination( __randomCharacters [__randomCharactersStartedMoving].gameObject, false, startAtDestination );
				__randomCharactersStartedMoving++;
			}else{

				__startMovingRandomCharactersCoroutine.Stop();
				__startMovingRandomCharactersCoroutine = null;

			}
		}
	}



	/// <summary>
	/// A roll above 0.5 picks an offscreen point; otherwise a free town spot is tried.
	/// </summary>
	private void NewRandomDestination(GameObject character, bool hideWhenReachDestination = false)
	{
		// randomly decide between town target spot or new off screen target

		float toTownTargetOrNotChance = Random.Range(0f, 1f); // 50% chance of going offscreen

		if( toTownTargetOrNotChance > 0.5f )
		{
			NewOffScreenDestination (character, hideWhenReachDestination);
		}else{
			NewTownDestination (character, hideWhenReachDestination);
		}
	}



	/// <summary>
	/// A targetNum other than -1 replaces the random pick with that entry of targetsTesting.
	/// </summary>
	private void NewOffScreenDestination(GameObject character, bool hideWhenReachDestination = false, int targetNum = -1, Transform[] targetsTesting = null)
	{
		Transform offScreenTarget = ChooseRandomOffScreenTarget (character);
		// if debugging with target number
		if( targetNum != -1 ) {
			offScreenTarget = targetsTesting [targetNum];
		}

		character.GetComponent<CharacterObject> ().NewDestination (
			offScreenTarget,
			DestinationComplete,
			hideWhenReachDestination,
			true,
			false
		);
	}



	private void NewTownDestination(GameObject character, bool hideWhenReachDestination = false)
	{
		Transform townTarget = ChooseRandomTownTarget (character);
		bool target_is_offscreen = false;
		// A null result means every spot is taken; the character then walks offscreen and is
		// flagged as having an offscreen target.
		if (townTarget == null) {
			// no town target spot available, go offscreen instead
			townTarget = ChooseRandomOffScreenTarget (character);
			target_is_offscreen = true;
		}

		character.GetComponent<CharacterObject> ().NewDestination (
			townTarget,
			DestinationComplete,
			hideWhenReachDestination,
			target_is_offscreen,
			false
		);
	}



	/// <summary>
	/// The pub is passed as an offscreen target, and startAtDestination lets the stagger coroutine
	/// place a character there directly.
	/// </summary>
	private void NewPubDestination(GameObject character, bool hideWhenReachDestination = false, bool startAtDestination = false)
	{
		bool target_is_offscreen = true;
		character.GetComponent<CharacterObject> ().NewDestination (
			__pubTarget,
			DestinationComplete,
			hideWhenReachDestination,
			target_is_offscreen,
			startAtDestination
		);
	}





	/// <summary>
	/// Picks a random offscreen point. When a character with a current target is given, it rolls
	/// again until the pick differs from that target. With no character, any entry can be returned.
	/// </summary>
	private Transform ChooseRandomOffScreenTarget(GameObject character = null)
	{
		Transform randomOffScreenTarget = __offscreenTargets [Random.Range (0, __offscreenTargets.Length)];

		// prevent walking to same target
		if (character != null && character.GetComponent<CharacterObject> ().target != null && randomOffScreenTarget == character.GetComponent<CharacterObject> ().target ) {
			while (randomOffScreenTarget == character.GetComponent<CharacterObject> ().target) {
				randomOffScreenTarget = __offscreenTargets [Random.Range (0, __offscreenTargets.Length)];
			}
		}

		return randomOffScreenTarget;
	}



	/// <summary>
	/// Finds the character's RandomCharacter and claims the first free spot in a freshly shuffled
	/// order, releasing its old spot first. allowTargetUnavailableTarget lets it take an occupied
	/// spot instead. If nothing is claimed, the old spot is still released and null is returned.
	/// For example, with all 7 spots occupied, it returns null.
	/// </summary>
	private Transform ChooseRandomTownTarget( GameObject character, bool allowTargetUnavailableTarget = false ){

		// get RandomCharacter instance for character GameObject
		RandomCharacter randomCharacter = null;
		for( int i = 0; i < __randomCharacters.Count; i++ )
		{
			if (__randomCharacters [i].gameObject == character) {
				randomCharacter = __randomCharacters [i];
				break;
			}
		}

		// shuffle list so it's always a different sequence
		CommonToolsNonGeneric.ShuffleList<TownTargetSpot> (__townTargetSpots);

		Transform targetTransformSpot = null;
		int numOfUnavailableTargets = 0;
		for (int i = 0; i < __townTargetSpots.Count; i++) {
			if (__townTargetSpots [i].character == null) {
				// if character has another target, empty that target so they can switch
				if (randomCharacter.targetSpot != null) {
					EmptyTownTargetSpot (randomCharacter);
				}
				// assign character to this new target
				__townTargetSpots [i].character = randomCharacter;
				randomCharacter.targetSpot = __townTargetSpots [i];

				targetTransformSpot = __townTargetSpots [i].transform;
				break;
			} else {
				numOfUnavailableTargets += 1;
				if( allowTargetUnavailableTarget ){
					// if character has another target, empty that target so they can switch
					if (randomCharacter.targetSpot != null) {
						EmptyTownTargetSpot (randomCharacter);
					}

					// assign character to this new target
					__townTargetSpots [i].character = randomCharacter;
					randomCharacter.targetSpot = __townTargetSpots [i];

					targetTransformSpot = __townTargetSpots [i].transform;
					break;
				}
			}
		}

		if (targetTransformSpot == null) {
			if (randomCharacter.targetSpot != null) {
				EmptyTownTargetSpot (randomCharacter);
			}
		}

		return targetTransformSpot;

	}




	private void DestinationComplete(GameObject character)
	{
		// create delay and start moving again
		float idleTime = Random.Range (7f, 15f);
		// The tween is given no position, only a time of 7 to 15 s, and its oncomplete callback
		// sends the character back to the pub.
		iTween.MoveTo(character, iTween.Hash(
			"time", idleTime,
			"oncomplete", new System.Action<object>((newVal) => {
				NewPubDestination (character);
			})
		));
	}




	/// <summary>
	/// Interpolates between min and max by progress and rounds down, then returns the difference
	/// from the current count. With min 5, max 15 and progress 0.42, the result is 5 + 10 × 0.42 =
	/// 9.2, so 9; with 6 existing characters it returns 3. The cap below applies when progress
	/// exceeds 1.
	/// </summary>
	private int RandomCharactersToGenerate(float percentToGenerate, int minRandomCharacters, int maxRandomCharacters)
	{
		int targetRandomCharacters = (int)Mathf.Floor (minRandomCharacters + (maxRandomCharacters - minRandomCharacters) * percentToGenerate);

		// cap total target characters number at a max
		if (targetRandomCharacters > maxRandomCharacters) {
			targetRandomCharacters = maxRandomCharacters;
		}

		// get delta from current random characters and target random characters
		return targetRandomCharacters - __randomCharacters.Count; // delta
	}



	private GameObject InstantiateRandomCharacter( CharacterType characterType, Transform startTarget, bool applyRandomSphereDistance = false )
	{
		GameObject[] characterPrefabs = {
			SingletonBehaviour<TownController>.Instance.maleCharacterPrefab,
			SingletonBehaviour<TownController>.Instance.femaleCharacterPrefab
		};

		GameObject characterPrefab = characterPrefabs[Random.Range(0, characterPrefabs.Length)];

		Vector3 startPosition = startTarget.position;
		if (applyRandomSphereDistance) {
			// Only X and Z take the jitter, so characters keep the target's height while landing
			// within 8 units horizontally.
			Vector3 randomPosInSphere = Random.insideUnitSphere * 8.0f; // 8 is max distance
			startPosition = new Vector3 (startPosition.x + randomPosInSphere.x, startPosition.y, startPosition.z + randomPosInSphere.z);
		}
		Quaternion startRotation = startTarget.rotation;

		GameObject randomCharacter = Instantiate (characterPrefab, startPosition, startRotation);
		randomCharacter.transform.SetParent (__randomCharactersHolder);
		// The suffix is the holder's child count after parenting, so the third character under the
		// holder ends in "-3".
		randomCharacter.name = randomCharacter.name + "-" + __randomCharactersHolder.childCount;

		return randomCharacter;
	}



	/// <summary>
	/// Keeps the first half of the brewhouse targets, rounded up: with 5 targets the first 3 stay.
	/// </summary>
	private Transform[] RandomStartBrewhouseTargets(){
		List<Transform> startBrewhouseTargetsList = new List<Transform> (__brewhouseTargets);

		int numToRemove = Mathf.CeilToInt (startBrewhouseTargetsList.Count * 0.5f);
		startBrewhouseTargetsList.RemoveRange (numToRemove, startBrewhouseTargetsList.Count - numToRemove);

		return startBrewhouseTargetsList.ToArray ();
	}



	/// <summary>
	/// Always sets the CharacterObject's target. It claims a spot only if a free spot has exactly
	/// this transform, and every matching free spot is checked. Both callers ignore the returned
	/// flag.
	/// </summary>
	private bool AllocateTownTargetSpot( RandomCharacter randomCharacter, Transform targetSpot )
	{
		bool success = false;
		randomCharacter.gameObject.GetComponent<CharacterObject> ().target = targetSpot;
		for( int i = 0; i < __townTargetSpots.Count; i++ )
		{
			if (__townTargetSpots [i].character == null && __townTargetSpots [i].transform == targetSpot) {
				success = true;
				__townTargetSpots [i].character = randomCharacter;
				randomCharacter.targetSpot = __townTargetSpots [i];
			}
		}
		return success;
	}



	/// <summary>
	/// Frees the first spot held by this character and clears the character's own reference, so the
	/// two sides stay consistent.
	/// </summary>
	private void EmptyTownTargetSpot( RandomCharacter randomCharacter )
	{
		for( int i = 0; i < __townTargetSpots.Count; i++ )
		{
			if (__townTargetSpots [i].character == randomCharacter) {
				__townTargetSpots [i].character = null;
				randomCharacter.targetSpot = null;
				break;
			}
		}
	}



}
