/*
 * Defines two linked data holders for distribution: a vehicle records its slot, level, GameObject
 * and assigned parking space, and a parking space snapshots a transform's position and rotation
 * along with its plot position, garage door and parked vehicle.
 */
using UnityEngine;
using Edelweiss.Coroutine;

public class DistributionVehicle
{
	public int slot;
	public int level;
	public GameObject gameObject;
	public DistributionParkingSpace parkingSpace;

	public DistributionVehicle( int vehicleSlot, int vehicleLevel, GameObject go )
	{
		slot = vehicleSlot;
		level = vehicleLevel;
		gameObject = go;
	}

}

public class DistributionParkingSpace
{
	public Transform transform;
	public Vector3 position;
	public Quaternion rotation;
	public int plotPos;
	public GameObject garageDoor;
	public DistributionVehicle vehicle;

	public DistributionParkingSpace( Transform trans, int spacePlotPos, GameObject garage )
	{
		transform = trans;
		position = trans.position;
		rotation = trans.rotation;
		plotPos = spacePlotPos;
		garageDoor = garage;
	}
}
