/*
 * The stepped callbacks that one type registered for one pass. Each runs once every
 * framesBetweenUpdates calls of ExecuteSteppedUpdate (one a frame); with useGameTime the frames
 * count at Time.timeScale, so such a callback slows with the game and stops while it is paused.
 * Callbacks added one after another are due on successive frames, spreading the work over the
 * interval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stepped
{
	public class SteppedCollection
	{
		class Entry
		{
			public SteppedUpdateFunction function;
			public float framesBetweenUpdates;
			public bool useGameTime;
			public float framesUntilDue;
		}

		List<Entry> _entries = new List<Entry>();

		public void Add(Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime)
		{
			Entry entry = new Entry();
			entry.function = function;
			entry.framesBetweenUpdates = framesBetweenUpdates;
			entry.useGameTime = useGameTime;
			entry.framesUntilDue = _entries.Count % Math.Max(1, (int)Math.Ceiling(framesBetweenUpdates));
			_entries.Add(entry);
		}

		public void RemoveFunction(SteppedUpdateFunction function)
		{
			_entries.RemoveAll(e => e.function == function);
		}

		public void ExecuteSteppedUpdate()
		{
			foreach (Entry entry in _entries.ToArray())
			{
				// A callback may remove another that is still to come in this pass.
				if (!_entries.Contains(entry))
					continue;
				entry.framesUntilDue -= entry.useGameTime ? Time.timeScale : 1f;
				if (entry.framesUntilDue >= 0f)
					continue;
				entry.framesUntilDue += entry.framesBetweenUpdates;
				entry.function();
			}
		}
	}
}
