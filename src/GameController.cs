/*
 * Runs a level: the level state machine (Starting while a level is set up, Playing once the
 * players are in), the players' spawn points, the end of the level into the next one, and a
 * restart that puts the level's objects back.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class GameController : SingletonBehaviour<GameController>
{
	public enum State { Starting, Playing, Ending }

	public FSM<State> stateMachine = new FSM<State>(State.Starting);

	public void EndLevel()
	{
		throw new NotImplementedException();
	}

	public void RestartLevel()
	{
		throw new NotImplementedException();
	}
}
