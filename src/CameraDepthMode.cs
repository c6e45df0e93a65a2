/*
 * Makes the attached camera render a depth texture when the component starts.
 */
using UnityEngine;

public class CameraDepthMode : MonoBehaviour
{
	private void Start()
	{
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
	}
}
