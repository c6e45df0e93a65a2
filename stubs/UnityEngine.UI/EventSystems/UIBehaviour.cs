// Stand-in for UnityEngine.EventSystems.UIBehaviour (the engine is not rebuilt): the base of the UI
// components, with the lifecycle messages as protected virtual methods for subclasses to override.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
