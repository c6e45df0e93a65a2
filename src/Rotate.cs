/*
 * Spins the object by minus speed per second while rotate is set.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
  public bool rotate;
  public Vector3 speed;

  public void Update()
  {
    if(rotate)
    {
      transform.Rotate(-speed * Time.deltaTime);
    }
  }
}
