// Plain stand-in of the engine's scene management (headless; scenes are builders the host registers with Engine).
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0
	}

	public struct Scene
	{
		private readonly string m_name;

		internal Scene(string name) { m_name = name; }

		public string name { get { return m_name; } }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// Loads at the end of the current frame.
		public static void LoadScene(string sceneName)
		{
			Engine.RequestLoad(sceneName);
		}

		public static Scene GetActiveScene()
		{
			return new Scene(Engine.s_sceneName);
		}

		internal static void OnLoaded(Scene scene)
		{
			if (sceneLoaded == null)
				return;
			foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList()) {
				try {
					handler(scene, LoadSceneMode.Single);
				}
				catch (Exception e) {
					Engine.LogException(e);
				}
			}
		}

		internal static void Reset()
		{
			sceneLoaded = null;
		}
	}
}
