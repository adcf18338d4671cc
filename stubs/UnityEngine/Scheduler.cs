// Stand-in for the Unity engine: runs coroutines and Invoke after the frame's Update, where Unity
// resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Scheduler
	{
		class PendingInvoke
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
			public float repeatRate;
		}

		static List<Coroutine> running = new List<Coroutine>();
		static List<PendingInvoke> invokes = new List<PendingInvoke>();

		internal static void Reset()
		{
			running.Clear();
			invokes.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, methodName = methodName };
			co.stack.Push(routine);
			running.Add(co);
			Advance(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == (object)owner && !co.done && match(co))
					Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			co.stack.Clear();
			running.Remove(co);
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.owner.destroyed)
				{
					Finish(co);
					return;
				}
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				// the step itself stopped this coroutine (its object went inactive)
				if (co.stack.Count == 0)
					return;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				if (current is Coroutine other && other.done)
					continue;
				co.waitingOn = current;
				co.yieldFrame = Time.frameCount;
				if (current is WaitForSeconds wait)
					co.resumeTime = Time.time + wait.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitingOn;
			if (w is WaitForSeconds)
				return Time.time >= co.resumeTime;
			if (w is Coroutine other)
				return other.done;
			if (w is IPending pending)
				return pending.isDone;
			// Any other yield, WaitForEndOfFrame and WaitForFixedUpdate included, resumes after
			// the next frame's Update here, where Unity resumes those at the end of the same frame
			// or after the next fixed step.
			return Time.frameCount > co.yieldFrame;
		}

		internal static void Resume()
		{
			foreach (Coroutine co in running.ToArray())
				if (!co.done && Ready(co))
					Advance(co);
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			invokes.Add(new PendingInvoke { owner = owner, methodName = methodName, time = Time.time + time, repeatRate = repeatRate });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && (methodName == null || i.methodName == methodName));
		}

		internal static void RunInvokes()
		{
			foreach (PendingInvoke invoke in invokes.ToArray())
			{
				if (!invokes.Contains(invoke) || Time.time < invoke.time)
					continue;
				if (invoke.owner.destroyed)
				{
					invokes.Remove(invoke);
					continue;
				}
				if (invoke.repeatRate >= 0f)
					invoke.time += Mathf.Max(invoke.repeatRate, 0.0001f);
				else
					invokes.Remove(invoke);
				Messages.Call(invoke.owner, invoke.methodName, null, false);
			}
		}
	}
}
