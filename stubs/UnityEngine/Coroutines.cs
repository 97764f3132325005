// Plain stand-in of the engine's coroutines and yield instructions (headless), with the scheduler the driver runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Unity's CustomYieldInstruction implements IEnumerator, but this one implements no interface.
	/// The scheduler here checks keepWaiting itself, once per frame after Update, in
	/// Coroutines.Ready.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal Coroutines.Wait m_wait;
		internal object m_waitOn;
		internal int m_waitFrame;
		internal double m_waitUntil;
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal enum Wait { Frame, Seconds, FixedStep, EndOfFrame, Routine, Custom, Request }

		private static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
			s_running.Add(c);
			Resume(c);
			return c;
		}

		// methodName null: all of the owner's coroutines.
		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_running) {
				if (ReferenceEquals(c.m_owner, owner) && (methodName == null || c.m_methodName == methodName))
					c.m_done = true;
			}
		}

		internal static void Reset()
		{
			foreach (Coroutine c in s_running)
				c.m_done = true;
			s_running.Clear();
		}

		// Resumes the coroutines whose wait is over at this point of the frame.
		internal static void Run(Wait phase)
		{
			s_running.RemoveAll(c => c.m_done);
			foreach (Coroutine c in s_running.ToArray()) {
				if (c.m_done || !Ready(c, phase))
					continue;
				Resume(c);
			}
		}

		private static bool Ready(Coroutine c, Wait phase)
		{
			if (phase != Wait.Frame)
				return c.m_wait == phase;
			if (Time.frameCount <= c.m_waitFrame)
				return false;
			try {
				switch (c.m_wait) {
					case Wait.Frame: return true;
					case Wait.Seconds: return Time.s_time >= c.m_waitUntil;
					case Wait.Custom: return !((CustomYieldInstruction)c.m_waitOn).keepWaiting;
					case Wait.Request: return ((WWW)c.m_waitOn).isDone;
					default: return false;
				}
			}
			catch (Exception e) {
				Engine.LogException(e);
				c.m_done = true;
				return false;
			}
		}

		private static void Resume(Coroutine c)
		{
			bool more;
			try {
				more = c.m_routine.MoveNext();
			}
			catch (Exception e) {
				Engine.LogException(e);
				more = false;
			}
			if (c.m_done)
				return;
			if (more)
				WaitOn(c, c.m_routine.Current);
			else
				Finish(c);
		}

		private static void Finish(Coroutine c)
		{
			c.m_done = true;
			foreach (Coroutine waiter in c.m_waiters.ToArray()) {
				if (!waiter.m_done && waiter.m_wait == Wait.Routine && ReferenceEquals(waiter.m_waitOn, c))
					Resume(waiter);
			}
		}

		private static void WaitOn(Coroutine c, object yielded)
		{
			c.m_waitOn = yielded;
			c.m_waitFrame = Time.frameCount;
			if (yielded is IEnumerator nested)
				yielded = Start(c.m_owner, nested, null);

			if (yielded is WaitForSeconds seconds) {
				c.m_wait = Wait.Seconds;
				c.m_waitUntil = Time.s_time + seconds.m_seconds;
			}
			else if (yielded is WaitForFixedUpdate)
				c.m_wait = Wait.FixedStep;
			else if (yielded is WaitForEndOfFrame)
				c.m_wait = Wait.EndOfFrame;
			else if (yielded is WWW)
				c.m_wait = Wait.Request;
			else if (yielded is CustomYieldInstruction)
				c.m_wait = Wait.Custom;
			else if (yielded is Coroutine routine && !routine.m_done) {
				c.m_wait = Wait.Routine;
				c.m_waitOn = routine;
				routine.m_waiters.Add(c);
			}
			else
				c.m_wait = Wait.Frame;
		}
	}
}
