// A StateMachine whose states each play an AnimationClip on the SpriteAnim (on this object or a child)
// when entered. Configure m_states as for StateMachine (in the order of the caller's state enum) and
// m_anims: one clip per state, same order (null = keep the current clip). A state with m_nextState and
// no time limit moves on when its clip has finished (e.g. Land -> Idle; None with no clip -> Idle).
using System;
using UnityEngine;
using PowerTools;

public class AnimStateMachine : StateMachine
{
	[SerializeField]
	private AnimationClip[] m_anims = new AnimationClip[0];

	private SpriteAnim m_spriteAnim;

	public void SetStateAnim(int index, AnimationClip clip)
	{
		m_anims[index] = clip;
		if (index == m_current && clip != null && m_spriteAnim.Clip != clip)
		{
			m_spriteAnim.Play(clip);
		}
	}

	public void RegisterCallbacks(Action<string, string> enter, Action<string, string> exit, Action<string> update)
	{
		m_actionsOnEnterState += enter;
		m_actionsOnExitState += exit;
		m_actionsUpdateState += update;
	}

	protected override void Awake()
	{
		m_spriteAnim = GetComponentInChildren<SpriteAnim>();
		base.Awake();
	}

	protected override void Update()
	{
		base.Update();

		State state = m_states[m_current];
		AnimationClip clip = m_anims[m_current];
		if (state.m_timeLimit <= 0 && state.m_nextState != string.Empty && (clip == null || !m_spriteAnim.IsPlaying(clip)))
		{
			SetState(state.m_nextState);
		}
	}

	protected override void Enter(string oldName, string newName)
	{
		AnimationClip clip = m_anims[m_current];
		if (clip != null)
		{
			m_spriteAnim.Play(clip);
		}
		base.Enter(oldName, newName);
	}
}
