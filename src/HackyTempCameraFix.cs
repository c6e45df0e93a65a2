/*
 * Each frame looks for a GameObject named "Town Camera". Once found, it publishes that camera to
 * Transient, stops it drawing the world UI layer and attaches the world UI replica camera to it.
 * Then it disables itself.
 */
using UnityEngine;

public class HackyTempCameraFix : MonoBehaviour
{
    [SerializeField]
    private CameraReplica _worldUICamera;
    private bool _active;

    private bool DoHack()
    {
        if (!_active)
        {
            Camera worldCamera = null;
            GameObject townCameraObject = GameObject.Find("Town Camera");
            if (townCameraObject != null)
            {
                worldCamera = townCameraObject.GetComponent<Camera>();
            }

            if (worldCamera != null)
            {
                Transient.SetObject("WORLD_CAMERA", worldCamera);

                // remove the World UI layer from the culling mask
                int layer = LayerMask.NameToLayer("UI - World");
                // Clears only the bit for that layer, leaving every other layer in the mask as it
                // was.
                worldCamera.cullingMask &= ~(1 << layer);

                if (_worldUICamera != null)
                {
                    _worldUICamera.transform.SetParent(worldCamera.transform);
                    // A zero local pose makes the replica sit exactly on the world camera and move
                    // with it.
                    _worldUICamera.transform.localPosition = Vector3.zero;
                    _worldUICamera.transform.localRotation = Quaternion.identity;
                    _worldUICamera.cameraToReplicate = worldCamera;
                }

                _active = true;
            }
        }

        return _active;
    }

	private void Update()
    {
        if (DoHack())
        {
            // Disabling the component stops Update, so the search runs only until the camera is
            // found.
            enabled = false;
        }
    }
}
