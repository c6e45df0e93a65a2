/*
 * Animates a projectile along an arc. Fire places and shows the object, then moves its root
 * straight to the target over 1.3 seconds. Meanwhile the inner child grows from zero scale, rises
 * 18 units and falls back. ReachedTarget then notifies TownController and hides the object 0.3
 * seconds later.
 */
using UnityEngine;

public class ProjectileObject : ObjectBase
{
	#region Lifecycle Methods

	public void Awake()
	{
		// Stays hidden until Fire activates it.
		gameObject.SetActive(false);
	}

	public void Start()
	{

	}

	#endregion
	#region Public/Protected Methods

	public void Fire(Vector3 startPos, Vector3 targetPos)
	{
		transform.position = startPos;
		gameObject.SetActive(true);
		const float delay = 0.0f;
		const float time = 1.3f;
		const float raiseAmount = 18.0f;
		const float targetScale = 1.0f;

		GameObject inner = transform.Find("inner").gameObject;
		inner.transform.localScale = new Vector3(0, 0, 0);

		iTween.MoveBy(inner, iTween.Hash(
			"y", raiseAmount,
			"time", time * 0.5f, "delay", delay,
			"easeType", iTween.EaseType.easeOutQuad));

		// The fall starts at 0.65 seconds, just as the rise ends, so the inner child is back at
		// its starting height when the root arrives.
		iTween.MoveBy(inner, iTween.Hash(
			"y", -raiseAmount,
			"time", time * 0.5f, "delay", delay + time * 0.5f,
			"easeType", iTween.EaseType.easeInCubic));

		iTween.ScaleTo(inner, iTween.Hash(
			"scale", new Vector3(targetScale, targetScale, targetScale),
			"time", time * 0.2f, "delay", delay,
			"easetype", "linear",
			"islocal", true));

		iTween.MoveTo(gameObject, iTween.Hash(
			"position", targetPos,
			"time", time, "delay", delay,
			"easeType", iTween.EaseType.linear,
			"oncomplete", "ReachedTarget",
			"oncompletetarget", gameObject));

	}
	#endregion
	#region Private/Protected Methods

	private void ReachedTarget()
	{
		Invoke("HideGO", 0.3f);
		SingletonBehaviour<TownController>.Instance.ProjectileLanded();
	}

	private void HideGO()
	{
		gameObject.SetActive(false);
	}

	#endregion
}
