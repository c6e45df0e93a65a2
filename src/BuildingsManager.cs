/*
 * Reset and InstantiateBuilding have empty bodies, so calling either changes nothing in the scene.
 */
using UnityEngine;

public class BuildingsManager : MonoBehaviour {


	// 
	// Reset ----------------------------------------------||

	public void Reset( )
	{
	}



	private void InstantiateBuilding( Vector3 offset, JallaDex.Recipe recipe = null )
	{
	}



}
