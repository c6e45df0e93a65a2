using UnityEngine;

/// <summary>
/// Sits on a brewhouse model in the town and tells which plot it stands on.
/// </summary>
public class BrewhouseModel : MonoBehaviour
{
	public int Index { get; set; }
}
