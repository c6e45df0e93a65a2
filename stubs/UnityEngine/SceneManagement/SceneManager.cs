// Stand-in for UnityEngine.SceneManagement (the engine is not rebuilt): the start builds one scene,
// "Main", in code; it is loaded and active. No other scene is in the build, so loading another
// logs an error as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene : IEquatable<Scene>
	{
		internal int _handle;

		public string name
		{
			get { return IsValid() ? SceneManager.s_names[_handle - 1] : null; }
		}

		public bool isLoaded
		{
			get { return IsValid() && SceneManager.s_loaded[_handle - 1]; }
		}

		public bool IsValid()
		{
			return _handle > 0;
		}

		public bool Equals(Scene other) { return _handle == other._handle; }
		public override bool Equals(object other) { return other is Scene s && Equals(s); }
		public override int GetHashCode() { return _handle; }
	}

	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	// ------------------------------------------------------
	public static class SceneManager
	{
		internal static readonly List<string> s_names = new List<string> { "Main" };
		internal static readonly List<bool> s_loaded = new List<bool> { true };
		static int s_active = 1;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// The start has built the scene: as the engine does once a scene is loaded.
		internal static void SendLoaded()
		{
			sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
		}

		public static Scene GetActiveScene()
		{
			return new Scene { _handle = s_active };
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene { _handle = s_names.IndexOf(name) + 1 };
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
			{
				return false;
			}
			s_active = scene._handle;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			var scene = GetSceneByName(sceneName);
			if (!scene.IsValid())
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the build.");
				return;
			}
			s_loaded[scene._handle - 1] = true;
			if (mode == LoadSceneMode.Single)
			{
				s_active = scene._handle;
			}
			sceneLoaded?.Invoke(scene, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var scene = GetSceneByName(sceneName);
			if (!scene.isLoaded)
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			s_loaded[scene._handle - 1] = false;
			return new AsyncOperation { isDone = true, progress = 1f };
		}
	}
}
