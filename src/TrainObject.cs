using System;
using UnityEngine;

public class TrainObject : ObjectBase
{
	private Camera _worldCamera;
	private Renderer _renderer;

	private bool _isRendererVisible;

	private bool _trainSpotted;

	/// <summary>
	/// World units between train and camera; spotting needs both visibility and this distance.
	/// </summary>
	private float _minCameraDistanceForSpot = 90.0f;

	public static Action<TrainObject> sigTrainSpotted;

	// Use this for initialization
	private void Start()
	{
		StartMoving();

		// Looked up after StartMoving, so the tween starts even if the camera lookup fails.
		_worldCamera = Transient.GetObject<Camera>("CAMERA_WORLD");
		_renderer = GetComponentInChildren<Renderer>();
	}

	// Called by Unity automatically when a camera sees our Renderer
	private void OnBecameVisible()
	{
		SetRendererVisible(true);
	}

	// Called by Unity automatically when no camera sees our Renderer any more
	private void OnBecameInvisible()
	{
		SetRendererVisible(false);
	}

	private void SetRendererVisible(bool visible)
	{
		if (_isRendererVisible != visible)
		{
			_isRendererVisible = visible;
		}
	}

	private void SetTrainSpotted(bool spotted)
	{
		if (_trainSpotted != spotted)
		{
			_trainSpotted = spotted;

			if (_trainSpotted)
			{
				// Fires only on a false-to-true change, once per sighting.
				sigTrainSpotted?.Invoke(this);
			}
		}
	}

	// Update is called once per frame
	private void Update()
	{
		if (!_isRendererVisible)
		{
			SetTrainSpotted(false);
			return;
		}

		if (_worldCamera != null && _renderer != null)
		{
			var planes = GeometryUtility.CalculateFrustumPlanes(_worldCamera);
			var bounds = _renderer.bounds;

			// OnBecameVisible counts any camera, so the test against the world camera's frustum is
			// repeated here.
			if (GeometryUtility.TestPlanesAABB(planes, bounds))
			{
				var cameraDistance = (transform.position - _worldCamera.transform.position).magnitude;

				// Check that this train is close enough to the camera to 'spot'.
				if (cameraDistance < _minCameraDistanceForSpot)
				{
					SetTrainSpotted(true);
				}
			}
			else
			{
				SetTrainSpotted(false);
			}
		}
	}

	public void StartMoving()
	{
		var path = iTweenPath.GetPath("trainPath");

		if (path != null)
		{
			float travelTime = 12.0f;
			float delay = 3.5f;

			// Loops forever after a 3.5 s delay; a missing "trainPath" leaves the train still.
			iTween.MoveTo(gameObject, iTween.Hash(
				"path", path,
				"time", travelTime, "delay", delay,
				"easetype", "linear",
				"orienttopath", false,
                "movetopath", false,
				"looptype", iTween.LoopType.loop));
		}
	}
}
