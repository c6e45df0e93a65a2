// The stand-in's own class, not Unity's: lets the start play the engine's part. It runs one frame
// of the player loop, sends the application events, sets the data folder, keeps assets (prefabs)
// out of the scene, and tells which fields the engine would serialize.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static void SetPersistentDataPath(string path)
		{
			Application.persistentDataPath = path;
		}

		/// <summary>One frame: Start, FixedUpdate steps, Update, coroutines, Invoke, animators and navigation agents, LateUpdate, end of frame, Destroy.</summary>
		public static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Lifecycle.RunStarts();
			while (Time.NextFixedStep())
			{
				Time.s_inFixedUpdate = true;
				Lifecycle.Broadcast("FixedUpdate");
				Coroutines.Resume(Coroutines.Phase.Fixed);
				Time.s_inFixedUpdate = false;
			}
			Lifecycle.RunStarts();
			Lifecycle.Broadcast("Update");
			Coroutines.Resume(Coroutines.Phase.Update);
			Invokes.Run();
			Animator.UpdateAll(Time.deltaTime);
			AI.NavMeshAgent.MoveAll(Time.deltaTime);
			Lifecycle.RunStarts();
			Lifecycle.Broadcast("LateUpdate");
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			Lifecycle.ProcessDestroys();
		}

		public static void SendApplicationPause(bool paused)
		{
			Lifecycle.Broadcast("OnApplicationPause", paused);
		}

		public static void SendApplicationQuit()
		{
			Lifecycle.Broadcast("OnApplicationQuit");
		}

		/// <summary>As scene loading does: the objects are all active before any of them gets Awake.</summary>
		public static void LoadScene(List<GameObject> roots)
		{
			foreach (var go in roots)
			{
				go._activeSelf = true;
			}
			foreach (var go in roots)
			{
				Lifecycle.ActivationChanged(go);
			}
			SceneManagement.SceneManager.SendLoaded();
		}

		/// <summary>Makes an object an asset, as a prefab is: out of the scene, sent no messages.</summary>
		public static void MakeAsset(GameObject go)
		{
			go._isAsset = true;
			Lifecycle.RemoveRoot(go);
		}

		/// <summary>A call that the scene wires to an event: the target's public method by name, with a fixed argument or the event's.</summary>
		public static void AddPersistentCall(Events.UnityEventBase unityEvent, Object target, string methodName, string argument = null)
		{
			unityEvent.AddPersistentCall(target, methodName, argument);
		}

		/// <summary>A clip of the animator's controller: it starts when its conditions on the bool parameters
		/// ("Show", or "!Show" for false) come to hold, and after its length sends its event, if any.</summary>
		public static void AddAnimatorClip(Animator animator, float length, string eventName, params string[] conditions)
		{
			animator.AddClip(length, eventName, conditions);
		}

		public static List<FieldInfo> SerializedFields(System.Type type)
		{
			return Cloner.SerializedFields(type);
		}

		/// <summary>An asset that Resources.Load finds under the path.</summary>
		public static void AddResource(string path, Object asset)
		{
			Resources.Add(path, asset);
		}

		/// <summary>The player's finger: where it is and whether it is down (seen from the next frame).</summary>
		public static void SetPointer(Vector2 position, bool held)
		{
			Input.s_mousePosition = position;
			if (Input.s_mouseHeld != held)
			{
				Input.s_mouseHeld = held;
				Input.s_mouseChangedFrame = Time.frameCount + 1;
			}
		}

		public static List<GameObject> SceneRoots()
		{
			return Lifecycle.Roots();
		}
	}
}
