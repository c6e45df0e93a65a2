/*
 * Base for tappable scene objects. Hit passes a tap through input-state gates and a cooldown, then
 * calls the subclass's WasHit and the sigHit listeners in an order chosen by a flag. The other
 * virtual methods are empty hooks for subclasses.
 */
using System;
using UnityEngine;

public class ObjectBase : MonoBehaviour {

	#region Member Variables

	protected bool         __allowHit;
	protected bool         __tapAllowed;
	protected bool	       __swipeAllowed;
	protected bool		   __interactiveWhileZooming;
	protected bool         __callWasHitAfterEventNotification;

	/// <summary>
	/// Starts at 0, so without constant tap any hit in the first 1.5 seconds of play is rejected.
	/// For example, at Time.time 1.0 the gap is 1.0, which is below 1.5.
	/// </summary>
	protected float		   __previousSuccessfulHitTime;

	#endregion
	#region Delegates

	public Action sigHit;

	#endregion
	#region Public/Protected Methods

	protected virtual void AddListeners()
	{
		//to override
	}

	protected virtual void RemoveListeners()
	{
		//to override
	}

	protected virtual bool AllowConstantTap()
	{
		return false;
	}

	protected virtual void WasHit()
	{
		//to override
	}

	protected virtual void Hit(RaycastHit hitData)
	{
		if (!__allowHit) {
			return;
		}
		if (!InputController.allowSceneInteraction) {
			return;
		}
		if (InputController.allowTappingInteraction && __tapAllowed && InputController.swiping) {
			return;
		}
		if (InputController.allowSwiping && !__swipeAllowed && InputController.swiping) {
			return;
		}
		if (!__interactiveWhileZooming && InputController.zooming) {
			return;
		}

		const float minTimeBetweenHits = 1.5f;
		float timeSinceLastHit = Time.time - __previousSuccessfulHitTime;
		if (!AllowConstantTap() && timeSinceLastHit < minTimeBetweenHits) {
			return;
		}

		__previousSuccessfulHitTime = Time.time;

		// __callWasHitAfterEventNotification decides whether WasHit runs before or after the
		// sigHit listeners.
		if (!__callWasHitAfterEventNotification)
		{
			WasHit();
		}

		if (sigHit != null) {
			sigHit();
		}

		if (__callWasHitAfterEventNotification)
		{
			WasHit();
		}
	}

	protected virtual void EnterScene()
	{
		//to override
	}

	protected virtual void StartScene()
	{
		//to override
	}

	protected virtual void ExitScene()
	{
		//to override
	}

	protected virtual void PauseSceneObjects()
	{
		//to override
	}

	protected virtual void ResumeSceneObjects()
	{
		//to override
	}

	#endregion
}
