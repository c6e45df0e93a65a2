/*
 * Switches rendering to a cinematic camera while a camera path animation plays, then switches
 * back. Init finds the main canvas and cameras through Transient once the app is ready. Play
 * enables the cinematic view and starts the animator. Update polls each frame and restores the
 * normal view when the animator stops.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicManager : SingletonBehaviour<CinematicManager>
{
	[SerializeField] private string _mainCanvasTransientId;
	[SerializeField] private string _cinematicCameraTransientId;

	private Canvas _mainCanvas;
	private Camera _cinematicCamera;
	private CameraPathAnimator _cameraPathAnimator;
	private bool _cinematicEnabled;

	[SerializeField] private List<string> _otherCameraTransientIds = new List<string>();
	private List<Camera> _otherCameras = new List<Camera>();

	protected override void Awake()
	{
		base.Awake();

		AppManager.sigAppMainReady += Init;
	}

	private void Init()
	{
		_mainCanvas = Transient.GetObject<Canvas>(_mainCanvasTransientId);
		_cinematicCamera = Transient.GetObject<Camera>(_cinematicCameraTransientId);
		if (_cinematicCamera != null)
		{
			_cinematicCamera.enabled = false;
		}

		for (int i = 0; i < _otherCameraTransientIds.Count; ++i)
		{
			Camera otherCamera = Transient.GetObject<Camera>(_otherCameraTransientIds[i]);
			if (otherCamera != null)
			{
				_otherCameras.Add(otherCamera);
			}
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged. It needs Init to have found the canvas and
	/// cinematic camera, since both are used without null checks.
	/// </summary>
	private void SetCinematicEnabled(bool enabled)
	{
		if (_cinematicEnabled != enabled)
		{
			_cinematicEnabled = enabled;

			_cinematicCamera.enabled = _cinematicEnabled;
			for (int i = 0; i < _otherCameras.Count; ++i)
			{
				_otherCameras[i].enabled = !_cinematicEnabled;
			}

			_mainCanvas.enabled = !_cinematicEnabled;
		}
	}

	public void Play(string id)
	{
		CameraPathAnimator cameraPathAnimator = Transient.GetObject<CameraPathAnimator>(id);
		if (cameraPathAnimator == null)
		{
			Debug.LogErrorFormat("CinematicManager.Play - No CameraPathAnimator with id={0}", id);
			return;
		}
		_cameraPathAnimator = cameraPathAnimator;
		SetCinematicEnabled(true);
		_cameraPathAnimator.Play();
	}

	private void Update()
	{
		// Play sets _cameraPathAnimator before _cinematicEnabled can become true, so it is set
		// here.
		if (_cinematicEnabled && !_cameraPathAnimator.isPlaying)
		{
			OnCinematicCompleted();
		}
	}

	private void OnCinematicCompleted()
	{
		SetCinematicEnabled(false);
	}
}
