/*
 * A state machine over an enum. Setting a new state raises onStateEnter(old, new) at once; setting
 * the current one does nothing. UpdateRoutine, run as a coroutine, runs the current state's update
 * routine from onStateUpdate to its end (a state without one just waits), then waits a frame and
 * looks at the state again; a change of state does not cut short an update already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class FSM<T>
{
	public delegate void StateEnterDelegate(T oldState, T newState);

	public event StateEnterDelegate onStateEnter;

	public Dictionary<T, Func<IEnumerator>> onStateUpdate = new Dictionary<T, Func<IEnumerator>>();

	T _state;

	public FSM(T initialState)
	{
		_state = initialState;
	}

	public T state
	{
		get { return _state; }
		set
		{
			if (EqualityComparer<T>.Default.Equals(_state, value))
				return;
			T oldState = _state;
			_state = value;
			if (onStateEnter != null)
				onStateEnter(oldState, value);
		}
	}

	public IEnumerator UpdateRoutine()
	{
		while (true)
		{
			Func<IEnumerator> update;
			if (onStateUpdate.TryGetValue(_state, out update) && update != null)
				yield return update();
			yield return null;
		}
	}
}
