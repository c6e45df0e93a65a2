using UnityEngine;
using System.Collections;

// Boat bobbing animation
public class BoatObject : ObjectBase
{
	public BoatType __currentType;
	private GameObject __boat;
	private bool __bobbingLeft;

	// Awake to set up
	public void Awake()
	{
		__boat = transform.Find("boat").gameObject;
		// Started by name, so it can be stopped with StopCoroutine("BobRoutine").
		StartCoroutine("BobRoutine");
	}
	
	// Coroutine for boat movement
	private IEnumerator BobRoutine()
	{
		// Bob boat randomly to left and right
		while (true)
		{
			// Toggled each cycle so the tilt alternates between sides.
			__bobbingLeft = !__bobbingLeft;
			
			float bobblingAnimTime = Random.Range(1.0f, 2.0f);
			float bobblingRotateAmount = Random.Range(10.0f, 15.0f);
			// A negative amount, so each cycle starts with a dip of about 0.1 to 0.2.
			float bobblingBounceAmount = Random.Range(-0.1f, -0.2f);
			// The tilt is not awaited; it runs for the whole cycle while the dip and rise each
			// take half.
			StartCoroutine(RotationRoutine(bobblingRotateAmount, bobblingAnimTime));
			
			yield return StartCoroutine(BobRoutine(bobblingBounceAmount, bobblingAnimTime * 0.5f));
			// Targets the mirror of the current height; e.g. after dipping to about -0.15 the boat
			// rises toward +0.15.
			yield return StartCoroutine(BobRoutine(-__boat.transform.localPosition.y, bobblingAnimTime * 0.5f));
		}
	}

	// Rotation routine for boat moving left and right
	private IEnumerator RotationRoutine(float amount, float time)
	{
		// The boat tilts about its local z axis, left or right by the chosen amount.
		Quaternion target_rot = __bobbingLeft ? Quaternion.Euler(0, 0, amount) : Quaternion.Euler(0, 0, -amount);
		Quaternion start_rot = __boat.transform.localRotation;
 
		float t = 0;
		while (t < 1)
		{
			__boat.transform.localRotation = Quaternion.Lerp(start_rot, target_rot, t);
			t += Time.deltaTime / time;
			yield return new WaitForEndOfFrame();
		}
	}

	// Bob routine for boat bobbing up and down
	private IEnumerator BobRoutine(float amount, float time)
	{
		Vector3 target_pos = Vector3.up * amount;
		Vector3 start_pos = __boat.transform.localPosition;
 
		float t = 0;
		while (t < 1)
		{
			__boat.transform.localPosition = Vector3.Lerp(start_pos, target_pos, t);
			t += Time.deltaTime / time;
			yield return new WaitForEndOfFrame();
		}
	}
}
