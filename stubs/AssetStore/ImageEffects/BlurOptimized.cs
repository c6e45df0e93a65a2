// Stand-in for the Standard Assets image effect BlurOptimized (a camera blur, not rebuilt): a plain
// component that is switched on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
	}
}
