/*
 * Runs a level: the level state machine (Starting while the players ride in, Playing once the
 * entrance is open, Ending on the way out), the players' spawn points, the end of the level into
 * the next one, and a restart that puts the level's objects back. It sits in the level's common
 * object, which lives on from one level to the next.
 */
using UnityEngine;

public partial class GameController : SingletonBehaviour<GameController>
{
	public enum State { Starting, Playing, Ending }

	public FSM<State> stateMachine = new FSM<State>(State.Starting);
}
