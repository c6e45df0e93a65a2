/*
 * Cycles a sports field's look on each tap. Every hit advances to the next SportsFieldType,
 * wrapping back to the first, and shows only the child whose index equals that type's integer
 * value.
 */
using System;
using UnityEngine;

public class SportsFieldObject : ObjectBase {

	#region Member Variables

	private SportsFieldType __currentType;
	#endregion
	#region Lifecycle Methods

	public void Awake()
	{
		ToggleFieldType(SportsFieldType.AMERICAN_FOOTBALL);
	}

	public void Start () {

	}	
	
	#endregion
	#region Interaction Methods

	protected override bool AllowConstantTap()
	{
		return true;
	}
	// Overriden from ObjectBase
	protected override void WasHit()
	{
		int totalTypes = Enum.GetValues(typeof(SportsFieldType)).Length;
		int nextType = (int)__currentType+1;
		if (nextType >= totalTypes) {
			nextType = 0;
		}
		
		ToggleFieldType((SportsFieldType)nextType);
	}
	#endregion
	#region Public/Protected Methods

	public void ToggleFieldType(SportsFieldType type)
	{
		foreach (Transform child in transform) {
			child.gameObject.SetActive(false);
		}
		int child_index = (int)type;
		__currentType = type;
		// Requires a child at each enum value's index, in enum order.
		transform.GetChild(child_index).gameObject.SetActive(true);
	}
	#endregion
}
