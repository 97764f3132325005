// Plain stand-in of the engine's player loop (headless): the driver the host and tests use, messages, activation and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal const int Asset = 0, InScene = 1, Kept = 2;
		internal static readonly object NoArgument = new object();

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Component> s_components = new List<Component>();
		internal static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();

		private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		private static readonly List<Object> s_pendingDestroy = new List<Object>();
		private static readonly List<Invocation> s_invokes = new List<Invocation>();
		private static readonly List<string> s_drawn = new List<string>();
		private static int s_prefabDepth;
		private static double s_fixedTime;
		private static string s_pendingScene;
		private static bool s_inStep;
		private static bool s_shutDown;
		internal static string s_sceneName = string.Empty;

		private sealed class Invocation
		{
			public MonoBehaviour m_owner;
			public string m_methodName;
			public double m_time;
		}

		internal sealed class MethodEntry
		{
			public MethodInfo m_method;
			public Type m_parameter;
		}

		// ---- driver ----

		public static void RegisterScene(string name, Action build)
		{
			s_scenes[name] = build;
		}

		// Everything created inside build is an asset: not in the scene, no messages, found by nothing.
		public static GameObject MakePrefab(string name, Action<GameObject> build)
		{
			s_prefabDepth++;
			try {
				GameObject prefab = new GameObject(name);
				build?.Invoke(prefab);
				return prefab;
			}
			finally {
				s_prefabDepth--;
			}
		}

		public static void LoadFirstScene(string name)
		{
			LoadScene(name);
		}

		// One frame: input, fixed steps, Start, Update, coroutines, Invoke, LateUpdate, OnPreCull, drawing, OnGUI,
		// end-of-frame coroutines, destruction, then a requested scene load.
		public static void Step(float deltaTime)
		{
			s_inStep = true;
			try {
				Input.NextFrame();
				Time.s_frameCount++;
				// Unity clamps Time.deltaTime to Time.maximumDeltaTime, but here the driver's
				// value is stored and added to the clock as it is.
				Time.s_deltaTime = deltaTime;
				Time.s_time += deltaTime;

				s_fixedTime += deltaTime;
				// Nothing caps the number of fixed steps in one frame, unlike Unity's
				// maximumDeltaTime limit. With fixedDeltaTime 0.02, Step(0.05) runs two fixed
				// steps and carries 0.01 into the next frame, and Step(1) runs fifty. The 1e-6
				// tolerance still counts a remainder that rounding left just under fixedDeltaTime.
				while (s_fixedTime >= Time.fixedDeltaTime - 1e-6) {
					s_fixedTime -= Time.fixedDeltaTime;
					RunStarts();
					Time.s_inFixedStep = true;
					try {
						Broadcast("FixedUpdate");
						Guard(Physics2D.StepPhysics);
						Coroutines.Run(Coroutines.Wait.FixedStep);
					}
					finally {
						Time.s_inFixedStep = false;
					}
				}

				RunStarts();
				Broadcast("Update");
				Coroutines.Run(Coroutines.Wait.Frame);
				RunInvokes();
				Broadcast("LateUpdate");
				PreCull();
				s_drawn.Clear();
				Guard(() => Rendering.Describe(s_drawn));
				Broadcast("OnGUI");
				Coroutines.Run(Coroutines.Wait.EndOfFrame);
				ProcessDestroys();

				if (s_pendingScene != null) {
					string scene = s_pendingScene;
					s_pendingScene = null;
					LoadScene(scene);
				}
				if (QuitRequested && !s_shutDown)
					ShutDown();
				s_objects.RemoveAll(o => o.m_destroyed);
				s_components.RemoveAll(c => c.m_destroyed);
				s_scripts.RemoveAll(c => c.m_destroyed);
			}
			finally {
				s_inStep = false;
			}
		}

		// Held state; GetKeyDown/GetKeyUp see the change in the next frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				Input.s_held.Add(key);
			else
				Input.s_held.Remove(key);
		}

		public static void SetMousePosition(Vector3 screenPosition)
		{
			Input.s_mousePosition = screenPosition;
		}

		public static void SetJoystickNames(params string[] names)
		{
			Input.s_joystickNames = names ?? new string[0];
		}

		// What the last frame drew: renderers, texts and GUI labels.
		public static IReadOnlyList<string> Drawn { get { return s_drawn; } }

		public static bool QuitRequested { get; private set; }

		// OnApplicationQuit to every live script (once); then, at the end of the frame (or now when called
		// outside a frame), every object is destroyed as the engine does when it closes.
		public static void Quit()
		{
			if (QuitRequested)
				return;
			QuitRequested = true;
			foreach (MonoBehaviour script in s_scripts.ToArray()) {
				if (!script.m_destroyed && script.m_gameObject.activeInHierarchy)
					Send(script, "OnApplicationQuit");
			}
			if (!s_inStep)
				ShutDown();
		}

		public static string PersistentDataPath { get; set; } = DefaultDataPath();

		public static int DisplayCount { get; } = DefaultDisplayCount();

		// For tests: drops every object (scene, kept and assets) without messages, the scenes, time, input and quit.
		public static void Reset()
		{
			foreach (GameObject go in s_objects)
				go.m_destroyed = true;
			foreach (Component c in s_components)
				c.m_destroyed = true;
			s_objects.Clear();
			s_components.Clear();
			s_scripts.Clear();
			s_scenes.Clear();
			s_pendingStart.Clear();
			s_pendingDestroy.Clear();
			s_invokes.Clear();
			s_drawn.Clear();
			Coroutines.Reset();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			s_prefabDepth = 0;
			s_fixedTime = 0;
			s_pendingScene = null;
			s_sceneName = string.Empty;
			s_shutDown = false;
			QuitRequested = false;
			Platform.ResetStatics();
		}

		internal static void AddDrawn(string line)
		{
			s_drawn.Add(line);
		}

		private static string DefaultDataPath()
		{
			string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			if (!string.IsNullOrEmpty(path))
				return path;
			string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (string.IsNullOrEmpty(home))
				home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			return Path.Combine(home, ".robot-party");
		}

		private static int DefaultDisplayCount()
		{
			int count;
			return int.TryParse(Environment.GetEnvironmentVariable("GAME_DISPLAYS"), out count) && count > 0 ? count : 1;
		}

		// ---- scenes ----

		internal static int NewObjectScene { get { return s_prefabDepth > 0 ? Asset : InScene; } }

		internal static void RequestLoad(string name)
		{
			s_pendingScene = name;
		}

		// Destroys the scene's objects (not the kept ones), builds the named scene, fires sceneLoaded.
		private static void LoadScene(string name)
		{
			Action build;
			if (!s_scenes.TryGetValue(name, out build)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			foreach (GameObject go in s_objects.ToArray()) {
				if (!go.m_destroyed && go.m_scene == InScene && go.m_transform.m_parent is null)
					DestroyGameObject(go);
			}
			s_sceneName = name;
			Time.s_levelLoadTime = Time.s_time;
			Guard(build);
			SceneManager.OnLoaded(new Scene(name));
			ProcessDestroys();
		}

		private static void ShutDown()
		{
			s_shutDown = true;
			foreach (GameObject go in s_objects.ToArray()) {
				if (!go.m_destroyed && go.m_scene != Asset && go.m_transform.m_parent is null)
					DestroyGameObject(go);
			}
			WWW.WaitForRequests();
		}

		internal static void SetScene(GameObject go, int scene)
		{
			go.m_scene = scene;
			foreach (Transform child in go.m_transform.m_children)
				SetScene(child.m_gameObject, scene);
		}

		// ---- messages ----

		private static readonly Dictionary<Type, Dictionary<string, MethodEntry[]>> s_methods = new Dictionary<Type, Dictionary<string, MethodEntry[]>>();

		// Methods of that name with at most one parameter, most derived first (private and inherited ones too).
		private static MethodEntry[] Methods(Type type, string name)
		{
			Dictionary<string, MethodEntry[]> byName;
			if (!s_methods.TryGetValue(type, out byName))
				s_methods[type] = byName = new Dictionary<string, MethodEntry[]>();
			MethodEntry[] entries;
			if (!byName.TryGetValue(name, out entries)) {
				List<MethodEntry> found = new List<MethodEntry>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						ParameterInfo[] parameters = m.GetParameters();
						if (m.Name == name && parameters.Length <= 1 && !m.ContainsGenericParameters)
							found.Add(new MethodEntry { m_method = m, m_parameter = parameters.Length == 1 ? parameters[0].ParameterType : null });
					}
				}
				byName[name] = entries = found.ToArray();
			}
			return entries;
		}

		internal static MethodEntry FindMethod(Type type, string name, int parameterCount)
		{
			foreach (MethodEntry entry in Methods(type, name)) {
				if ((entry.m_parameter == null ? 0 : 1) == parameterCount)
					return entry;
			}
			return null;
		}

		internal static object Call(Component target, MethodEntry entry, object[] arguments)
		{
			try {
				return entry.m_method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			}
			catch (Exception e) {
				LogException(e);
				return null;
			}
		}

		private static object Send(MonoBehaviour target, string name)
		{
			MethodEntry entry = FindMethod(target.GetType(), name, 0);
			return entry == null ? null : Call(target, entry, null);
		}

		// SendMessage to one object: every script with a fitting method, disabled ones too; none while inactive.
		internal static bool Deliver(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in go.m_components.ToArray()) {
				if (c.m_destroyed || !(c is MonoBehaviour))
					continue;
				MethodEntry entry = null;
				foreach (MethodEntry candidate in Methods(c.GetType(), name)) {
					if (candidate.m_parameter == null ||
						value != NoArgument && (value == null ? !candidate.m_parameter.IsValueType : candidate.m_parameter.IsInstanceOfType(value))) {
						entry = candidate;
						break;
					}
				}
				if (entry == null)
					continue;
				received = true;
				Call(c, entry, entry.m_parameter == null ? null : new object[] { value });
			}
			return received;
		}

		private static void Broadcast(string name)
		{
			int count = s_scripts.Count;
			for (int i = 0; i < count; i++) {
				MonoBehaviour script = s_scripts[i];
				if (script.m_destroyed || !script.m_started || !script.m_enabled)
					continue;
				MethodEntry entry = FindMethod(script.GetType(), name, 0);
				if (entry != null && script.m_gameObject.activeInHierarchy)
					Call(script, entry, null);
			}
		}

		private static void RunStarts()
		{
			if (s_pendingStart.Count == 0)
				return;
			MonoBehaviour[] pending = s_pendingStart.ToArray();
			s_pendingStart.Clear();
			foreach (MonoBehaviour script in pending) {
				script.m_startQueued = false;
				if (script.m_destroyed || script.m_started || !script.m_enabled || !script.m_gameObject.activeInHierarchy)
					continue;
				script.m_started = true;
				IEnumerator routine = Send(script, "Start") as IEnumerator;
				if (routine != null)
					script.StartCoroutine(routine);
			}
		}

		private static void PreCull()
		{
			foreach (Camera camera in Object.FindObjectsOfType<Camera>()) {
				if (!camera.enabled)
					continue;
				foreach (Component c in camera.m_gameObject.m_components.ToArray()) {
					if (c is MonoBehaviour script && !script.m_destroyed && script.m_enabled)
						Send(script, "OnPreCull");
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
		{
			s_invokes.Add(new Invocation { m_owner = owner, m_methodName = methodName, m_time = Time.s_time + delay });
		}

		private static void RunInvokes()
		{
			foreach (Invocation invocation in s_invokes.ToArray()) {
				if (Time.s_time < invocation.m_time)
					continue;
				s_invokes.Remove(invocation);
				MonoBehaviour owner = invocation.m_owner;
				if (owner.m_destroyed)
					continue;
				MethodEntry entry = FindMethod(owner.GetType(), invocation.m_methodName, 0);
				if (entry == null)
					Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + invocation.m_methodName + " couldn't be called.");
				else
					Call(owner, entry, null);
			}
		}

		internal static void LogException(Exception e)
		{
			Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
		}

		private static void Guard(Action action)
		{
			try {
				action();
			}
			catch (Exception e) {
				LogException(e);
			}
		}

		// ---- activation ----

		// The object just became active in the scene: Awake (first time) and OnEnable per component, then its children.
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray()) {
				if (!go.activeInHierarchy)
					return;
				if (!c.m_destroyed)
					ActivateComponent(c);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray()) {
				if (go.activeInHierarchy && !child.m_destroyed && child.m_gameObject.m_activeSelf)
					Activate(child.m_gameObject);
			}
		}

		internal static void ActivateComponent(Component c)
		{
			if (!c.m_awoken) {
				c.m_awoken = true;
				if (c is MonoBehaviour script)
					Send(script, "Awake");
			}
			if (c is Behaviour behaviour && behaviour.m_enabled && !behaviour.m_enabledSent && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
				Enable(behaviour);
		}

		// OnDisable per enabled component, its coroutines stop; then its children.
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray()) {
				if (c is Behaviour behaviour && behaviour.m_enabledSent)
					Disable(behaviour);
				if (c is MonoBehaviour script)
					Coroutines.Stop(script, null);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray()) {
				if (child.m_gameObject.m_activeSelf)
					Deactivate(child.m_gameObject);
			}
		}

		internal static void Enable(Behaviour behaviour)
		{
			behaviour.m_enabledSent = true;
			if (behaviour is MonoBehaviour script) {
				Send(script, "OnEnable");
				if (!script.m_started && !script.m_startQueued) {
					script.m_startQueued = true;
					s_pendingStart.Add(script);
				}
			}
		}

		internal static void Disable(Behaviour behaviour)
		{
			behaviour.m_enabledSent = false;
			if (behaviour is MonoBehaviour script)
				Send(script, "OnDisable");
		}

		// ---- destruction ----

		internal static void DestroyLater(Object obj)
		{
			if (obj is null || obj.m_destroyed || obj.m_destroyPending)
				return;
			obj.m_destroyPending = true;
			s_pendingDestroy.Add(obj);
		}

		private static void ProcessDestroys()
		{
			for (int pass = 0; pass < 10 && s_pendingDestroy.Count > 0; pass++) {
				Object[] pending = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object obj in pending)
					DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.m_destroyed)
				return;
			if (obj is GameObject go)
				DestroyGameObject(go);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
			else if (obj is Component c)
				DestroyComponent(c);
			else
				obj.m_destroyed = true;
		}

		private static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy)
				Deactivate(go);
			SendDestroy(go);
			Transform parent = go.m_transform.m_parent;
			if (!(parent is null)) {
				parent.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
			}
			MarkDestroyed(go);
		}

		private static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray()) {
				if (c is MonoBehaviour script && script.m_awoken && !script.m_destroyed)
					Send(script, "OnDestroy");
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				SendDestroy(child.m_gameObject);
		}

		private static void MarkDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			foreach (Component c in go.m_components) {
				c.m_destroyed = true;
				if (c is MonoBehaviour script)
					Coroutines.Stop(script, null);
			}
			foreach (Transform child in go.m_transform.m_children)
				MarkDestroyed(child.m_gameObject);
		}

		private static void DestroyComponent(Component c)
		{
			if (c is Behaviour behaviour && behaviour.m_enabledSent)
				Disable(behaviour);
			if (c is MonoBehaviour script) {
				if (script.m_awoken)
					Send(script, "OnDestroy");
				Coroutines.Stop(script, null);
			}
			c.m_gameObject.m_components.Remove(c);
			c.m_destroyed = true;
		}
	}
}
