/*
 * Data holders for town vehicles and parking spaces, each space pointing at the vehicle parked
 * there and each vehicle at its space.
 */
using Edelweiss.Coroutine;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RandomVehicle {
    public VehicleType type;
    public GameObject gameObject;
    public TownParkingSpace parkingSpace;

    public RandomVehicle (VehicleType vehicleType, GameObject go) {
        type = vehicleType;
        gameObject = go;
    }
}

public class TownParkingSpace {
    public Transform transform;
    public Vector3 position;
    public Quaternion rotation;
    public RandomVehicle vehicle; //the current vehicle parked here

    public TownParkingSpace (Transform trans) {
        transform = trans;
        // Vector3 and Quaternion are structs, so later moves of the transform don't change these.
        position = trans.position;
        rotation = trans.rotation;
    }
}
