using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An invisible Graphic that still receives raycasts, because empty geometry draws no mesh.
/// </summary>
public class RaycastTarget : Graphic
{
	// Update is called once per frame
	void Update()
    {
	}

    protected override void UpdateGeometry()
    {

    }
}
