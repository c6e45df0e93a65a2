/*
 * Attaches a bottle renderer to a fixed anchor transform on the arm and keeps a reference to it.
 */
using UnityEngine;

public class CelebrationArm : MonoBehaviour
{
	[SerializeField]
	private Transform _bottleLocation;

	private BottleRenderer _bottleRenderer;
	public BottleRenderer BottleRenderer
	{
		get
		{
			return _bottleRenderer;
		}
	}
	
	void Awake()
	{

	}
	
	public void SetBottleRenderer(BottleRenderer bottleRenderer)
	{
		if (_bottleRenderer != bottleRenderer)
		{
			_bottleRenderer = bottleRenderer;
			if (_bottleRenderer != null)
			{
				// Reparents the renderer and resets its local position, rotation and scale, so the
				// bottle sits exactly at the anchor wherever it came from. Passing null only drops
				// the reference and leaves the previous renderer where it is.
				_bottleRenderer.transform.SetParent(_bottleLocation);
				_bottleRenderer.transform.localPosition = Vector3.zero;
				_bottleRenderer.transform.localRotation = Quaternion.identity;
				_bottleRenderer.transform.localScale = Vector3.one;
			}
		}
	}

	public void Clear()
	{
		SetBottleRenderer(null);
	}
}
