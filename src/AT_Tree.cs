/*
 * The owner of an animation tree: its states and transitions over one Animation. Each frame it
 * processes the transitions, switches to the to-state of the first that fires from the current
 * state, and updates the states, which write their clips' weights.
 */
using System.Collections.Generic;
using UnityEngine;

	public class AT_Tree : MonoBehaviour
	{
		public Animation m_subject;
		public List<AT_State> m_states = new List<AT_State>();
		public List<AT_StateTransition> m_transitions = new List<AT_StateTransition>();
		private AT_State m_currentState;

		public AT_State CurrentState
		{
			get { return m_currentState; }
		}

		public AT_State AddState(string name)
		{
			AT_State state = new AT_State(name);
			state.m_ParentTree = this;
			state.SetLocalBlendWeight(m_states.Count == 0 ? 1f : 0f);
			if (m_currentState == null)
				m_currentState = state;
			m_states.Add(state);
			return state;
		}

		public AT_Animation AddAnimation(AT_ContainerNode parent, string clip)
		{
			AT_Animation node = new AT_Animation(clip);
			node.m_subject = m_subject != null ? m_subject : animation;
			parent.AddChild(node);
			node.Awake();
			return node;
		}

		public AT_StateTransition AddTransition(AT_State from, AT_State to, float time)
		{
			AT_StateTransition transition = new AT_StateTransition(from, to);
			transition.m_ParentTree = this;
			transition.m_transitionTime = time;
			m_transitions.Add(transition);
			return transition;
		}

		public void SendExternalRequest(string request)
		{
			foreach (AT_StateTransition transition in m_transitions)
				transition.SendRequest(request);
		}

		void LateUpdate()
		{
			UpdateTree(Time.deltaTime);
		}

		public void UpdateTree(float timeDelta)
		{
			AT_State current = m_currentState;
			foreach (AT_StateTransition transition in m_transitions)
			{
				if (transition.Process(timeDelta) && transition.m_fromState == current && m_currentState == current)
				{
					transition.Trigger();
					m_currentState = transition.m_toState;
				}
			}
			foreach (AT_State state in m_states)
				state.UpdateAnimation(timeDelta);
		}
	}
