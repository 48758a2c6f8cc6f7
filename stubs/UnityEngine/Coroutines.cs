// Stand-in for the Unity engine: coroutines and the things a coroutine can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_Predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return m_Predicate(); }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone starts as true in this stub and progress can only be 0 or 1. In Unity, a running
		/// operation reports rising progress between the two. While allowSceneActivation is false,
		/// Unity holds progress at 0.9, but this stub ignores that flag.
		/// </summary>
		public bool isDone { get; internal set; } = true;

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;
	}

	// A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;

		// What the coroutine waits for.
		internal object m_wait;
		internal double m_resumeTime;
		internal int m_steppedFrame = -1;

		internal Coroutine()
		{
		}

		internal void Stop()
		{
			m_done = true;
			m_stack.Clear();
			m_wait = null;
		}

		internal enum Phase
		{
			Update,
			EndOfFrame,
			FixedUpdate
		}

		// True when what it waits for has come, in this phase of the frame.
		internal bool Ready(Phase phase)
		{
			object w = m_wait;
			if (w is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (w is WaitForFixedUpdate)
			{
				return phase == Phase.FixedUpdate && m_steppedFrame != Time.frameCount;
			}
			if (phase != Phase.Update)
			{
				return false;
			}
			if (w == null)
			{
				return m_steppedFrame != Time.frameCount;
			}
			if (w is WaitForSeconds)
			{
				return Time.timeAsDouble + 1e-5 >= m_resumeTime;
			}
			if (w is Coroutine)
			{
				return ((Coroutine)w).m_done;
			}
			if (w is WWW)
			{
				return ((WWW)w).isDone;
			}
			if (w is AsyncOperation)
			{
				return ((AsyncOperation)w).isDone;
			}
			return m_steppedFrame != Time.frameCount;
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		internal void Step()
		{
			m_wait = null;
			while (!m_done)
			{
				if (m_stack.Count == 0)
				{
					m_done = true;
					break;
				}
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					break;
				}
				if (m_done)
				{
					// Stopped from inside its own step.
					break;
				}
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				object cur = top.Current;
				IEnumerator nested = cur as IEnumerator;
				if (nested != null)
				{
					m_stack.Push(nested);
					continue;
				}
				m_wait = cur;
				m_steppedFrame = Time.frameCount;
				WaitForSeconds wfs = cur as WaitForSeconds;
				if (wfs != null)
				{
					m_resumeTime = Time.timeAsDouble + wfs.m_Seconds;
				}
				break;
			}
			if (m_done)
			{
				m_stack.Clear();
				m_wait = null;
			}
		}
	}
}
