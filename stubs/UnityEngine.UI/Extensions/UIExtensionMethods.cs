// Stand-in for the UI Extensions asset (UnityEngine.UI.Extensions; the package is not served): the
// one helper the game calls from it.
namespace UnityEngine.UI.Extensions
{
	public static class UIExtensionMethods
	{
		/// <summary>The first descendant with that name, depth first; null when there is none.</summary>
		public static Transform FindInChildren(this Transform parent, string name)
		{
			foreach (Transform child in parent)
			{
				var found = child.name == name ? child : child.FindInChildren(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
