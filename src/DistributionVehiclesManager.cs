/*
 * Drives a distribution centre's vehicles. It spawns one vehicle per occupied vehicle slot and
 * parks each in a space laid out from plot and parking targets. It reverses vehicles out through
 * garage doors to off-screen targets and brings them back to park. The setters and Reset must run
 * first, then SetPlotTargets, then SetParkingSpaces, then SetUpVehicles, because each step reads
 * lists the one before builds. Each trip chains VehicleObject destinations and callbacks
 * (VehicleReturned, VehiclePark, VehicleParked), and moving vehicles sit in an active list that
 * gets fixed updates and a physics check until they park.
 */
using Edelweiss.Coroutine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistributionVehiclesManager : MonoBehaviour {

    SafeCoroutine __physicsCheckCoroutine = null;

    Transform __vehiclesHolder = null;
    /// <summary>
    /// One entry per spawned vehicle, linked both ways with its parking space while parked.
    /// </summary>
    List<DistributionVehicle> __vehicles = null;
    List<DistributionParkingSpace> __parkingSpaces = null;

    /// <summary>
    /// Vehicles currently moving; only these get OnFixedUpdate forwarding and the periodic physics
    /// check.
    /// </summary>
    List<GameObject> __activeVehicles = null;

    Transform __plot = null;
    /// <summary>
    /// Plot children listed twice in order, indexed by a parking space's plotPos.
    /// </summary>
    Transform[] __plotTargets = null;
    Transform[] __parkingTargets = null;
    Transform[] __offscreenTargets = null;
    /// <summary>
    /// Count of vehicles sent by VehicleLeave(-1), used as the next holder child index; Reset sets
    /// it back to zero.
    /// </summary>
    int __sentVehicles;


    /// <summary>
    /// Forwards the fixed step only to moving vehicles, since VehicleParked removes parked ones
    /// from the list.
    /// </summary>
    public void OnFixedUpdate () {
        // Null until Reset creates the list.
        if (__activeVehicles != null) {
            for (int i = 0; i < __activeVehicles.Count; ++i) {
                __activeVehicles[i].GetComponent<VehicleObject>().OnFixedUpdate();
            }
        }
    }
    public Transform vehiclesHolder { set { __vehiclesHolder = value; } }
    public Transform[] offscreenTargets { set { __offscreenTargets = value; } }

    public void Reset () {
        // Needs the vehiclesHolder setter to have run; Reset also creates the __vehicles list that
        // SetParkingSpaces reads.
        foreach (Transform t in __vehiclesHolder) {
            Destroy(t.gameObject);
        }
        __vehicles = new List<DistributionVehicle>();
        __activeVehicles = new List<GameObject>();
        __sentVehicles = 0;

        // The null check keeps repeated Resets from starting more than one check loop.
        if (__physicsCheckCoroutine == null) {
            __physicsCheckCoroutine = this.StartSafeCoroutine(VehiclePhysicsCheck());
        }
    }

    public void SetPlotTargets (Transform distributionPlot, Transform[] parkingTargets) {
        __plot = distributionPlot;
        // Example: a plot with 3 children gives 6 entries, children 0,1,2,0,1,2, so plotPos values
        // up to 5 stay in range.
        __plotTargets = new Transform[( __plot.childCount * 2)];
        for (int i = 0; i < __plotTargets.Length; ++i) {
            if (i < __plot.childCount) {
                __plotTargets[i] = __plot.GetChild(i);
            } else {
                __plotTargets[i] = __plot.GetChild((i - __plot.childCount));
            }
        }
        __parkingTargets = parkingTargets;
    }

    public void SetParkingSpaces (GameObject[] garageDoors) {
        __parkingSpaces = new List<DistributionParkingSpace>();
        int numSpaces = __parkingTargets.Length;
        if (garageDoors.Length > 0) {
            numSpaces = 100; //limit to 100 incase no matching parking targets were made, prevents infinite loop
        }
        int numDoorsPassed = 0;
        List<Transform> garageTransforms = new List<Transform>(); //keep a list of garage transforms for attaching to random vehicles
        int doorIx = 0;
        for (int i = 0; i < numSpaces; ++i) {
            if (i < __parkingTargets.Length) {
                GameObject parkingGarage = null;
                // The last garageDoors.Length targets get doors in order; with 5 targets and 2
                // doors, spaces 0-2 have none and numDoorsPassed ends at 3, space 3 gets door 0
                // and space 4 door 1.
                if (i < (__parkingTargets.Length- garageDoors.Length)) {
                    numDoorsPassed++;
                } else {
                    parkingGarage = garageDoors[(i - numDoorsPassed)];
                    garageTransforms.Add(__parkingTargets[i]);
                }
                __parkingSpaces.Add(new DistributionParkingSpace(__parkingTargets[i], doorIx, parkingGarage));
                doorIx++;
                // plotPos wraps around the doubled plot array, so with 6 plot entries space 6 uses
                // plotPos 0 again.
                if (doorIx == __plotTargets.Length) {
                    doorIx = 0;
                }
            } else {
                //add duplicate extra parking spaces with garage doors
                int randomGarageIx = UnityEngine.Random.Range(0, garageDoors.Length);
                Transform newPos = garageTransforms[randomGarageIx];
                GameObject garageDoor = garageDoors[randomGarageIx];
                // Extra spaces reuse a random garaged target; with 3 doorless spaces and random
                // index 1 the plotPos is 4.
                __parkingSpaces.Add(new DistributionParkingSpace(newPos, (randomGarageIx + numDoorsPassed), garageDoor));
            }
        }
        //reset parking space assignments for existing vehicles
        if (__vehicles.Count > 0) {
            // New space objects replace the old ones, so vehicles still holding a space are
            // relinked by matching transform.
            ReassignVehiclesToParkingSpaces();
        }
    }

    public void SetUpVehicles () {
        // A slot holding a building gets a vehicle that is parked at once if it has no shipment or
        // its shipment is accepted, loading or completed; otherwise the vehicle waits hidden off
        // screen.
        int vehiclesNum = BuildingManager.Instance.GetBuildingTypeInfo(BuildingType.BLD_VEHICLE).SlotsCount;
        for (int i = 0; i < vehiclesNum; ++i) {
            BuildingInstance vehicleInstance = BuildingManager.Instance.GetBuildingInstance(BuildingType.BLD_VEHICLE, i);
            if (vehicleInstance.Building != null) {
                Shipment vehicleShipment = ShipmentManager.Instance.FindShipmentForVehicle(vehicleInstance);
                bool vehicleInDistribution = false;
                if (vehicleShipment == null) {
                    vehicleInDistribution = true; //not scheduled - leave at distribution center
                } else {
                    if (vehicleShipment.State == ShipmentState.Accepted || vehicleShipment.State == ShipmentState.Loading || vehicleShipment.State == ShipmentState.Completed) {
                        vehicleInDistribution = true; //load immediately or return to distribution center
                    }
                }
                // Level is the building index plus one; vehicleShipment is non-null whenever
                // vehicleInDistribution is false, so the check below can read it.
                AddVehicle(vehicleInstance.SlotIx, (vehicleInstance.BuildingIndex + 1), vehicleInstance.Building.Prefab, null, vehicleInDistribution, true);
                //if shipping time remaining is within the home time, return to distribution center
                if (!vehicleInDistribution && vehicleShipment.TimeRemaining <= vehicleShipment.TimeTillHome) {
                    VehicleStartReturn(vehicleInstance.SlotIx);
                }
            }
        }
    }

    public DistributionVehicle VehicleChange (int vehicleSlot, int vehicleLevel, GameObject prefab) {
        // An existing slot keeps its DistributionVehicle and parking link; only the game object is
        // swapped, at the old object's position and rotation.
        DistributionVehicle distributionVehicle = __vehicles.Find(x => x.slot == vehicleSlot);
        if (distributionVehicle != null) {
            //replace vehicle GO but keep parkingSpace info
            GameObject oldVehicleGO = distributionVehicle.gameObject;

            // Spawn point 0 is overridden by the old transform but still read, so the plot targets
            // must not be empty.
            distributionVehicle.gameObject = InstantiateVehicle(prefab, 0, oldVehicleGO.transform);

            // Stopping tweens and leaving the active list first means no running tween or fixed
            // update keeps working on the object being destroyed.
            iTween.Stop(oldVehicleGO);
            RemoveActiveVehicle(oldVehicleGO);
            Destroy(oldVehicleGO);
        } else {
            //ADD NEW VEHICLE
            distributionVehicle = AddVehicle(vehicleSlot, vehicleLevel, prefab);
        }
        return distributionVehicle;
    }

    public void VehicleRevealed (GameObject vehicle) {
        SoundControl3D soundControl = vehicle.GetComponent<SoundControl3D>();
        if (soundControl != null) {
            soundControl.Play("Driving", true);
        }
        // VehiclePark drives it from where it is into its assigned space and opens that space's
        // garage door.
        VehiclePark(vehicle);
    }

    public bool VehicleLeave (int vehicleID) {
        GameObject vehicleGO = null;
        int parkingSpaceNum = -1;
        // ID -1 sends vehicles in holder child order, counted by __sentVehicles; the count only
        // grows when that child matches a tracked vehicle, otherwise the vehicle is found by slot.
        if (vehicleID == -1 && __sentVehicles < __vehiclesHolder.childCount) {
            vehicleGO = __vehiclesHolder.GetChild(__sentVehicles).gameObject;
            //empty parking space
            for (int i = 0; i < __vehicles.Count; ++i) {
                if (__vehicles[i].gameObject == vehicleGO) {
                    parkingSpaceNum = EmptyParkingSpace(__vehicles[i]);
                    __sentVehicles++;
                    break;
                }
            }
        } else {
            for (int i = 0; i < __vehicles.Count; ++i) {
                if (__vehicles[i].slot == vehicleID) {
                    vehicleGO = __vehicles[i].gameObject;
                    parkingSpaceNum = EmptyParkingSpace(__vehicles[i]);
                    break;
                }
            }
        }
        if (vehicleGO == null) {
            Debug.Log("RETURNING, NO VEHICLE FOUND TO SEND OUT!");
            return false;
        }

        //drive out of garage
        VehicleReverseOut(vehicleGO, parkingSpaceNum);

        // True is also returned when the vehicle had no parking space, though VehicleReverseOut
        // then leaves it where it is.
        return true;
    }

    public void VehicleStartReturn (int vehicleID) {
        DistributionVehicle distributionVehicle = __vehicles.Find(x => x.slot == vehicleID);
        if (distributionVehicle != null) {
            GameObject vehicleGO = distributionVehicle.gameObject;
            VehicleObject vehicleObject = vehicleGO.GetComponent<VehicleObject>();
            // Restarts the vehicle near the first off-screen target before heading for the plot,
            // with VehicleReturned as the arrival callback.
            PositionVehicleReadyToReturn(vehicleGO);
            vehicleObject.NewDestination(__plot, VehicleReturned, false, false, false, true, false);
            // Active vehicles get OnFixedUpdate and the physics check, so moving vehicles must be
            // in this list; it is still there from its drive out.
            if (!__activeVehicles.Contains(vehicleGO)) {
                __activeVehicles.Add(vehicleGO);
            }
        }
    }
    

    IEnumerator VehiclePhysicsCheck () {
        while (true) {
            // Runs for the life of the component; each 0.3 s tick passes the fixed cutoffs to
            // every active vehicle's PhysicsHitCheck.
            yield return new WaitForSeconds(0.3f);
            float townLeftXCutoff = -50f;
            float townRightXCutoff = 50f;
            float townTopZCutoff = 100;
            if (__activeVehicles != null) {
                for (int i = 0; i < __activeVehicles.Count; ++i) {
                    __activeVehicles[i].GetComponent<VehicleObject>().PhysicsHitCheck(townLeftXCutoff, townRightXCutoff, townTopZCutoff, false);
                }
            }
        }
    }


    void SendVehicleOffScreen (GameObject vehicle, bool hideWhenReachDestination = false) {
        Transform offScreenTarget = RandomOffScreenTarget(vehicle);

        // hideWhenReachDestination is true when called from VehicleReverseOut, and
        // DestinationComplete does nothing on arrival.
        vehicle.GetComponent<VehicleObject>().NewDestination(offScreenTarget, DestinationComplete, hideWhenReachDestination, true, false, false, false);
    }

    Transform RandomOffScreenTarget (GameObject vehicle = null) {
        Transform target = __offscreenTargets[UnityEngine.Random.Range(0, __offscreenTargets.Length)];
        //make sure the target isn't the current target
        if (vehicle != null && vehicle.GetComponent<VehicleObject>().target != null && target == vehicle.GetComponent<VehicleObject>().target) {
            // Draws again until the target differs from the vehicle's current one, so a vehicle
            // doesn't pick the point it is already heading to.
            while (target == vehicle.GetComponent<VehicleObject>().target) {
                target = __offscreenTargets[UnityEngine.Random.Range(0, __offscreenTargets.Length)];
            }
        }
        return target;
    }

    void DestinationComplete (GameObject vehicle) {
    }

    DistributionVehicle AddVehicle (int vehicleSlot, int vehicleLevel, GameObject prefab, DistributionParkingSpace previousDistributionParkingSpace = null, bool vehicleInDistribution = true, bool instantlyPositionInParkingSpace = false) {
        //parking space num
        DistributionParkingSpace distributionParkingSpace = FirstAvailableParkingSpace();
        // A previous space passed in overrides the first free one.
        if (previousDistributionParkingSpace != null) {
            distributionParkingSpace = previousDistributionParkingSpace;
        }
        // With no free space and no previous one, targetNum equals the array length and the method
        // returns null without spawning.
        int targetNum = (distributionParkingSpace != null) ? distributionParkingSpace.plotPos : __plotTargets.Length;
        if (targetNum >= __plotTargets.Length) {
            //spawn at first available parking space
            if (distributionParkingSpace != null) {
                targetNum = distributionParkingSpace.plotPos;
            } else {
                return null; //cant add any more to the distribution centre
            }
        }

        GameObject vehicleGO = InstantiateVehicle(prefab, targetNum);
        DistributionVehicle newDistributionVehicle = new DistributionVehicle(vehicleSlot, vehicleLevel, vehicleGO);
        __vehicles.Add(newDistributionVehicle);

        // Vehicles away on a shipment get no parking space here; VehicleReturned assigns one when
        // they reach the plot.
        if (vehicleInDistribution) {
            AssignVehicleToParkingSpace(__vehicles[__vehicles.Count - 1], distributionParkingSpace, instantlyPositionInParkingSpace);
        } else {
            PositionVehicleReadyToReturn(vehicleGO);
            vehicleGO.SetActive(false);
        }

        return newDistributionVehicle;
    }

    DistributionParkingSpace FirstAvailableParkingSpace () {
        // Spaces are scanned in list order, so doorless spaces fill before garaged ones and before
        // the extra duplicates.
        for (int i = 0; i < __parkingSpaces.Count; ++i) {
            if (__parkingSpaces[i].vehicle == null) {
                return __parkingSpaces[i];
            }
        }
        return null;
    }

    GameObject InstantiateVehicle (GameObject prefab, int spawnPoint, Transform startTarget = null, bool applyRandomSphereDistance = false) {
        // Defaults to the plot target and the plot rotation; a startTarget replaces both,
        // optionally offset randomly on X and Z within 8 units.
        Vector3 startPos = __plotTargets[spawnPoint].position;
        Quaternion startRot = __plot.rotation;
        if (startTarget != null) {
            startPos = startTarget.position;
            if (applyRandomSphereDistance) {
                Vector3 randomSphereOffset = UnityEngine.Random.insideUnitSphere * 8f;
                startPos = new Vector3((startPos.x + randomSphereOffset.x), startPos.y, (startPos.z + randomSphereOffset.z));
            }
            startRot = startTarget.rotation;
        }
        GameObject vehicleGO = Instantiate(prefab, startPos, startRot);
        vehicleGO.transform.SetParent(__vehiclesHolder);
        // The suffix counts children after parenting, so a vehicle added to an empty holder gets a
        // name ending in -1.
        vehicleGO.name = vehicleGO.name + "-" + __vehiclesHolder.childCount;
        return vehicleGO;
    }

    void AssignVehicleToParkingSpace (DistributionVehicle distributionVehicle, DistributionParkingSpace distributionParkingSpace, bool instantlyPositionInParkingSpace = false) {
        // Links both ways; without snapping, position and visibility are left to the drive into
        // the space.
        distributionParkingSpace.vehicle = distributionVehicle;
        distributionVehicle.parkingSpace = distributionParkingSpace;
        if (instantlyPositionInParkingSpace) {
            distributionVehicle.gameObject.transform.position = distributionParkingSpace.position;
            distributionVehicle.gameObject.transform.rotation = distributionParkingSpace.rotation;
            CheckHideParkedVehicle(distributionVehicle.gameObject, distributionVehicle.parkingSpace);
        }
    }

    void ReassignVehiclesToParkingSpaces () {
        for (int i = 0; i < __vehicles.Count; ++i) {
            for (int j = 0; j < __parkingSpaces.Count; ++j) {
                // Vehicles with no space are skipped, and the first space with the same transform
                // wins, so duplicate spaces sharing a garaged target never receive a vehicle here.
                if (__vehicles[i].parkingSpace != null && (__vehicles[i].parkingSpace.transform == __parkingSpaces[j].transform)) {
                    AssignVehicleToParkingSpace(__vehicles[i], __parkingSpaces[j], true);
                    break;
                }
            }
        }
    }

    void PositionVehicleReadyToReturn (GameObject vehicle) {
        // Each returning vehicle starts at the first off-screen target, scattered within 8 units
        // on X and Z with Y kept, using that target's rotation.
        Vector3 startPos = __offscreenTargets[0].transform.position;
        Vector3 randomSphereOffset = UnityEngine.Random.insideUnitSphere * 8f;
        startPos = new Vector3((startPos.x + randomSphereOffset.x), startPos.y, (startPos.z + randomSphereOffset.z));
        Quaternion startRot = __offscreenTargets[0].transform.rotation;
        vehicle.transform.position = startPos;
        vehicle.transform.rotation = startRot;
    }

    void VehicleReturned (GameObject vehicle) {
        for (int i = 0; i < __vehicles.Count; ++i) {
            if (__vehicles[i].gameObject == vehicle) {
                // The space is chosen on arrival, not departure, so the vehicle drives to that
                // space's plot target first and VehiclePark runs from there.
                DistributionParkingSpace distributionParkingSpace = FirstAvailableParkingSpace();
                AssignVehicleToParkingSpace(__vehicles[i], distributionParkingSpace, false);
                vehicle.GetComponent<VehicleObject>().NewDestination(__plotTargets[distributionParkingSpace.plotPos], VehiclePark, false, false, false, false, true);
                break;
            }
        }
    }

    void VehiclePark (GameObject vehicle) {
        for (int i = 0; i < __vehicles.Count; ++i) {
            if (__vehicles[i].gameObject == vehicle) {
                //move into parking space
                vehicle.GetComponent<VehicleObject>().NewDestination(__vehicles[i].parkingSpace.transform, VehicleParked, false, false, true, false, false);
                // Contains guards against a second entry, since the vehicle may still be in the
                // list from its trip.
                if (!__activeVehicles.Contains(vehicle)) {
                    __activeVehicles.Add(vehicle);
                }
                if (__vehicles[i].parkingSpace.garageDoor != null) {
                    OpenGarage(__vehicles[i].parkingSpace.garageDoor);
                }
                break;
            }
        }
    }

    void VehicleParked (GameObject vehicle) {
        SoundControl3D soundControl = vehicle.GetComponent<SoundControl3D>();
        if (soundControl != null) {
            soundControl.Play("Idling", true);
        }
        //remove from active vehicles
        RemoveActiveVehicle(vehicle);
        //set status as stationary - stops bounce motion
        vehicle.GetComponent<VehicleObject>().SetStatusStatic(false, 1f, false);
        //hide
        CheckHideParkedVehicle(vehicle);
    }

    void OpenGarage (GameObject distributionParkingGarage) {
        //open garage door
        iTween.Stop(distributionParkingGarage);
        float garageTime = 1f;
        float waitTime = 2f;
        iTween.RotateTo(distributionParkingGarage, iTween.Hash("z", -90f, "time", garageTime, "oncomplete", new Action<object>((newVal) => {
        })));
        iTween.RotateTo(distributionParkingGarage, iTween.Hash("z", 0f, "time", garageTime, "delay", waitTime, "oncomplete", new Action<object>((newVal) => {
        })));
    }

    int EmptyParkingSpace (DistributionVehicle distributionVehicle) {
        // Returns the index of the cleared space, or -1 when the vehicle held none;
        // VehicleReverseOut uses that index.
        int parkingSpaceNum = -1;
        for (int j = 0; j < __parkingSpaces.Count; ++j) {
            if (__parkingSpaces[j].vehicle == distributionVehicle) {
                __parkingSpaces[j].vehicle = null;
                distributionVehicle.parkingSpace = null;
                parkingSpaceNum = j;
                break;
            }
        }
        return parkingSpaceNum;
    }

    void VehicleReverseOut (GameObject vehicle, int parkingSpaceNum) {
        if (parkingSpaceNum < 0 || parkingSpaceNum >= __parkingSpaces.Count) {
            return;
        }
        if (__parkingSpaces[parkingSpaceNum].garageDoor != null) {
            OpenGarage(__parkingSpaces[parkingSpaceNum].garageDoor);
        }
        // A vehicle left of the plot centre slides +3 on local X; one on the right slides -6,
        // twice the distance.
        bool useLeft = (__plot.position.x > vehicle.transform.position.x) ? true : false;
        float slideTime = 0.7f;
        float slideAmount = 3f;
        //swap if we use left side
        if (!useLeft) {
            slideAmount = -slideAmount;
            slideAmount *= 2f;
        }
        // Vehicles parked behind a garage door are inactive and must be shown before they move.
        if (!vehicle.activeSelf) {
            vehicle.SetActive(true);
        }
        SoundControl3D soundControl = vehicle.GetComponent<SoundControl3D>();
        if (soundControl != null) {
            soundControl.Play("Driving", true);
        }
        iTween.MoveTo(vehicle,
                iTween.Hash(
                    "x", (vehicle.transform.localPosition.x + slideAmount),
                    "time", slideTime,
                    "delay", 0f,
                    "easetype", iTween.EaseType.linear,
                    "islocal", true,
                    "oncomplete", new Action<object>((newVal) => {
                        //send drive away
                        SendVehicleOffScreen(vehicle, true);
                        // Only after the slide is the vehicle added to the active list, so fixed
                        // updates and the physics check start once it drives off.
                        __activeVehicles.Add(vehicle);
                    })
        ));
    }

    void RemoveActiveVehicle (GameObject vehicle) {
        // Walks backwards so RemoveAt skips no entries, removing every copy of the vehicle.
        for (int i = __activeVehicles.Count - 1; i > -1; --i) {
            if (__activeVehicles[i] == vehicle) {
                __activeVehicles.RemoveAt(i);
            }
        }
    }

    void CheckHideParkedVehicle (GameObject vehicle, DistributionParkingSpace distributionParkingSpace = null) {
        if (distributionParkingSpace == null) {
            // Falls back to the vehicle's recorded space when none is passed.
            distributionParkingSpace = FindParkingSpace(vehicle);
        }
        if (distributionParkingSpace.garageDoor == null) {
            //no garage door so keep visible
            vehicle.SetActive(true);
        } else {
            vehicle.SetActive(false);
        }
    }

    DistributionParkingSpace FindParkingSpace (GameObject vehicle) {
        // Returns null for an unknown vehicle or one without a space.
        for (int i = 0; i < __vehicles.Count; ++i) {
            if (__vehicles[i].gameObject == vehicle) {
                return __vehicles[i].parkingSpace;
            }
        }
        return null;
    }
}
