using System;
using UnityEngine;

/// <summary>
/// A camera pose placed in the scene: each update moves the camera toward this object's position
/// and rotation, or straight onto them when nextUpdateImmediate is set.
/// </summary>
public class CameraSetupInstance : MonoBehaviour
{
	[SerializeField] float _speed = 4f;

	public bool nextUpdateImmediate;

	public Action sigShow;
	public Action sigHide;
	public Action sigShowCompleted;
	public Action sigHideCompleted;

	public void UpdateCameraInstance(Camera camera, float deltaTime)
	{
		float t = nextUpdateImmediate ? 1f : Mathf.Clamp01(_speed * deltaTime);
		nextUpdateImmediate = false;

		Transform cameraTransform = camera.transform;
		cameraTransform.position = Vector3.Lerp(cameraTransform.position, transform.position, t);
		cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, transform.rotation, t);
	}
}
