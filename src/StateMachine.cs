// Named states configured in the scene. Set m_states: one entry per state, m_name matching the
// caller's enum member, m_timeLimit (seconds, 0 = none) with m_nextState (name of the state that
// follows when it runs out) and m_objects (active only while in that state). The first entry is
// the initial state; its enter callbacks fire on the first Update (or SetState), after callers
// have subscribed in their Awake/Start.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateMachine : MonoBehaviour
{
	[Serializable]
	public class State
	{
		public string m_name = string.Empty;
		public float m_timeLimit = 0;
		public string m_nextState = string.Empty;
		public GameObject[] m_objects = new GameObject[0];
	}

	[SerializeField]
	protected List<State> m_states = new List<State>();

	public Action CallbackOnEnter;
	public Action CallbackOnExit;
	public Action<string, string> m_actionsOnEnterState;
	public Action<string, string> m_actionsOnExitState;
	public Action<string> m_actionsUpdateState;

	protected int m_current;
	private int m_new;
	private bool m_entered;
	private float m_stateStartTime;

	public T GetState<T>()
	{
		return (T)Enum.Parse(typeof(T), m_states[m_current].m_name);
	}

	public T GetNewState<T>()
	{
		return (T)Enum.Parse(typeof(T), m_states[m_new].m_name);
	}

	public bool GetInState<T>(T state)
	{
		return m_states[m_current].m_name == state.ToString();
	}

	public float GetStateTime()
	{
		return Time.time - m_stateStartTime;
	}

	public float GetStateTimeRemaining()
	{
		float limit = m_states[m_current].m_timeLimit;
		return limit > 0 ? limit - GetStateTime() : Mathf.Infinity;
	}

	public void SetState<T>(T state)
	{
		SetState(state.ToString());
	}

	protected virtual void Awake()
	{
		m_stateStartTime = Time.time;
		UpdateObjects();
	}

	protected virtual void Update()
	{
		EnterFirstState();

		State state = m_states[m_current];
		if (state.m_timeLimit > 0 && GetStateTime() >= state.m_timeLimit)
		{
			SetState(state.m_nextState);
		}

		if (m_actionsUpdateState != null)
		{
			m_actionsUpdateState(m_states[m_current].m_name);
		}
	}

	protected void SetState(string name)
	{
		EnterFirstState();

		int index = m_states.FindIndex(item => item.m_name == name);
		if (index < 0)
		{
			Debug.LogError("StateMachine " + this.name + ": no state " + name);
			return;
		}

		string oldName = m_states[m_current].m_name;
		m_new = index;
		if (CallbackOnExit != null)
		{
			CallbackOnExit();
		}
		if (m_actionsOnExitState != null)
		{
			m_actionsOnExitState(oldName, name);
		}

		m_current = index;
		m_stateStartTime = Time.time;
		UpdateObjects();
		Enter(oldName, name);
	}

	protected virtual void Enter(string oldName, string newName)
	{
		if (CallbackOnEnter != null)
		{
			CallbackOnEnter();
		}
		if (m_actionsOnEnterState != null)
		{
			m_actionsOnEnterState(oldName, newName);
		}
	}

	private void EnterFirstState()
	{
		if (!m_entered)
		{
			m_entered = true;
			Enter(string.Empty, m_states[m_current].m_name);
		}
	}

	private void UpdateObjects()
	{
		for (int i = 0; i < m_states.Count; i++)
		{
			if (i != m_current)
			{
				foreach (GameObject obj in m_states[i].m_objects)
				{
					obj.SetActive(false);
				}
			}
		}
		foreach (GameObject obj in m_states[m_current].m_objects)
		{
			obj.SetActive(true);
		}
	}
}
