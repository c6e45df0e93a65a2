using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the scene references for one bottler model, read once by BottlesManager.SetUpBottler.
/// </summary>
public class BottlerInfo : MonoBehaviour {

	// 
	// Variables -------------------------------------------------------------||


    public Animation bottlerAnimation;
	public List<Transform> bottlerLights;
	public List<PathInfo> bottlePaths = new List<PathInfo>();

	// 
	// Classess -------------------------------------------------------------||

    [System.Serializable]
    public class PathInfo
    {
        //these variable are just to type out in the inspector so we can assign one path per capping station
        public MotionPath path;
        /// <summary>
        /// Fraction along the path, 0 at start and 1 at end, where a bottle on this path reaches
        /// its capping station.
        /// </summary>
        [Range(0, 1)]
        public float normalisedPosForCapping;
    }


}
