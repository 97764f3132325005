// Plain stand-in of the engine's base Object (headless): names, destruction, cloning and scene queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name = string.Empty;
		internal bool m_destroyed;
		internal bool m_destroyPending;

		public string name {
			get { return this is Component c && !(c.m_gameObject is null) ? c.m_gameObject.m_name : m_name; }
			set {
				if (this is Component c && !(c.m_gameObject is null))
					c.m_gameObject.m_name = value;
				else
					m_name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		// Destroyed at the end of the frame (OnDisable, OnDestroy); until then it still compares as alive.
		public static void Destroy(Object obj)
		{
			Engine.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Clone.Instantiate(original, null, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Clone.Instantiate(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Clone.Instantiate(original, parent, false, default(Vector3), default(Quaternion));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in Engine.s_components) {
				if (!c.m_destroyed && type.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy)
					return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		// Components of the type on objects active in the scene (kept ones included), never assets.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Component c in Engine.s_components) {
				if (!c.m_destroyed && c is T t && c.m_gameObject.activeInHierarchy)
					found.Add(t);
			}
			return found.ToArray();
		}

		// Keeps the target's root object (and all below it) across scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.m_gameObject : target as GameObject;
			if (go is null)
				return;
			GameObject root = go.m_transform.root.m_gameObject;
			if (root.m_scene == Engine.InScene)
				Engine.SetScene(root, Engine.Kept);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = x is null || x.m_destroyed;
			bool yNull = y is null || y.m_destroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !(exists is null) && !exists.m_destroyed;
		}

		public override string ToString()
		{
			return m_destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}
	}
}
