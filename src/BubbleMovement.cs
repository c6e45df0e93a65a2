/*
 * Moves its object upward at a steady speed. While it is enabled, Tick is subscribed to
 * AppManager.sigTick, and each tick adds speed times deltaTime to local y. For example, a speed of
 * 20 with a 0.5 tick rises 10 units.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 79

public class BubbleMovement : MonoBehaviour
{
	[SerializeField] private float			_speed; //															- How fast the bubble moves upwards (in units per second)

	public float							Speed
	{
		set { _speed = value; }
		get { return _speed; }
	}
	
	//====================================================================================================================
	// UNITY METHODS
	//====================================================================================================================
	private void							OnEnable()
	{
		AppManager.sigTick += Tick;
	}

	private void							OnDisable()
	{
		AppManager.sigTick -= Tick;
	}

	//====================================================================================================================
	// PRIVATE METHODS
	//====================================================================================================================
	private void							Tick(float deltaTime)
	{
		Vector3 position = transform.localPosition;
		// The position is a copied Vector3, so it must be written back to localPosition for the
		// move to take effect.
		position.y += _speed * deltaTime;
		transform.localPosition = position;
	}
}
