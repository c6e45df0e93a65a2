/*
 * Turns the object to the rotation of the assigned camera, or the main camera if none is assigned.
 * It updates every frame or every physics step, and horizMod adds an extra pitch.
 */
using System;
using static Belvivia.MeshUtility;
using UnityEngine;


[ExecuteInEditMode]
public class Billboard : MonoBehaviour
{
	[Range(-1, 1)]
	public float horizMod;
	[SerializeField]
	private Camera _camera;
    public bool updateWithPhysics = true;

	// Update is called once per frame
	void Update()
	{
        if (updateWithPhysics)
            return;
        DoUpdate();
	}

    private void FixedUpdate()
    {
        if (!updateWithPhysics)
            return;
        DoUpdate();
    }

    void DoUpdate() {
        if(_camera == null)
        {
            _camera = Camera.main;
        }

        if(_camera != null)
        {
            var camRot = _camera.transform.rotation;
            // horizMod scales a pitch about the camera's X axis. For example, 0.5 tilts the object
            // 45 degrees away from the camera's own orientation.
            camRot = camRot * Quaternion.Euler(90 * horizMod, 0, 0);
            transform.rotation = camRot;
        }
    }
}
