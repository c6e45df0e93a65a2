using UnityEngine;

/// <summary>
/// Keeps this object's camera projecting like cameraToReplicate; its pose comes from being
/// parented under that camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraReplica : MonoBehaviour
{
	public Camera cameraToReplicate;

	Camera _camera;

	void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	void LateUpdate()
	{
		if (cameraToReplicate == null) return;

		_camera.orthographic = cameraToReplicate.orthographic;
		_camera.orthographicSize = cameraToReplicate.orthographicSize;
		_camera.fieldOfView = cameraToReplicate.fieldOfView;
	}
}
