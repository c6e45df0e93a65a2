/*
 * CameraTools rotates 2D directions onto the world XZ plane by the camera's yaw, and back again.
 * OrthogonalTiltFix rebuilds its camera's orthographic projection every frame and stretches it
 * vertically by an amount set by the camera's pitch.
 */
using UnityEngine;

public class CameraTools
{
	public static Vector3 ScreenToWorldDirection(
		Vector2 direction,
		Camera camera = null)
	{
		if (camera == null)
		{
			camera = Camera.main;
		}
		// Screen x maps to world x and screen y maps to world z before the yaw rotation; pitch and
		// roll are ignored.
		Vector3 dir = new Vector3(direction.x, 0f, direction.y);
		Quaternion rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
		dir = rotation * dir;

		return dir;
	}

	public static Vector2 WorldToScreenDirection(
		Vector3 direction,
		Camera camera = null)
	{
		if (camera == null)
		{
			camera = Camera.main;
		}
		Quaternion rotation = Quaternion.Euler(0, -camera.transform.eulerAngles.y, 0);
		Vector3 dirBack = rotation * direction;

		return new Vector2(dirBack.x, dirBack.z);
	}
}

[ExecuteInEditMode]
public class OrthogonalTiltFix : MonoBehaviour
{
	public float heightMod = 1.4222f;

	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		float ratio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
		Matrix4x4 mat = Matrix4x4.Ortho(
			-GetComponent<Camera>().orthographicSize * ratio,
			GetComponent<Camera>().orthographicSize * ratio,
			-GetComponent<Camera>().orthographicSize,
			GetComponent<Camera>().orthographicSize,
			GetComponent<Camera>().nearClipPlane,
			GetComponent<Camera>().farClipPlane);

		float angle = transform.rotation.eulerAngles.x;
		// angleFade is 1 at 0 or 90 degrees of pitch and 0 at 45. At 30 degrees it is 15/45,
		// giving height 0.333 + 1.4222 × 0.667 ≈ 1.28.
		float angleFade = Mathf.Abs((45f - angle%90) / 45f);

		float height = 1f * angleFade + heightMod * (1f - angleFade);

		mat = Matrix4x4.Scale(new Vector3(1, height, 1)) * mat;

		GetComponent<Camera>().projectionMatrix = mat;
	}
}
