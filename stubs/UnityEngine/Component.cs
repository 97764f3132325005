// Plain stand-in of the engine's Component, Behaviour and MonoBehaviour (headless).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.m_transform; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }

		public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_enabledSent;

		// OnEnable/OnDisable follow when the object is active in the scene.
		public bool enabled {
			get { return m_enabled; }
			set {
				if (m_enabled == value)
					return;
				m_enabled = value;
				if (!m_awoken || m_destroyed || !m_gameObject.activeInHierarchy)
					return;
				if (value && !m_enabledSent)
					Engine.Enable(this);
				else if (!value && m_enabledSent)
					Engine.Disable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal bool m_startQueued;

		// Runs the routine right away up to its first yield; refused while the object is inactive.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new ArgumentNullException("routine");
			if (!m_gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			Engine.MethodEntry method = Engine.FindMethod(GetType(), methodName, 0);
			if (method == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (!m_gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			IEnumerator routine = Engine.Call(this, method, null) as IEnumerator;
			return routine == null ? null : Coroutines.Start(this, routine, methodName);
		}

		// Stops the coroutines this behaviour started by that method name.
		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.Stop(this, null);
		}

		// Calls the parameterless method of that name after the delay (seconds of game time).
		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time);
		}
	}
}
