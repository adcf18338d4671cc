/*
 * A countdown advanced by hand: Update(dt) adds dt to the time passed and tells whether the length
 * is reached. It is made stopped; running is a flag that StartTimer and Reset set and StopTimer
 * clears, and Update advances the time whatever the flag.
 */
using UnityEngine;

namespace Framework
{
	public class GameTimer
	{
		float _length;
		float _timePassed;
		bool _running;

		public GameTimer(float length)
		{
			_length = length;
		}

		public bool running
		{
			get { return _running; }
		}

		public bool hasFinished
		{
			get { return _timePassed >= _length; }
		}

		public void StartTimer()
		{
			_running = true;
		}

		public void StopTimer()
		{
			_running = false;
		}

		public void Reset()
		{
			_timePassed = 0f;
			_running = true;
		}

		public bool Update(float deltaTime)
		{
			_timePassed += deltaTime;
			return hasFinished;
		}

		public float GetTimePassed()
		{
			return _timePassed;
		}

		public float GetTimeRemaining()
		{
			return Mathf.Max(0f, _length - _timePassed);
		}

		public void SetTimerLength(float length)
		{
			_length = length;
		}
	}
}
