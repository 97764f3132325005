// Plain stand-in of the engine's GameObject (headless): components, activation, messages, lookup by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_activeSelf = true;
		internal int m_scene;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, Engine.NewObjectScene) { }

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		internal GameObject(string name, int scene)
		{
			m_name = name;
			m_scene = scene;
			m_transform = new Transform();
			Attach(m_transform);
			Engine.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Unity rejects a layer outside 0 to 31 with an error, but this stub stores any int.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }

		// Assets (prefabs) are never active in a hierarchy.
		public bool activeInHierarchy {
			get {
				if (m_scene == Engine.Asset || !m_activeSelf)
					return false;
				Transform parent = m_transform.m_parent;
				return parent is null || parent.m_gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (now && !was)
				Engine.Activate(this);
			else if (was && !now)
				Engine.Deactivate(this);
		}

		internal void Attach(Component component)
		{
			component.m_gameObject = this;
			m_components.Add(component);
			Engine.s_components.Add(component);
			if (component is MonoBehaviour script)
				Engine.s_scripts.Add(script);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (required.m_type != null && GetComponent(required.m_type) == null)
					AddComponent(required.m_type);
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			Attach(component);
			if (activeInHierarchy)
				Engine.ActivateComponent(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) {
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components) {
				if (c is T t)
					return t;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in m_components) {
				if (c is T t)
					found.Add(t);
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		// This object, then each parent; objects not active in the scene are skipped.
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; !(t is null); t = t.m_parent) {
				if (!t.m_gameObject.activeInHierarchy)
					continue;
				T found = t.m_gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, c => {
				if (c is T t)
					found.Add(t);
			});
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(this, includeInactive, c => {
				if (type.IsInstanceOfType(c))
					found.Add(c);
			});
			return found.ToArray();
		}

		// The object itself first, then its children depth first, in order.
		private static void Collect(GameObject go, bool includeInactive, Action<Component> visit)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.m_components)
				visit(c);
			foreach (Transform child in go.m_transform.m_children)
				Collect(child.m_gameObject, includeInactive, visit);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, Engine.NoArgument, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, Engine.NoArgument, options);
		}

		// Calls the named method (private ones too) on every script of this object that has it.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// This object, then each parent up to the root.
		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_transform; !(t is null); t = t.m_parent)
				received |= Engine.Deliver(t.m_gameObject, methodName, Engine.NoArgument);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// First object with that name that is active in the scene.
		public static GameObject Find(string name)
		{
			// Unity treats a name containing '/' as a path through the hierarchy. This stub
			// compares the whole string with each object's own name, so such a name only finds an
			// object literally named that way.
			foreach (GameObject go in Engine.s_objects) {
				if (!go.m_destroyed && go.m_name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
