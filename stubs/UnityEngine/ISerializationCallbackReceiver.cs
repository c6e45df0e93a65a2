// Stand-in for UnityEngine.ISerializationCallbackReceiver (the engine is not rebuilt); the
// stand-in's JsonUtility calls it around serialization.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
